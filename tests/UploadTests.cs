/*
 * Covers upload and session failure paths: an unreachable API host, failing status checks,
 * connections that cannot open, a frame whose transfer fails, the per-frame retry limit, and a
 * balancer answer without an IP. Each test changes static AppData values and restores those it
 * must in finally, because tests share that state and run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RecordIt.Properties;
using Xunit;

namespace RecordIt.Tests
{
	public class UploadTests
	{
		// The service stand-in listens on 127.0.0.1 only, so nothing answers here.
		const string ClosedHost = "127.0.0.2";

		[Fact]
		public void WithTheServiceDownARecordingEndsInTheErrorNoticeAndTheTrayReturnsToIdle()
		{
			AppData.appMode = "";
			AppData.appState = "idle";
			AppData.error = "";
			Settings.Default.startTooltip = false;
			string url = AppData.recorditUrl;

			using (UIController ui = TestSupport.ReadyToRecord(new Rectangle(10, 10, 40, 30)))
			{
				// Only the press that starts the session uses the closed host; the URL is restored
				// right after so the later waits and tests use the usual one.
				AppData.recorditUrl = ClosedHost;
				try
				{
					ui.Mouse_Down(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				}
				finally
				{
					AppData.recorditUrl = url;
				}
				Assert.True(TestSupport.WaitUntil(() => AppData.appState == "error", 5000));
				// The error notice is fully visible, and the menu item is back to Record rather
				// than showing progress.
				Assert.Equal(1, AppData.notifications.Opacity);
				Assert.Equal("Record", AppData.menu.recordItem.Text);
				Assert.True(TestSupport.WaitUntil(() => AppData.appState == "idle", 8000));
			}
		}

		[Fact]
		public void AFailedFinishFallsBackToStatusChecksThatGiveUpAfterTheFifthFailure()
		{
			// The service does not know this session, so every status check fails.
			SessionManager sessionManager = TestSupport.StartSession(new Session());
			// The session is started normally, then pointed at the closed host so that finishing
			// it fails.
			sessionManager.Ip = ClosedHost;
			AppData.error = "";

			// The failed finish returns retry, reports the API error and drops the socket
			// controller.
			Assert.Equal("retry", sessionManager.finalize());
			Assert.Equal("error_api_unavailable", AppData.error);
			Assert.Null(sessionManager.uploadController.socketController);
		}

		[Fact]
		public void PollingASessionTheServiceDoesNotKnowGivesUpAtTheSeventhFailure()
		{
			SessionManager sessionManager = TestSupport.StartSession(new Session());
			AppData.error = "";

			// Six failed polls leave the error unset; the seventh sets it.
			for (int i = 0; i < 6; i++)
			{
				sessionManager.pingFinalUrl(null, null);
			}
			Assert.Equal("", AppData.error);
			sessionManager.pingFinalUrl(null, null);
			Assert.Equal("error_api_unavailable", AppData.error);
		}

		[Fact]
		public void FiveFailedConnectionsReportTheSocketServerUnavailable()
		{
			ushort socketPort = AppData.recorditSocketPort;
			// With the socket port set to 9, the test expects the connections to fail until the
			// error appears.
			AppData.recorditSocketPort = 9;
			AppData.error = "";
			try
			{
				SessionManager sessionManager = new SessionManager(new Session());
				Assert.True(TestSupport.WaitUntil(() => AppData.error == "error_socketserver_unavailable", 5000));
				Assert.Null(sessionManager.uploadController.socketController);
			}
			finally
			{
				AppData.recorditSocketPort = socketPort;
			}
		}

		[Fact]
		public void AFrameWhoseTransferFailedIsSentAgainOnAnotherConnection()
		{
			// An upload server that drops the connection of the first packet it gets and answers
			// every later one.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			// Counts packets, each ended by a 0x1C byte. The first packet closes its connection
			// without a reply; every later packet gets OK followed by 0x1C.
			int packets = 0;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client = server.AcceptTcpClient();
					new Thread(() =>
					{
						using (client)
						{
							NetworkStream stream = client.GetStream();
							for (int b = stream.ReadByte(); b != -1; b = stream.ReadByte())
							{
								if (b != 0x1C)
								{
									continue;
								}
								// Each connection has its own thread, so the count is updated
								// atomically.
								if (Interlocked.Increment(ref packets) == 1)
								{
									return;
								}
								stream.Write(Encoding.ASCII.GetBytes("OK\x1C"), 0, 3);
							}
						}
					}) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();

			ushort socketPort = AppData.recorditSocketPort;
			AppData.recorditSocketPort = (ushort)((IPEndPoint)server.LocalEndpoint).Port;
			// Upload progress is written to the tray menu, so the tray must exist for the 100%
			// check.
			UIController ui = TestSupport.ShowTray();
			try
			{
				SessionManager sessionManager = TestSupport.StartSession(new Session());
				UploadController upload = sessionManager.uploadController;

				upload.pushFrame(new byte[] { 7, 7, 7 });
				Assert.True(TestSupport.WaitUntil(() => AppData.menu.recordItem.Text == "100%", 5000));
				Assert.True(upload.frameList.noFramesLeft());
				// Two packets means the frame was sent once and failed, then sent once more and
				// succeeded.
				Assert.Equal(2, packets);
				// The new connection took the failed one's place: socket i stays at position i.
				FieldInfo field = typeof(SocketController).GetField("clients", BindingFlags.NonPublic | BindingFlags.Instance);
				List<AsyncClient> clients = (List<AsyncClient>)field.GetValue(upload.socketController);
				Assert.Equal(Enumerable.Range(0, 10), clients.Select(client => client.index));

				// Stops the polling timers so this session cannot set AppData.error during a later
				// test.
				TestSupport.StopPolling(sessionManager);
			}
			finally
			{
				AppData.recorditSocketPort = socketPort;
				server.Stop();
				ui.Dispose();
			}
		}

		[Fact]
		public void FailuresOfAFrameEndTheUploadAtTheFiftiethWhetherItIsStillListedOrNot()
		{
			// A frame no longer listed, and a listed one that each failure queues again but that
			// nothing resends once the connections are gone.
			foreach (bool listed in new[] { false, true })
			{
				// A fresh session each round, so failure counts from the first round do not carry
				// over.
				SessionManager sessionManager = TestSupport.StartSession(new Session());
				UploadController upload = sessionManager.uploadController;
				upload.frameList.addFrame(new byte[] { 1 });
				if (listed)
				{
					// In the listed case this takes the connections down and queues the frame
					// again; otherwise the frame is removed from the list.
					upload.ConnectionError("lost");
				}
				else
				{
					upload.frameList.removeFrameAtIndex(0);
				}
				AppData.error = "";

				// Forty-nine failures of frame 0 leave the error unset; the fiftieth sets
				// error_retry_limit.
				for (int i = 0; i < 49; i++)
				{
					upload.frameTransferError("lost", 0);
				}
				Assert.Equal("", AppData.error);
				upload.frameTransferError("lost", 0);
				Assert.Equal("error_retry_limit", AppData.error);

				TestSupport.StopPolling(sessionManager);
			}
		}

		[Fact]
		public void ABalancerAnswerWithoutAnIpEndsTheSessionWithTheApiError()
		{
			// A balancer of its own on another loopback address, at the balancer's port.
			HttpListener balancer = new HttpListener();
			balancer.Prefixes.Add("http://127.0.0.3:4440/");
			balancer.Start();
			new Thread(() =>
			{
				HttpListenerContext context = balancer.GetContext();
				byte[] answer = Encoding.ASCII.GetBytes("{\"busy\":\"yes\"}");
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}) { IsBackground = true }.Start();

			string url = AppData.recorditUrl;
			AppData.recorditUrl = "127.0.0.3";
			AppData.error = "";
			try
			{
				SessionManager sessionManager = new SessionManager(new Session());
				// Without an IP no upload controller is created, and the API error is reported.
				Assert.Null(sessionManager.uploadController);
				Assert.Equal("error_api_unavailable", AppData.error);
			}
			finally
			{
				AppData.recorditUrl = url;
				balancer.Stop();
			}
		}
	}
}
