/*
 * Starts the tray as the program does, with the start notice still pending. It checks the icon,
 * the menu order and that the notice shows once. It then checks that a left press moves to
 * selecting and that Escape returns to idle.
 */
using System.Linq;
using System.Windows.Forms;
using RecordIt.Properties;
using Xunit;

namespace RecordIt.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheIdleTrayIconWithItsMenuAndTheStartNoticeOnce()
		{
			Settings.Default.startTooltip = true;
			AppData.appState = "idle";

			using (UIController ui = new UIController())
			{
				ui.Display();
				ui.Init();
				AppData.UIController = ui;

				Assert.True(AppData.ni.NotifyIcon.Visible);
				Assert.NotNull(AppData.ni.Icon);
				// The separator has no text, so its null Text is mapped to an empty string for the
				// comparison.
				Assert.Equal(new[] { "Record", "", "Recent Screencasts", "Preferences", "Quit" },
					AppData.ni.NotifyIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text ?? ""));
				Assert.Equal(1, AppData.notifications.Opacity);
				// The setting is cleared once the notice is shown, so it will not appear at the
				// next start.
				Assert.False(Settings.Default.startTooltip);

				// A left press on the idle icon hides the notice and opens the selection layers.
				ui.Mouse_Down(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.Equal(0, AppData.notifications.Opacity);
				Assert.Equal("selecting", AppData.appState);
				Assert.True(AppData.selection.Visible && AppData.crosshair.Visible);

				AppData.capture.key_press(null, new KeyEventArgs(Keys.Escape));
				Assert.Equal("idle", AppData.appState);
			}
		}
	}
}
