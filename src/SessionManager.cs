using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace RecordIt
{
	/// <summary>
	/// Gets an upload server from the load balancer, then sends the finish request for the session
	/// and polls the main API until the hosted video reports "ready".
	/// </summary>
	class SessionManager
	{

		System.Timers.Timer pingTimer = new System.Timers.Timer();
		System.Timers.Timer readyTimer = new System.Timers.Timer();
		Session session;
		public UploadController uploadController;

		//error control session end
		int retries = 5;
		int retryToken;

		int pingRetries = 5;
		int pingRetryToken;

		int pingStatusRetries = 60;
		int pingStatus = 0;
		int pingStatusCheckInterval = 2000;

		public string Ip;

		public SessionManager (Session session)
		{
			this.session = session;

			// This is a blocking call made during construction. Ip and uploadController are set
			// only when the balancer answer carries an "ip". Without one, or on a WebException, they
			// stay unset and AppData.error is raised instead.
			string getLb = "http://" + AppData.recorditUrl + ":4440/api/balancer";
			HttpWebRequest getLbReq = (HttpWebRequest)WebRequest.Create (getLb);
			try {
				HttpWebResponse response = (HttpWebResponse)getLbReq.GetResponse ();

				StreamReader reader = new StreamReader (response.GetResponseStream ());
				string answer = reader.ReadToEnd ();
				reader.Close ();
				Console.WriteLine ("Response: {0}", answer);

				JavaScriptSerializer ser = new JavaScriptSerializer ();
				Dictionary<string, string> res = ser.Deserialize<Dictionary<string, string>>(answer);

				if (res != null && res.ContainsKey ("ip") && res ["ip"] != null) {
					Console.WriteLine ("New ip cool!");
					Ip = res ["ip"];
					uploadController = new UploadController (this, this.Ip); // the upload controller gets initialized
					AppData.uploadController = uploadController;
					// The frame list is tagged with the session id before any frame is pushed.
					uploadController.frameList.sessionId = session.id;
					Console.WriteLine ("> {0}", session.id);
				} else {
					AppData.error = "error_api_unavailable";
				}
			} catch(WebException e) {
				Console.WriteLine ("Ping for final url timeout: {0}", e.Message);
				AppData.error = "error_api_unavailable";
			}
		}

		public void pushFrame (byte[] binaryImageData)
		{
			uploadController.pushFrame (binaryImageData);
		}




		public string finalize ()
		{
			string finalize = "http://" + this.Ip + "/api/" + session.id + "/finish";
			Console.WriteLine ("finalize " + AppData.unsentFrames);
			// AppData.unsentFrames is added to the counted frames: for example, 120 listed frames
			// plus 3 unsent frames sends total_frames=123.
			int total_frames = uploadController.frameList.getTotalFrames () + AppData.unsentFrames;
			string postData = "";
			postData += "total_frames=" + total_frames + "&";
			postData += "fps=" + session.fps +"&";
			postData += "width=" + session.width + "&";
			postData += "height=" + session.height + "&";
			// This value is lowercased to "true"/"false". is_diff below goes through bool.ToString
			// unchanged, as "True"/"False".
			postData += "is_from_retina=" + session.is_from_retina.ToString().ToLower() + "&";
			postData += "app_version=" + session.app_version + "&";
			postData += "is_diff=" + session.is_diff + "&";
			postData += "content_type=" + session.content_type + "&";

			if (AppData.appMode == "placeit") {
				// The launch request's values are form-encoded, so a callback with its own query
				// arrives whole.
				postData += "callback=" + HttpUtility.UrlEncode (AppData.callbackUrl) + "&";
				postData += "encode=" + HttpUtility.UrlEncode (AppData.encode) + "&";
				postData += "quality=" + HttpUtility.UrlEncode (AppData.quality) + "&";
			}

			// app_id goes last so that the body has no trailing '&'.
			postData += "app_id=" + session.app_id;


			var data = Encoding.ASCII.GetBytes (postData);
			Console.WriteLine ("Req: {0}", postData);

			// Reset once it is in the body, so a later finalize does not add the same unsent
			// frames again.
			AppData.unsentFrames = 0;

			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create (finalize);
				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";
				request.ContentLength = data.Length;
				request.Timeout = 30000;
				using (var stream = new StreamWriter (request.GetRequestStream ())) {
					stream.Write (postData, 0, data.Length);
					stream.Flush();
					stream.Close();

					HttpWebResponse response = (HttpWebResponse)request.GetResponse ();
					using (var reader = new StreamReader (response.GetResponseStream ())) {
						string res = reader.ReadToEnd ();
						Console.WriteLine ("Res: {0}", res);

						// This runs only after the server accepted the finish request.
						// checkForUploadCompletion also starts the ping sequence.
						uploadController.checkForUploadCompletion ();

						AppData.session = res;
						return res;
					}
				}
			} catch(WebException e) {
				// Any WebException on the upload server falls back to asking the main API host for
				// the session.
				return checkForStatus (); // request to check if all frames were finished.
			}
		}

		/// <summary>
		/// retryToken is not reset here, so the limit of 5 counts failures over the whole life of
		/// this manager. The fifth failure closes the sockets and returns "error".
		/// </summary>
		public string checkForStatus ()
		{
			Console.WriteLine ("checkForStatus");
			string status = "http://" + AppData.recorditUrl + "/api/" + session.id;
			try {
				HttpWebRequest statusReq = (HttpWebRequest)WebRequest.Create (status);
				statusReq.Timeout = 30000;
				HttpWebResponse response = (HttpWebResponse)statusReq.GetResponse ();

				StreamReader reader = new StreamReader (response.GetResponseStream ());
				string answer = reader.ReadToEnd ();
				reader.Close ();
				Console.WriteLine ("Res: {0}", answer);

				uploadController.checkForUploadCompletion ();
				AppData.session = answer;
				return answer;
			} catch (WebException e) {
				Console.WriteLine ("ex {0} {1}", e.ToString (), retryToken);
				retryToken++;
				if (retries == retryToken) {
					AppData.error = "error_api_unavailable";
					uploadController.terminateSession ();
					Console.WriteLine ("Finalize Fail Session terminated!");
					return "error";
				}

				Console.WriteLine ("Finalize retry");

				// Retries at once with no delay. This level returns "retry" whatever the nested
				// call returns.
				checkForStatus ();
				return "retry";
			}
		}


		/// <summary>
		/// Guards against subscribing pingFinalUrl more than once. checkForUploadCompletion calls
		/// startPingSequence on every call.
		/// </summary>
		private bool notPingingYet = true;
		public void startPingSequence() {
			if (notPingingYet) {
				notPingingYet = false;
				pingTimer.Interval = 5000;
				pingTimer.Elapsed += new System.Timers.ElapsedEventHandler (this.pingFinalUrl);
				pingTimer.Start ();
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread every 5 s. A "ready" status hands over to readyTimer. The
		/// check runs before the increment, so the 62nd non-ready answer (about 310 s) raises the
		/// error. The 7th failed request does the same.
		/// </summary>
		public void pingFinalUrl(object source, System.Timers.ElapsedEventArgs e) {
			Console.WriteLine ("Ping...");
			string ping = "http://" + AppData.recorditUrl + "/api/" + session.id;

			try {
				HttpWebRequest pingReq = (HttpWebRequest)WebRequest.Create (ping);
				HttpWebResponse pingRes = (HttpWebResponse)pingReq.GetResponse ();

				StreamReader reader = new StreamReader (pingRes.GetResponseStream ());
				string answer = reader.ReadToEnd ();
				reader.Close ();
				Console.WriteLine ("Res: {0}", answer);

				JavaScriptSerializer ser = new JavaScriptSerializer ();
				Dictionary<string, string> res = ser.Deserialize<Dictionary<string, string>>(answer);

				if (res != null && res["status"] != null && res["status"] == "ready") {
					Console.WriteLine ("Status Ready!!!");
					this.pingTimer.Stop ();

					// readyTimer delays the "OK" signal by pingStatusCheckInterval (2 s).
					readyTimer.Interval = pingStatusCheckInterval;
					readyTimer.Elapsed += new System.Timers.ElapsedEventHandler (this.WaitToSend);
					readyTimer.Start ();
				} else {
					if (pingStatus > pingStatusRetries) {
						Console.WriteLine ("Video wasn't ready for a long time");
						AppData.error = "error_api_unavailable";
						readyTimer.Stop ();
						pingTimer.Stop ();
					}
					pingStatus++;
				}
			} catch(WebException ex) {

				if (pingRetryToken > pingRetries) {
					Console.WriteLine ("Ping for final url timeout: {0}", ex.Message);
					AppData.error = "error_api_unavailable";
					readyTimer.Stop ();
					pingTimer.Stop ();
				}

				pingRetryToken++;
			}
		}


		/// <summary>
		/// Stops readyTimer first so that the signal is set only once.
		/// </summary>
		private void WaitToSend(Object sender, EventArgs e) {
			readyTimer.Stop ();
			AppData.response = "OK";
		}
	}
}
