// Stand-in for the outside library Zhwang.SuperNotifyIcon, which cannot be had: only the members
// the program calls, over a plain WinForms NotifyIcon.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zhwang.SuperNotifyIcon
{
    public class SuperNotifyIcon : IDisposable
    {
        private readonly NotifyIcon notifyIcon = new NotifyIcon();

        /// <summary>
        /// The WinForms tray icon this class wraps.
        /// </summary>
        public NotifyIcon NotifyIcon
        {
            get { return notifyIcon; }
        }

        public Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
