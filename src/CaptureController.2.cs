/*
 * Records a screen region as a stream of PNG frames handed to a SessionManager. A WinForms timer
 * started by start calls CaptureThread on each tick, and each tick may start a thread that grabs
 * the region with captureImageWhile, draws either a tinted highlight driven by a global mouse hook
 * or the system cursor, and stores the result in frames. The same tick sends frame 1 whole once,
 * then starts diff threads that push the per-byte difference of consecutive frames from ImageTool
 * and drop frames no longer needed; in placeit mode frames are first written to PNG files and
 * pairs are reloaded from disk. After stop clears allowCapture, ticks stop capturing and drain
 * what is pending; once at most one frame is left, they stop the timer and mark the upload
 * finished. ImageTool's difference wraps modulo 256 per byte, so RestoreDiff adding it back to the
 * earlier frame yields the later one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RecordIt.Properties;

using System.IO;

using System.Threading;
using System.Resources;
using System.Reflection;

using System.Diagnostics;

using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;

namespace RecordIt
{
    /// <summary>
    /// Captures a screen region on a WinForms timer, overlays the cursor or a tinted highlight, and
    /// sends the first frame whole and every later frame as a difference from the one before it.
    /// Frames are kept in the frames dictionary, keyed by capture index starting at 1. In
    /// "placeit" mode they are spooled to PNG files first and diffed from disk.
    /// </summary>
    class CaptureController
    {
        #region Fields
        /// <summary>
        /// Read once by the field initializer, so changing the setting later has no effect on an
        /// existing controller.
        /// </summary>
        private bool gesturesEnabled = Settings.Default.gestures;
        private ResourceManager rm;

        /// <summary>
        /// Parsed in start from the gesturesColor setting, which is read as "R, G, B".
        /// </summary>
        public Color gestureColor;

        /// <summary>
        /// Untinted overlay images loaded from resources in start; only the tinted copies below are
        /// drawn onto frames.
        /// </summary>
        private Image hud;
        private Image cf1;
        private Image cf2;
        private Image cf3;
        private Image cf4;
        private Image cf5;

        /// <summary>
        /// The tinted copies that are drawn: hudTinted while no click feedback runs, then
        /// cf5Tinted, cf3Tinted and cf1Tinted on the three highlighted captures after a click. They
        /// are set only in start, under the same condition captureImageWhile uses to draw them.
        /// </summary>
        private Bitmap hudTinted;
        private Image cf1Tinted;
        private Image cf2Tinted;
        private Image cf3Tinted;
        private Image cf4Tinted;
        private Image cf5Tinted;

        /// <summary>
        /// Captures left in the click feedback. The mouse hook sets it to 3, each highlighted
        /// capture counts it down, and 0 means the plain hud is drawn.
        /// </summary>
        private int clickAnimation = 0;

        /// <summary>
        /// Common application data folder; placeit frames are spooled under
        /// systemPath\recordit\&lt;sessionId&gt;.
        /// </summary>
        public string systemPath;

        /// <summary>
        /// Created in start only when the highlight is drawn; stop disposes it only if it was
        /// created.
        /// </summary>
        private MouseHookListener m_mouseListener;

        /// <summary>
        /// Set while a placeit frame is written to disk; it is cleared again on success and on
        /// failure, so a later diff thread can retry.
        /// </summary>
        private Boolean isSaving = false;
        /// <summary>
        /// Chooses which of the two unsentFrames formulas diffImage uses.
        /// </summary>
        private bool isCapturing = false;

        /// <summary>
        /// Non-zero while diffImage or a placeit disk diff is working on a pair; the diff threads
        /// test it to decide whether, and which pair, to diff.
        /// </summary>
        int imagesDiffing = 0;
        /// <summary>
        /// The count of captures in progress. It is added back in when AppData.unsentFrames is
        /// estimated in placeit mode.
        /// </summary>
        int imagesCapturing = 0;

        /// <summary>
        /// Running sums in milliseconds and their averages over imagesCaptured; they are only
        /// written to the console.
        /// </summary>
        int totalTimer = 0;
        int totalCapture = 0;
        int avgTimer = 0;
        int avgCapture = 0;

        /// <summary>
        /// Counts timer ticks; it is only incremented in CaptureThread.
        /// </summary>
        int functionCounter = 0;

        /// <summary>
        /// dimensions is {width, height} and coordinates is {x, y} of the region in screen pixels;
        /// start replaces both with the caller's arrays, and overlays subtract coordinates to get
        /// region-local positions.
        /// </summary>
        int[] dimensions = new int[2];
        int[] coordinates = new int[2];
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so CaptureThread itself runs there and
        /// hands capture and diffing to new threads.
        /// </summary>
        System.Windows.Forms.Timer captureTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Stays 1 until frame 1 has been sent whole, then rises by one on each tick that starts a
        /// diff thread.
        /// </summary>
        int imageCounter = 1;
        /// <summary>
        /// True while recording. Once stop clears it, CaptureThread starts no more captures and,
        /// after the pending frames are drained, stops the timer.
        /// </summary>
        public Boolean allowCapture = true;
        /// <summary>
        /// Frames per second from settings, used for the timer interval outside placeit mode.
        /// </summary>
        public int fps = Settings.Default.fps;

        /// <summary>
        /// sw times a single capture; swt times the gap between one stored frame and the next (or
        /// from start to the first).
        /// </summary>
        Stopwatch sw = new Stopwatch();
        Stopwatch swt = new Stopwatch();

        /// <summary>
        /// Keyed by capture index from 1. Outside placeit it holds the frames not yet sent plus the
        /// last sent frame, which is the base for the next diff.
        /// </summary>
        private Dictionary<int, System.Drawing.Image> frames = new Dictionary<int, System.Drawing.Image>();
        /// <summary>
        /// Held while a capture thread stores a frame, while the first frame is copied and for the
        /// whole of each diff thread.
        /// </summary>
        private readonly object frameLock = new object();
        /// <summary>
        /// Placeit only: maps a frame index to the PNG it was spooled to, so frame n is read back
        /// from framePaths[n].
        /// </summary>
        private Dictionary<int, string> framePaths = new Dictionary<int, string>();
        
        /// <summary>
        /// Number of frames stored so far, which is also the key of the newest frame in frames.
        /// </summary>
        int imagesCaptured = 0;

        /// <summary>
        /// Number of frames pushed to the session: the whole first frame plus one per diff.
        /// </summary>
        int imagesSent = 0;

        /// <summary>
        /// Number of frames spooled to disk in placeit mode; the next frame to save is imagesToDisk
        /// + 1.
        /// </summary>
        private int imagesToDisk = 0;

        /// <summary>
        /// Index of the older file in the next placeit pair to diff, starting with files 1 and 2.
        /// </summary>
        int placeitDiffedCounter = 1;
        #endregion

        #region WinApi
        /// <summary>
        /// Mirrors the Win32 POINT structure; sequential layout keeps the field order for
        /// marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINTAPI
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Mirrors the Win32 CURSORINFO structure. cbSize has to hold the structure's size before
        /// GetCursorInfo is called, which each capture method sets with Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CURSORINFO
        {
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public POINTAPI ptScreenPos;
        }

        [DllImport("user32.dll", EntryPoint = "GetCursorInfo")]
        private static extern bool GetCursorInfo(out CURSORINFO pci);

        [DllImport("user32.dll", EntryPoint = "DrawIcon")]
        private static extern bool DrawIcon(IntPtr hDC, int X, int Y, IntPtr hIcon);
        /// <summary>
        /// Compared with ==, so the cursor is drawn only when flags is exactly this value.
        /// </summary>
        private const Int32 CURSOR_SHOWING = 0x00000001;
        #endregion
        #region CaptureImage
        /// <summary>
        /// For negative odd values value % 2 is -1, which is still non-zero, so IsOdd(-3) is true
        /// and IsOdd(0) is false.
        /// </summary>
        public static Boolean IsOdd(int value)
        {
            return value % 2 == 0 ? false : true;
        }
        #endregion
        #region LifeCycle
        /// <summary>
        /// Starts capturing the region at captureCoordinates with size captureDimensions, both
        /// given as {x, y} and {width, height}. When captureImageWhile draws the highlight (gestures
        /// on with highlight 0, or highlight 1), it first loads and tints the overlay images and
        /// hooks global mouse-downs.
        /// </summary>
        public void start(int[] captureDimensions, int[] captureCoordinates, SessionManager sessionManager)
        {
            // && binds tighter than ||, so this means (gestures on and highlight 0) or highlight
            // 1, the same test captureImageWhile uses before drawing the tinted images.
            if (gesturesEnabled && AppData.highlight == 0 || AppData.highlight == 1)
            {
                rm = new ResourceManager("RecordIt.Properties.Resources", Assembly.GetExecutingAssembly());

                // For "255, 128, 0" this gives R 255, G 128, B 0. Fewer than three parts or a
                // non-number throws here, before the hook is installed.
                String[] cp = Settings.Default.gesturesColor.Split(',');
                String[] colorParts = cp.Select(s => s.Trim()).ToArray();

                gestureColor = Color.FromArgb(Convert.ToInt32(colorParts[0]), Convert.ToInt32(colorParts[1]), Convert.ToInt32(colorParts[2]));

                hud = (Image)rm.GetObject("hud");
                cf1 = (Image)rm.GetObject("click_feedback001");
                cf2 = (Image)rm.GetObject("click_feedback002");
                cf3 = (Image)rm.GetObject("click_feedback003");
                cf4 = (Image)rm.GetObject("click_feedback004");
                cf5 = (Image)rm.GetObject("click_feedback005");

                // The color components are passed in B, G, R order.
                hudTinted = UtilsStatic.ColorTint((Bitmap)hud, gestureColor.B, gestureColor.G, gestureColor.R);
                cf1Tinted = UtilsStatic.ColorTint((Bitmap)cf1, gestureColor.B, gestureColor.G, gestureColor.R);
                cf2Tinted = UtilsStatic.ColorTint((Bitmap)cf2, gestureColor.B, gestureColor.G, gestureColor.R);
                cf3Tinted = UtilsStatic.ColorTint((Bitmap)cf3, gestureColor.B, gestureColor.G, gestureColor.R);
                cf4Tinted = UtilsStatic.ColorTint((Bitmap)cf4, gestureColor.B, gestureColor.G, gestureColor.R);
                cf5Tinted = UtilsStatic.ColorTint((Bitmap)cf5, gestureColor.B, gestureColor.G, gestureColor.R);

                // A global hook sees mouse-downs anywhere on the screen, not only inside the
                // captured region.
                m_mouseListener = new MouseKeyboardActivityMonitor.MouseHookListener(new GlobalHooker());

                m_mouseListener.Enabled = true;
                m_mouseListener.MouseDownExt += MouseListener_MouseDownExt;
            }
            this.dimensions = captureDimensions;
            this.coordinates = captureCoordinates;
            this.sessionManager = sessionManager;

            // Restarted here so the first "Timer" reading measures from start to the first stored
            // frame.
            this.swt.Reset();
            this.swt.Start();

            // Placeit uses a fixed 69 ms interval, about 14.5 ticks a second whatever fps is.
            // CreateDirectory builds any missing parent folders and does nothing if the folder
            // already exists.
            if(AppData.appMode == "placeit")
            {
                captureTimer.Interval = 69;
                captureTimer.Tick += new EventHandler(this.CaptureThread);
                captureTimer.Start();
                systemPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                Directory.CreateDirectory(systemPath + @"\recordit\" + AppData.sessionId);

            } else { 
                // Integer division: fps 15 gives 66 ms, and fps 0 throws DivideByZeroException.
                captureTimer.Interval = 1000 / fps;
                captureTimer.Tick += new EventHandler(this.CaptureThread);
                captureTimer.Start();
            }
        }

        /// <summary>
        /// Any button down restarts the feedback at 3, even in the middle of an animation.
        /// </summary>
        private void MouseListener_MouseDownExt(object sender, MouseEventExtArgs e)
        {
            this.clickAnimation = 3;
        }

        /// <summary>
        /// The timer keeps running after this, so CaptureThread can still send the pending frames
        /// before it stops the timer itself.
        /// </summary>
        public void stop()
        {
            if (m_mouseListener != null)
            {
                m_mouseListener.Dispose();
            }
            this.allowCapture = false;
        }

        /// <summary>
        /// Takes one frame synchronously and pushes it whole as PNG, with no diff. It does not
        /// store the frame in frames or count it, and it picks the overlay from gesturesEnabled
        /// alone.
        /// </summary>
        public void Capture(object sender, EventArgs e)
        {
            Image g = CaptureImage.CaptureScreentoClipboard(
                this.coordinates[0],
                this.coordinates[1],
                this.dimensions[0],
                this.dimensions[1]
            );

            Graphics h = Graphics.FromImage(g);

            CURSORINFO pci = new CURSORINFO();

            if (gesturesEnabled)
            {
                if (clickAnimation == 0)
                {
                    // Centres the overlay on the cursor: cursor (500,400), region origin (100,100)
                    // and a 60×60 hud give (370,270).
                    h.DrawImage(this.hudTinted,
                        Cursor.Position.X - coordinates[0] - (this.hudTinted.Width / 2),
                        Cursor.Position.Y - coordinates[1] - (this.hudTinted.Height / 2)
                    );
                }
                else
                {
                    if (clickAnimation == 3)
                    {
                        h.DrawImage(this.cf5Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf5Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf5Tinted.Height / 2)
                        );
                    }
                    else if (clickAnimation == 2)
                    {
                        h.DrawImage(this.cf3Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf3Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf3Tinted.Height / 2)
                        );
                    }
                    else if (clickAnimation == 1)
                    {
                        h.DrawImage(this.cf1Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf1Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf1Tinted.Height / 2)
                        );
                    }
                    clickAnimation--;
                }
            } else { 
                // GetCursorInfo reads cbSize, so it has to be set before the call.
                pci.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CURSORINFO));
                if (GetCursorInfo(out pci))
                {
                    if (pci.flags == CURSOR_SHOWING)
                    {
                        // The position is the cursor's screen position minus the region origin.
                        // GetHdc locks the Graphics for GDI use, so ReleaseHdc must come before
                        // any further GDI+ drawing on h or its disposal.
                        DrawIcon(h.GetHdc(), pci.ptScreenPos.x - this.coordinates[0], pci.ptScreenPos.y - this.coordinates[1], pci.hCursor);
                        h.ReleaseHdc();
                    }
                }
            }

            h.Save();

            byte[] image1 = imageToByteArray(g);

            sessionManager.pushFrame(image1);

            g.Dispose();
            h.Dispose();
        }

        /// <summary>
        /// Returns a new w×h bitmap holding the screen rectangle whose top-left is (x,y), copied to
        /// the bitmap's own top-left.
        /// </summary>
        static Bitmap CaptureScreen(int x, int y, int w, int h)
        {
            Bitmap b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.CopyFromScreen(x, y, 0, 0, new Size(w, h), CopyPixelOperation.SourceCopy);
            }
            return b;
        }

        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll", EntryPoint = "mouse_event")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);
        public const int MOUSEEVENTF_LEFTDOWN = 0x02;
        public const int MOUSEEVENTF_LEFTUP = 0x04;

        /// <summary>
        /// Moves the cursor, then sends left down and left up. With no move flag, mouse_event does
        /// not treat dx and dy as motion, so the click lands where SetCursorPos put the cursor.
        /// </summary>
        public static void LeftMouseClick(int xpos, int ypos)
        {
            SetCursorPos(xpos, ypos);
            mouse_event(MOUSEEVENTF_LEFTDOWN, xpos, ypos, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, xpos, ypos, 0, 0);
        }

        /// <summary>
        /// Set by start; every frame or diff is pushed here.
        /// </summary>
        private SessionManager sessionManager;

        /// <summary>
        /// Runs on each timer tick: it enforces the frame limit, starts a capture, and then either
        /// sends frame 1, starts one diff thread, or, once capture has stopped and at most one
        /// frame remains, shuts the timer down.
        /// </summary>
        public void CaptureThread(object sender, EventArgs e)
        {
            if (AppData.appMode == "placeit")
            {
                // The frame limit. At 69 ms per frame, 360 frames is roughly 25 seconds. Recording
                // is ended by simulating a click on the toggle button, so the normal stop path
                // runs; once it has stopped capture, no further click is sent.
                if (imagesCaptured > 360 && allowCapture)
                {
                    //Close the Recording. Trigger click over Recording Toggle Button
                    Point pos = AppData.buttons.Location;
                    LeftMouseClick(pos.X + 5, AppData.buttons.Location.Y + 5);
                }
            }
            else
            {
                // At 1000 / fps ms per tick, fps 10 makes this limit about 120 seconds.
                if (imagesCaptured > 1200 && allowCapture)
                {
                    //Close the Recording. Trigger click over Recording Toggle Button
                    Point pos = AppData.buttons.Location;
                    LeftMouseClick(pos.X + 5, AppData.buttons.Location.Y + 5);
                }
            }

            functionCounter++;

            if (allowCapture)
            {
                // A new capture thread starts on every tick without waiting for earlier ones, so
                // slow captures overlap; hence frameLock and the Interlocked counter.
                Thread c_thread = new Thread(captureImageWhile);
                c_thread.Start();
            }

            //I need to pass down to trash the first image always.
            if (frames.Count > 1)
            {
                // The first frame is sent whole as a clone, while frame 1 stays in frames to
                // serve as the base for the first diff.
                if (imageCounter == 1)
                {
                    Bitmap first;
                    lock (frameLock)
                    {
                        first = (Bitmap)frames[1].Clone();
                    }
                    byte[] bytes = imageToByteArray(first);
                    sessionManager.pushFrame(bytes);
                    first.Dispose();
                    imageCounter++;
                    imagesSent++;
                    
                }
                else
                {
                    ThreadStart diff = () =>
                    {
                        // Work is pending only while some captured frame has not been sent yet.
                        if (imagesCaptured > imagesSent)
                        {

                            if (AppData.appMode == "placeit")
                            {
                                // Spools the oldest frame still in memory whenever more than two
                                // are held, so the two newest stay in memory. Each diff thread
                                // does either one save or one pair diff, and pair diffs run only
                                // on ticks when no save is due.
                                if (imagesCaptured > imagesToDisk && frames.Count > 2)
                                {
                                    if(!isSaving)
                                    {
                                        try
                                        {
                                            isSaving = true;
                                            frames[imagesToDisk + 1].Save(systemPath + @"\recordit\" + AppData.sessionId + @"\" + "tmp-" + imagesToDisk + 1 + ".png", ImageFormat.Png);
                                            // The path is recorded under the same index the frame
                                            // had in frames, which is how the disk diff below
                                            // finds consecutive files.
                                            framePaths.Add(imagesToDisk + 1, systemPath + @"\recordit\" + AppData.sessionId + @"\" + "tmp-" + imagesToDisk + 1 + ".png");
                                            if (frames.Count > 2)
                                            {
                                                frames.Remove(imagesToDisk + 1);
                                            }
                                            imagesToDisk++;
                                            // With 10 frames captured and 1 capture in progress
                                            // this gives 10 + 1 − 4 = 7.
                                            AppData.unsentFrames = ((imagesCaptured + imagesCapturing - 1) - 2) - 1;
                                            isSaving = false;
                                            GC.Collect();
                                        }
                                        catch
                                        {
                                            isSaving = false;
                                            Console.WriteLine("CANT SAVE IMAGE");
                                        }
                                    }
                                }
                                else
                                {
                                    // Keeps the disk diff behind the spooled frames. With 10
                                    // captured, frames 9 and 10 in memory and 8 on disk, the last
                                    // pair allowed is files 7 and 8, both already written.
                                    if (placeitDiffedCounter < imagesCaptured - 2)
                                    {
                                        if (imagesDiffing == 0)
                                        {
                                            imagesDiffing++;

                                            // Bitmap.FromFile keeps the file open until the bitmap
                                            // is disposed, which happens right after the diff.
                                            Bitmap ti = (Bitmap)Bitmap.FromFile(framePaths[placeitDiffedCounter]);
                                            Bitmap tc = (Bitmap)Bitmap.FromFile(framePaths[placeitDiffedCounter + 1]);

                                            diffImagePlace(ti, tc);

                                            ti.Dispose();
                                            tc.Dispose();

                                            GC.Collect();
                                            imagesDiffing--;
                                        }
                                    } else if (!this.allowCapture)
                                    {
                                        // Once capture has stopped and every spooled pair is sent,
                                        // the unsaved frame is dropped so frames can fall to one
                                        // entry; while capturing it still has to be spooled.
                                        this.frames.Remove(imagesToDisk + 1);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The number of captured frames not yet sent.
                                    int frameBack = imagesCaptured - imagesSent;
                                    // Only when an earlier diff failed midway is imagesDiffing 1
                                    // here: with at least two frames pending, this takes the pair
                                    // after the one that diff was using.
                                    if (imagesDiffing == 1 && frameBack > 1)
                                    {
                                        Bitmap clone1 = (Bitmap)frames[imagesSent + 1].Clone();
                                        Bitmap clone2 = (Bitmap)frames[imagesSent + 2].Clone();
                                        diffImage(clone1, clone2);
                                        clone1.Dispose();
                                        clone2.Dispose();
                                    }
                                    else if (imagesDiffing == 0)
                                    {
                                        // frames[imagesSent] is the last sent frame (the base) and
                                        // frames[imagesSent + 1] is the next one. With imagesSent
                                        // 1 this diffs frames 1 and 2, and diffImage then removes
                                        // frame 1. Only clones are diffed and disposed.
                                        Bitmap clone1 = (Bitmap)frames[imagesSent].Clone();
                                        Bitmap clone2 = (Bitmap)frames[imagesSent + 1].Clone();
                                        diffImage(clone1, clone2);
                                        clone1.Dispose();
                                        clone2.Dispose();
                                    }
                                }
                                catch
                                {
                                    // Exceptions are printed and swallowed. imagesSent advances
                                    // only inside diffImage after pushFrame, so nothing is counted
                                    // as sent for a failed pair.
                                    Console.WriteLine("+ CANT DIFF");
                                }
                            }
                        }
                        else
                        {
                            //Case of the last image
                            if (!this.allowCapture)
                            {
                                // Nothing is pending and capture has stopped, so the last base
                                // frame is dropped and frames can empty, which lets a later tick
                                // stop the timer.
                                this.frames.Remove(this.imagesSent);
                            }
                        }
                        return;
                    };

                    // Under frameLock the diffs run one at a time, so they reach the session in
                    // frame order.
                    Thread t_diff = new Thread(() => { lock (frameLock) { diff(); } });
                    t_diff.Start();
                    imageCounter++;
                }
            }
            else
            {
                //Safe place for captureTimer.Stop;
                if (!this.allowCapture)
                {
                    // Stopped and disposed on the UI thread, after which the upload controller is
                    // told no more frames will come.
                    captureTimer.Stop();
                    captureTimer.Dispose();

                    AppData.uploadController.finished = true;
                    AppData.uploadController.checkForUploadCompletion();
                }
            }
        }

        /// <summary>
        /// Synchronous variant of captureImageWhile. It stores the frame under imagesCaptured after
        /// incrementing it, without taking frameLock, and draws the highlight when gestures are on
        /// with highlight 0, or when highlight is 2.
        /// </summary>
        public void captureImage()
        {
            this.imagesCapturing++;

            Image g = CaptureImage.CaptureScreentoClipboard(
                this.coordinates[0],
                this.coordinates[1],
                this.dimensions[0],
                this.dimensions[1]
            );

            Graphics h = Graphics.FromImage(g);

            CURSORINFO pci = new CURSORINFO();

            if (gesturesEnabled && (AppData.highlight == 0 || AppData.highlight == 2) || AppData.highlight == 2)
            {
                if (clickAnimation == 0)
                {
                    h.DrawImage(this.hudTinted,
                        Cursor.Position.X - coordinates[0] - (this.hudTinted.Width / 2),
                        Cursor.Position.Y - coordinates[1] - (this.hudTinted.Height / 2)
                    );
                }
                else
                {
                    if (clickAnimation == 3)
                    {
                        h.DrawImage(this.cf5Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf5Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf5Tinted.Height / 2)
                        );
                    }
                    else if (clickAnimation == 2)
                    {
                        h.DrawImage(this.cf3Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf3Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf3Tinted.Height / 2)
                        );
                    }
                    else if (clickAnimation == 1)
                    {
                        h.DrawImage(this.cf1Tinted,
                            Cursor.Position.X - coordinates[0] - (this.cf1Tinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.cf1Tinted.Height / 2)
                        );
                    }
                    clickAnimation--;
                }
            }
            else
            {
                pci.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CURSORINFO));
                if (GetCursorInfo(out pci))
                {
                    if (pci.flags == CURSOR_SHOWING)
                    {
                        DrawIcon(h.GetHdc(), pci.ptScreenPos.x - this.coordinates[0], pci.ptScreenPos.y - this.coordinates[1], pci.hCursor);
                        h.ReleaseHdc();
                    }
                }
            }
            h.Save();

            imagesCaptured++;
            // The clone is what gets stored; the captured image is disposed together with its
            // Graphics below.
            Bitmap ng = g.Clone() as Bitmap;
            frames.Add(imagesCaptured, ng);

            g.Dispose();
            h.Dispose();

            sw.Stop();
            this.imagesCapturing--;
        }
#endregion

        /// <summary>
        /// Body of each capture thread started by CaptureThread. It grabs the region, draws the
        /// overlay, stores the frame and logs timings.
        /// </summary>
        public void captureImageWhile()
        {
            try
            {
                // Interlocked, because several capture threads can update this count at the same
                // time.
                Interlocked.Increment(ref this.imagesCapturing);

                this.sw.Reset();
                this.sw.Start();
                Bitmap g = CaptureImage.CaptureScreentoClipboard(
                    this.coordinates[0],
                    this.coordinates[1],
                    this.dimensions[0],
                    this.dimensions[1]
                );
                Graphics h = Graphics.FromImage(g);
                CURSORINFO pci = new CURSORINFO();
                // Reduces to (gestures on and highlight 0) or highlight 1, the same condition
                // start uses to load the tinted images, so they exist whenever this branch draws
                // them.
                if (gesturesEnabled && (AppData.highlight == 0 || AppData.highlight == 1) || AppData.highlight == 1)
                {
                    if (clickAnimation == 0)
                    {
                        h.DrawImage(this.hudTinted,
                            Cursor.Position.X - coordinates[0] - (this.hudTinted.Width / 2),
                            Cursor.Position.Y - coordinates[1] - (this.hudTinted.Height / 2)
                        );
                    }
                    else
                    {
                        if (clickAnimation == 3)
                        {
                            h.DrawImage(this.cf5Tinted,
                                Cursor.Position.X - coordinates[0] - (this.cf5Tinted.Width / 2),
                                Cursor.Position.Y - coordinates[1] - (this.cf5Tinted.Height / 2)
                            );
                        }
                        else if (clickAnimation == 2)
                        {
                            h.DrawImage(this.cf3Tinted,
                                Cursor.Position.X - coordinates[0] - (this.cf3Tinted.Width / 2),
                                Cursor.Position.Y - coordinates[1] - (this.cf3Tinted.Height / 2)
                            );
                        }
                        else if (clickAnimation == 1)
                        {
                            h.DrawImage(this.cf1Tinted,
                                Cursor.Position.X - coordinates[0] - (this.cf1Tinted.Width / 2),
                                Cursor.Position.Y - coordinates[1] - (this.cf1Tinted.Height / 2)
                            );
                        }
                        // Overlapping captures may both take the last step; it stops at 0.
                        clickAnimation = Math.Max(clickAnimation - 1, 0);
                    }
                }
                else
                {
                    pci.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CURSORINFO));
                    if (GetCursorInfo(out pci))
                    {
                        if (pci.flags == CURSOR_SHOWING)
                        {
                            DrawIcon(h.GetHdc(), pci.ptScreenPos.x - this.coordinates[0], pci.ptScreenPos.y - this.coordinates[1], pci.hCursor);
                            h.ReleaseHdc();
                        }
                    }
                }
                h.Save();

                Bitmap ng = g.Clone() as Bitmap;
                // Overlapping captures and the diff threads share frames and the counters
                // through frameLock; the frame is stored before it is counted.
                lock (frameLock)
                {
                    frames.Add(imagesCaptured + 1, ng);
                    imagesCaptured++;
                }
                g.Dispose();
                h.Dispose();

                sw.Stop();
                // Elapsed.Milliseconds is only the millisecond part of the elapsed time, 0 to 999,
                // not the total.
                Console.WriteLine("************ Capture " + sw.Elapsed.Milliseconds.ToString());
                totalCapture = totalCapture + sw.Elapsed.Milliseconds;
                // imagesCaptured is at least 1 here because the frame was just counted, so the
                // division cannot be by zero.
                avgCapture = totalCapture / imagesCaptured;
                Console.WriteLine("------------ Avg Capture " + avgCapture);
                sw.Reset();
                sw.Start();

                // swt was restarted when the previous frame was stored, so this is the time
                // between two stored frames.
                this.swt.Stop();
                Console.WriteLine("************ Timer " + swt.Elapsed.Milliseconds.ToString());
                totalTimer = totalTimer + swt.Elapsed.Milliseconds;
                avgTimer = totalTimer / imagesCaptured;
                Console.WriteLine("------------ Avg Timer " + avgTimer);
                swt.Reset();
                swt.Start();

                Interlocked.Decrement(ref this.imagesCapturing);
                GC.Collect();
            }
            catch
            {
                // On failure no frame is stored and imagesCaptured stays the same, so that tick
                // simply has no frame; the in-progress count is still brought back down.
                Console.WriteLine("FAILED CAPTURE!!!");
                Interlocked.Decrement(ref this.imagesCapturing);
            }
        }

        /// <summary>
        /// Pushes the difference of a pair reloaded from disk and advances imagesSent and
        /// placeitDiffedCounter. It leaves frames untouched, and the caller disposes both inputs.
        /// </summary>
        public void diffImagePlace(Bitmap bi, Bitmap ic)
        {
            Bitmap diffBitmap = ImageTool.GetDifferenceImage(bi, ic);
            byte[] image1 = imageToByteArray(diffBitmap);

            this.sessionManager.pushFrame(image1);

            diffBitmap.Dispose();

            this.imagesSent++;

            placeitDiffedCounter++;
        }
        /// <summary>
        /// Sends the difference between two consecutive frames. It then drops the older of the two
        /// from frames, because only the newer one is needed as the next base.
        /// </summary>
        public void diffImage(Bitmap bi, Bitmap ic)
        {
            // Raised before any work and lowered only after the push and removal succeed, so an
            // exception leaves it at 1.
            this.imagesDiffing++;

            Bitmap diffBitmap = ImageTool.GetDifferenceImage(bi, ic);
            byte[] image1 = imageToByteArray(diffBitmap);

            this.sessionManager.pushFrame(image1);

            diffBitmap.Dispose();

            this.imagesSent++;

            // After the increment, imagesSent - 1 is the older frame of the pair: for pair 4 and
            // 5, imagesSent goes from 4 to 5 and frame 4 is removed.
            this.frames.Remove(imagesSent - 1);

            this.imagesDiffing--;

            if(isCapturing)
            {
                // With 4 frames held and no diff running, the non-capturing formula gives 4 − 0 −
                // 1 = 3; the base frame, already sent, is not counted.
                AppData.unsentFrames = (this.frames.Count + 1) - imagesDiffing - 1; ;
            } else
            {
                AppData.unsentFrames = this.frames.Count - imagesDiffing - 1; ;
            }
        }
        #region Utils

        /// <summary>
        /// PNG is lossless, so the exact difference bytes reach the session unchanged.
        /// </summary>
        public static byte[] imageToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns the first installed encoder whose FormatID matches the format's Guid, or null if
        /// there is none.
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
    }
    /// <summary>
    /// Byte-level operations on 24bpp bitmaps through raw pointers; it needs unsafe code enabled.
    /// </summary>
    public class ImageTool
    {
        /// <summary>
        /// Returns a clone of image2 whose every byte is (image2 − image1) modulo 256. Sizes come
        /// from image1, so image2 must be at least that large; there is no null check.
        /// </summary>
        public unsafe static Bitmap GetDifferenceImage(Bitmap image1, Bitmap image2)
        {
            Bitmap clone1 = image2.Clone() as Bitmap;

            var height = image1.Height;
            var width = image1.Width;
            // Locking as Format24bppRgb gives 3 bytes per pixel in B, G, R order, converted from
            // the stored format if it differs.
            BitmapData data1 = image1.LockBits(new Rectangle(0, 0, width, height), //rectangle structure
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data3 = clone1.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            //bytes per row
            byte* pI1 = (byte*)(void*)data1.Scan0;
            byte* pI2 = (byte*)(void*)data2.Scan0;
            byte* pO = (byte*)(void*)data3.Scan0;

            //padding
            int padding = data1.Stride - image1.Width * 3;
            byte[] color1 = new byte[] { 0, 0, 0 };
            byte[] color2 = new byte[] { 0, 0, 0 };
            // Stride is the row length rounded up to a multiple of 4 bytes: width 5 gives 15 bytes
            // of pixels, a stride of 16 and 1 padding byte skipped after each row. The same step
            // works for all three bitmaps because they share width and format.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        color1[i] = (*(pI1 + i));
                        color2[i] = (*(pI2 + i));
                        // Wraps negative differences: c1 200 and c2 50 give −150, written as 255 −
                        // 150 + 1 = 106, which is 256 − 150.
                        if ((color2[i] - color1[i]) < 0)
                        {
                            *(pO + i) = (byte)(255 + (color2[i] - color1[i]) + 1);
                        }
                        else
                        {
                            *(pO + i) = (byte)((color2[i] - color1[i]));
                        }
                    }

                    pI1 += 3;
                    pI2 += 3;
                    pO += 3;
                }
                if (padding > 0)
                {
                    pI1 += padding;
                    pI2 += padding;
                    pO += padding;
                }
            }
            // All three bitmaps are unlocked before the clone is returned; the caller owns it and
            // has to dispose it.
            image1.UnlockBits(data1);
            image2.UnlockBits(data2);
            clone1.UnlockBits(data3);

            return clone1;
        }

        /// <summary>
        /// Like GetDifferenceImage, except that a pixel whose three bytes are all equal gets
        /// matchColor. It returns null if either input is null or the sizes differ.
        /// </summary>
        public unsafe static Bitmap GetDiff(Bitmap image1, Bitmap image2, System.Drawing.Color matchColor)
        {
            //Bitmaps must be same size and not null.
            if (image1 == null | image2 == null)
                return null;
            if (image1.Height != image2.Height || image1.Width != image2.Width)
            {
                return null;
            }

            //Copies the image.
            Bitmap clone1 = image2.Clone() as Bitmap;

            var height = image1.Height;
            var width = image1.Width;
            BitmapData data1 = image1.LockBits(new Rectangle(0, 0, width, height), //rectangle structure
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data3 = clone1.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            //bytes per row
            byte* pI1 = (byte*)(void*)data1.Scan0;
            byte* pI2 = (byte*)(void*)data2.Scan0;
            byte* pO = (byte*)(void*)data3.Scan0;
            // Stored in B, G, R order to match the byte order inside each 24bpp pixel.
            byte[] pColor = new byte[3];
            pColor[0] = matchColor.B;
            pColor[1] = matchColor.G;
            pColor[2] = matchColor.R;
            //padding
            int padding = data1.Stride - image1.Width * 3;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    //I check for pixcel and make all black.
                    int isSame = 0;
                    byte[] color1 = new byte[] { 0, 0, 0 };
                    byte[] color2 = new byte[] { 0, 0, 0 };
                    for (int i = 0; i < 3; i++)
                    {
                        color1[i] = (*(pI1 + i));
                        color2[i] = (*(pI2 + i));

                        // isSame counts matching channels, and only 3 means the whole pixel is
                        // unchanged.
                        if ((*(pI1 + i)) == (*(pI2 + i)))
                        {
                            isSame = isSame + 1;
                        }
                    }
                    for (int i = 0; i < 3; i++)
                    {
                           if (isSame == 3)
                            {
                                *(pO + i) = pColor[i];
                            } else if ((color2[i] - color1[i]) < 0)
                            {
                            *(pO + i) = (byte)(255 + (color2[i] - color1[i]) + 1);
                        }
                            else
                            {
                            *(pO + i) = (byte)((color2[i] - color1[i]));
                        }
                    }

                    pI1 += 3;
                    pI2 += 3;
                    pO += 3;
                }
                if (padding > 0)
                {
                    pI1 += padding;
                    pI2 += padding;
                    pO += padding;
                }
            }
            image1.UnlockBits(data1);
            image2.UnlockBits(data2);
            clone1.UnlockBits(data3);

            return clone1;
        }

        /// <summary>
        /// Writes (image1 + image2) modulo 256 per byte into a clone of image2. With image1 the
        /// earlier frame and image2 a GetDifferenceImage result, this restores the later frame: 200
        /// + 106 = 306, which wraps to 50. It returns null on null input or mismatched sizes.
        /// </summary>
        public unsafe static Bitmap RestoreDiff(Bitmap image1, Bitmap image2, System.Drawing.Color matchColor)
        {
            //Bitmaps must be same size and not null.
            if (image1 == null | image2 == null)
                return null;
            if (image1.Height != image2.Height || image1.Width != image2.Width)
            {
                return null;
            }

            //Copies the image.
            Bitmap clone1 = image2.Clone() as Bitmap;

            var height = image1.Height;
            var width = image1.Width;
            BitmapData data1 = image1.LockBits(new Rectangle(0, 0, width, height), //rectangle structure
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData data3 = clone1.LockBits(new Rectangle(0, 0, width, height), //you can change the bounds 
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            //bytes per row
            byte* pI1 = (byte*)(void*)data1.Scan0;
            byte* pI2 = (byte*)(void*)data2.Scan0;
            byte* pO = (byte*)(void*)data3.Scan0;
            byte[] pColor = new byte[3];
            pColor[0] = matchColor.B;
            pColor[1] = matchColor.G;
            pColor[2] = matchColor.R;
            //padding
            int padding = data1.Stride - image1.Width * 3;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        *(pO + i) = (byte)(*(pI1 + i) + *(pI2 + i));
                    }

                    pI1 += 3;
                    pI2 += 3;
                    pO += 3;
                }
                if (padding > 0)
                {
                    pI1 += padding;
                    pI2 += padding;
                    pO += padding;
                }
            }
            image1.UnlockBits(data1);
            image2.UnlockBits(data2);
            clone1.UnlockBits(data3);

            return clone1;
        }
    }
}
