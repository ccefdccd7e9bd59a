/*
 * Exercises two calls that reach the HTTP service. The update check runs against a one-shot
 * HttpListener on a free loopback port, which announces a chosen version or nothing at all. The
 * crash report test throws a uniquely worded exception and then looks for the matching report file
 * among those the service stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace RecordIt.Tests
{
	public class ServiceTests
	{
		[Fact]
		public void OnlyANewerVersionThanTheRunningOneIsAnUpdate()
		{
			// Announcing exactly the running version must not count as an update, so equal is not
			// newer.
			string running = typeof(WhyUpdater).Assembly.GetName().Version.ToString();
			Assert.True(UpdateAfterAnnouncing("99.0.0.0"));
			Assert.False(UpdateAfterAnnouncing(running));
			Assert.False(UpdateAfterAnnouncing(null));
		}

		/// <summary>
		/// Asks a service that announces the given version, or none that answers when it is null.
		/// </summary>
		static bool UpdateAfterAnnouncing(string version)
		{
			// Port 0 lets the OS pick a free port, which is released at once for the HttpListener.
			// When version is null nothing listens there, so the request fails and no update is
			// reported.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			HttpListener service = new HttpListener();
			if (version != null)
			{
				service.Prefixes.Add("http://127.0.0.1:" + port + "/");
				service.Start();
				// Serves exactly one request, answering with a JSON body that holds only the
				// version.
				new Thread(() =>
				{
					HttpListenerContext context = service.GetContext();
					byte[] answer = Encoding.ASCII.GetBytes("{\"version\":\"" + version + "\"}");
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}) { IsBackground = true }.Start();
			}

			// AppData is static and shared by all tests, so the URL is restored in finally even
			// when the check throws.
			string url = AppData.recorditUrl;
			AppData.recorditUrl = "127.0.0.1:" + port;
			try
			{
				WhyUpdater.setupUpdates();
				return WhyUpdater.isThereAnUpdate();
			}
			finally
			{
				AppData.recorditUrl = url;
				if (version != null)
				{
					service.Stop();
				}
			}
		}

		[Fact]
		public void ACrashReportReachesTheServiceWithTheExceptionsTypeAndMessage()
		{
			// The Guid makes the message unique, so Single finds this run's report among reports
			// left by earlier runs.
			string message = "crash " + Guid.NewGuid();
			try
			{
				throw new InvalidOperationException(message);
			}
			catch (InvalidOperationException e)
			{
				new CrashReport(e);
			}

			string report = Directory.GetFiles(Path.Combine(TestSupport.ServerData, "errors"))
				.Select(File.ReadAllText).Single(text => text.Contains(message));
			Assert.Contains("\"type\":\"System.InvalidOperationException\"", report);
		}
	}
}
