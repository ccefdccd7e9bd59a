/*
 * Keeps a pool of up to numberOfSockets (10) client sockets to one address, hands each frame to
 * the first free connected one and reports outcomes to UploadController. The constructor opens
 * slot 0, and each successful connect opens the next slot, so the pool fills one socket at a time.
 * A failed transfer rebuilds only its own slot and re-queues the frame recorded there. Connection
 * errors are counted across all slots until the limit shuts the pool down. StateObject holds a
 * fixed receive buffer and the text gathered for one socket.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace RecordIt
{
	public interface IStateObject
	{
		int Id { get; }
		bool Close { get; set; }
		int BufferSize { get; }
		byte[] Buffer { get; }
		System.Net.Sockets.Socket Listener { get; }
		string Text { get; }

		void Append(string text);
		void Reset();
	}

	public sealed class StateObject: IStateObject
	{
		/// <summary>
		/// Receive buffer size in bytes; the buffer is allocated once and reused for every read on
		/// this state.
		/// </summary>
		private const int Buffer_Size = 1024;
		readonly byte[] buffer = new byte[Buffer_Size];
		readonly System.Net.Sockets.Socket listener;
		readonly int id;
		System.Text.StringBuilder sb;

		public StateObject(System.Net.Sockets.Socket listener, int id = -1)
		{
			this.listener = listener;
			this.id = id;
			Close = false;
			Reset();
		}

		public int Id { get { return id; } }
		public bool Close { get; set; }
		public int BufferSize { get { return Buffer_Size; } }
		public byte[] Buffer { get { return buffer; } }
		public System.Net.Sockets.Socket Listener { get { return listener; } }
		public string Text { get { return sb.ToString(); } }

		public void Append(string text)
		{
			sb.Append(text);
		}

		public void Reset()
		{
			// Swaps in a fresh builder rather than clearing it, so Text returns empty until the
			// next Append.
			sb = new System.Text.StringBuilder();
		}
	}

	class SocketController
	{
		UploadController uploadControllerInstance;
		List<AsyncClient> clients = new List<AsyncClient> ();
		/// <summary>
		/// Frame index last sent on each socket slot, read back by TransferError to re-queue that
		/// frame; for example, frame 42 sent on socket 3 leaves socketFrameRelations[3] = 42.
		/// </summary>
		int[] socketFrameRelations;
		int numberOfSockets = 10;

		//error tratament
		int connectionsCounter = 0;
		/// <summary>
		/// Counted over the whole pool and never reset here, so the fifth connection error on any
		/// mix of sockets ends all connections.
		/// </summary>
		int connectionsErrorCounter = 0;
		int connectionsErrorsLimit = 5;

		public bool connectionActive = true;

		string Ip;
		bool setFinalize = true;
		bool connectionReported = false;

		public SocketController (UploadController uploadControllerDelegate, string Ip)
		{
			this.Ip = Ip;
			socketFrameRelations = new int[numberOfSockets];
			this.uploadControllerInstance = uploadControllerDelegate;
			createClientAtIndex (connectionsCounter);
		}

		private void createClientAtIndex(int socketIndex)
		{
			if (connectionsCounter > numberOfSockets) {
				Console.WriteLine( "Socket list full");
				return; // redundant check just to be safe
			}

			Console.WriteLine("Creating new client on index {0}", socketIndex);

			AsyncClient client = new AsyncClient();
			client.index = socketIndex;
			client.Connected += new ConnectedHandler(this.SocketConnected);
			client.MessageReceived += new ClientMessageReceivedHandler(this.MessageReceived);
			client.SocketTransferFailed += new ClientMessageTransferErrorHandler(this.TransferError);
			client.SocketConnectionFailed += new ClientMessageConnectionErrorHandler(this.ConnectionError);
			// A replacement takes the slot of the client it replaces, so clients[i] stays socket i.
			if (socketIndex < clients.Count) {
				clients [socketIndex] = client;
			} else {
				clients.Add (client);
			}
			client.StartClient (Ip);
		}

		/** event delegates **/
		public void MessageReceived(IAsyncClient client, string msg, int frameIndex)
		{
			// The client is marked free first because frameTransferComplete goes on to
			// tryToUploadNextFrame, which needs a free client to send the next frame.
			client.setStatusTo ("free");
			uploadControllerInstance.frameTransferComplete (msg, frameIndex); // tell UploadController that the frame finished
			// Only the first completed frame sets AppData.canFinalize; later ones skip this block.
			if (setFinalize) {
				setFinalize = false;

				Console.WriteLine ("Now finalize!");

				AppData.canFinalize = true;
			}
		}

		public void SocketConnected(IAsyncClient client)
		{
			connectionsCounter++;
			// Availability is reported once, on the first connect; a replacement that connects
			// after a transfer error brings the counter back to 1 without reporting it again.
			if (!connectionReported) {
				connectionReported = true;
				uploadControllerInstance.ConnectionSuccess ();
			}
			if (connectionsCounter < numberOfSockets) {
				createClientAtIndex (connectionsCounter);
			}
		}

		// this is suposed to handle frame error
		public void TransferError(string msg, int socketIndex)
		{
			if (clients [socketIndex] != null) {
				clients [socketIndex].Dispose ();
				clients [socketIndex] = null;
			}

			Console.WriteLine ("Error on socket {0} for frame {1}. DESTROY!", socketIndex, socketFrameRelations [socketIndex]);
			// Dropping the counter lets the replacement's connect bring it back to the same value
			// instead of overcounting.
			connectionsCounter--;
			createClientAtIndex (socketIndex);
			uploadControllerInstance.frameTransferError (msg, socketFrameRelations [socketIndex]); // tell UploadController that the frame failed
		}

		// connection error : non frame related
		public void ConnectionError(string msg, int socketIndex)
		{

			Console.WriteLine ("Socket[{0}] r[{1}]: {2}, {3}, {4}", socketIndex, connectionsErrorCounter, msg, connectionsErrorsLimit, connectionsErrorCounter == connectionsErrorsLimit);

			connectionsErrorCounter++;


			if (connectionsErrorCounter == connectionsErrorsLimit) {
				Console.WriteLine ("Calling error!");
				connectionActive = false;
				uploadControllerInstance.ConnectionError (msg);
				closeConnections ();
				return;
			}

			clients [socketIndex].Dispose ();
			clients [socketIndex] = null;
			createClientAtIndex (socketIndex);
		}
			
		/** /event delegates **/
		public bool CanSend()
		{
			List<AsyncClient> freeClients = clients.FindAll (delegate(AsyncClient currentClient) {
				return (currentClient!= null) && currentClient.IsConnected () && currentClient.status == "free";
			}); 
			return freeClients.Count > 0;
		}

		public bool SendStream(MemoryStream binaryFrameData, int frameIndex)
		{ 
			// Picks the lowest-indexed free connected client, so traffic favours early slots; on
			// false the caller does not mark the frame as waiting.
			AsyncClient client = clients.Find (delegate(AsyncClient currentClient) {
				return (currentClient!= null) && currentClient.IsConnected () && currentClient.status == "free";
			});

			if (client != null) {
				client.setStatusTo ("sending"); // mark client as sending

				socketFrameRelations [client.index] = frameIndex;
				Console.WriteLine ("Sending frame {1} on the socket {0}", client.index, frameIndex);
				client.Send (binaryFrameData.ToArray (), false, frameIndex);
				// A receive is started after each send; replies reach this class only through the
				// MessageReceived event wired in createClientAtIndex.
				client.Receive ();
				return true;
			}
			return false;
		}

		// terminates all connections
		public void closeConnections() {
			// i tracks the slot number for logging only.
			int i = 0;
			clients.ForEach(delegate(AsyncClient currentClient) {
				if(currentClient != null) {
					currentClient.Dispose();
					currentClient = null;
					Console.WriteLine ("Socket[{0}]: closed", i);
				}
				i++;
			});
		}

	}
}
