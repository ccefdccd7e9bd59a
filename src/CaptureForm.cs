/*
 * Runs the full-screen, nearly transparent capture layer on which the user drags out a recording
 * area. Mouse events on this form drive the selection: a press records ClickPoint, and each move
 * redraws crosshair lines on the crosshair form and the rectangle on the selection form through
 * off-screen bitmaps. A release far enough from the press marks RectangleDrawn and makes the box
 * draggable, so later drags move it or resize it from its bottom-right corner. The chosen area
 * goes into the shared AppData selection fields via setSelection and is read back by
 * getCoordinates and getDimensions. With several monitors, a timer moves all three windows to the
 * screen that holds the cursor.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using Zhwang.SuperNotifyIcon;
using File = System.IO.File;

namespace RecordIt
{
    /// <summary>
    /// All selection state lives in fields that the handlers share, and each handler branches on
    /// flags the others set (LeftButtonDown, RectangleDrawn, draggable, ResetSelection). A change
    /// to one handler therefore usually needs the others checked.
    /// </summary>
    public class CaptureForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Wires up the mouse, key and Load handlers. The Graphics objects for the crosshair and
        /// selection forms are made later in CaptureForm_Load, because those forms are only created
        /// there.
        /// </summary>
        public CaptureForm()
        {
            InitializeComponent();
            // Register all of the MouseMove events because the unified mouse
            // move event no longer exists
            this.MouseDown += new MouseEventHandler(mouse_Click);
            this.MouseUp += new MouseEventHandler(mouse_Up);
            this.MouseMove += new MouseEventHandler(mouse_Move);
            this.KeyUp += new KeyEventHandler(key_press);
         
            // On Form Load event code below
            Load += CaptureForm_Load;

            // Begin to enable multi monitor support
            g = this.CreateGraphics();
            // InitializeComponent adds the log box, but it is kept hidden.
            logBox.Hide();
            // KeyPreview lets key_press see Escape even when a child control such as the log box
            // has focus.
            KeyPreview = true;
            // Hands this form's Taskbar instance to AppData so that other code reaches the same
            // object.
            AppData.taskbar = taskbar;
        }

        // Event handling for screen/monitor setup. Runs before mouseDown events
        private void CaptureForm_Load(object sender, EventArgs e)
        {
            AppData.utils.isInFlyout();           

            // Show selection window to start listening to mouse events
            AppData.selection = new SelectionForm();
            // The selection and crosshair forms are created here. Every handler below uses
            // AppData.selection or AppData.crosshair, so they all assume Load has already run.
            AppData.selection.Show();

            // Show crosshair window
            AppData.crosshair = new CrosshairForm();
            AppData.crosshair.Show();            

            // All four windows are made topmost so the overlay stays above other windows while the
            // user is selecting.
            AppData.notifications.TopMost = true;
            AppData.selection.TopMost = true;            
            AppData.crosshair.TopMost = true;
            TopMost = true;

            // Prevents flickering in the drawn selection window
            this.DoubleBuffered = true;
            // currentBounds starts as the primary screen. It changes only in checkCursor, which
            // only runs when there is more than one monitor.
            primaryBounds = Screen.PrimaryScreen.Bounds;
            currentBounds = primaryBounds;
            
            // With a single monitor the timer is never started, so currentScreen stays "primary"
            // the whole time.
            if (Screen.AllScreens.Length > 1)
            {
                // Every 50 ms, checkCursor compares the cursor position with the screen
                // rectangles.
                cursorTimer.Interval = 50;
                cursorTimer.Tick += new EventHandler(checkCursor);

                Screen[] sc = Screen.AllScreens;
                // Only the first two entries of Screen.AllScreens are looked at. If the first is
                // primary, the second becomes the external screen; otherwise the first does.
                if (sc[0].Primary)
                {
                    externalBounds = sc[1].Bounds;
                }
                else
                {
                    externalBounds = sc[0].Bounds;
                }

                // Start cursor detection timer
                cursorTimer.Start();
                
                // Only the widths are compared, and the whole Bounds of the wider screen is kept.
                // For example, a 1920-wide primary and a 1280-wide external give crosshairBounds
                // equal to primaryBounds. This size is later used for the capture form on either
                // screen.
                if (primaryBounds.Width >= externalBounds.Width)
                {
                    crosshairBounds = primaryBounds;
                }
                else 
                {
                    crosshairBounds = externalBounds;
                }

                // Show selection layer
                AppData.selection.Show();
            }

            // These Graphics objects draw onto the other two forms' windows. Every draw reuses
            // them until checkCursor recreates them.
            clientDC = AppData.crosshair.CreateGraphics(); // Changed from this.CreateGraphics() so we can draw to a different form
            clientDC2 = AppData.selection.CreateGraphics(); // Changed from this.CreateGraphics() so we can draw to a different form

            if (AppData.appMode == "placeit")
            {
                // ratio is height over width. Multiplying a width by it gives the matching height,
                // which the draw and resize code uses in placeit mode.
                AppData.ratio = AppData.uriParamsHeight / AppData.uriParamsWidth;
            }
        }

        // Checks on which monitor the cursor currently is
        public void checkCursor(Object sender, EventArgs e)
        {
            // Screen switching pauses while a box exists or the button is held, so the windows
            // don't move in the middle of a selection.
            if (RectangleDrawn || LeftButtonDown)
            {
                return;
            }

            TopMost = true;

            // Any cursor outside the primary rectangle counts as being on the external screen.
            if (primaryBounds.Contains(Cursor.Position) == true)
            {
                // The currentScreen guard makes the windows move only once per screen change, not
                // on every tick.
                if (currentScreen != "primary") // If cursor is on the primary monitor
                {
                    currentScreen = "primary";
                    currentBounds = primaryBounds;
                    StartPosition = FormStartPosition.Manual;
                    // The capture form takes the new screen's origin but the size of
                    // crosshairBounds. The selection and crosshair forms take exactly the screen's
                    // bounds.
                    this.SetBounds(primaryBounds.X, primaryBounds.Y, crosshairBounds.Width, crosshairBounds.Height);
                    // Red is also the colour every off-screen buffer in this class is cleared to
                    // before drawing.
                    clientDC.Clear(Color.Red); // Replaced this.Graphics.Clear() because the crosshair window is now where the selection gets drawn

                    AppData.selection.WindowState = FormWindowState.Normal;
                    AppData.selection.StartPosition = FormStartPosition.Manual;
                    AppData.selection.SetBounds(primaryBounds.X, primaryBounds.Y, primaryBounds.Width, primaryBounds.Height);

                    AppData.crosshair.WindowState = FormWindowState.Normal;
                    AppData.crosshair.StartPosition = FormStartPosition.Manual;                    
                    AppData.crosshair.SetBounds(primaryBounds.X, primaryBounds.Y, primaryBounds.Width, primaryBounds.Height);
                    
                    // In the selecting state, both Graphics objects are disposed and made again
                    // from the moved forms, so later draws go to the windows in their new place.
                    if (AppData.appState == "selecting")
                    {
                        clientDC.Dispose();
                        clientDC2.Dispose();
                        clientDC = AppData.crosshair.CreateGraphics();
                        clientDC2 = AppData.selection.CreateGraphics();
                    }
                }
            
            }
            else
            {
                // Mirrors the primary branch, using externalBounds in place of primaryBounds.
                if (currentScreen != "external") // If cursor is not on primary monitor the be on the external monitor
                {
                    currentScreen = "external";
                    currentBounds = externalBounds;
                    WindowState = FormWindowState.Normal;
                    StartPosition = FormStartPosition.Manual;
                    this.SetBounds(externalBounds.X, externalBounds.Y, crosshairBounds.Width, crosshairBounds.Height);
                    clientDC.Clear(Color.Red); // Replaced this.Graphics.Clear() because the crosshair window is now where the selection gets drawn

                    AppData.selection.WindowState = FormWindowState.Normal;
                    AppData.selection.StartPosition = FormStartPosition.Manual;
                    AppData.selection.SetBounds(externalBounds.X, externalBounds.Y, externalBounds.Width, externalBounds.Height);

                    AppData.crosshair.WindowState = FormWindowState.Normal;
                    AppData.crosshair.StartPosition = FormStartPosition.Manual;
                    AppData.crosshair.SetBounds(externalBounds.X, externalBounds.Y, externalBounds.Width, externalBounds.Height);
                    
                    if (AppData.appState == "selecting")
                    {
                        clientDC.Dispose();
                        clientDC2.Dispose();
                        clientDC = AppData.crosshair.CreateGraphics(); // Changed from this.CreateGraphics() so we can draw to a different form
                        clientDC2 = AppData.selection.CreateGraphics(); // Changed from this.CreateGraphics() so we can draw to a different form
                    }
                }
            }
        }

        /// <summary>
        /// Stops the screen-switching timer. key_press calls it when Escape cancels a capture.
        /// </summary>
        public void stopTimer()
        {
            cursorTimer.Stop();
        }

		/// <summary>
		/// Stores the tray icon whose image the handlers swap between idle and ready. The handlers
		/// use icon directly, so it must be set before they reach those lines.
		/// </summary>
		public void set_Icon(SuperNotifyIcon trayIcon) {
            icon = trayIcon;
        }

        /// <summary>
        /// Escape is ignored while a mouse button is held down.
        /// </summary>
        public void key_press(object sender, KeyEventArgs e) {
            if (isMouseDown == true) {
                return;
            }
            if (e.KeyCode == Keys.Escape) {
                // Escape cancels only in the ready or selecting states. It sets the state back to
                // idle, hides both overlay forms, stops the timer and clears the placeit ratio
                // values before the form is disposed and hidden.
                if (AppData.appState == "ready" || AppData.appState == "selecting") {
                    AppData.notifications.Hide_Notification();
                    AppData.appState = "idle";
                    AppData.selection.Hide();
                    AppData.crosshair.Hide();                    
                    icon.Icon = global::RecordIt.Properties.Resources.Recordit_Idle;

                    stopTimer();
                    ratioDiff = 0;
                    ratioHeight = 0;
					
					if(!IsDisposed) {
						this.Dispose();
					}
					Hide();
                }
            }
        }

        /// <summary>
        /// Returns the top-left of the selection. On the primary screen, selectionX/Y are screen
        /// positions already. On the external screen they are client positions of this form, so
        /// PointToScreen converts them: client (100, 50) on a form placed at (1920, 0) becomes
        /// (2020, 50). Each call fills and returns the same array.
        /// </summary>
        public int[] getCoordinates() {

            if (currentScreen == "primary")
            {
                if (isTop != true)
                {
                    captureCoordinates[0] = AppData.selectionX; 
                    captureCoordinates[1] = AppData.selectionY;
                }
                else
                {
                    captureCoordinates[0] = AppData.selectionX;
                    captureCoordinates[1] = AppData.selectionY;

                }
            }
            else //external case
            {
                Point pointToConvert = new Point(AppData.selectionX, AppData.selectionY);
                Point convertedPoint = this.PointToScreen(pointToConvert);
                
                if (isTop != true)
                {
                    captureCoordinates[0] = convertedPoint.X;
                    captureCoordinates[1] = convertedPoint.Y;
                }
                else
                {
                    captureCoordinates[0] = convertedPoint.X;
                    captureCoordinates[1] = convertedPoint.Y;

                }
            }

            return captureCoordinates;
        }

        /// <summary>
        /// Copies the selection size into RectangleWidth and RectangleHeight and returns it as
        /// [width, height], using the same shared array on every call.
        /// </summary>
        public int[] getDimensions()
        {
            RectangleHeight = AppData.selectionHeight; 
            RectangleWidth = AppData.selectionWidth;

            captureDimensions[0] = RectangleWidth;
            captureDimensions[1] = RectangleHeight;

            return captureDimensions;

        }

		
        /// <summary>
        /// On a press, remembers where it began (screen coordinates on the primary screen, this
        /// form's client coordinates on the external one). It then decides whether a drawn box will
        /// be moved or resized, or whether a new box starts.
        /// </summary>
        private void mouse_Click(object sender, MouseEventArgs e) {
            isMouseDown = true;

            if (currentScreen == "primary")
            {
                draggablePoint = Cursor.Position;
            }
            else
            {
                relativeCursor = this.PointToClient(Cursor.Position);
                draggablePoint = this.PointToClient(Cursor.Position);
            }

            draggableMouse = true;
            // When a box exists, a press inside the 12-pixel square at its bottom-right corner
            // resizes it; any other press, even outside the box, moves it. For a box at (100,100)
            // sized 200x150, a press resizes when X is strictly between 288 and 300 and Y strictly
            // between 238 and 250.
            if (draggable)
            {
                if (draggablePoint.X > AppData.selectionX + AppData.selectionWidth - 12  && 
                    draggablePoint.X < AppData.selectionX + AppData.selectionWidth && 
                    draggablePoint.Y > AppData.selectionY + AppData.selectionHeight - 12 && 
                    draggablePoint.Y < AppData.selectionY + AppData.selectionHeight)
                {
                    draggableMode = "resize";
                }
                else
                {
                    draggableMode = "move";
                }
            }

            if (!draggable)
            {
                // Before any box is drawn, a press in the bottom 45 pixels of the screen is
                // refused. forbiddenClick makes the matching mouse_Up return early as well.
                if (!RectangleDrawn)
                {
                    if (currentScreen == "primary")
                    {
                        // For a 1080-high primary screen the limit is 1035, so a press at Y 1040
                        // is refused.
                        int borderWidth = primaryBounds.Height - 45;
                        if (e.Y > borderWidth)
                        {
                            forbiddenClick = true;
                            return;
                        }
                    }
                    else
                    {
                        relativeCursor = this.PointToClient(Cursor.Position);
                        cursorX = relativeCursor.X;
                        cursorY = relativeCursor.Y;
                        int borderWidth = externalBounds.Height - 45;
                        if (cursorY > borderWidth)
                        {
                            forbiddenClick = true;
                            return;
                        }
                    }
                }

                if (e.Button == MouseButtons.Left) {
                    ratioDiff = 0;
                    // A new press records ClickPoint, the fixed corner that CalculateCoordinates
                    // grows the rectangle from.
                    if (!this.RectangleDrawn) {
                        this.LeftButtonDown = true;
                        if (currentScreen == "primary")
                        {
                            this.ClickPoint = new Point(Control.MousePosition.X, Control.MousePosition.Y);
                        }
                        else
                        {
                            this.ClickPoint = this.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
                        }
                    }

                    // If a box is still marked drawn, this press throws it away. The state goes
                    // back to selecting, the buttons hide, and ResetSelection makes the next
                    // mouse_Up skip its finishing step.
                    if (this.RectangleDrawn) {
                        AppData.appState = "selecting";
                        icon.Icon = global::RecordIt.Properties.Resources.Recordit_Idle;
                        AppData.buttons.Hide();
                        AppData.buttons.hideAll();
                        this.RectangleDrawn = false;
                        this.ResetSelection = true;
                        // Redraws only the crosshair, then clears the selection window to red,
                        // which removes the old box.
                        this.DrawSelection(true);
                        clientDC2.Clear(Color.Red);
                    }
                }
            }
        }

        /// <summary>
        /// A release finishes one of two things: a drag of an existing box, or the drawing of a new
        /// one.
        /// </summary>
        private void mouse_Up(object sender, MouseEventArgs e) {
            isMouseDown = false;
            if (draggable)
            {
                if (RectangleDrawn)
                {
                    AppData.buttons.showRecord();
                }

                // The drag offset is applied only now. draggableDiffX/Y hold the press point minus
                // the current point, so subtracting them moves the box with the mouse. For
                // example, box (100,100,200,150) with diff (-30,10) is stored as (131,91,198,148).
                if (draggableMode == "move")
                {
                    setSelection(AppData.selectionX - draggableDiffX +1, AppData.selectionY - draggableDiffY + 1, AppData.selectionWidth - 2, AppData.selectionHeight - 2);
                }
                else
                {
                    if (AppData.appMode == "placeit")
                    {
                        // In placeit mode a resize takes its height from the new width. Width 200
                        // with diffX -40 gives a width of 240, and the height is 240 times the
                        // ratio, cut to an int.
                        int newHeight = (int) ((AppData.selectionWidth - draggableDiffX) * AppData.ratio);
                        setSelection(AppData.selectionX + 1, AppData.selectionY + 1, AppData.selectionWidth - draggableDiffX - 2, newHeight - 2);
                    }
                    else
                    {
                        setSelection(AppData.selectionX + 1, AppData.selectionY + 1, AppData.selectionWidth - draggableDiffX - 2, AppData.selectionHeight - draggableDiffY - 2);
                    }
                }

                // A press and release with no movement in between counts as a click that drops the
                // box. The flags reset so the next press starts a new selection, and the selection
                // window is painted with a blank red buffer.
                if (draggableDiffX == 0 && draggableDiffY == 0)
                {
                    AppData.buttons.hideAll();
                    ratioDiff = 0;
                    RectangleDrawn = false;
                    LeftButtonDown = false;
                    draggable = false;
                    offScreenBmp2 = new Bitmap(AppData.selection.Width, AppData.selection.Height);
                    offScreenDC2 = Graphics.FromImage(offScreenBmp2);                    
                    offScreenDC2.Clear(Color.Red);
                    clientDC2.DrawImage(offScreenBmp2, 0, 0);
                    offScreenBmp2.Dispose();
                    offScreenDC2.Dispose();
                }
                else
                {
                    // Otherwise the offsets are set back to zero so the next drag starts from the
                    // newly stored selection.
                    draggableDiffX = 0;
                    draggableDiffY = 0;
                }
            }
            else {
                if (forbiddenClick) {
                    forbiddenClick = false;
                    return;
                }
                if (e.Button == MouseButtons.Left) {
                    TopMost = true;

                    if (!this.ResetSelection) {
                        // A new box counts only if the release is more than 8 pixels from
                        // ClickPoint on both axes, in any of the four diagonal directions. A press
                        // at (100,100) released at (105,300) fails, because X moved only 5.
                        if (e.X > ClickPoint.X + 8 && e.Y > ClickPoint.Y + 8 ||
                                e.X < ClickPoint.X - 8 && e.Y < ClickPoint.Y - 8 ||
                                e.X < ClickPoint.X - 8 && e.Y > ClickPoint.Y + 8 ||
                                e.X > ClickPoint.X + 8 && e.Y < ClickPoint.Y - 8) {
                            // A finished box turns on draggable and the ready state. From then on,
                            // presses go to the move/resize branch of mouse_Click.
                            this.RectangleDrawn = true;
                            draggable = true;
                            AppData.appState = "ready";
                            icon.Icon = global::RecordIt.Properties.Resources.Recordit_Ready;
                            coordinatesText = "Select your recording area "; //This is the start text for a selection area. The selection area dimensions will update that literal to the height and width. 
                            if (AppData.appMode == "placeit")
                            {
                                AppData.notifications.Display_Notification("customresize", 4000, true, true);
                            }

                            AppData.buttons.Show();
                            AppData.buttons.showRecord();

                        }
                        else {
                            // A release too close to the press leaves no box, and the next move
                            // goes back to plain crosshair drawing.
                            this.RectangleDrawn = false;
                        }

                        this.LeftButtonDown = false;
                        this.CurrentAction = CaptureForm.ClickAction.NoClick;
                        clientDC.Clear(Color.Red); // Replaced this.Graphics.Clear() because the crosshair window is now where the selection gets drawn
                        this.selectionPen.Alignment = PenAlignment.Inset;
                        this.innerPen.Alignment = PenAlignment.Inset;
                        // Finally, update the icon location
                        AppData.utils.setIconLocation();

                    }
                    else {
                        // The ResetSelection flag set in mouse_Click absorbs this one release, so
                        // the click that threw away the old box doesn't also try to finish a new
                        // one.
                        this.ResetSelection = false;
                    }
                }
            }
            
            // Clearing draggableMouse on every release ends the drag redraw in mouse_Move.
            draggableMouse = false;
        }


        /// <summary>
        /// On each move, keeps the cursor out of the bottom 45 pixels while drawing, then redraws:
        /// the crosshair alone when idle, the crosshair plus the growing box while the button is
        /// held, and the handle or the dragged box once a box exists.
        /// </summary>
        private void mouse_Move(object sender, MouseEventArgs e) {
            if (currentScreen == "primary")
            {
                Point mousePos = Cursor.Position;
                // While drawing on the primary screen, a cursor below the limit is pushed back up;
                // on a 1080-high screen, Y 1060 becomes 1035.
                if (mousePos.Y > primaryBounds.Height - 45  && LeftButtonDown)
                {
                    Cursor.Position = new Point(mousePos.X, primaryBounds.Height - 45);
                }
                
                
                // On the primary screen, relativeCursor stays in screen coordinates, the same as
                // the other primary-screen positions.
                relativeCursor = Cursor.Position;
            }
            else
            {
                // On the external screen, positions are taken in this form's client coordinates.
                // The 45-pixel limit is applied to them, and the result is turned back into a
                // screen point with PointToScreen.
                relativeCursor = this.PointToClient(Cursor.Position);
                cursorX = relativeCursor.X;
                cursorY = relativeCursor.Y;
                int borderWidth = externalBounds.Height - 45;

                if (cursorY > borderWidth && LeftButtonDown)
                {
                    Point newPoint = this.PointToScreen(new Point(cursorX, borderWidth));
                    Cursor.Position = newPoint;
                }
            }

            if (!LeftButtonDown && !RectangleDrawn)
            {
                DrawSelection(true);
            }

            if (this.LeftButtonDown && !this.RectangleDrawn) {

                // Once the cursor is more than 158 pixels from ClickPoint on either axis, the
                // release hint is drawn too. On the primary screen, cursorX/Y hold the values
                // stored by the previous DrawSelection call.
                if (cursorX > ClickPoint.X + 158 || cursorY > ClickPoint.Y + 158 || cursorX < ClickPoint.X - 158 || cursorY < ClickPoint.Y - 158)
                {
                    DrawSelection(false, true);
                }
                else
                {
                    DrawSelection(false, false);
                }
            }

            // While a box exists, each move repaints only its corner handle. The handle is dark
            // gray while the pointer is over the box and no button is held, and red otherwise. The
            // cursor shape shows whether a press would move or resize.
            if (draggable)
            {
                // A new bitmap is made on every move and disposed at the end of this block.
                offScreenBmp2 = new Bitmap(AppData.selection.Width, AppData.selection.Height);
                offScreenDC2 = Graphics.FromImage(offScreenBmp2);

                // The hit test uses the box shifted by the current drag offset, so it follows the
                // box while it is being moved.
                if (relativeCursor.X > AppData.selectionX - draggableDiffX && 
                    relativeCursor.X < (AppData.selectionX - draggableDiffX) + AppData.selectionWidth && 
                    relativeCursor.Y > AppData.selectionY - draggableDiffY && 
                    relativeCursor.Y < (AppData.selectionY - draggableDiffY) + AppData.selectionHeight)
                {
                    this.Cursor = Cursors.SizeAll;

                    if (relativeCursor.X > (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12 && 
                        relativeCursor.X < (AppData.selectionX - draggableDiffX) + AppData.selectionWidth && 
                        relativeCursor.Y > (AppData.selectionY - draggableDiffY) + AppData.selectionHeight - 12 && 
                        relativeCursor.Y < (AppData.selectionY - draggableDiffY) + AppData.selectionHeight)
                    {
                        this.Cursor = Cursors.SizeNWSE;
                    }

                    if (!draggableMouse)
                    {
                        offScreenDC2.FillRectangle(Brushes.DarkGray, (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12, AppData.selectionY + AppData.selectionHeight - draggableDiffY - 12, 10, 10);
                    }
                }
                else
                {
                    this.Cursor = Cursors.Default;
                    offScreenDC2.FillRectangle(Brushes.Red, (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12, AppData.selectionY + AppData.selectionHeight - draggableDiffY - 12, 10, 10);
                }

                clientDC2.DrawImage(offScreenBmp2, 0, 0);
                offScreenBmp2.Dispose();
                offScreenDC2.Dispose();
            }

            // During a drag, the offset is worked out again from the press point and the crosshair
            // window is wiped. The box is redrawn at its moved place or new size; the stored
            // selection doesn't change until mouse_Up.
            if (draggable && draggableMouse)
            {

                AppData.buttons.hideAll();

                if (currentScreen == "primary")
                {
                    // Offsets are the press position minus the current one. Dragging 30 pixels to
                    // the right gives diffX -30, so the box is drawn at selectionX + 30.
                    draggableDiffX = draggablePoint.X - Cursor.Position.X;
                    draggableDiffY = draggablePoint.Y - Cursor.Position.Y;
                }
                else
                {
                    draggableDiffX = draggablePoint.X - relativeCursor.X;
                    draggableDiffY = draggablePoint.Y - relativeCursor.Y;
                }

                offScreenBmp = new Bitmap(AppData.selection.Width, AppData.selection.Height);
                offScreenDC = Graphics.FromImage(offScreenBmp);
                offScreenDC.Clear(Color.Red);
                clientDC.DrawImage(offScreenBmp, 0, 0);


                offScreenBmp2 = new Bitmap(AppData.selection.Width, AppData.selection.Height);
                offScreenDC2 = Graphics.FromImage(offScreenBmp2);
                offScreenDC2.Clear(Color.Red);

                if (draggableMode == "move")
                {
                    offScreenDC2.FillRectangle(Brushes.DarkGray, (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12, AppData.selectionY + AppData.selectionHeight - draggableDiffY - 12, 10, 10);

                    offScreenDC2.DrawRectangle(innerPen,
                        (AppData.selectionX - draggableDiffX), (AppData.selectionY - draggableDiffY), AppData.selectionWidth, AppData.selectionHeight);

                    offScreenDC2.DrawRectangle(selectionPen,
                        (AppData.selectionX - draggableDiffX), (AppData.selectionY - draggableDiffY), AppData.selectionWidth, AppData.selectionHeight);

                    offScreenDC2.DrawRectangle(eraserPen,
                        (AppData.selectionX + 1 - draggableDiffX), (AppData.selectionY + 1 - draggableDiffY), AppData.selectionWidth - 2, AppData.selectionHeight - 2);



                    clientDC2.DrawImage(offScreenBmp2, 0, 0);
                }
                else
                {

                    if (AppData.appMode == "placeit")
                    {
                        // In placeit mode the height comes from the dragged width, and the box
                        // stays fixed at its stored top-left.
                        int newHeight = (int) ((AppData.selectionWidth - draggableDiffX) * AppData.ratio);

                        // A resize that would make either side 20 pixels or less is not copied to
                        // the window, so the window keeps showing the last frame that was drawn.
                        if(AppData.selectionWidth - draggableDiffX > 20 && newHeight > 20)
                        {
                            offScreenDC2.FillRectangle(Brushes.DarkGray, (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12, AppData.selectionY + (newHeight) - 12, 10, 10);

                            offScreenDC2.DrawRectangle(innerPen,
                                AppData.selectionX, AppData.selectionY, AppData.selectionWidth - draggableDiffX, newHeight);

                            offScreenDC2.DrawRectangle(selectionPen,
                                AppData.selectionX, AppData.selectionY, AppData.selectionWidth - draggableDiffX, newHeight);

                            offScreenDC2.DrawRectangle(eraserPen,
                                AppData.selectionX + 1, AppData.selectionY + 1, AppData.selectionWidth - draggableDiffX - 2, newHeight - 2);



                            clientDC2.DrawImage(offScreenBmp2, 0, 0);
                        }

                    }
                    else
                    {
                        if (AppData.selectionWidth - draggableDiffX > 20 && AppData.selectionHeight - draggableDiffY > 20)
                        {
                            offScreenDC2.FillRectangle(Brushes.DarkGray, (AppData.selectionX - draggableDiffX) + AppData.selectionWidth - 12, AppData.selectionY + AppData.selectionHeight - draggableDiffY - 12, 10, 10);

                            offScreenDC2.DrawRectangle(innerPen,
                                AppData.selectionX, AppData.selectionY, AppData.selectionWidth - draggableDiffX, AppData.selectionHeight - draggableDiffY);

                            offScreenDC2.DrawRectangle(selectionPen,
                                AppData.selectionX, AppData.selectionY, AppData.selectionWidth - draggableDiffX, AppData.selectionHeight - draggableDiffY);

                            offScreenDC2.DrawRectangle(eraserPen,
                                AppData.selectionX + 1, AppData.selectionY + 1, AppData.selectionWidth - draggableDiffX - 2, AppData.selectionHeight - draggableDiffY - 2);



                            clientDC2.DrawImage(offScreenBmp2, 0, 0);
                        }
                    }

                }

                offScreenBmp.Dispose();
                offScreenDC.Dispose();
                offScreenBmp2.Dispose();
                offScreenDC2.Dispose();

            }
        }

        /// <summary>
        /// Repaints both overlays from new off-screen buffers. It reads the cursor, works out the
        /// box corners with CalculateCoordinates, and stores the box through setSelection when it
        /// draws one. Crosshair lines and the size label go into offScreenBmp for the crosshair
        /// form, and the box goes into offScreenBmp2 for the selection form. justCrosshair skips
        /// the box; releaseMsg adds the release hint.
        /// </summary>
        private void DrawSelection(bool justCrosshair, bool releaseMsg = false) {

            if (currentScreen == "primary")
            {
                cursorX = Cursor.Position.X;
                cursorY = Cursor.Position.Y;
            }
            else
            {
                relativeCursor = this.PointToClient(Cursor.Position);
                cursorX = relativeCursor.X;
                cursorY = relativeCursor.Y;
            }

            // The crosshair buffer is the size of the current screen and the box buffer the size
            // of the selection form. Both are disposed at the end of every call.
            offScreenBmp = new Bitmap(currentBounds.Width, currentBounds.Height);
            offScreenDC = Graphics.FromImage(offScreenBmp);
            offScreenBmp2 = new Bitmap(AppData.selection.Width, AppData.selection.Height);
            offScreenDC2 = Graphics.FromImage(offScreenBmp2);



            this.Cursor = Cursors.Arrow;

            innerPen.Alignment = PenAlignment.Inset;
            redPen.Alignment = PenAlignment.Inset;
            eraserPen.Alignment = PenAlignment.Inset;
            selectionPen.Alignment = PenAlignment.Inset;
            selectionPen.DashPattern = new float[] { 5, 5};
            selectionPenCH.DashPattern = new float[] { 10, 10, 10, 10};

            // Text sizes are measured before CalculateCoordinates because it uses textSize to put
            // the label on the correct side of the cursor. The label text is updated further down,
            // so these are the measurements of the previous text.
            textSizeF = offScreenDC.MeasureString(coordinatesText, font);
            textSize.Height = (int)textSizeF.Height;
            textSize.Width = (int)textSizeF.Width;
            // The release hint is measured wrapped at 250 pixels wide.
            releaseTextSizeF = offScreenDC.MeasureString(releaseText, fontRelease, 250);
            releaseTextSize.Height = (int)releaseTextSizeF.Height;
            releaseTextSize.Width = (int)releaseTextSizeF.Width;

            CalculateCoordinates();
            extraTop = 0;
            extraRight = 0;

            offScreenDC.Clear(Color.Red);


            // Draw selection if it is not just crosshair drawing
            if (!justCrosshair){   
				
                if (AppData.appMode == "placeit")
                {
                    // In placeit mode the height is the inner width (corners minus 4 on each side)
                    // times the ratio, rounded. ratioDiff is how far the cursor's Y is from the
                    // edge that height gives. For example, X corners 100 and 308 give a width of
                    // 200. If the ratio makes that 100 high and the Y corners are 100 and 258,
                    // ratioDiff is 150 - 100 = 50.
                    ratioHeight = (CurrentBottomRight.X - 4 - (CurrentTopLeft.X + 4)) * AppData.ratio;
                    ratioHeight = (float)Math.Round((decimal)ratioHeight, 0);
                    ratioDiff = (CurrentBottomRight.Y - 4 - (CurrentTopLeft.Y + 4)) - (int)ratioHeight;

                    // When isTop is false (cursor above ClickPoint), ratioDiff is negated. In both
                    // directions, cursorY - ratioDiff is then the Y of the edge fixed by the
                    // ratio, where the horizontal crosshair line is drawn.
                    if (!isTop)
                    {
                        ratioDiff = ratioDiff * -1;
                        extraTop = 0;
                    }
                    else
                    {
                        // extraTop and extraRight move the drawn box by one pixel when the cursor
                        // is below or to the right of ClickPoint.
                        extraTop = 1;
                    }

                    if (!isRight)
                    {
                        extraRight = 0;
                    }
                    else
                    {
                        extraRight = 1;
                    }
                    // The box is redrawn only while its ratio-fixed edge stays on screen: above
                    // the 45-pixel bottom limit when it grows down, and at or below 0 when it
                    // grows up. Otherwise redraw is false, and while it stays false no buffer is
                    // copied to the windows.
                    if (isTop)
                    {
                        if (cursorY - ratioDiff > currentBounds.Height - 45)
                        {
                            redraw = false;
                        }
                        else
                        {
                            redraw = true;
                            offScreenDC2.Clear(Color.Red);
                            // The drawn box is ratioHeight + 8 tall. The stored selection is set
                            // one pixel inside it, with a height of ratioHeight + 6.
                            offScreenDC2.DrawRectangle(innerPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, ratioHeight + 8);
                            offScreenDC2.DrawRectangle(selectionPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, ratioHeight + 8);
                            offScreenDC2.DrawRectangle(eraserPen, CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, ratioHeight + 6);
                            setSelection(CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, (int)(ratioHeight + 6));
                        }
                    } 
                    else
                    {
                        if (cursorY - ratioDiff < 0)
                        {
                            redraw = false;
                        }
                        else
                        {
                            redraw = true;
                            offScreenDC2.Clear(Color.Red);
                            // When the box grows upward, its top moves by -ratioDiff so that its
                            // bottom edge stays at ClickPoint.Y.
                            offScreenDC2.DrawRectangle(innerPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y - ratioDiff + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, ratioHeight + 8);
                            offScreenDC2.DrawRectangle(selectionPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y - ratioDiff + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, ratioHeight + 8);
                            offScreenDC2.DrawRectangle(eraserPen, CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 - ratioDiff + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, ratioHeight + 6);
                            setSelection(CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 - ratioDiff + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, (int)(ratioHeight + 6));
                        }
                    }
                }
                else
                {
                    // In free mode the box runs exactly from CurrentTopLeft to CurrentBottomRight.
                    // It is drawn in three strokes: the white inner pen, the dashed gray pen, and
                    // the 4-wide red eraser pen one pixel inside them.
                    if (!isRight)
                    {
                        extraRight = 0;
                    }
                    else
                    {
                        extraRight = 1;
                    }

                    if (!isTop)
                    {
                        extraTop = 0;
                    }
                    else
                    {
                        extraTop = 1;
                    }

                    offScreenDC2.Clear(Color.Red);
                    offScreenDC2.DrawRectangle(innerPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, CurrentBottomRight.Y - CurrentTopLeft.Y);
                    offScreenDC2.DrawRectangle(selectionPen, CurrentTopLeft.X + extraRight, CurrentTopLeft.Y + extraTop, CurrentBottomRight.X - CurrentTopLeft.X, CurrentBottomRight.Y - CurrentTopLeft.Y);
                    offScreenDC2.DrawRectangle(eraserPen, CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, CurrentBottomRight.Y - CurrentTopLeft.Y - 2);
                    // The stored selection is one pixel inside the drawn outline on each side.
                    // Corners (100,100) and (300,250) with no extra offsets store (101,101) sized
                    // 198 by 148.
                    setSelection(CurrentTopLeft.X + 1 + extraRight, CurrentTopLeft.Y + 1 + extraTop, CurrentBottomRight.X - CurrentTopLeft.X - 2, CurrentBottomRight.Y - CurrentTopLeft.Y - 2);
                }
                
            }


            // Draw cursor lines   
            if (AppData.appMode == "placeit")
            {
                // In placeit mode the horizontal crosshair line is drawn at the ratio-fixed edge,
                // not at the cursor.
                offScreenDC.DrawLine(innerPenCH, 0, cursorY - ratioDiff, currentBounds.Width, cursorY - ratioDiff);
                offScreenDC.DrawLine(innerPenCH, cursorX, 0, cursorX, currentBounds.Height);
                offScreenDC.DrawLine(selectionPenCH, 0, cursorY - ratioDiff, currentBounds.Width, cursorY - ratioDiff);
                offScreenDC.DrawLine(selectionPenCH, cursorX, 0, cursorX, currentBounds.Height);
            }
            else
            {
                offScreenDC.DrawLine(innerPenCH, 0, cursorY, currentBounds.Width, cursorY);
                offScreenDC.DrawLine(innerPenCH, cursorX, 0, cursorX, currentBounds.Height);
                offScreenDC.DrawLine(selectionPenCH, 0, cursorY, currentBounds.Width, cursorY);
                offScreenDC.DrawLine(selectionPenCH, cursorX, 0, cursorX, currentBounds.Height);
            }

            // Coordinates text with background
            if ((CurrentBottomRight.Y - CurrentTopLeft.Y - 8) >= 0 && (CurrentBottomRight.X - CurrentTopLeft.X - 8) >= 0 && this.LeftButtonDown)
            {
                if (AppData.appMode == "placeit")
                {
                    // In placeit mode the height part of the label is ratioHeight, the computed
                    // height, not the dragged one.
                    coordinatesText = (CurrentBottomRight.X - CurrentTopLeft.X - 8).ToString() + "x" + ratioHeight.ToString();
                }
                else{
                    coordinatesText = (CurrentBottomRight.X - CurrentTopLeft.X - 8).ToString() + "x" + (CurrentBottomRight.Y - CurrentTopLeft.Y - 8).ToString();
                }
            }
            else
            {
                this.coordinatesText = "Select your recording area ";
                this.textSizeF = offScreenDC.MeasureString(this.coordinatesText, this.font);
                this.textSize.Height = (int)this.textSizeF.Height;
                this.textSize.Width = (int)this.textSizeF.Width;
            }

            if (AppData.appMode == "placeit")
            {
                // In placeit mode the label box is shifted by ratioDiff so it follows the
                // ratio-fixed crosshair line.
                rect = new RectangleF(textPosition.X - 2, textPosition.Y - 2 - ratioDiff, textSize.Width + 4, textSize.Height + 4);
                offScreenDC.DrawRectangle(selectionPen, textPosition.X - 2, textPosition.Y - 2 - ratioDiff, textSize.Width + 4, textSize.Height + 4);
                offScreenDC.FillRectangle(Brushes.Black, rect);
                offScreenDC.DrawString(this.coordinatesText, this.font, Brushes.White, textPosition.X, textPosition.Y - ratioDiff);
            }
            else
            {
                rect = new RectangleF(textPosition.X - 2, textPosition.Y - 2, textSize.Width + 4, textSize.Height + 4);
                offScreenDC.DrawRectangle(selectionPen, textPosition.X - 2, textPosition.Y - 2, textSize.Width + 4, textSize.Height + 4);
                offScreenDC.FillRectangle(Brushes.Black, rect);
                offScreenDC.DrawString(this.coordinatesText, this.font, Brushes.White, textPosition); // Display text at the mouse cursor coordinates
            }

            // Display release message near cursor
            if (releaseMsg == true)
            {   
                // The release hint is placed 25 pixels from the cursor, on the opposite side from
                // the size label. textPosition is overwritten here, so the label must be drawn
                // before this block.
                if (textPosition.Y < cursorY)
                {
                    textPosition.Y = cursorY + 25;
                }
                else 
                {
                    textPosition.Y = cursorY - 25 - releaseTextSize.Height;
                }

                if (textPosition.X < cursorX) {
                    textPosition.X = cursorX + 25;
                }
                else {
                    textPosition.X = cursorX - 25 - releaseTextSize.Width;
                }

                if (AppData.appMode == "placeit")
                {
                    releaseRect = new RectangleF(textPosition.X - 2, textPosition.Y - 2 - ratioDiff, releaseTextSize.Width + 4, releaseTextSize.Height + 4);
                    releaseRectText = new RectangleF(textPosition.X, textPosition.Y - ratioDiff, releaseTextSize.Width + 20, releaseTextSize.Height);
                }
                else
                {
                    releaseRect = new RectangleF(textPosition.X - 2, textPosition.Y - 2, releaseTextSize.Width + 4, releaseTextSize.Height + 4);
                    releaseRectText = new RectangleF(textPosition.X, textPosition.Y , releaseTextSize.Width + 20, releaseTextSize.Height);
                }

                offScreenDC.FillRectangle(Brushes.Black, releaseRect);
                offScreenDC.DrawString(this.releaseText, this.fontRelease, Brushes.White, releaseRectText);
                
            }


            // Additional logic was added to where the buffers are put on top of another (or not) and which graphics controller is being drawn to
            if (redraw)
            {
                /*
                if The selection box is fully drawn, draw its buffer to the bottom window and the buffer containing the current cursor lines 
                and text box to the top window.
                Otherwise if the selection box is not fully drawn or the rectangle drawn and double clicked so only the cursor is being drawn,
                draw the current cursor lines where the draggable selection window is, on top of the hidden one (clientDC on clientDC2)
                */

                clientDC2.DrawImage(offScreenBmp2, 0, 0);
                // When redraw is false, neither window is updated and the buffers are simply
                // thrown away.
                clientDC.DrawImage(offScreenBmp, 0, 0);
            }


            // All four buffer objects are disposed on every call. The fields still refer to them
            // until the next call replaces them.
            offScreenBmp.Dispose();
            offScreenDC.Dispose();
            offScreenBmp2.Dispose();
            offScreenDC2.Dispose();
        }


        /// <summary>
        /// Within this class, this is the only place the shared AppData selection rectangle is
        /// written. getCoordinates, getDimensions and the drag code all read it.
        /// </summary>
        private void setSelection(int sx, int sy, int sw, int sh)
        {
            AppData.selectionX = sx;
            AppData.selectionY = sy;
            AppData.selectionWidth = sw;
            AppData.selectionHeight = sh;
        }




        /// <summary>
        /// Sorts ClickPoint and the cursor into top-left and bottom-right corners and records the
        /// direction. isRight is set when the cursor is at or right of ClickPoint, and isTop when
        /// it is at or below it. The label then goes 25 pixels right or left of the cursor, and
        /// above it when isTop is set, otherwise below.
        /// </summary>
        private void CalculateCoordinates() {

            if (cursorX < ClickPoint.X)
            {
                isRight = false;
                CurrentTopLeft.X = cursorX;
                CurrentBottomRight.X = ClickPoint.X;
            }
            else
            {
                isRight = true;
                CurrentTopLeft.X = ClickPoint.X;
                CurrentBottomRight.X = cursorX;
            }

            if (cursorY < ClickPoint.Y)
            {
                isTop = false;
                CurrentTopLeft.Y = cursorY;
                CurrentBottomRight.Y = ClickPoint.Y;
            }
            else
            {
                isTop = true;
                CurrentTopLeft.Y = ClickPoint.Y;
                CurrentBottomRight.Y = cursorY;
            }

            if (isRight)
            {
                rightPadding = 25;
            }
            else
            {
                rightPadding = -1 * (this.textSize.Width + 25);
            }

            if (isTop)
            {
                topPadding = -1 * (this.textSize.Height + 25);
            }
            else 
            {
                topPadding = 25;
            }




            // If no rectangle has been drawn or the mouse hasn't been clicked down, i.e. if there has not been a selection area drawn and/or is currently being drawn 
            if (!this.RectangleDrawn && !this.LeftButtonDown) {
                // With no box and no press, the label always sits up and to the right of the
                // cursor. A 20-high label with the cursor at (500,400) is drawn at (525,355).
                textPosition = new Point(cursorX + 25, cursorY + -1 * (this.textSize.Height + 25));
            }
            else
            {
                textPosition = new Point(cursorX + rightPadding, cursorY + topPadding);
            }

        }

        /// <summary>
        /// Disposes the designer container if there is one, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout. The form has no border, 0.01 opacity and a maximized window, so it
        /// covers the screen almost invisibly while receiving the mouse events handled above.
        /// </summary>
        private void InitializeComponent()
        {
            this.logBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // logBox
            // 
            this.logBox.Location = new System.Drawing.Point(27, 29);
            this.logBox.Name = "logBox";
            this.logBox.Size = new System.Drawing.Size(221, 395);
            this.logBox.TabIndex = 0;
            this.logBox.Text = "";
            // 
            // CaptureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(876, 427);
            this.ControlBox = false;
            this.Controls.Add(this.logBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "CaptureForm";
            this.Opacity = 0.01;
            this.ShowInTaskbar = false;
            this.Text = "Capture Form";
            this.TransparencyKey = System.Drawing.Color.DarkRed;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }


        /// <summary>
        /// ClickPoint is the fixed corner of a new box. CurrentTopLeft and CurrentBottomRight are
        /// rebuilt from it and the cursor on every DrawSelection.
        /// </summary>
        public Point ClickPoint = new Point();
        public Point CurrentTopLeft = new Point();
        public Point CurrentBottomRight = new Point();
        public Point DragClickRelative = new Point();
        public ClickAction CurrentAction;
        /// <summary>
        /// LeftButtonDown is true from an accepted press until its release. RectangleDrawn is true
        /// from a release that forms a box until the box is thrown away. Together they decide which
        /// drawing mouse_Move does.
        /// </summary>
        public bool LeftButtonDown;
        public bool RectangleDrawn;
        public bool ResetSelection;
        public bool ReadyToDrag;
        /// <summary>
        /// Filled in by getDimensions.
        /// </summary>
        public int RectangleHeight;
        public int RectangleWidth;

        // This pen has a darker gray color for the selection rectangle so it can be viewed easily on all possible backgrounds
        Pen selectionPen = new Pen(Color.FromArgb(100, 100, 100), 2);


        // This pen has a darker green color for the selection rectangle when it's drawn
        Pen greenPen = new Pen(Color.FromArgb(0, 100, 0), 2);

        public enum ClickAction
        {
            NoClick,
            Dragging,
            Outside,
            TopSizing,
            BottomSizing,
            LeftSizing,
            TopLeftSizing,
            BottomLeftSizing,
            RightSizing,
            TopRightSizing,
            BottomRightSizing
        }

        public enum CursPos
        {
            WithinSelectionArea,
            OutsideSelectionArea,
            TopLine,
            BottomLine,
            LeftLine,
            RightLine,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        

        // This pen gives the inside white cursor color   
        Pen innerPen = new Pen(Color.FromArgb(255, 255, 255), 2);
        Pen redPen = new Pen(Color.GreenYellow, 2);

        // These pens are used to draw the shadow effect on the cursor lines so they can be more visible
        Pen selectionPenCH = new Pen(Color.FromArgb(100, 100, 100), 1);


        Pen innerPenCH = new Pen(Color.FromArgb(255, 255, 255), 1);
        
        SolidBrush selectionBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
        /// <summary>
        /// Drawn in red, the same colour every buffer is cleared to, one pixel inside each box
        /// outline.
        /// </summary>
        Pen eraserPen = new Pen(Color.Red, 4);
        SolidBrush eraserBrush = new SolidBrush(Color.Red);
        SolidBrush blueBrush = new SolidBrush(Color.Blue);

        Graphics g;

        private RichTextBox logBox;
        Taskbar taskbar = new Taskbar();

        /// <summary>
        /// Either "primary" or "external". checkCursor sets it, and every handler uses it to choose
        /// between screen and client coordinates.
        /// </summary>
        string currentScreen = "primary";

        public int TimerCapture;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        // Detects which screen the mouse/cursor is over
        System.Windows.Forms.Timer cursorTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// The same arrays are returned by getDimensions and getCoordinates on every call.
        /// </summary>
        public int[] captureDimensions = new int[2];
        public int[] captureCoordinates = new int[2];


        CaptureController captureController = new CaptureController();
        public SuperNotifyIcon icon;


        private Bitmap offScreenBmp;
        private Graphics offScreenDC;
        private Graphics clientDC; // Form that displays the crosshair
        private Bitmap offScreenBmp2;
        private Graphics offScreenDC2;
        private Graphics clientDC2; // Form that displays the recording area selection

        // Changed from BottomRight and TopMost to fit screen/resolution resizing
        // Added supporting variables and modified function variables 
        private Rectangle primaryBounds;
        private Rectangle externalBounds;
        private Rectangle currentBounds;
        private Rectangle crosshairBounds;
        /// <summary>
        /// Holds the cursor in screen coordinates on the primary screen and in this form's client
        /// coordinates on the external one.
        /// </summary>
        private Point relativeCursor;

        /// <summary>
        /// draggablePoint is the press position of a drag, and draggableMode is "move" or "resize".
        /// draggableDiffX/Y hold the press position minus the current position while the drag runs.
        /// </summary>
        public Point draggablePoint = new Point();
        public String draggableMode = "";
        /// <summary>
        /// Carries a refused press from mouse_Click to mouse_Up.
        /// </summary>
        public bool forbiddenClick = false;
        /// <summary>
        /// draggable is true while a finished box can be moved or resized. draggableMouse is true
        /// only while the button is held during that time.
        /// </summary>
        public bool draggable = false;
        public bool draggableMouse = false;
        public int draggableDiffX = 0;
        public int draggableDiffY = 0;

        // Event handler control.
        public bool isMouseDown = false;    //  Fix ESC press while selecting area

        private String coordinatesText = "Select your recording area";

        private bool isRight;
        private bool isTop;
        private int rightPadding;
        private int topPadding;
        private Point textPosition;
        private SizeF textSizeF;
        private Size textSize;
        private SizeF releaseTextSizeF;
        private Size releaseTextSize;
        private Font font = new Font("Arial", 11);
        private String releaseText = "Release your mouse when you're done making your selection";
        private Font fontRelease = new Font("Arial", 9);
        private RectangleF rect;
        private RectangleF releaseRect;
        private RectangleF releaseRectText;
        /// <summary>
        /// Only the placeit drawing code sets this to false. It decides whether the buffers are
        /// copied to the windows.
        /// </summary>
        private bool redraw = true;
        private int cursorX;
        private int cursorY; 
        /// <summary>
        /// ratioHeight and ratioDiff carry placeit values from DrawSelection into the crosshair and
        /// label positions. Escape and new presses set ratioDiff back to zero.
        /// </summary>
        private float ratioHeight;
        private int ratioDiff;
        private int extraTop;
        private int extraRight;
   
        private IContainer components;

		    /// <summary>
		    /// Reads and writes a window's long value; set_Transparency uses this pair.
		    /// </summary>
		    [DllImport("user32.dll", EntryPoint = "GetWindowLongA", SetLastError = true)]
            static extern int GetWindowLong(IntPtr hwnd, int nIndex);
        
		    [DllImport("user32.dll", EntryPoint = "SetWindowLongA", SetLastError = true)]
            static extern int SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        // Ignores right clicks on the region selection layer
        protected override void OnMouseClick(MouseEventArgs e) {
            // Right clicks return before base.OnMouseClick, so MouseClick subscribers never see
            // them.
            if (e.Button == MouseButtons.Right) {
                e = null;
                return;
            }

            base.OnMouseClick(e);
        }

		// Hides the capture layers and makes the selection window layered and click-through.
		public void set_Transparency() {

            this.Hide();            
            AppData.crosshair.Hide();
                
            AppData.selection.TopMost = true;
            
            // The current value is read first and ORed with two more flags, so any flags already
            // set are kept.
            int wl = GetWindowLong(AppData.selection.Handle, -20);
            SetWindowLong(AppData.selection.Handle, -20, wl | 0x00080000 | 0x00000020);
        }
		
        // Destroys the capture form
		public void trash_Capture() {
            // Calls base.Dispose only if the form is not already disposed.
            if (!IsDisposed) {
                base.Dispose();
            }
        }
  
    }

}
