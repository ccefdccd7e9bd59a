/*
 * Drives the tray icon through a recording. A left click opens a CaptureForm when idle, starts
 * recording when the state is ready, and finishes when recording and canFinalize is set. Record
 * builds a Session and a SessionManager and starts a 100 ms timer. Other code reports back through
 * AppData.response and AppData.error, which Response_Monitor reads on the UI thread to start
 * capture or to show success or failure. Success saves the recording in settings, rebuilds the
 * menu and copies the link; both outcomes start a 4 second timer that returns the state to idle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Zhwang.SuperNotifyIcon;
using RecordIt.Properties;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web;
using System.IO;
using System.Net;

namespace RecordIt {
	class UIController : IDisposable {
		SuperNotifyIcon ni = new SuperNotifyIcon();
		System.Windows.Forms.Timer iconTimer = new System.Windows.Forms.Timer();
		System.Windows.Forms.Timer spinnerTimer = new System.Windows.Forms.Timer();
		System.Windows.Forms.Timer responseTimer = new System.Windows.Forms.Timer();
		System.Windows.Forms.Timer resetTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Read from the capture form in Record and held until socketserver_available arrives, when
		/// capture starts with them.
		/// </summary>
		private int[] coordinates;
		private int[] dimensions;
		ResourceManager rm = new ResourceManager("RecordIt.Properties.Resources", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Ticks every second for as long as the app runs, so a placeit request arriving later
		/// still gets its start notice.
		/// </summary>
		System.Windows.Forms.Timer placeitTimer = new System.Windows.Forms.Timer();

		SessionManager sessionManager;
		Session session;
		CaptureController captureController;

		public UIController() {
			AppData.ni = ni;

			// Resolves the host once and keeps the first address; Dns.GetHostAddresses throws if
			// resolution fails, and here that happens before the tray icon is shown.
			if (AppData.recorditIp == null) { 
				IPAddress[] recorditIpAddresses = Dns.GetHostAddresses(AppData.recorditUrl);
				AppData.recorditIp			= recorditIpAddresses[0].ToString();
			}
			Console.WriteLine("ip: {0}", AppData.recorditIp);
		}

		public void Display() {
			ni.NotifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(Mouse_Down);

			ni.Icon = Resources.Recordit_Idle;
			ni.NotifyIcon.Visible = true;

			Menu menu = new Menu();
			AppData.menu = menu;
			ni.NotifyIcon.ContextMenuStrip = menu.Create();
			AppData.utils = new Utils();
			AppData.utils.setIconLocation();
		}

		public void Init() {
			AppData.notifications = new NotificationsForm();
			AppData.notifications.Activate();
			AppData.notifications.Show();

			// The start tip shows only while the setting is true, and the setting is saved as
			// false at once, so it appears on a single run.
			if (Settings.Default.startTooltip == true) {
				AppData.notifications.Display_Notification("start", 4000, false, false);
				Settings.Default.startTooltip = false;
				Settings.Default.Save();
			}

			AppData.buttons           = new ButtonsForm();

			Assembly assembly         = Assembly.GetExecutingAssembly();
			FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
			AppData.appVersion  = fileVersion.ProductVersion;

			placeitTimer.Interval = 1000;
			placeitTimer.Tick += new EventHandler(placeit);
			placeitTimer.Start();
		}

		public void Dispose() {
			ni.Dispose();
		}

		private void placeit(object sender, EventArgs e) {
			// placeitShown is reset in Recording_Success, so the notice can show again for the
			// next placeit request.
			if (AppData.appMode == "placeit" && AppData.placeitShown == false) {
				AppData.placeitShown = true;
				AppData.notifications.Display_Notification("customstart", 0, true, true);
			}
		}

		private void Mouse_Up(object sender, CancelEventArgs e) {
			if (AppData.isMouseDown) {
				e.Cancel = true;
				AppData.isMouseDown = false;
			}
		}

		/// <summary>
		/// Stores the button before anything else because Menu_Opening reads it. On a left click,
		/// idle goes to selecting, ready goes to Record, and recording with canFinalize goes to
		/// Finish. The idle branch sets selecting, so the ready check that follows cannot match on
		/// the same click.
		/// </summary>
		public void Mouse_Down(object sender, MouseEventArgs e) {
			AppData.e_Button = e.Button;
			AppData.e_Events = e;
			if (AppData.appState != "processing") {
				AppData.notifications.hideSuccess();
			}
			if (e.Button == MouseButtons.Left) {
				if (AppData.appState == "idle" && AppData.notifications.Opacity > 0) {
					AppData.notifications.Hide_Notification();
				}
				if (AppData.appState == "idle") {
					//Navigate stage to: selecting
					AppData.appState = "selecting";
					AppData.capture = new CaptureForm();
					AppData.capture.Show();
					AppData.capture.Activate();
					AppData.capture.set_Icon(AppData.ni);
				}
				if (AppData.appState == "ready") {
					//Navigate stage to: recording
					Record();
				} else if (AppData.appState == "recording" && AppData.canFinalize == true) {
					//Navigate stage to: processing
					Finish();
				}
			} else {
				// Any click other than a left one closes an open context menu.
				ni.NotifyIcon.ContextMenuStrip.Close();
			}
			AppData.isMouseDown = true;
		}

		/// <summary>
		/// Reads coordinates and dimensions from the capture form after its timer is stopped;
		/// dimensions[0] and dimensions[1] become the session width and height.
		/// </summary>
		private void Record() {
			AppData.buttons.Hide();
			AppData.capture.set_Transparency();
			AppData.capture.stopTimer();
			AppData.appState    = "recording";
			ni.Icon = Resources.stop_01;
			AppData.utils.startIconAnimation("stop", 18);

			coordinates                     = AppData.capture.getCoordinates();  
			dimensions                      = AppData.capture.getDimensions();

			session                         = new Session();
			// Placeit sessions use 12 fps, matching the frame header; other sessions use the saved
			// preference.
			if (AppData.appMode == "placeit") {
				session.fps                     = 12;
			} else {
				session.fps                     = Settings.Default.fps;
			}
			session.width                   = dimensions[0];
			session.height                  = dimensions[1];
			session.is_from_retina          = false;
			session.is_diff                 = true;
			session.content_type            = "image/png";
			session.app_version					= AppData.appVersion;

			// response briefly holds the session id; it is neither OK nor socketserver_available,
			// so Response_Monitor ignores it until other code replaces it.
			AppData.response                = session.id;
			AppData.sessionId               = session.id;
			sessionManager                  = new SessionManager(session);

			captureController               = new CaptureController();

			// Checks the shared response and error flags every 100 ms on the UI thread. The handler
			// is taken off first, so a later recording in this run does not add it twice.
			responseTimer.Interval          = 100;
			responseTimer.Tick              -= Response_Monitor;
			responseTimer.Tick              += Response_Monitor;
			responseTimer.Start();
		}

		/// <summary>
		/// Switches to processing: hides the capture UI, stops capture and finalizes the session.
		/// The Record item then shows Processing... until Recording_Status writes percentages or an
		/// outcome restores it.
		/// </summary>
		private void Finish() {
			AppData.utils.iconVisible();
			AppData.notifications.Display_Notification("processing", 0, true, false);

			AppData.appState    = "processing";

			// screencast processing spinner
			AppData.utils.stopIconAnimation();

			AppData.selection.Hide();
			AppData.capture.trash_Capture();
			AppData.buttons.Hide();
			captureController.stop();
			sessionManager.finalize();

			// local processing spinner
			ni.Icon = Resources.spinner_01;
			AppData.menu.recordItem.Text = "Processing...";
			AppData.menu.recordItem.ForeColor = Color.Gray;
			AppData.utils.startIconAnimation("spinner", 12);
		}


		/// <summary>
		/// Runs until OK or a listed error stops the timer; socketserver_available does not stop
		/// it, so polling goes on through the recording.
		/// </summary>
		private void Response_Monitor(object sender, EventArgs e) {
			if (!String.IsNullOrEmpty(AppData.response) && AppData.response == "OK") {
				AppData.response = "";
				responseTimer.Stop();
				Recording_Success();
			}
			if (!String.IsNullOrEmpty(AppData.response) && AppData.response == "socketserver_available") {
				AppData.response = "";
				captureController.start(dimensions, coordinates, sessionManager);
			}

			// Repeats on every tick while both conditions hold, so the stop button comes back if
			// something hides it.
			if (AppData.canFinalize == true && AppData.appState == "recording") {
				AppData.buttons.Show();
				AppData.buttons.showStop();
			}

			if (!String.IsNullOrEmpty(AppData.error)) {
				// Any other non-empty error is left in place and checked again on each tick.
				if (AppData.error == "error_retry_limit" || AppData.error == "error_api_unavailable" || AppData.error == "error_socketserver_unavailable") {
					AppData.error = "";
					responseTimer.Stop();
					Recording_Fail();
				}
			}
		}

		private void To_Success(object sender, EventArgs e) {
			responseTimer.Stop();
			Recording_Success();
		}

		/// <summary>
		/// Stops its own timer, so it runs once per outcome, and sets idle so that the next left
		/// click can start a new selection.
		/// </summary>
		private void Reset(object sender, EventArgs e) {
			resetTimer.Stop();
			AppData.appState = "idle";
			ni.Icon = Resources.Recordit_Idle;
		}

		public void Connection_Success() {
		}

		public void Connection_Fail(string errorMessage) {
		}

		/// <summary>
		/// Example: a progress of 45 makes the Record item read 45%.
		/// </summary>
		public void Recording_Status(int progress) {
			AppData.menu.recordItem.Text = progress.ToString() + "%";
		}

		public void Recording_Success() {
			AppData.placeitShown = false;
			AppData.notifications.Hide_Processing();
			AppData.selection.Hide();
			AppData.utils.stopIconAnimation();

			AppData.response    = "";
			AppData.appState    = "success";


			ni.Icon                           = Resources.Recordit_Success;
			AppData.menu.recordItem.Text      = "Record";
			AppData.menu.recordItem.ForeColor = Color.Black;

			String v_recordings               = Settings.Default.recordings;
			String v_shortlink, v_date, v_datemodified;

			// Object to use for encoding/decoding of the calls to the API
			JavaScriptSerializer serializer   = new JavaScriptSerializer();

			// Session Response Object
			Dictionary<string, string> obj_session;
			// Deserialization throws if AppData.session is not a JSON object of string values.
			obj_session                       = serializer.Deserialize<Dictionary<string, string>>(AppData.session);

			// Takes the second and ninth values in the order the dictionary yields them as the
			// short link and the date; keys are not checked, so the field order in AppData.session
			// decides what is saved.
			v_shortlink                       = obj_session.Values.ElementAt(1);
			v_date                            = obj_session.Values.ElementAt(8);
			v_datemodified                    = DateTime.Parse(v_date).ToString("MMMM dd, yyyy h:mm tt");

			if (String.IsNullOrEmpty(v_recordings)) {
				// Saved in the date%link form, joined with '|', which Menu.Create_Recordings
				// parses.
				Settings.Default.recordings       = v_date + "%" + v_shortlink;
			} else {
				Settings.Default.recordings       = v_recordings + "|" + v_date + "%" + v_shortlink;
			}

			Settings.Default.Save();

			// A new Menu is built so its Recent Screencasts list includes the entry just saved.
			Menu menu                         = new Menu();
			ni.NotifyIcon.ContextMenuStrip    = menu.Create();


			if (AppData.appMode == "placeit") {
				// Both modes copy the same page link; placeit then sets url to actionUrl instead.
				Clipboard.SetText("http://" + AppData.recorditUrl + "/" + session.id);
				AppData.url = AppData.actionUrl;

				AppData.notifications.Display_Notification("customend", 0, true, true);

				// delete session folder
				try {
					string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					// The folder name comes from the sessionId set in Record; a failed delete is
					// only logged.
					Directory.Delete(appDataDir + "\\recordit\\" + AppData.sessionId, true);
				} catch {
					Console.WriteLine("+ CANT DELETE FOLDER");
				}
			} else {
				Clipboard.SetText("http://" + AppData.recorditUrl + "/" + session.id);
				AppData.url = "http://" + AppData.recorditUrl + "/" + session.id;
				AppData.notifications.Display_Notification("success", 0, true, false);
			}

			// appMode is cleared after success, so later recordings use the normal mode until a
			// new request sets it.
			AppData.appMode     = "";
			AppData.highlight   = 0;

			// Removing the handler before adding it keeps a single Reset subscription, however
			// many outcomes occur.
			resetTimer.Interval = 4000;
			resetTimer.Tick     -= Reset;
			resetTimer.Tick     += Reset;
			resetTimer.Start();
		}

		/// <summary>
		/// Stops the capture controller, hides the capture UI, shows an error notice for 4000 ms,
		/// and returns to idle through the reset timer.
		/// </summary>
		public void Recording_Fail() {
			AppData.utils.stopIconAnimation();
			AppData.notifications.Hide_Processing();
			captureController.stop();
			AppData.selection.Hide();
			AppData.capture.trash_Capture();
			AppData.response    = "";
			AppData.buttons.Hide();

			// appState and ui changes
			AppData.appState                  = "error";
			ni.Icon                           = Resources.Recordit_Error;
			AppData.menu.recordItem.Text      = "Record";
			AppData.menu.recordItem.ForeColor = Color.Black;

			AppData.notifications.Display_Notification("error", 4000, true, false);

			if (AppData.appMode == "placeit") {
				// delete session folder
				try {
					string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					Directory.Delete(appDataDir + "\\recordit\\" + AppData.sessionId, true);
				} catch {
					Console.WriteLine("+ CANT DELETE FOLDER");
				}
			}

			// Unlike success, failure keeps appMode as placeit, and placeitShown is not reset
			// here, so the placeit start notice does not show again.
			if (AppData.appMode != "placeit") {
				AppData.appMode = "";
			}
			AppData.highlight = 0;

			resetTimer.Interval = 4000;
			resetTimer.Tick -= Reset;
			resetTimer.Tick += Reset;
			resetTimer.Start();
		}
	}
}
