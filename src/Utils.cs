using System;
using System.Drawing;
using System.Windows.Forms;
using RecordIt.Properties;

namespace RecordIt {
	/// <summary>
	/// Tray helpers: where the tray icon is, and the icon animations.
	/// </summary>
	class Utils {
		System.Windows.Forms.Timer animationTimer = new System.Windows.Forms.Timer();
		string animationName;
		int animationFrames;
		int animationFrame;

		public Utils() {
			animationTimer.Interval = 100;
			animationTimer.Tick += new EventHandler(animate);
		}

		/// <summary>
		/// Stores the taskbar's bounds, and as the icon's place the corner of the working area at
		/// the tray's end of the taskbar: the right end of a top or bottom taskbar, the bottom end
		/// of a side one.
		/// </summary>
		public void setIconLocation() {
			Taskbar taskbar = new Taskbar();
			Rectangle area = Screen.PrimaryScreen.WorkingArea;

			AppData.trayX = taskbar.Bounds.X;
			AppData.trayY = taskbar.Bounds.Y;
			AppData.trayWidth = taskbar.Bounds.Width;
			AppData.trayHeight = taskbar.Bounds.Height;

			AppData.iconX = taskbar.Bounds.Right <= area.Left ? area.Left : area.Right;
			AppData.iconY = taskbar.Bounds.Bottom <= area.Top ? area.Top : area.Bottom;
		}

		/// <summary>
		/// Cycles the tray icon through the resources name_01 to name_NN, from the second one on,
		/// since the caller shows the first.
		/// </summary>
		public void startIconAnimation(string name, int frames) {
			animationName = name;
			animationFrames = frames;
			animationFrame = 1;
			animationTimer.Start();
		}

		public void stopIconAnimation() {
			animationTimer.Stop();
		}

		private void animate(object sender, EventArgs e) {
			animationFrame = animationFrame % animationFrames + 1;
			AppData.ni.Icon = (Icon)Resources.ResourceManager.GetObject(animationName + "_" + animationFrame.ToString("00"));
		}

		public void iconVisible() {
			AppData.ni.NotifyIcon.Visible = true;
		}

		/// <summary>
		/// True when the icon's place does not touch the taskbar, as when the tray has moved the
		/// icon into its overflow area.
		/// </summary>
		public bool isInFlyout() {
			Rectangle tray = new Rectangle(AppData.trayX, AppData.trayY, AppData.trayWidth, AppData.trayHeight);
			return !tray.IntersectsWith(new Rectangle(AppData.iconX - 1, AppData.iconY - 1, 2, 2));
		}
	}
}
