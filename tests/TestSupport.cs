using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program keeps its state in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecordIt.Tests
{
	static class TestSupport
	{
		/// <summary>
		/// Where the service stand-in keeps what it receives (scripts/verify sets it).
		/// </summary>
		public static string ServerData
		{
			get { return Environment.GetEnvironmentVariable("RECORDIT_SERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "recordit-server"); }
		}

		/// <summary>
		/// Waits for the condition, pumping this thread's messages so that the program's timers run.
		/// </summary>
		public static bool WaitUntil(Func<bool> condition, int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
				{
					return false;
				}
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>
		/// The tray icon and its menu, as Program.Main shows them; upload progress is reported there.
		/// </summary>
		public static UIController ShowTray()
		{
			UIController ui = new UIController();
			ui.Display();
			AppData.UIController = ui;
			return ui;
		}

		/// <summary>
		/// The tray, started as Main starts it, in the state CaptureForm leaves once a rectangle
		/// has been dragged over the region: ready, with the region as the selection.
		/// </summary>
		public static UIController ReadyToRecord(Rectangle region)
		{
			UIController ui = ShowTray();
			ui.Init();
			ui.Mouse_Down(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.Equal("selecting", AppData.appState);
			AppData.selectionX = region.X;
			AppData.selectionY = region.Y;
			AppData.selectionWidth = region.Width;
			AppData.selectionHeight = region.Height;
			AppData.appState = "ready";
			return ui;
		}

		/// <summary>
		/// Something blue on screen to record.
		/// </summary>
		public static Form ShowBlueArea(Rectangle bounds)
		{
			Form area = new Form();
			area.BackColor = Color.Blue;
			area.FormBorderStyle = FormBorderStyle.None;
			area.StartPosition = FormStartPosition.Manual;
			area.Bounds = bounds;
			area.ShowInTaskbar = false;
			area.Show();
			return area;
		}

		/// <summary>
		/// True when a pixel within 8 pixels of the given one is not blue.
		/// </summary>
		public static bool DrawnNear(Bitmap frame, int x, int y)
		{
			for (int dy = -8; dy <= 8; dy++)
			{
				for (int dx = -8; dx <= 8; dx++)
				{
					if (frame.GetPixel(x + dx, y + dy).ToArgb() != Color.Blue.ToArgb())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A session's status polling outlives a test; stopped, it cannot set AppData.error or
		/// AppData.response while a later test runs.
		/// </summary>
		public static void StopPolling(SessionManager sessionManager)
		{
			foreach (string timer in new[] { "pingTimer", "readyTimer" })
			{
				FieldInfo field = typeof(SessionManager).GetField(timer, BindingFlags.NonPublic | BindingFlags.Instance);
				((System.Timers.Timer)field.GetValue(sessionManager)).Stop();
			}
		}

		/// <summary>
		/// A session with its upload's ten connections open. They open one after another; a test
		/// waits for them, so that none is still opening when the test ends the upload or a later
		/// test changes the upload port.
		/// </summary>
		public static SessionManager StartSession(Session session)
		{
			SessionManager sessionManager = new SessionManager(session);
			FieldInfo counter = typeof(SocketController).GetField("connectionsCounter", BindingFlags.NonPublic | BindingFlags.Instance);
			SocketController sockets = sessionManager.uploadController.socketController;
			Assert.True(WaitUntil(() => (int)counter.GetValue(sockets) == 10, 5000));
			return sessionManager;
		}
	}
}
