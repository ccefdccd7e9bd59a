/*
 * Holds the program's shared state as static fields, so forms and controllers read and write the
 * same values without passing references. The tray controller stores the notify icon here and
 * compares appState against idle, selecting, ready, recording, processing, success and error. The
 * response and error fields act as string flags: other code sets them and the controller's timer
 * reads and clears them. Recording settings such as appMode, callbackUrl, encode, quality and
 * sessionId are read later when frames and sessions are built.
 */
using System.Windows.Forms;
using Zhwang.SuperNotifyIcon;

namespace RecordIt {
	class AppData {
		public static CaptureForm capture;
		public static SelectionForm selection;
		public static CrosshairForm crosshair;
		public static SuperNotifyIcon ni;
		public static PictureBox spinnerNotification;
		
		public static int iconX;
		public static int iconY;

		public static int trayX;
		public static int trayY;
		public static int trayWidth;
		public static int trayHeight;

		public static NotificationsForm notifications;
		public static ButtonsForm buttons;
		public static PreferencesForm preferences;

		public static string appVersion;
		public static string session;
		public static string sessionId;

		public static UIController UIController;
		public static UploadController uploadController;

		public static Menu menu;

		/// <summary>
		/// Polled every 100 ms by Response_Monitor; the values OK and socketserver_available each
		/// trigger an action and are then cleared to empty, so each acts once.
		/// </summary>
		public static string response;
		/// <summary>
		/// Only error_retry_limit, error_api_unavailable and error_socketserver_unavailable end a
		/// recording; any other value stays set.
		/// </summary>
		public static string error;

		public static Utils utils;

		/// <summary>
		/// Set on every tray mouse-down; Menu_Opening reads it to cancel the menu on right click
		/// while selecting, ready or recording.
		/// </summary>
		public static MouseButtons e_Button;
		public static MouseEventArgs e_Events;

		public static string url;

		public static Taskbar taskbar;

		public static ushort recorditSocketPort = 57487;

		public static int uriParamsFps;
		public static float uriParamsWidth;
		public static float uriParamsHeight;

		/// <summary>
		/// The value placeit switches frames to 12 fps with callback, encode and quality in their
		/// header, and makes success and failure delete the session folder.
		/// </summary>
		public static string appMode;
		public static string actionUrl;
		public static string callbackUrl;
		public static string encode;
		public static string quality;
		public static int unsentFrames;

		public static string recorditIp;

		/// <summary>
		/// Starts as idle; a capture form opens only from idle, and the reset timer returns here
		/// four seconds after success or error.
		/// </summary>
		public static string appState = "idle";
		public static bool isMenuOpen = false;
		public static bool isMouseDown = false;
		public static bool isFromMouse = false;
		public static bool canFinalize = false;
		public static string msgStart = "";
		public static string msgEnd = "";
		public static string titleStart = "";
		public static string titleEnd = "";
		public static int highlight = 0;
		public static bool placeitShown = false;

		public static string browser = "";

		public static float ratio = 0f;

		public static int selectionWidth = 0;
		public static int selectionHeight = 0;
		public static int selectionX = 0;
		public static int selectionY = 0;

		public static string recorditRequestString = "";

		public static string recorditUrl = "screencasts.example";
		public static string recorditIdentityUrl = "http://screencasts.example/api/ip/validate";
		public static string recorditCancelUrl = "http://screencasts.example/api/ip/cancel";
	}
}
