using System;
using System.Net.Sockets;
using System.Text;

namespace RecordIt
{
	public delegate void ConnectedHandler(IAsyncClient client);
	public delegate void ClientMessageReceivedHandler(IAsyncClient client, string msg, int frameIndex);
	public delegate void ClientMessageTransferErrorHandler(string msg, int socketIndex);
	public delegate void ClientMessageConnectionErrorHandler(string msg, int socketIndex);

	public interface IAsyncClient : IDisposable
	{
		event ConnectedHandler Connected;
		event ClientMessageReceivedHandler MessageReceived;
		event ClientMessageTransferErrorHandler SocketTransferFailed;
		event ClientMessageConnectionErrorHandler SocketConnectionFailed;

		void StartClient(string ip);
		bool IsConnected();
		void setStatusTo(string sentStatus);
		void Send(byte[] bytes, bool close, int frameIndex);
		void Receive();
	}

	/// <summary>
	/// One TCP connection to the upload server on AppData.recorditSocketPort. A frame packet goes
	/// out with Send, and Receive reads the server's reply, a short text ending in FS. The events
	/// are raised on socket threads; a disposed client raises none.
	/// </summary>
	public class AsyncClient : IAsyncClient
	{
		private const char FileSeparator = '\x1C';

		public int index;
		/// <summary>
		/// "free" when it can take a frame, "sending" while one is on its way.
		/// </summary>
		public string status = "free";

		private Socket client;
		private bool close;
		private int frameIndex;
		private bool failed = false;
		private bool disposed = false;

		public event ConnectedHandler Connected;
		public event ClientMessageReceivedHandler MessageReceived;
		public event ClientMessageTransferErrorHandler SocketTransferFailed;
		public event ClientMessageConnectionErrorHandler SocketConnectionFailed;

		public void setStatusTo(string sentStatus)
		{
			status = sentStatus;
		}

		/// <summary>
		/// Connects in the background; raises Connected, or SocketConnectionFailed with this
		/// client's index.
		/// </summary>
		public void StartClient(string ip)
		{
			try {
				client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				client.BeginConnect(ip, AppData.recorditSocketPort, new AsyncCallback(ConnectCallback), client);
			} catch (Exception e) {
				ConnectionFailed(e.Message);
			}
		}

		private void ConnectCallback(IAsyncResult ar)
		{
			try {
				((Socket)ar.AsyncState).EndConnect(ar);
			} catch (Exception e) {
				ConnectionFailed(e.Message);
				return;
			}
			ConnectedHandler handler = Connected;
			if (!disposed && handler != null) {
				handler(this);
			}
		}

		public bool IsConnected()
		{
			return !disposed && client != null && client.Connected;
		}

		/// <summary>
		/// Sends the bytes of frameIndex. With close, the connection ends once the reply is read.
		/// </summary>
		public void Send(byte[] bytes, bool close, int frameIndex)
		{
			this.close = close;
			this.frameIndex = frameIndex;
			try {
				client.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, new AsyncCallback(SendCallback), client);
			} catch (Exception e) {
				TransferFailed(e.Message);
			}
		}

		private void SendCallback(IAsyncResult ar)
		{
			try {
				((Socket)ar.AsyncState).EndSend(ar);
			} catch (Exception e) {
				TransferFailed(e.Message);
			}
		}

		/// <summary>
		/// Reads one reply, up to its FS, then raises MessageReceived with its text and the frame
		/// index of the last Send.
		/// </summary>
		public void Receive()
		{
			StateObject state = new StateObject(client, index);
			state.Close = close;
			ReceiveMore(state);
		}

		private void ReceiveMore(StateObject state)
		{
			try {
				state.Listener.BeginReceive(state.Buffer, 0, state.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
			} catch (Exception e) {
				TransferFailed(e.Message);
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			StateObject state = (StateObject)ar.AsyncState;
			int read;
			try {
				read = state.Listener.EndReceive(ar);
			} catch (Exception e) {
				TransferFailed(e.Message);
				return;
			}
			if (read == 0) {
				TransferFailed("The server closed the connection");
				return;
			}

			state.Append(Encoding.ASCII.GetString(state.Buffer, 0, read));
			int end = state.Text.IndexOf(FileSeparator);
			if (end < 0) {
				ReceiveMore(state);
				return;
			}

			ClientMessageReceivedHandler handler = disposed ? null : MessageReceived;
			if (state.Close) {
				Dispose();
			}
			if (handler != null) {
				handler(this, state.Text.Substring(0, end), frameIndex);
			}
		}

		private void ConnectionFailed(string msg)
		{
			ClientMessageConnectionErrorHandler handler = SocketConnectionFailed;
			if (!disposed && handler != null) {
				handler(msg, index);
			}
		}

		/// <summary>
		/// A send and its receive can both fail; the failure is reported once.
		/// </summary>
		private void TransferFailed(string msg)
		{
			ClientMessageTransferErrorHandler handler = SocketTransferFailed;
			if (!disposed && !failed && handler != null) {
				failed = true;
				handler(msg, index);
			}
		}

		public void Dispose()
		{
			disposed = true;
			if (client != null) {
				try {
					if (client.Connected) {
						client.Shutdown(SocketShutdown.Both);
					}
				} catch (SocketException) {
				}
				client.Close();
			}
		}
	}
}
