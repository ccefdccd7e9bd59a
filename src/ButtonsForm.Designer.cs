namespace RecordIt
{
    partial class ButtonsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.record = new System.Windows.Forms.PictureBox();
            this.stop = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.record)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stop)).BeginInit();
            this.SuspendLayout();
            // 
            // record
            // 
            this.record.BackgroundImage = global::RecordIt.Properties.Resources.Button_Record;
            this.record.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.record.Location = new System.Drawing.Point(92, 12);
            this.record.Name = "record";
            this.record.Size = new System.Drawing.Size(111, 25);
            this.record.TabIndex = 0;
            this.record.TabStop = false;
            // 
            // stop
            // 
            this.stop.BackgroundImage = global::RecordIt.Properties.Resources.Button_Stop;
            this.stop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.stop.Location = new System.Drawing.Point(92, 95);
            this.stop.Name = "stop";
            this.stop.Size = new System.Drawing.Size(111, 25);
            this.stop.TabIndex = 1;
            this.stop.TabStop = false;
            // 
            // ButtonsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(346, 192);
            this.Controls.Add(this.stop);
            this.Controls.Add(this.record);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ButtonsForm";
            this.ShowInTaskbar = false;
            this.Text = "ButtonsForm";
            ((System.ComponentModel.ISupportInitialize)(this.record)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stop)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox record;
        private System.Windows.Forms.PictureBox stop;
    }
}
