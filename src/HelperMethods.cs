using System;

namespace RecordIt {
	static class HelperMethods {
		/// <summary>
		/// The operating system's name and version, for crash reports.
		/// </summary>
		public static string GetWindowsVersion() {
			return Environment.OSVersion.VersionString;
		}
	}
}
