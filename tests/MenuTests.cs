using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RecordIt.Properties;
using Xunit;

namespace RecordIt.Tests
{
	public class MenuTests
	{
		[Fact]
		public void RecentScreencastsListsTheStoredRecordingsNewestFirst()
		{
			// Entries are joined by '|', each a time and a name split by '%'.
			Settings.Default.recordings = "2026-01-02T10:00:00Z%first|2026-03-04T11:30:00Z%second";

			Menu menu = new Menu();
			menu.Create();

			ToolStripItem[] recent = menu.recordingsItem.DropDownItems.Cast<ToolStripItem>().ToArray();
			Assert.Equal(new[] { "second", "first" }, recent.Select(item => item.Name));
			// The item shows the time in local time as MMMM dd, yyyy h:mm tt, followed by the name
			// in brackets.
			Assert.Equal(DateTime.Parse("2026-03-04T11:30:00Z").ToString("MMMM dd, yyyy h:mm tt") + " (second)", recent[0].Text);
			Settings.Default.recordings = "";
		}

		[Fact]
		public void SavedPreferencesAreWhatTheNextRecordingReads()
		{
			Settings.Default.fps = 4;
			Settings.Default.gestures = true;
			Settings.Default.gesturesColor = "255, 255, 255";
			// Saved first so the form opens on known values.
			Settings.Default.Save();

			PreferencesForm preferences = new PreferencesForm();
			preferences.Show();
			Assert.Equal(4, preferences.fps.Value);
			Assert.True(preferences.gestures.Checked);
			preferences.fps.Value = 9;
			preferences.gestures.Checked = false;
			preferences.gesturesColor.Text = "1, 2, 3";
			preferences.save.PerformClick();

			// Reload reads the stored settings, showing that the save button wrote them.
			Settings.Default.Reload();
			Assert.False(Settings.Default.gestures);
			Assert.Equal("1, 2, 3", Settings.Default.gesturesColor);

			// The next recording runs at 9 fps and, with the highlight off, draws the cursor.
			UIController ui = TestSupport.ShowTray();
			Form area = TestSupport.ShowBlueArea(new Rectangle(700, 500, 200, 150));
			Cursor.Position = new Point(740, 540);
			AppData.appMode = "";
			AppData.appState = "recording";
			AppData.canFinalize = false;
			Session session = new Session();
			SessionManager sessionManager = TestSupport.StartSession(session);
			CaptureController capture = new CaptureController();
			Assert.Equal(9, capture.fps);
			// The region is 100 x 80 at 720, 520, so the cursor at 740, 540 falls at 20, 20 in the
			// frame, and pixel 90, 70 is screen 810, 590, inside the blue area.
			capture.start(new[] { 100, 80 }, new[] { 720, 520 }, sessionManager);
			Assert.True(TestSupport.WaitUntil(() => AppData.canFinalize, 5000), "no frame answered");
			capture.stop();
			// Frame 1 is kept by the service once its upload is answered.
			UploadController upload = sessionManager.uploadController;
			Assert.True(TestSupport.WaitUntil(() => upload.finished && upload.frameList.getFrameAt(0) == null, 5000), "upload did not finish");
			TestSupport.StopPolling(sessionManager);
			area.Close();
			ui.Dispose();
			using (Bitmap first = new Bitmap(Path.Combine(TestSupport.ServerData, session.id, "1.png")))
			{
				Assert.True(TestSupport.DrawnNear(first, 20, 20), "no cursor");
				Assert.Equal(Color.Blue.ToArgb(), first.GetPixel(90, 70).ToArgb());
			}

			// Put back the values the other tests expect.
			Settings.Default.fps = 4;
			Settings.Default.gestures = true;
			Settings.Default.gesturesColor = "255, 255, 255";
			Settings.Default.Save();
		}
	}
}
