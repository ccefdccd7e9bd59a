using System.IO;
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
	}
}
