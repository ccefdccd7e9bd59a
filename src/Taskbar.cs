using System.Drawing;
using System.Windows.Forms;

namespace RecordIt {
	/// <summary>
	/// The taskbar's bounds, worked out from the primary screen: the band along one edge that the
	/// working area leaves out. With no such band (a hidden taskbar) it is an empty band along the
	/// bottom edge.
	/// </summary>
	class Taskbar {
		public Rectangle Bounds;

		public Taskbar() {
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			Rectangle area = Screen.PrimaryScreen.WorkingArea;

			if (area.Bottom < screen.Bottom) {
				Bounds = Rectangle.FromLTRB(screen.Left, area.Bottom, screen.Right, screen.Bottom);
			} else if (area.Top > screen.Top) {
				Bounds = Rectangle.FromLTRB(screen.Left, screen.Top, screen.Right, area.Top);
			} else if (area.Left > screen.Left) {
				Bounds = Rectangle.FromLTRB(screen.Left, screen.Top, area.Left, screen.Bottom);
			} else if (area.Right < screen.Right) {
				Bounds = Rectangle.FromLTRB(area.Right, screen.Top, screen.Right, screen.Bottom);
			} else {
				Bounds = new Rectangle(screen.Left, screen.Bottom, screen.Width, 0);
			}
		}
	}
}
