/*
 * Floats a single picture button, either record or stop, centred just below the capture region and
 * kept on top of it. Clicks on either button are passed to AppData.UIController.Mouse_Down.
 * showRecord starts a 500 ms timer, and its tick (showButton) places and reveals the record
 * button. hideAll cancels that pending reveal, while showStop places and reveals the stop button
 * at once. The form is hidden by setting Opacity to 0, not by closing it.
 */
using System;
using System.Windows.Forms;

namespace RecordIt
{
    public partial class ButtonsForm : Form
    {

 
        Timer buttonTimer = new Timer();
        /// <summary>
        /// Set by showRecord and cleared only by hideAll. It stays true after showButton runs, so
        /// hideAll still hides the record button then.
        /// </summary>
        Boolean isWaiting;

        public ButtonsForm()
        {
            InitializeComponent();
            record.MouseDown += new MouseEventHandler(mouse_Click);
            stop.MouseDown += new MouseEventHandler(mouse_Click);
            this.TopMost = true;
            record.Hide();
            stop.Hide();
            record.Left = 0;
            record.Top = 0;
            stop.Left = 0;
            stop.Top = 0;
            // The form starts invisible and stays that way until showButton or showStop sets
            // Opacity to 1.
            this.Opacity = 0;
        }

        void mouse_Click(object sender, MouseEventArgs e)
        {
            AppData.UIController.Mouse_Down(sender, e);
        }
        public void hideAll()
        {
            this.Opacity = 0;
           if (isWaiting){
               isWaiting = false;
               record.Hide();
               // critical point: stop timer
               buttonTimer.Stop();
           }
        }
        public void showRecord()
        {
            this.Opacity = 0;
            isWaiting = true;
            buttonTimer.Interval = 500;
            // Taken off first, so each showRecord leaves one handler on the timer.
            buttonTimer.Tick -= new EventHandler(showButton);
            buttonTimer.Tick += new EventHandler(showButton);
            // critical point: start timer
            buttonTimer.Start();

        }

        public void showButton(Object sender, EventArgs e)
        {
            // Stopping the timer first makes each showRecord reveal the button once instead of
            // repeating every 500 ms.
            buttonTimer.Stop();
            stop.Hide();
            this.Width = record.Width;
            this.Height = record.Height;
            int[] coordinates = AppData.capture.getCoordinates();
            int[] dimensions = AppData.capture.getDimensions();
            // Centres the form horizontally under the region. For example, a region at left 100
            // and width 400 with a 111-wide form gives 100 + 200 - 55 = 245.
            this.Left = coordinates[0] + dimensions[0] / 2 - this.Width/2 ;
            // Places the form 10 pixels below the bottom edge of the region.
            this.Top =coordinates[1] + dimensions[1] + 10;
            record.Show();
            AppData.capture.TopMost = true;
            this.TopMost = true;
            this.Opacity = 1;
        }

        public void showStop()
        {
            // Unlike showRecord, this shows the button at once, with no timer delay.
            this.Opacity = 1;
            record.Hide();
            
            this.Width = stop.Width ;
            this.Height = stop.Height ;
            int[] coordinates = AppData.capture.getCoordinates();
            int[] dimensions = AppData.capture.getDimensions();
            this.Left = coordinates[0] + dimensions[0] / 2 - this.Width / 2;
            this.Top = coordinates[1] + dimensions[1] + 10;
            stop.Show();
            AppData.capture.TopMost = true;
            this.TopMost = true;
        }
    }
}
