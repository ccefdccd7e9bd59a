/*
 * Builds the tray icon's context menu and handles its items. Record opens a CaptureForm when the
 * app is idle, Recent Screencasts lists past uploads, Preferences opens a PreferencesForm and Quit
 * exits. Past uploads come from the saved recordings setting: one string of entries separated by
 * '|', each entry a date, a '%' and a link. Create_Recordings and Add parse that shape into
 * submenu items whose Name holds the link that Recording_Click opens. Opening the menu is
 * cancelled on right click while a capture is in progress.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RecordIt.Properties;

namespace RecordIt {
	class Menu {
		public ContextMenuStrip menu;
		public ToolStripMenuItem item;
		public ToolStripMenuItem recordingsItem;
		public ToolStripMenuItem recordItem;
		public ToolStripMenuItem prefItem;
		public ToolStripMenuItem subitem;
		public ToolStripSeparator sep;
		private CaptureForm capture;
		private CancelEventArgs args = new CancelEventArgs();

		/// <summary>
		/// Builds every item from scratch; UIController calls Create on a new Menu after each
		/// successful upload, so the new recording appears.
		/// </summary>
		public ContextMenuStrip Create() {
			menu = new ContextMenuStrip();
			menu.Closed += new ToolStripDropDownClosedEventHandler(Menu_Closing);
			menu.Opening += new CancelEventHandler(Menu_Opening);

			recordItem = new ToolStripMenuItem();
			recordItem.Text = "Record";
			recordItem.Click += new EventHandler(Record_Click);
			menu.Items.Add(recordItem);

			sep = new ToolStripSeparator();
			menu.Items.Add(sep);

			recordingsItem = new ToolStripMenuItem();
			recordingsItem.Text = "Recent Screencasts";
			menu.Items.Add(recordingsItem);
			// The submenu is filled only when recordings exist; with none saved it stays empty.
			String recordings = Settings.Default.recordings;
			if (!String.IsNullOrEmpty(recordings)) {
				Create_Recordings(recordingsItem);
			}

			prefItem                         = new ToolStripMenuItem();
			prefItem.Text                    = "Preferences";
			prefItem.Click                   += new EventHandler(Preferences_Click);
			menu.Items.Add(prefItem);

			item = new ToolStripMenuItem();
			item.Text = "Quit";
			item.Click += new EventHandler(Exit_Click);
			menu.Items.Add(item);
			return menu;
		}

		/// <summary>
		/// Restores the Record label when idle, because processing replaces it with Processing...
		/// and then with progress percentages.
		/// </summary>
		private void Menu_Opening(object sender, CancelEventArgs e) {
			if (AppData.appState == "idle" && AppData.appState != "processing") {
				recordItem.Text    = "Record";
			}
			if (AppData.appState == "selecting" || AppData.appState == "ready" || AppData.appState == "recording") {
				if (AppData.e_Button == MouseButtons.Right) {
					e.Cancel      = true;
				}
			}
		}

		public void Menu_Closing(object sender, EventArgs e) {
		}

		public void Create_Recordings(ToolStripMenuItem recordingsItem) {
			// Example: with saved entries A|B, the trimmed array is reversed to B, A, so the most
			// recently appended entry is listed first.
			String[] storedRecordings       = Settings.Default.recordings.Split(new char[] { '|' });
			String[] orderedRecordings      = storedRecordings.Select(s => s.Trim()).ToArray();
			Array.Reverse(orderedRecordings);

			foreach (String recording in orderedRecordings) {
				// The date is everything before the first '%', and the link is group 1, everything
				// after it; DateTime.Parse throws if the date part is not a date, which stops the
				// build.
				Match matchDate               = Regex.Match(recording, @"^.*?(?=%)");
				Match matchLink               = Regex.Match(recording, @"%(.+)$");

				String recordingDate          = matchDate.Groups[0].ToString();
				DateTime newDate              = DateTime.Parse(recordingDate);
				String recordingLink          = matchLink.Groups[1].ToString();

				String newDateModified        = newDate.ToString("MMMM dd, yyyy h:mm tt");

				subitem								= new ToolStripMenuItem();
				subitem.AutoSize					= true;
				// Name carries the bare link, so Recording_Click can build the page address
				// without parsing the label text.
				subitem.Name						= recordingLink;
				subitem.Click						+= new EventHandler(Recording_Click);
				subitem.Text						= newDateModified + " (" + recordingLink + ")";
				recordingsItem.DropDownItems.Add(subitem);
			}
		}

		/// <summary>
		/// Parses a single entry the same way as Create_Recordings, but appends it at the bottom,
		/// and needs Create to have run so that recordingsItem exists.
		/// </summary>
		public void Add(String newRecording) {
			Match matchDate               = Regex.Match(newRecording, @"^.*?(?=%)");
			Match matchLink               = Regex.Match(newRecording, @"%(.+)$");

			String recordingDate          = matchDate.Groups[0].ToString();
			DateTime newDate              = DateTime.Parse(recordingDate);
			String recordingLink          = matchLink.Groups[1].ToString();

			String newDateModified        = newDate.ToString("MMMM dd, yyyy h:mm tt");

			subitem                               = new ToolStripMenuItem();
			subitem.AutoSize                      = true;
			subitem.Name                          = recordingLink;
			subitem.Click                         += new EventHandler(Recording_Click);
			subitem.Text                          = newDateModified + " (" + recordingLink + ")";
			recordingsItem.DropDownItems.Add(subitem);
		}

		private void Recording_Click(object sender, EventArgs e) {
			ToolStripMenuItem clickedItem = (ToolStripMenuItem)sender;
			// The address is built from recorditUrl and the link stored in the item's Name.
			Process.Start("http://" + AppData.recorditUrl + "/" + clickedItem.Name);

			AppData.isMenuOpen = false;
		}

		/// <summary>
		/// Same idle-only start as a left click in UIController.Mouse_Down, but also keeps the form
		/// in the capture field for Current_Capture.
		/// </summary>
		private void Record_Click(object sender, EventArgs e) {
			if (AppData.appState == "idle") {
				//Navigate stage to: selecting
				AppData.appState = "selecting";
				capture = new CaptureForm();
				AppData.capture = capture;
				capture.Show();
				capture.Activate();
				capture.set_Icon(AppData.ni);
			}

			// The Recording, Record and Preferences handlers each clear isMenuOpen; Quit exits
			// instead.
			AppData.isMenuOpen = false;
		}

		public CaptureForm Current_Capture() {
			return capture;
		}

		private void Preferences_Click(object sender, EventArgs e) {
			AppData.preferences = new PreferencesForm();
			AppData.preferences.Activate();
			AppData.preferences.Show();

			AppData.isMenuOpen = false;
		}

		private void Exit_Click(object sender, EventArgs e) {
			Application.Exit();
		}
	}
}
