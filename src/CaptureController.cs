using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace RecordIt
{
    /// <summary>
    /// Captures the region passed to start on a Windows Forms timer and overlays the cursor or the
    /// click highlight. It feeds the session one whole first frame and then the differences of
    /// consecutive frames. In placeit mode frames pass through disk before diffing; otherwise they
    /// are diffed from memory. The frame counters are shared by the timer and by the capture and
    /// diff threads it starts.
    /// </summary>
    class CaptureController
    {
        #region variables and structs

        [DllImport("user32.dll")]
        static extern bool GetCursorInfo(out CURSORINFO pci);

        [DllImport("user32.dll")]
        static extern bool DrawIcon(IntPtr hDC, int X, int Y, IntPtr hIcon);

        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy,int cButtons, int dwExtraInfo);

        //flags that can be set in the CURSORINFO structure
        private const Int32 CURSOR_SHOWING = 0x00000001;
        //mouse event flags
        public const int MOUSEEVENTF_LEFTDOWN = 0x02;
        public const int MOUSEEVENTF_LEFTUP = 0x04;

        //defining gestures properties
        private Boolean gesturesEnabled = RecordIt.Properties.Settings.Default.gestures;
        public Color gestureColor = new Color();
        private ResourceManager rm;
        private Image hud;
        private Image cf1;
        private Image cf2;
        private Image cf3;
        private Image cf4;
        private Image cf5;
        private Bitmap hudTinted;
        private Image cf1Tinted;
        private Image cf2Tinted;
        private Image cf3Tinted;
        private Image cf4Tinted;
        private Image cf5Tinted;
        /// <summary>
        /// Set to 3 on every mouse-down and lowered once per captured frame, so a click shows cf5,
        /// cf3 and cf1 on three frames before the plain hud returns at 0.
        /// </summary>
        private int clickAnimation = 0;

        //session management instance
        private SessionManager sessionManager;

        //frame data                   
        private int[] dimensions = new int[2];
        private int[] coordinates = new int[2];
        private System.Windows.Forms.Timer captureTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Stays 1 until the first frame has been sent whole; every later tick takes the diff path.
        /// </summary>
        private int imageCounter = 1;
        /// <summary>
        /// imagesCaptured is also the key of the newest frame in frames, so keys start at 1.
        /// imagesSent includes the whole first frame.
        /// </summary>
        private int imagesCaptured = 0;
        private int imagesSent = 0;
        /// <summary>
        /// Cleared by stop. Ticks keep running without new captures until the queued frames are
        /// drained.
        /// </summary>
        public Boolean allowCapture = true;

        //captures fps
        public int fps = RecordIt.Properties.Settings.Default.fps;
        public bool captureAutoClick = false;

        /// <summary>
        /// Field order and types must match the Win32 CURSORINFO layout, because cbSize is computed
        /// from this struct and the native call fills it in place.
        /// </summary>
        struct CURSORINFO
        {
            public Int32 cbSize;   // Specifies the size, in bytes, of the structure. 
            public Int32 flags;    // Specifies the cursor state. This parameter can be one of the following values:
            public IntPtr hCursor; // Handle to the cursor. 
            public POINTAPI ptScreenPos; // A POINT structure that receives the screen coordinates of the cursor. 
        }

        struct POINTAPI
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// % keeps the sign of the value, so -3 % 2 is -1, which still counts as odd.
        /// </summary>
        public static bool IsOdd(int value)
        {
            return value % 2 != 0;
        }


        #endregion

        #region initialization
        public void start(int[] captureDimensions, int[] captureCoordinates, SessionManager sessionManager)
        {
            captureAutoClick = false;

            // && binds tighter than ||, so assets load when gestures are on with highlight 0, or
            // whenever highlight is 1.
            if (gesturesEnabled && AppData.highlight == 0 || AppData.highlight == 1)
            {

                rm = new ResourceManager("RecordIt.Properties.Resources", Assembly.GetExecutingAssembly());
                String[] fromProperties = RecordIt.Properties.Settings.Default.gesturesColor.Split(',');

                //format the color
                string[] array = fromProperties.Select(s => s.Trim()).ToArray();
                // The setting must hold at least three comma-separated integers in R, G, B order,
                // each 0 to 255. Fewer parts throw IndexOutOfRangeException, non-numbers
                // FormatException, and out-of-range values ArgumentException.
                gestureColor = Color.FromArgb(Convert.ToInt32(array[0]), Convert.ToInt32(array[1]), Convert.ToInt32(array[2]));

                //import assets in their original color
                hud = (System.Drawing.Image)rm.GetObject("hud");
                cf1 = (System.Drawing.Image)rm.GetObject("click_feedback001");
                cf2 = (System.Drawing.Image)rm.GetObject("click_feedback002");
                cf3 = (System.Drawing.Image)rm.GetObject("click_feedback003");
                cf4 = (System.Drawing.Image)rm.GetObject("click_feedback004");
                cf5 = (System.Drawing.Image)rm.GetObject("click_feedback005");

                //send everything to the custom bitmap colortint method, including color
                hudTinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)hud, gestureColor.B, gestureColor.G, gestureColor.R);
                cf1Tinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)cf1, gestureColor.B, gestureColor.G, gestureColor.R);
                cf2Tinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)cf2, gestureColor.B, gestureColor.G, gestureColor.R);
                cf3Tinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)cf3, gestureColor.B, gestureColor.G, gestureColor.R);
                cf4Tinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)cf4, gestureColor.B, gestureColor.G, gestureColor.R);
                cf5Tinted = UtilsStatic.ColorTint((System.Drawing.Bitmap)cf5, gestureColor.B, gestureColor.G, gestureColor.R);

                //enable mouse event handle
                m_mouseListener = new MouseKeyboardActivityMonitor.MouseHookListener(new MouseKeyboardActivityMonitor.WinApi.GlobalHooker());
                m_mouseListener.Enabled = true;
                m_mouseListener.MouseDownExt += new EventHandler<MouseKeyboardActivityMonitor.MouseEventExtArgs>(MouseListener_MouseDownExt);
            }

            //get capture region
            dimensions = captureDimensions;
            coordinates = captureCoordinates;

            //get session manager
            this.sessionManager = sessionManager;

            //initialize and start benchmark
            swt.Reset();
            swt.Start();

            //set place failed captures to 0
            saveFailed = 0;
            diffFailed = 0;

            if (AppData.appMode == "placeit")
            {
                //setup and start the region capture timer
                captureTimer.Interval = 69;
                captureTimer.Tick += new System.EventHandler(CaptureThread);
                captureTimer.Start();

                //get system path
                systemPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                //create folder for current recording session
                System.IO.Directory.CreateDirectory(systemPath + @"\recordit\" + AppData.sessionId);
            }

            else
            {
                //setup and start the catpure timer
                captureTimer.Interval = 1000 / fps;
                captureTimer.Tick += new System.EventHandler(CaptureThread);
                captureTimer.Start();
            }

        }

        public string systemPath;
        /// <summary>
        /// Runs on every mouse-down and restarts the highlight at its first image, even
        /// mid-sequence.
        /// </summary>
        private void MouseListener_MouseDownExt(object sender, MouseKeyboardActivityMonitor.MouseEventExtArgs e)
        {
            clickAnimation = 3;
        }
        #endregion
        #region stop
        public void stop()
        {
            // start creates m_mouseListener only when it loads the highlight images.
            if (m_mouseListener != null)
            {
                // The empty catch absorbs any dispose failure.
                try
                {
                    //dispose of the mouse handler
                    m_mouseListener.Dispose();
                }
                catch { }
            }
            
            // The timer is not stopped here. CaptureThread stops it once frames holds at most
            // one frame.
            allowCapture = false;
        }
        #endregion
        #region region capture - coming from a function
        //----------------------------------- CAPTURE REGION FROM FUNCTION
        public void Capture(object sender, EventArgs e)
        {
            //get image - copied from the screen
            Image img = CaptureScreen(coordinates[0], coordinates[1], dimensions[0], dimensions[1]);

            //overlay cursor on top
            Graphics g = Graphics.FromImage(img);

            //gesture feedback
            if (gesturesEnabled)
            {
                if (clickAnimation == 0)
                {
                    // Draw offsets are screen coordinates minus the region origin minus half the
                    // image size, so the image is centred on the cursor.
                    g.DrawImage(hudTinted, Cursor.Position.X - coordinates[0] - hudTinted.Width / 2, Cursor.Position.Y - coordinates[1] - hudTinted.Height / 2);
                }
                else
                {
                    if (clickAnimation == 3)
                    {
                        g.DrawImage(cf5Tinted, Cursor.Position.X - coordinates[0] - cf5Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf5Tinted.Height / 2);
                    }
                    else if (clickAnimation == 2)
                    {
                        g.DrawImage(cf3Tinted, Cursor.Position.X - coordinates[0] - cf3Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf3Tinted.Height / 2);
                    }
                    else if (clickAnimation == 1)
                    {
                        g.DrawImage(cf1Tinted, Cursor.Position.X - coordinates[0] - cf1Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf1Tinted.Height / 2);
                    }
                    clickAnimation -= 1;
                }
            }
            else
            {
                //gets the cursor info
                CURSORINFO pci;
                // cbSize must be set before GetCursorInfo, which otherwise fails and leaves the
                // cursor undrawn.
                pci.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

                //checks if cursor is visible
                if (GetCursorInfo(out pci) && (pci.flags == CURSOR_SHOWING))
                {
                    // While the HDC is held, other calls on g fail, so it is released before the
                    // frame is encoded and disposed.
                    System.IntPtr hdc = g.GetHdc();    // handle to a device context 

                    DrawIcon(hdc,
                        pci.ptScreenPos.x - coordinates[0],
                        pci.ptScreenPos.y - coordinates[1],
                        pci.hCursor);

                    g.ReleaseHdc(hdc);
                }
            }
            g.Save();

            //push current image byte array to session frame buffer
            byte[] imgData = imageToByteArray(img);
            // This path pushes complete frames with no diffing.
            sessionManager.pushFrame(imgData);

            //dispose capture
            img.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Copies the w by h screen area whose top-left is at x, y into a new bitmap that the
        /// caller must dispose.
        /// </summary>
        private static Bitmap CaptureScreen(int x, int y, int w, int h)
        {
            //obtain screen
            Bitmap printscreen = new Bitmap(w, h);
            using (Graphics graphics = Graphics.FromImage(printscreen))
            {
                graphics.CopyFromScreen(x, y,
                    0, 0,
                    new System.Drawing.Size(w, h),
                    CopyPixelOperation.SourceCopy);
            }
            return printscreen;
        }
        #endregion
        #region move cursor on startup for placeit
        public static void LeftMouseClick(int xpos, int ypos)
        {
            // The cursor is moved first, so the down/up pair lands on the target point.
            SetCursorPos(xpos, ypos);
            mouse_event(MOUSEEVENTF_LEFTDOWN,xpos,ypos, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, xpos, ypos, 0, 0);
        }
        #endregion
        #region capture thread controller- placeit version
        /// <summary>
        /// Timer tick. It may send the auto-click, starts one capture thread while capture is
        /// allowed, sends the first frame whole and then starts one diff thread per tick. When
        /// nothing is left to send after stop, it ends the recording.
        /// </summary>
        public void CaptureThread(object sender, EventArgs e)
        {
            if (AppData.appMode == "placeit")
            {
                //click on start gui button automatically after 360 captured frames, then disable this feature
                if (imagesCaptured > 360 && captureAutoClick == false)
                {
                    // Runs once per start, since captureAutoClick is reset there. More than 360
                    // frames at 69 ms is roughly 25 s of ticks. The click lands 5 px inside the
                    // button's Location.
                    Point loc = AppData.buttons.Location;
                    LeftMouseClick(loc.X + 5, loc.Y + 5);
                    captureAutoClick = true;
                }
            }
            else
            {
                //click on start gui button automatically after 1200 captured frames, then disable this feature
                if (imagesCaptured > 1200 && captureAutoClick == false)
                {
                    // Same once-per-start click, after more than 1200 captured frames.
                    Point loc = AppData.buttons.Location;
                    LeftMouseClick(loc.X + 5, loc.Y + 5);
                    captureAutoClick = true;
                }
            }
            
            //functionCounter used to dispose when countdown app.dispose runs
            functionCounter++;

            // A new thread per tick, so captures overlap when one takes longer than the interval.
            if (allowCapture)
            {
                //create new capture thread that executes parallel to current capturer
                new Thread(new ThreadStart(captureImageWhile)) { Name = "threadCapture" }.Start();

            }

            //once frames reaches the required capture intervals
            if (frames.Count > 1)
            {
                //1) capture interval -> first: capture, second diff
                if (imageCounter == 1)
                {
                    //at least 1 frame captured send the first image to the stream
                    Bitmap c1;
                    lock (frameLock)
                    {
                        c1 = (System.Drawing.Bitmap)frames[1].Clone();
                    }

                    //save clone to frame buffer
                    byte[] imgData = imageToByteArray(c1);
                    // The first frame goes out whole as the base for the later differences. It
                    // stays in frames as the first frame of the first diff pair.
                    sessionManager.pushFrame(imgData);
                    c1.Dispose();

                    //advance counters
                    imageCounter += 1;
                    imagesSent++;
                }
                else
                {
                    //2) all other intervals: capture and diff
                    //diff once there are at least two frames, executes parallel to ongoing capture
                    ThreadStart diff = new ThreadStart(() =>
                    {
                        // Only acts while captured frames remain unsent.
                        if(imagesCaptured > imagesSent)
                        {
                            if (AppData.appMode == "placeit")
                            {
                                //if there's one image ready for sending - save it instead
                                if (imagesCaptured > imagesToDisk && frames.Count > 2)
                                {
                                    // isSaving lets only one save run at a time in this mode.
                                    if (!isSaving)
                                    {
                                        try
                                        {
                                            isSaving = true;

                                            //send it to the temp files
                                            frames[imagesToDisk + 1].Save(systemPath + @"\recordit\" + AppData.sessionId + @"\" + "tmp-" + imagesToDisk + 1 + ".png", System.Drawing.Imaging.ImageFormat.Png);

                                            //register its path in the disk dictionary
                                            framePaths.Add(imagesToDisk + 1, systemPath + @"\recordit\" + AppData.sessionId + @"\" + "tmp-" + imagesToDisk + 1 + ".png");

                                            // Frame imagesToDisk + 1 leaves RAM only after its
                                            // file is written and its path registered, so the disk
                                            // diff can read it back.
                                            if(frames.Count > 2){
                                                //free up RAM
                                                frames.Remove(imagesToDisk + 1);
                                            }
                                            

                                            //increase control variable to check against imagesCaptured
                                            imagesToDisk += 1;

                                            //update progress value
                                            AppData.unsentFrames = imagesCaptured + imagesCapturing - 1 - 2 - 1;

                                            isSaving = false;

                                            //trigger GC
                                            System.GC.Collect();

                                        }
                                        catch
                                        {
                                            isSaving = false;
                                            Console.WriteLine("CANT SAVE IMAGE");

                                            //detect when trying to save fails 36 times
                                            saveFailed += 1;
                                            // After 36 failed saves the timer stops and
                                            // AppData.error reports the failure.
                                            if (saveFailed >= 36)
                                            {
                                                captureTimer.Stop();
                                                captureTimer.Dispose();

                                                AppData.error = "error_placeit_save";
                                            }

                                        }

                                    }
                                }
                                //otherwise diff saved instances
                                else
                                {
                                    // placeitDiffedCounter starts at 1, so the first pair is
                                    // frames 1 and 2. It must stay below imagesCaptured - 2; with
                                    // 10 frames captured the last pair allowed is 7 and 8.
                                    if (placeitDiffedCounter < imagesCaptured - 2)
                                    {
                                        // Only one disk diff runs at a time in this mode.
                                        if (imagesDiffing == 0)
                                        {
                                            imagesDiffing += 1;

                                            //load two consecutive images for diffing from disk
                                            Bitmap c1 = (Bitmap)Bitmap.FromFile(framePaths[placeitDiffedCounter]);
                                            // Bitmap.FromFile keeps each file open until the
                                            // bitmap is disposed, so both are disposed right after
                                            // the diff.
                                            Bitmap c2 = (Bitmap)Bitmap.FromFile(framePaths[placeitDiffedCounter + 1]);
                                            //send them to diffing 
                                            diffImagePlace(c1, c2);
                                            //dispose
                                            c1.Dispose();
                                            c2.Dispose();

                                            //trigger GC
                                            System.GC.Collect();

                                            imagesDiffing -= 1;
                                        }
                                    }
                                    else if (allowCapture == false)
                                    {
                                        // Once capture has stopped and every spooled pair is sent,
                                        // the unsaved frame is dropped so frames can fall to one
                                        // entry; while capturing it still has to be spooled.
                                        // Dictionary.Remove on a missing key returns false and
                                        // does not throw.
                                        frames.Remove(imagesToDisk + 1);
                                    }
                                }
                            }
                            else
                            {
                                // A frame missing from frames throws KeyNotFoundException, which
                                // is caught and counted below.
                                try
                                {
                                    //select which one to send - one from middle first or two last
                                    int uploadQ = imagesCaptured - imagesSent;

                                    //two in queue diff first one completely, second from middle
                                    if (imagesDiffing == 1 && uploadQ > 1)
                                    {
                                        // Only reached when an earlier diff failed midway: with at
                                        // least two frames queued, this diffs the pair one ahead of
                                        // imagesSent.
                                        Bitmap c1 = (System.Drawing.Bitmap)frames[imagesSent + 1].Clone();
                                        Bitmap c2 = (System.Drawing.Bitmap)frames[imagesSent + 2].Clone();

                                        //send them to diffing 
                                        diffImage(c1, c2);

                                        //dispose
                                        c1.Dispose();
                                        c2.Dispose();
                                    }
                                    // diff queue list i and i+1
                                    else if (imagesDiffing == 0)
                                    {
                                        // Normal case: with imagesSent 1 this diffs frames 1 and
                                        // 2. diffImage then raises imagesSent to 2 and drops frame
                                        // 1.
                                        Bitmap c1 = (System.Drawing.Bitmap)frames[imagesSent].Clone();
                                        Bitmap c2 = (System.Drawing.Bitmap)frames[imagesSent + 1].Clone();

                                        //send them to diffing 
                                        diffImage(c1, c2);

                                        //dispose
                                        c1.Dispose();
                                        c2.Dispose();
                                    }
                                }
                                catch
                                {
                                    Console.WriteLine("+ CANT DIFF");

                                    // detect when trying to diff fails 12 times
                                    diffFailed += 1;
                                    // After 12 diff failures in the session the timer stops and
                                    // AppData.error reports the failure.
                                    if (diffFailed >= 12)
                                    {
                                        captureTimer.Stop();
                                        captureTimer.Dispose();
                                        AppData.error = "error_diff";
                                    }
                                }                               
                            }
                        }
                        else
                        {
                            // Once capture is stopped and everything is sent, the last sent frame
                            // is dropped so frames can fall to one entry and the end branch
                            // below runs.
                            if (allowCapture == false)
                            {
                                //discard the last imaeg
                                frames.Remove(imagesSent);
                            }
                        }
                    });

                    // One diff thread per tick, running alongside the capture threads. Under
                    // frameLock the diffs run one at a time, so they reach the session in frame
                    // order, and each finds imagesDiffing at 0.
                    new Thread(() => { lock (frameLock) { diff(); } }) { Name = "threadDiffing" }.Start();

                    //adjust this counter so that it stays within parameters
                    imageCounter += 1;
                }
            }

            //end of acquisition routine
            else
            {
                // Reached when frames holds at most one frame. After stop that ends the
                // recording and tells the upload controller it is finished.
                if (allowCapture == false)
                {
                    captureTimer.Stop();
                    captureTimer.Dispose();

                    AppData.uploadController.finished = true;
                    Console.WriteLine("-----------------------------------------checkForUploadCompletion 5");
                    AppData.uploadController.checkForUploadCompletion();
                }
            }

            // Leaving the recording state stops ticking even with frames still queued.
            if (AppData.appState == "idle")
            {
                captureTimer.Stop();
                captureTimer.Dispose();
            }
        }
        #endregion

        #region regular capture thread
        //--------------ADDITION TO PIPE: CURSOR CAPTURED THREAD ONE SHOT
        public void captureImage()
        {

            //trigger lock
            imagesCapturing += 1;

            //get image - copied from the screen
            Bitmap beforePipe = CaptureScreen(coordinates[0], coordinates[1], dimensions[0], dimensions[1]);

            //overlay cursor on top
            Graphics g = Graphics.FromImage(beforePipe);

            //gesture feedback
            if ( (gesturesEnabled && AppData.highlight == 0 || AppData.highlight == 2) || (AppData.highlight == 2))
            {
                if (clickAnimation == 0)
                {
                    g.DrawImage(hudTinted, Cursor.Position.X - coordinates[0] - hudTinted.Width / 2, Cursor.Position.Y - coordinates[1] - hudTinted.Height / 2);
                }
                else
                {
                    if (clickAnimation == 3)
                    {
                        g.DrawImage(cf5Tinted, Cursor.Position.X - coordinates[0] - cf5Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf5Tinted.Height / 2);
                    }
                    else if (clickAnimation == 2)
                    {
                        g.DrawImage(cf3Tinted, Cursor.Position.X - coordinates[0] - cf3Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf3Tinted.Height / 2);
                    }
                    else if (clickAnimation == 1)
                    {
                        g.DrawImage(cf1Tinted, Cursor.Position.X - coordinates[0] - cf1Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf1Tinted.Height / 2);
                    }
                    clickAnimation -= 1;
                }
            }
            else
            {
                //gets the cursor info
                CURSORINFO pci;
                pci.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

                //checks if cursor is visible
                if (GetCursorInfo(out pci) && (pci.flags == CURSOR_SHOWING))
                {
                    System.IntPtr hdc = g.GetHdc();    // handle to a device context 

                    DrawIcon(hdc,
                        pci.ptScreenPos.x - coordinates[0],
                        pci.ptScreenPos.y - coordinates[1],
                        pci.hCursor);

                    g.ReleaseHdc(hdc);
                }
            }
            g.Save();

            //count images
            imagesCaptured += 1;

            //add to dictionary so that it can be diffed
            Bitmap b = beforePipe.Clone() as Bitmap;
            frames.Add(imagesCaptured, b);

            //dispose capture
            beforePipe.Dispose();
            g.Dispose();

            //sw is a variable that benchmarks 
            sw.Stop();

            //trigger unlock lock
            imagesCapturing -= 1;
        }

        /// <summary>
        /// Thread body started by each tick. It captures one frame, draws the overlay, stores a
        /// copy under the next frame number and logs timing.
        /// </summary>
        public void captureImageWhile()
        {
            // Any failure is logged and the frame is dropped. imagesCaptured rises only once the
            // frame is stored under its number.
            try
            {
                //trigger lock
                Interlocked.Increment(ref imagesCapturing);

                sw.Reset();
                sw.Start();

                //get image - copied from the screen
                Bitmap beforePipe = CaptureScreen(coordinates[0], coordinates[1], dimensions[0], dimensions[1]);

                //overlay cursor on top
                Graphics g = Graphics.FromImage(beforePipe);

                //gesture feedback
                if ((gesturesEnabled && AppData.highlight == 0 || AppData.highlight == 1) || (AppData.highlight == 1))
                {
                    // Same condition as the one that loads the tinted images in start, so they
                    // exist whenever this branch runs.
                    if (clickAnimation == 0)
                    {
                        // With the cursor at 500,300, the region origin at 100,100 and a 40x40
                        // hud, the hud is drawn at 380,180.
                        g.DrawImage(hudTinted, Cursor.Position.X - coordinates[0] - hudTinted.Width / 2, Cursor.Position.Y - coordinates[1] - hudTinted.Height / 2);
                    }
                    else
                    {
                        if (clickAnimation == 3)
                        {
                            g.DrawImage(cf5Tinted, Cursor.Position.X - coordinates[0] - cf5Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf5Tinted.Height / 2);
                        }
                        else if (clickAnimation == 2)
                        {
                            g.DrawImage(cf3Tinted, Cursor.Position.X - coordinates[0] - cf3Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf3Tinted.Height / 2);
                        }
                        else if (clickAnimation == 1)
                        {
                            g.DrawImage(cf1Tinted, Cursor.Position.X - coordinates[0] - cf1Tinted.Width / 2, Cursor.Position.Y - coordinates[1] - cf1Tinted.Height / 2);
                        }
                        // Overlapping captures may both take the last step; it stops at 0.
                        clickAnimation = Math.Max(clickAnimation - 1, 0);
                    }
                }
                else
                {
                    //gets the cursor info
                    CURSORINFO pci;
                    pci.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

                    //checks if cursor is visible
                    if (GetCursorInfo(out pci) && (pci.flags == CURSOR_SHOWING))
                    {
                        System.IntPtr hdc = g.GetHdc();    // handle to a device context 

                        DrawIcon(hdc,
                            pci.ptScreenPos.x - coordinates[0],
                            pci.ptScreenPos.y - coordinates[1],
                            pci.hCursor);

                        g.ReleaseHdc(hdc);
                    }
                }
                g.Save();
                

                //add to dictionary so that it can be diffed
                Bitmap b = beforePipe.Clone() as Bitmap;
                // Overlapping captures and the diff threads share frames and the counters
                // through frameLock; the frame is stored before it is counted.
                lock (frameLock)
                {
                    frames.Add(imagesCaptured + 1, b);

                    //count images
                    imagesCaptured += 1;
                }
                beforePipe.Dispose();
                g.Dispose();

                //sw is a variable that benchmarks 
                sw.Stop();
                Console.WriteLine("************ Capture " + sw.Elapsed.Milliseconds);
                totalCapture += sw.Elapsed.Milliseconds;
                // imagesCaptured is at least 1 here, so there is no division by zero. The average
                // uses integer division.
                avgCapture = totalCapture / imagesCaptured;
                Console.WriteLine("------------ Avg Capture " + avgCapture);
                sw.Reset();
                sw.Start();

                //swt is another benchmarking timer
                swt.Stop();
                Console.WriteLine("************ Timer " + swt.Elapsed.Milliseconds);
                totalTimer += swt.Elapsed.Milliseconds;
                avgTimer = totalTimer / imagesCaptured;
                Console.WriteLine("------------ Avg Timer " + avgTimer);
                swt.Reset();
                swt.Start();

                //trigger unlock lock
                Interlocked.Decrement(ref imagesCapturing);

                //trigger GC
                System.GC.Collect();
            }
            catch(Exception e)
            {
                Console.WriteLine("The e: " +e);
                Interlocked.Decrement(ref imagesCapturing);
            }
        }
        #endregion
        #region diff - placeit
        //---------------------- DIFF IMAGE AND SAVE INTO STREAMPIPE
        public void diffImagePlace(Bitmap bi, Bitmap ic)
        {
            //obtain the difference of the two images
            Bitmap encode = ImageTool.GetDifferenceImage(bi, ic);

            //push the diff to the session frame buffer
            byte[] imgData = imageToByteArray(encode);
            sessionManager.pushFrame(imgData);

            encode.Dispose();

            // Moves the disk pair forward one frame: the next diff reads placeitDiffedCounter and
            // the one after it.
            imagesSent += 1;
            placeitDiffedCounter += 1;
        }
        #endregion
        #region diff - createit
        //---------------------- DIFF IMAGE AND SAVE INTO STREAMPIPE
        public void diffImage(Bitmap bi, Bitmap ic)
        {
            //trigger lock
            imagesDiffing += 1;

            //obtain the difference of the two images
            Bitmap encode = ImageTool.GetDifferenceImage(bi, ic);

            // The caller disposes bi and ic; only the difference image is disposed here.
            byte[] imgData = imageToByteArray(encode);
            sessionManager.pushFrame(imgData);

            encode.Dispose();

            imagesSent += 1;

            // imagesSent - 1 is the older frame of the pair just sent. The newer one stays as the
            // base for the next diff.
            frames.Remove(imagesSent - 1);

            //trigger unlock
            imagesDiffing -= 1;

            // Progress value: the frames still queued, less the diffs in flight.
            if (isCapturing)
            {
                //update the unsentFrames attribute the application controller uses to feed back
                //one frame is in the dictionary still in RAM pending save
                AppData.unsentFrames = ((frames.Count + 1) - imagesDiffing - 1);
            }
            else
            {
                AppData.unsentFrames = (frames.Count - imagesDiffing - 1);
            }

        }
        #endregion

        #region helper functions
        //Image to byte array
        public static byte[] imageToByteArray(System.Drawing.Image image)
        {

            // PNG is lossless, so the difference bytes reach the session exactly. A lossy format
            // would break the wrap-around arithmetic of the diff.
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns null when no installed codec matches the format.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        #endregion

        //for debug 
        private Stopwatch sw = new System.Diagnostics.Stopwatch();
        private Stopwatch swt = new Stopwatch();
        /// <summary>
        /// Frame number, from 1, to bitmap. Capture threads add entries and diff threads read and
        /// remove them.
        /// </summary>
        private Dictionary<int, Image> frames = new Dictionary<int, Image>();
        /// <summary>
        /// Held while a capture thread stores a frame, while the first frame is copied and for
        /// the whole of each diff thread.
        /// </summary>
        private readonly object frameLock = new object();
        /// <summary>
        /// Disk path of each saved placeit frame, keyed by the same frame number.
        /// </summary>
        private Dictionary<int, String> framePaths = new Dictionary<int, String>();
        private int functionCounter = 0;
        private int imagesToDisk = 0;
        /// <summary>
        /// Frame number of the older image in the next disk diff pair.
        /// </summary>
        private int placeitDiffedCounter = 1;

        //mouse events
        private MouseKeyboardActivityMonitor.MouseHookListener m_mouseListener;

        public int saveFailed;
        public int diffFailed;

        //flags
        private Boolean isSaving = false;
        private Boolean isCapturing = false;
        /// <summary>
        /// Counts of diffs and captures in progress, used as gates by the tick and the diff
        /// threads.
        /// </summary>
        private int imagesDiffing = 0;
        private int imagesCapturing = 0;

        //GC stats
        private int totalTimer = 0;
        private int totalCapture = 0;
        private int avgTimer = 0;
        private int avgCapture = 0;

    }



}
