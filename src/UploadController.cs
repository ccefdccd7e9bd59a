using System;

namespace RecordIt
{
	/// <summary>
	/// Queues frames, hands each one to a free socket, requeues failed frames, and ends the upload
	/// once everything is done.
	/// </summary>
	class UploadController
	{
		public FrameList frameList = new FrameList ();
		public SocketController socketController;
		public int sentFrames = 0,
					retries = 0;
		private int retryLimit = 50;

		// bool dispatcherControlls
		public bool finished = false;
		private bool socketsStillOpen = true;

		SessionManager sessionManager;

		public UploadController (SessionManager sessionManager, string Ip)
		{
			this.sessionManager = sessionManager;
			socketController = new SocketController (this, Ip);
		}

		public void pushFrame (byte[] binaryImageData)
		{
			// After ConnectionError nulls socketController, pushed frames are logged and dropped.
			if (socketController != null && socketController.connectionActive) {
				frameList.addFrame (binaryImageData);
				tryToUploadNextFrame ();
			} else {
				Console.WriteLine ("Error: No active connection");
			}
		}

		public void tryToUploadNextFrame ()
		{
			// At most one frame is sent per call. More follow as completions call this again.
			// After ConnectionError or terminateSession socketController is null and nothing is sent.
			if (frameList.stillHaveQueuedFramesLeft () && socketController != null && socketController.CanSend ()) {
				Frame frame = frameList.getNext ();
// tweak to not let a frame not be attached to any socket but being set as marked as sent
// check if a frame was actualy sent by the send stream return
				if (frame != null) {
					if(socketController.SendStream (frame.frameBinaryData, frame.index)) {
						frame.setStatusTo ("waiting"); // mark frame as sent
					}

				}
			}
			checkForUploadCompletion ();
		}

		public void frameTransferComplete (string msg, int frameIndex)
		{
			Console.WriteLine ("Frame[{0}] OK", frameIndex);
			// A null or empty reply counts as a failed transfer.
			if (frameList != null && msg != null && msg != "") {
				frameList.removeFrameAtIndex (frameIndex);
				// The retry limit counts failures since the last frame that got through.
				retries = 0;
				AppData.UIController.Recording_Status (frameList.getCompletedPercentage ());
				checkForUploadCompletion ();
			} else {
				frameTransferError ("Frame failed null message", frameIndex);
			}

			tryToUploadNextFrame ();
		}

		public void frameTransferError (string msg, int frameIndex)
		{
			Console.WriteLine ("Frame[{0}] ERROR: {1}", frameIndex, msg);

					// only retry if really has frame in the list
					if (frameList.getFrameAt (frameIndex) != null) {
						frameList.getFrameAt (frameIndex).setStatusTo ("queued");
					}
						
					retries++;
					if (retries == retryLimit) {
						AppData.error = "error_retry_limit";
						return;
					}

					tryToUploadNextFrame ();
		}

		public void ConnectionError(string msg)
		{
			Console.WriteLine ("All ERROR!!!!!!!");
			if (socketController != null) {
				socketController.closeConnections ();
				socketController = null;
			}

			AppData.error = "error_socketserver_unavailable";
		}

		public void ConnectionSuccess()
		{
			Console.WriteLine ("First socket success!!!!!");
			AppData.response  = "socketserver_available";
		}

		public void checkForUploadCompletion() {
			Console.WriteLine("if (" + socketsStillOpen + " && " + finished + " && " + frameList.noFramesLeft() + ")");
			// socketsStillOpen makes teardown happen once. Both finished and an empty list are
			// also required.
			if (socketsStillOpen && finished && frameList.noFramesLeft ()) {
				terminateSession ();
			}
			sessionManager.startPingSequence ();
		}

		public void terminateSession() {
			if (socketController != null) {
				socketController.closeConnections ();
			}
			// Safe to repeat: later calls find socketController null.
			socketController = null;
			socketsStillOpen = false;
		}
	}
}
