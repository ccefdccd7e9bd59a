using System.IO;
using System.Reflection;
using System.Threading;
using RecordIt.Properties;
using Xunit;

namespace RecordIt.Tests
{
	public class LaunchRequestTests
	{
		[Fact]
		public void AValidRequestSetsLaunchModeAndAnInvalidOneChangesNothing()
		{
			AppData.appMode = "";
			// Two arguments, joined by '|' as Program.Main joins them.
			string request = "recordit://record?width=640&height=480&fps=12&highlight=1&encode=mp4&quality=high"
				+ "&action=http%3A%2F%2Fshop.example%2Fdone&callback=http%3A%2F%2Fshop.example%2Fcb"
				+ "&titleStart=Hello%20there&msgStart=Pick+an+area|titleEnd=Thanks&msgEnd=All%20done&browser=firefox";

			// The '|' becomes '&', so titleEnd and the fields after it are read; %20, '+' and
			// %3A%2F decode to spaces, ':' and '/'.
			Assert.True(UriProtocolHandler.ValidateRequestString(request));
			Assert.Equal("placeit", AppData.appMode);
			Assert.Equal(request, AppData.recorditRequestString);
			Assert.Equal(640f, AppData.uriParamsWidth);
			Assert.Equal(480f, AppData.uriParamsHeight);
			Assert.Equal(12, AppData.uriParamsFps);
			Assert.Equal(1, AppData.highlight);
			Assert.Equal("mp4", AppData.encode);
			Assert.Equal("high", AppData.quality);
			Assert.Equal("http://shop.example/done", AppData.actionUrl);
			Assert.Equal("http://shop.example/cb", AppData.callbackUrl);
			Assert.Equal("Hello there", AppData.titleStart);
			Assert.Equal("Pick an area", AppData.msgStart);
			Assert.Equal("Thanks", AppData.titleEnd);
			Assert.Equal("All done", AppData.msgEnd);
			Assert.Equal("firefox", AppData.browser);

			// A missing height, a width that is no number and a zero width each return before
			// anything is set, so the values from the first request stay.
			Assert.False(UriProtocolHandler.ValidateRequestString("recordit://record?width=320"));
			Assert.False(UriProtocolHandler.ValidateRequestString("recordit://record?width=wide&height=240&titleStart=Other"));
			Assert.False(UriProtocolHandler.ValidateRequestString("recordit://record?width=0&height=240"));
			Assert.Equal(request, AppData.recorditRequestString);
			Assert.Equal(640f, AppData.uriParamsWidth);
			Assert.Equal("Hello there", AppData.titleStart);

			AppData.appMode = "";
			AppData.highlight = 0;
		}

		[Fact]
		public void ARequestSentByAnotherStartReachesTheRunningProgram()
		{
			AppData.appMode = "";
			UriProtocolHandler.ListenToOtherRecorditInstances();

			UriProtocolHandler.SendDataToRunningRecorditInstance("recordit://record?width=4&height=3");
			// The request is handled on the listener's background thread, so the test waits for
			// appMode to change instead of checking at once.
			Assert.True(TestSupport.WaitUntil(() => AppData.appMode == "placeit", 5000));
			Assert.Equal(4f, AppData.uriParamsWidth);
			Assert.Equal(3f, AppData.uriParamsHeight);
			AppData.appMode = "";
		}

		[Fact]
		public void InLaunchModeEveryFrameAndTheFinishCarryTheRequestsFields()
		{
			UriProtocolHandler.ValidateRequestString("recordit://record?width=4&height=3&encode=mp4&quality=high&callback=http%3A%2F%2Fshop.example%2Fcb");

			Frame frame = new Frame(0, new byte[] { 1, 2 }, "abc");
			// callback, encode and quality sit between fps and sessionID, and index 0 becomes 1.
			Assert.Equal("{\"contentLength\" : 2, \"isDiff\" : \"true\", \"contentType\" : \"image/png\", \"fps\" : \"12\""
				+ ", \"callback\" : \"http://shop.example/cb\", \"encode\" : \"mp4\", \"quality\" : \"high\""
				+ ", \"sessionID\" : \"abc\", \"index\" : 1}", frame.header);

			Session session = new Session();
			session.fps = 12;
			SessionManager sessionManager = TestSupport.StartSession(session);
			sessionManager.finalize();
			TestSupport.StopPolling(sessionManager);

			string finish = File.ReadAllText(Path.Combine(TestSupport.ServerData, session.id, "finish.txt"));
			Assert.Contains("fps=12\n", finish);
			Assert.Contains("callback=http://shop.example/cb\n", finish);
			Assert.Contains("encode=mp4\n", finish);
			Assert.Contains("quality=high\n", finish);
			AppData.appMode = "";
		}

		[Fact]
		public void InLaunchModeFramesNotYetOnDiskStayUntilTheyAreSpooled()
		{
			Settings.Default.gestures = false;
			// highlight=1 is what hooks the mouse here, since gestures were turned off just
			// before.
			UriProtocolHandler.ValidateRequestString("recordit://record?width=4&height=3&highlight=1");
			UIController ui = TestSupport.ShowTray();
			Session session = new Session();
			AppData.sessionId = session.id;
			SessionManager sessionManager = TestSupport.StartSession(session);
			CaptureController capture = new CaptureController();
			// The capture keeps this array, so setting region[0] to 0 below empties the live
			// region.
			int[] region = { 40, 30 };
			capture.start(region, new[] { 10, 10 }, sessionManager);
			// The test ticks by hand.
			System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)typeof(CaptureController).GetField("captureTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(capture);
			timer.Stop();

			// Captures that a tick starts fail while the region is empty, like captures that
			// have not finished yet, so only the frames taken here exist.
			capture.captureImageWhile();
			capture.captureImageWhile();
			region[0] = 0;
			capture.CaptureThread(null, null);
			// The first diff tick finds two frames in memory and none on disk.
			capture.CaptureThread(null, null);
			Thread.Sleep(500);
			region[0] = 40;
			capture.captureImageWhile();
			capture.captureImageWhile();
			region[0] = 0;
			capture.CaptureThread(null, null);
			Thread.Sleep(500);
			// No save failed over both rounds, so frames still only in memory at a diff tick were
			// kept rather than lost.
			Assert.Equal(0, capture.saveFailed);

			// The highlight forced by the request hooked the mouse; stop releases it.
			object listener = typeof(CaptureController).GetField("m_mouseListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(capture);
			capture.stop();
			// The listener was read before stop so that the same object can be checked afterwards.
			Assert.False(((MouseKeyboardActivityMonitor.MouseHookListener)listener).Enabled);

			// Stop the session, close the tray and put the shared settings back for the other
			// tests.
			TestSupport.StopPolling(sessionManager);
			ui.Dispose();
			Settings.Default.gestures = true;
			AppData.appMode = "";
			AppData.highlight = 0;
		}
	}
}
