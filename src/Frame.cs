/*
 * Wraps one captured image as a framed binary record ready to send. The constructor builds a
 * JSON-style header from the image length, the session id and shared AppData settings. It then
 * writes SOH, the header, STX, the image bytes, ETX and FS into an in-memory stream. The status
 * starts as queued, and the sending side changes it through setStatusTo.
 */
using System.IO;
using System.Text;

namespace RecordIt {
	class Frame {
		public int index;
		public byte[] imageBinaryData;

		/// <summary>
		/// FrameList.getNext returns only frames that are queued, and stillHaveQueuedFramesLeft
		/// counts every status except waiting as still pending.
		/// </summary>
		public string        status = "queued";
		public string        sessionId = "";
		public string        header = "";
		public MemoryStream  frameBinaryData = new MemoryStream();
		private BinaryWriter binaryWriter;

		public Frame(int indexInList, byte[] binaryImageData, string sessionId) {
			int dataLength      = binaryImageData.Length;
			imageBinaryData     = binaryImageData;
			index               = indexInList;
			this.sessionId      = sessionId;

			int fps;
			// Placeit mode uses 12 fps, matching the session rate that Record sets for placeit;
			// otherwise the header says 4.
			if (AppData.appMode == "placeit") {
				fps = 12;
			} else {
				fps = 4;
			}

			// The index in the header is one-based, so a frame stored at list position 0 is sent
			// with index 1; contentLength counts only the image bytes, not the header or control
			// bytes.
			if (AppData.appMode == "placeit") {
				header = "{\"contentLength\" : " 	+ dataLength 	+ 
				", \"isDiff\" : \"true\"" 			+ 
				", \"contentType\" : \"image/png\""	+
				", \"fps\" : \"" 					+ fps					+
				"\", \"callback\" : \"" 			+ AppData.callbackUrl 	+
				"\", \"encode\" : \"" 				+ AppData.encode		+ 
				"\", \"quality\" : \"" 				+ AppData.quality		+ 
				"\", \"sessionID\" : \"" 			+ sessionId					+ 
				"\", \"index\" : " 					+ (index + 1)		+ "}";
			} else {
				header = "{\"contentLength\" : " 	+ dataLength 	+ 
				", \"isDiff\" : \"true\"" 			+ 
				", \"contentType\" : \"image/png\""	+ 
				", \"fps\" : \"" 					+ fps				+ 
				"\", \"sessionID\" : \"" 			+ sessionId					+ 
				"\", \"index\" : " 					+ (index + 1)		+ "}";
			}

			// Each Write of a byte array goes straight into frameBinaryData, so when the
			// constructor returns, the stream holds the whole record and its position sits at the
			// end.
			binaryWriter        = new BinaryWriter(frameBinaryData);
			binaryWriter.Write(Encoding.ASCII.GetBytes("\x01"));							// [SOH] Start of Header
			binaryWriter.Write(Encoding.ASCII.GetBytes(header)); 							// [HEADER]
			binaryWriter.Write(Encoding.ASCII.GetBytes("\x02"));							// [STX] Start of Text
			binaryWriter.Write(imageBinaryData); 											// [IMAGE]
			binaryWriter.Write(Encoding.ASCII.GetBytes("\x03"));							// [ETX] End of Text
			binaryWriter.Write(Encoding.ASCII.GetBytes("\x1C"));							// [FS] File Separator
		}

		public void setStatusTo(string sentStatus) {
			status = sentStatus;
		}
	}
}
