using System;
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
			Settings.Default.recordings = "2026-01-02T10:00:00Z%first|2026-03-04T11:30:00Z%second";

			Menu menu = new Menu();
			menu.Create();

			ToolStripItem[] recent = menu.recordingsItem.DropDownItems.Cast<ToolStripItem>().ToArray();
			Assert.Equal(new[] { "second", "first" }, recent.Select(item => item.Name));
			Assert.Equal(DateTime.Parse("2026-03-04T11:30:00Z").ToString("MMMM dd, yyyy H:mm tt") + " (second)", recent[0].Text);
			Settings.Default.recordings = "";
		}

		[Fact]
		public void SavedPreferencesAreWhatTheNextRecordingReads()
		{
			Settings.Default.fps = 4;
			Settings.Default.gestures = true;
			Settings.Default.gesturesColor = "255, 255, 255";
			Settings.Default.Save();

			PreferencesForm preferences = new PreferencesForm();
			preferences.Show();
			Assert.Equal(4, preferences.fps.Value);
			Assert.True(preferences.gestures.Checked);
			preferences.fps.Value = 9;
			preferences.gestures.Checked = false;
			preferences.gesturesColor.Text = "1, 2, 3";
			preferences.save.PerformClick();

			Settings.Default.Reload();
			Assert.Equal(9, new CaptureController().fps);
			Assert.False(Settings.Default.gestures);
			Assert.Equal("1, 2, 3", Settings.Default.gesturesColor);

			Settings.Default.fps = 4;
			Settings.Default.gestures = true;
			Settings.Default.gesturesColor = "255, 255, 255";
			Settings.Default.Save();
		}
	}
}
