using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RecordIt
{
    /// <summary>
    /// A small borderless notice beside the tray icon. It is shown once at start and then shown
    /// and hidden through Opacity: 1 while a notice shows, 0 while none does.
    /// </summary>
    public class NotificationsForm : Form
    {
        public NotificationsForm()
        {
            InitializeComponent();
            this.Click += new EventHandler(notification_Click);
            title.Click += new EventHandler(notification_Click);
            message.Click += new EventHandler(notification_Click);
            hideTimer.Tick += new EventHandler(hide_Tick);
            this.Opacity = 0;
        }

        /// <summary>
        /// Shows the notice called name. With custom, the customstart and customend texts come from
        /// the launch request. A duration in ms above 0 hides it after that time; 0 keeps it until
        /// it is hidden.
        /// </summary>
        public void Display_Notification(string name, int duration, bool onTop, bool custom)
        {
            hideTimer.Stop();
            shownNotification = name;

            if (custom && name == "customstart")
            {
                title.Text = AppData.titleStart;
                message.Text = AppData.msgStart;
            }
            else if (custom && name == "customend")
            {
                title.Text = AppData.titleEnd;
                message.Text = AppData.msgEnd;
            }
            else
            {
                // The other notices have texts of their own.
                title.Text = titleOf(name);
                message.Text = messageOf(name);
            }

            // Beside the tray icon, on the side of the screen the icon is on.
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            this.Left = AppData.iconX > area.Left + area.Width / 2 ? AppData.iconX - this.Width - 10 : AppData.iconX + 10;
            this.Top = AppData.iconY > area.Top + area.Height / 2 ? AppData.iconY - this.Height - 10 : AppData.iconY + 10;
            this.TopMost = onTop;
            this.Opacity = 1;

            if (duration > 0)
            {
                hideTimer.Interval = duration;
                hideTimer.Start();
            }
        }

        public void Hide_Notification()
        {
            hideTimer.Stop();
            shownNotification = "";
            this.Opacity = 0;
        }

        public void Hide_Processing()
        {
            if (shownNotification == "processing")
            {
                Hide_Notification();
            }
        }

        public void hideSuccess()
        {
            if (shownNotification == "success")
            {
                Hide_Notification();
            }
        }

        private static string titleOf(string name)
        {
            switch (name)
            {
                case "start": return "RecordIt is running";
                case "processing": return "Processing your screencast";
                case "success": return "Your screencast is ready";
                case "error": return "Recording failed";
                case "customresize": return "Adjust your selection";
                default: return "";
            }
        }

        private static string messageOf(string name)
        {
            switch (name)
            {
                case "start": return "Click the tray icon, then drag over the area you want to record.";
                case "processing": return "The last frames are being uploaded.";
                case "success": return "The link is on your clipboard. Click here to open it.";
                case "error": return "The upload service could not be reached. Please try again.";
                case "customresize": return "The selection keeps the requested proportions. Drag its corner to resize it.";
                default: return "";
            }
        }

        private void hide_Tick(object sender, EventArgs e)
        {
            Hide_Notification();
        }

        private void notification_Click(object sender, EventArgs e)
        {
            if (this.Opacity > 0 && (shownNotification == "success" || shownNotification == "customend"))
            {
                try
                {
                    if (String.IsNullOrEmpty(AppData.browser))
                    {
                        Process.Start(AppData.url);
                    }
                    else
                    {
                        Process.Start(AppData.browser, AppData.url);
                    }
                }
                catch (Win32Exception ex)
                {
                    // No program could open it (Mono cannot hand a URL to the desktop).
                    Console.WriteLine("Cannot open {0}: {1}", AppData.url, ex.Message);
                }
                Hide_Notification();
            }
        }

        private void InitializeComponent()
        {
            this.title = new System.Windows.Forms.Label();
            this.message = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // title
            // 
            this.title.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.title.ForeColor = System.Drawing.Color.White;
            this.title.Location = new System.Drawing.Point(10, 8);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(280, 20);
            this.title.TabIndex = 0;
            // 
            // message
            // 
            this.message.Font = new System.Drawing.Font("Arial", 9F);
            this.message.ForeColor = System.Drawing.Color.White;
            this.message.Location = new System.Drawing.Point(10, 30);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(280, 40);
            this.message.TabIndex = 1;
            // 
            // NotificationsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.ClientSize = new System.Drawing.Size(300, 78);
            this.Controls.Add(this.title);
            this.Controls.Add(this.message);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NotificationsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "NotificationsForm";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The name of the notice on show, or "" when none is.
        /// </summary>
        private string shownNotification = "";
        private Timer hideTimer = new Timer();
        private Label title;
        private Label message;
    }
}
