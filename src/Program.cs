using System;
using System.Windows.Forms;
using RecordIt.Properties;
using System.Threading;

namespace RecordIt {
	static class Program {
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainOnUnhandledException);

			bool createdNew;
			// The out flag is true when this process created the mutex. A false value therefore
			// means another instance owns it.
			var mutex = new Mutex(true, "RecordIt", out createdNew);

			if (!createdNew) {
				if (args.Length > 0) {
					// Arguments are joined with '|' and handed to the running instance, then this
					// process exits.
					var data = String.Join("|", args);

					UriProtocolHandler.SendDataToRunningRecorditInstance(data);
				}

				// Exit, another instance is already running.
				return;
			}

			if (args.Length > 0) {
				var data = String.Join("|", args);

				UriProtocolHandler.ValidateRequestString(data);
			}

			UriProtocolHandler.ListenToOtherRecorditInstances();

			// The app exits without showing the tray icon when an update is available.
			WhyUpdater.setupUpdates();
			if (WhyUpdater.isThereAnUpdate ()) {
				Environment.Exit(0);
			}

			using (var ctx = new UIController()) {
				ctx.Display();
				ctx.Init();
				AppData.UIController = ctx;
				Application.Run();
			}

			// Keeps the mutex reachable until the message loop ends, so it is not collected and
			// released while the app runs.
			GC.KeepAlive(mutex);
		}

		// Catches if user unmanaged exception are caught
		private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs) {
			ReportCrash((Exception)unhandledExceptionEventArgs.ExceptionObject);
			Environment.Exit(0);			// Exit Application
		}

		// CAtches if user Threaded Application Exception are Caught
		private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e) {
			ReportCrash(e.Exception);
		}

		private static void ReportCrash(Exception exception) {
			// Pass to Crash Report Window
			new CrashReport(exception);
		}
	}
}
