/*
 * Drives one recording from end to end against the local service and checks what comes back. It
 * resets the shared static state and settings, shows a blue form, and readies the tray with a
 * region inside that form. A first press starts recording, and the test waits until finalizing is
 * allowed. A second press starts processing, and the test waits for success. It then checks the
 * clipboard, the recent list, the URL and the first two frame images the service stored for the
 * session.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RecordIt.Properties;
using Xunit;

namespace RecordIt.Tests
{
	public class RecordingTests
	{
		[Fact]
		public void ARecordedRegionReachesTheServiceAndItsLinkLandsOnTheClipboardAndInRecent()
		{
			AppData.appMode = "";
			AppData.appState = "idle";
			AppData.error = "";
			AppData.canFinalize = false;
			Settings.Default.startTooltip = false;
			Settings.Default.recordings = "";
			Settings.Default.fps = 4;
			Settings.Default.gestures = true;
			Settings.Default.gesturesColor = "255, 255, 255";

			// The region (720,520,100x80) lies inside the blue area (700..900, 500..650), and the
			// cursor at (760,560) sits at (40,40) within it, which is the pixel checked for the
			// highlight.
			Form content = TestSupport.ShowBlueArea(new Rectangle(700, 500, 200, 150));
			Cursor.Position = new Point(760, 560);

			using (UIController ui = TestSupport.ReadyToRecord(new Rectangle(720, 520, 100, 80)))
			{
				// The condition is never true, so this just pumps messages for 500 ms and returns
				// false.
				TestSupport.WaitUntil(() => false, 500);

				ui.Mouse_Down(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.Equal("recording", AppData.appState);
				Assert.True(TestSupport.WaitUntil(() => AppData.canFinalize, 10000));
				TestSupport.WaitUntil(() => false, 1500);

				ui.Mouse_Down(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.Equal("processing", AppData.appState);
				Assert.True(TestSupport.WaitUntil(() => AppData.appState == "success", 30000), "error: " + AppData.error);

				string id = AppData.sessionId;
				Assert.Equal("http://screencasts.example/" + id, Clipboard.GetText());
				Assert.EndsWith("%" + id, Settings.Default.recordings);
				Assert.Equal("http://screencasts.example/" + id, AppData.url);

				// Frame 1 is the whole region with the highlight at the cursor; the next one is its
				// difference from frame 1.
				string frames = Path.Combine(TestSupport.ServerData, id);
				using (Bitmap first = new Bitmap(Path.Combine(frames, "1.png")))
				using (Bitmap second = new Bitmap(Path.Combine(frames, "2.png")))
				{
					Assert.Equal(new Size(100, 80), first.Size);
					// Pixel (90,70) is far from the cursor, so it stays blue in frame 1; frame 2
					// shows it black there because nothing changed.
					Assert.Equal(Color.Blue.ToArgb(), first.GetPixel(90, 70).ToArgb());
					Assert.True(first.GetPixel(40, 40).R > 100);
					Assert.Equal(Color.Black.ToArgb(), second.GetPixel(90, 70).ToArgb());
				}

				Assert.True(TestSupport.WaitUntil(() => AppData.appState == "idle", 8000));
			}
			content.Close();
		}
	}
}
