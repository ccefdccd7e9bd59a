// Stand-in for the outside library MouseKeyboardActivityMonitor, which cannot be had: only the
// members the program calls. There are no global hooks under X11, so while it is enabled the
// listener polls the pointer's button state from libX11 and raises MouseDownExt on each press of a
// mouse button anywhere on the screen.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }
    }

    public class MouseHookListener : IDisposable
    {
        private const uint Button1Mask = 1 << 8;
        private const uint Button2Mask = 1 << 9;
        private const uint Button3Mask = 1 << 10;
        private const int PollInterval = 15;

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11")]
        private static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
            out int rootX, out int rootY, out int winX, out int winY, out uint mask);

        private volatile bool enabled;
        private Thread poller;

        public event EventHandler<MouseEventExtArgs> MouseDownExt;

        /// <summary>
        /// Only global hooks exist here, so the hooker selects nothing.
        /// </summary>
        public MouseHookListener(GlobalHooker hooker)
        {
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                {
                    return;
                }
                enabled = value;
                if (value)
                {
                    poller = new Thread(Poll) { IsBackground = true, Name = "MouseHookListener" };
                    poller.Start();
                }
            }
        }

        /// <summary>
        /// Polling every 15 ms sees only a button that is still down at a poll, so a click shorter
        /// than that can be missed, and the X buttons are never reported; the library's Windows
        /// hook gets each press as it happens.
        /// </summary>
        private void Poll()
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
            {
                Console.WriteLine("MouseHookListener: no X display");
                return;
            }
            try
            {
                IntPtr rootWindow = XDefaultRootWindow(display);
                uint lastMask = 0;
                while (enabled)
                {
                    IntPtr root, child;
                    int rootX, rootY, winX, winY;
                    uint mask;
                    if (XQueryPointer(display, rootWindow, out root, out child, out rootX, out rootY, out winX, out winY, out mask))
                    {
                        RaiseOnPress(Button1Mask, MouseButtons.Left, mask, lastMask, rootX, rootY);
                        RaiseOnPress(Button2Mask, MouseButtons.Middle, mask, lastMask, rootX, rootY);
                        RaiseOnPress(Button3Mask, MouseButtons.Right, mask, lastMask, rootX, rootY);
                        lastMask = mask;
                    }
                    Thread.Sleep(PollInterval);
                }
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        private void RaiseOnPress(uint buttonMask, MouseButtons button, uint mask, uint lastMask, int x, int y)
        {
            EventHandler<MouseEventExtArgs> handler = MouseDownExt;
            if ((mask & buttonMask) != 0 && (lastMask & buttonMask) == 0 && handler != null)
            {
                handler(this, new MouseEventExtArgs(button, 1, x, y, 0));
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
