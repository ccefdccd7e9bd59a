using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace RecordIt {
	/// <summary>
	/// Launch requests: a URI whose query holds the request's name=value pairs. A valid one puts
	/// the program in launch mode. A second start of the program hands its request to the running
	/// one over a loopback socket.
	/// </summary>
	static class UriProtocolHandler {
		/// <summary>
		/// The port the running program listens on for other starts; not the upload port.
		/// </summary>
		public const int instancePort = 57488;

		/// <summary>
		/// width and height must be positive numbers; the other fields are optional. A valid
		/// request sets every field and returns true; an invalid one changes nothing, is logged and
		/// returns false. Several arguments arrive joined by '|'.
		/// </summary>
		public static bool ValidateRequestString(string data) {
			int queryStart = data.IndexOf('?');
			string query = (queryStart >= 0 ? data.Substring(queryStart + 1) : data).Replace('|', '&');
			NameValueCollection fields = HttpUtility.ParseQueryString(query);

			float width, height;
			if (!float.TryParse(fields["width"], NumberStyles.Float, CultureInfo.InvariantCulture, out width) ||
					!float.TryParse(fields["height"], NumberStyles.Float, CultureInfo.InvariantCulture, out height) ||
					!(width > 0) || !(height > 0)) {
				Console.WriteLine("Invalid launch request, width and height must be positive numbers: {0}", data);
				return false;
			}

			int fps, highlight;
			int.TryParse(fields["fps"], out fps);
			int.TryParse(fields["highlight"], out highlight);

			AppData.recorditRequestString = data;
			AppData.appMode = "placeit";
			AppData.uriParamsWidth = width;
			AppData.uriParamsHeight = height;
			AppData.uriParamsFps = fps;
			AppData.actionUrl = fields["action"] ?? "";
			AppData.callbackUrl = fields["callback"] ?? "";
			AppData.encode = fields["encode"] ?? "";
			AppData.quality = fields["quality"] ?? "";
			AppData.highlight = highlight;
			AppData.titleStart = fields["titleStart"] ?? "";
			AppData.msgStart = fields["msgStart"] ?? "";
			AppData.titleEnd = fields["titleEnd"] ?? "";
			AppData.msgEnd = fields["msgEnd"] ?? "";
			AppData.browser = fields["browser"] ?? "";
			return true;
		}

		/// <summary>
		/// Hands each request another start sends to ValidateRequestString, on a background
		/// thread. When the port is taken, that is logged and the program goes on without it.
		/// </summary>
		public static void ListenToOtherRecorditInstances() {
			TcpListener listener = new TcpListener(IPAddress.Loopback, instancePort);
			try {
				listener.Start();
			} catch (SocketException e) {
				Console.WriteLine("Cannot listen for other instances on port {0}: {1}", instancePort, e.Message);
				return;
			}

			Thread listening = new Thread(() => {
				while (true) {
					TcpClient other = listener.AcceptTcpClient();
					try {
						using (StreamReader reader = new StreamReader(other.GetStream(), Encoding.UTF8)) {
							ValidateRequestString(reader.ReadToEnd());
						}
					} catch (IOException e) {
						Console.WriteLine("Request from another instance lost: {0}", e.Message);
					} finally {
						other.Close();
					}
				}
			});
			listening.IsBackground = true;
			listening.Name = "threadInstances";
			listening.Start();
		}

		public static void SendDataToRunningRecorditInstance(string data) {
			try {
				using (TcpClient running = new TcpClient()) {
					running.Connect(IPAddress.Loopback, instancePort);
					byte[] bytes = Encoding.UTF8.GetBytes(data);
					running.GetStream().Write(bytes, 0, bytes.Length);
				}
			} catch (SocketException e) {
				Console.WriteLine("No running instance took the request: {0}", e.Message);
			}
		}
	}
}
