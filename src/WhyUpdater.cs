using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;

namespace RecordIt {
	/// <summary>
	/// Asks the service for the newest version of the program.
	/// </summary>
	static class WhyUpdater {
		/// <summary>
		/// The version the service named, or null when it gave none.
		/// </summary>
		static string newestVersion;

		public static void setupUpdates() {
			newestVersion = null;
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + AppData.recorditUrl + "/api/version");
				request.Timeout = 5000;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
					JavaScriptSerializer ser = new JavaScriptSerializer();
					Dictionary<string, string> answer = ser.Deserialize<Dictionary<string, string>>(reader.ReadToEnd());
					answer.TryGetValue("version", out newestVersion);
				}
			} catch (Exception e) {
				// With no usable answer the program starts as it is.
				Console.WriteLine("Update check failed: {0}", e.Message);
			}
		}

		/// <summary>
		/// True when the service named a version newer than the running assembly's.
		/// </summary>
		public static bool isThereAnUpdate() {
			Version newest;
			if (!Version.TryParse(newestVersion, out newest)) {
				return false;
			}
			return newest > Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
