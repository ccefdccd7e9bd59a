/*
 * Keeps a session's frames in capture order and tracks how many have been sent. addFrame uses the
 * current count as the new frame's index. getNext finds the first frame still queued, and
 * removeFrameAtIndex disposes a sent frame's stream and leaves null in its slot. Because slots are
 * nulled rather than removed, indexes stay stable and the number of nulls is the completed count.
 */
using System.Collections.Generic;
using System;

namespace RecordIt {
	class FrameList {

		private List<Frame> frames = new List<Frame>();
		/// <summary>
		/// Copied into each Frame when it is created, so it must be set before addFrame is called.
		/// </summary>
		public string sessionId = "";

		public void addFrame(byte[] binaryImageData) {
			int newFrameIndex = frames.Count;
			frames.Add(new Frame(newFrameIndex, binaryImageData, sessionId));
		}

		public Frame getNext() {
			return frames.Find(
				currentFrame => currentFrame != null && currentFrame.status == "queued"
			);
		}

		/// <summary>
		/// Nulling the slot instead of removing it keeps later frames at their positions, so
		/// getFrameAt and the frame indexes still agree.
		/// </summary>
		public void removeFrameAtIndex(int index) {
			Frame frameToRemove = frames[index];

			try {
				if (frameToRemove != null) {
					frameToRemove.frameBinaryData.Dispose();
				}
			} catch(ObjectDisposedException e) {
				Console.WriteLine("Disposed frame: {0}", index, e.Message);
			}
				
			frames[index]   = null;
		}

		public int getCompletedPercentage() {
			int totalCount          = frames.Count;
			List<Frame> completedFrames = frames.FindAll(
				currentFrame => currentFrame == null
			);

			int completedCount		 = completedFrames.Count;
			Console.WriteLine("framesSend[{0}/{1}]", completedCount, totalCount);
			// Example: with 10 frames and 3 nulled, the result is 3*100/10 = 30; integer division
			// rounds down.
			return (completedCount*100)/totalCount;
		}

		public Frame getFrameAt(int index) {
			return frames[index];
		}

		/// <summary>
		/// True when any frame is neither removed nor waiting, for example a queued one.
		/// </summary>
		public bool stillHaveQueuedFramesLeft() {
			List<Frame> nextFrames = frames.FindAll(
				currentFrame =>
					currentFrame != null && currentFrame.status != "waiting"
			);
			return nextFrames.Count > 0;
		}

		public bool noFramesLeft() {
			List<Frame> nextFrames                  = frames.FindAll(
				currentFrame => currentFrame != null
			);
			return nextFrames.Count == 0;
		}

		public int getTotalFrames() {
			return frames.Count;
		}
	}
}
