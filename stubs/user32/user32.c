/*
 * Stand-in for the Windows user32.dll, which Mono does not have: the six functions the program
 * calls, done on X11. Mono loads this file as libuser32.so from beside RecordIt.exe.
 *
 * - GetCursorInfo: the pointer position (XQueryPointer) and the current cursor (XFixes).
 * - DrawIcon: draws the current cursor image into the Graphics whose HDC it is given; under Mono
 *   that HDC is libgdiplus' GpGraphics pointer.
 * - SetCursorPos, mouse_event: warps the pointer and presses the left button (XTest).
 * - GetWindowLongA, SetWindowLongA: the extended style is kept per window; WS_EX_TRANSPARENT makes
 *   the window click-through by emptying its input shape. Under Mono a Form's handle is its X
 *   client window, whose parent is the top-level window.
 *
 * X errors are caught by an error handler set around each call, so they never end the process.
 */
#include <pthread.h>
#include <stdlib.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/extensions/shape.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/Xfixes.h>

#define CURSOR_SHOWING 0x00000001
#define MOUSEEVENTF_LEFTDOWN 0x02
#define MOUSEEVENTF_LEFTUP 0x04
#define GWL_EXSTYLE (-20)
#define WS_EX_TRANSPARENT 0x00000020
#define PixelFormat32bppPARGB 0x000E200B
#define MAX_WINDOWS 256

typedef struct {
	int32_t x;
	int32_t y;
} POINT;

typedef struct {
	int32_t cbSize;
	int32_t flags;
	void *hCursor;
	POINT ptScreenPos;
} CURSORINFO;

/* libgdiplus, as Mono's System.Drawing uses it */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
extern int GdipDrawImageI(void *graphics, void *image, int x, int y);
extern int GdipDisposeImage(void *image);
extern int GdipGetDC(void *graphics, void **hdc);
extern int GdipReleaseDC(void *graphics, void *hdc);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static int (*previousHandler)(Display *, XErrorEvent *);
static int failed;

static struct {
	Window window;
	int exStyle;
} styles[MAX_WINDOWS];
static int styleCount;

static int ignore_error(Display *d, XErrorEvent *e)
{
	(void)d;
	(void)e;
	failed = 1;
	return 0;
}

/* Takes the lock and opens the display; returns NULL, unlocked, when there is none. */
static Display *begin(void)
{
	pthread_mutex_lock(&lock);
	if (display == NULL) {
		display = XOpenDisplay(NULL);
	}
	if (display == NULL) {
		pthread_mutex_unlock(&lock);
		return NULL;
	}
	failed = 0;
	previousHandler = XSetErrorHandler(ignore_error);
	return display;
}

/* Delivers pending errors to the handler, restores the previous one and unlocks. */
static int end(void)
{
	int ok;
	XSync(display, False);
	XSetErrorHandler(previousHandler);
	ok = !failed;
	pthread_mutex_unlock(&lock);
	return ok;
}

int GetCursorInfo(CURSORINFO *pci)
{
	Display *d = begin();
	Window root, child;
	int rootX, rootY, winX, winY;
	unsigned int mask;
	XFixesCursorImage *image;
	int ok;

	if (d == NULL) {
		return 0;
	}
	ok = XQueryPointer(d, DefaultRootWindow(d), &root, &child, &rootX, &rootY, &winX, &winY, &mask);
	pci->cbSize = sizeof(CURSORINFO);
	pci->flags = ok ? CURSOR_SHOWING : 0;
	pci->ptScreenPos.x = rootX;
	pci->ptScreenPos.y = rootY;
	pci->hCursor = NULL;
	image = XFixesGetCursorImage(d);
	if (image != NULL) {
		pci->hCursor = (void *)(uintptr_t)image->cursor_serial;
		XFree(image);
	}
	return end() && ok;
}

int DrawIcon(void *hdc, int x, int y, void *hIcon)
{
	Display *d = begin();
	XFixesCursorImage *image;
	uint32_t *pixels;
	void *bitmap = NULL;
	int i, count, status = -1;

	(void)hIcon;
	if (d == NULL) {
		return 0;
	}
	image = XFixesGetCursorImage(d);
	if (image == NULL) {
		end();
		return 0;
	}
	/* XFixes gives premultiplied ARGB in longs; GDI+ takes it in 32-bit words. */
	count = image->width * image->height;
	pixels = malloc(sizeof(uint32_t) * (count > 0 ? count : 1));
	for (i = 0; i < count; i++) {
		pixels[i] = (uint32_t)image->pixels[i];
	}
	/* libgdiplus refuses to draw while the HDC is out, so it is handed back for the drawing and
	 * taken again for the caller's ReleaseHdc. */
	if (GdipCreateBitmapFromScan0(image->width, image->height, image->width * 4, PixelFormat32bppPARGB,
			(unsigned char *)pixels, &bitmap) == 0) {
		GdipReleaseDC(hdc, hdc);
		status = GdipDrawImageI(hdc, bitmap, x - image->xhot, y - image->yhot);
		GdipGetDC(hdc, &hdc);
		GdipDisposeImage(bitmap);
	}
	free(pixels);
	XFree(image);
	return end() && status == 0;
}

int SetCursorPos(int x, int y)
{
	Display *d = begin();

	if (d == NULL) {
		return 0;
	}
	XWarpPointer(d, None, DefaultRootWindow(d), 0, 0, 0, 0, x, y);
	return end();
}

void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo)
{
	Display *d = begin();

	(void)dx;
	(void)dy;
	(void)cButtons;
	(void)dwExtraInfo;
	if (d == NULL) {
		return;
	}
	if (dwFlags & MOUSEEVENTF_LEFTDOWN) {
		XTestFakeButtonEvent(d, 1, True, CurrentTime);
	}
	if (dwFlags & MOUSEEVENTF_LEFTUP) {
		XTestFakeButtonEvent(d, 1, False, CurrentTime);
	}
	end();
}

static int find_style(Window window)
{
	int i;

	for (i = 0; i < styleCount; i++) {
		if (styles[i].window == window) {
			return i;
		}
	}
	return -1;
}

int GetWindowLongA(void *hwnd, int nIndex)
{
	int i, style = 0;

	if (nIndex != GWL_EXSTYLE) {
		return 0;
	}
	pthread_mutex_lock(&lock);
	i = find_style((Window)hwnd);
	if (i >= 0) {
		style = styles[i].exStyle;
	}
	pthread_mutex_unlock(&lock);
	return style;
}

/* Empties the input shape of a window (clicks pass through it) or gives it back its full shape. */
static void set_click_through(Display *d, Window window, int clickThrough)
{
	if (clickThrough) {
		XShapeCombineRectangles(d, window, ShapeInput, 0, 0, NULL, 0, ShapeSet, Unsorted);
	} else {
		XShapeCombineMask(d, window, ShapeInput, 0, 0, None, ShapeSet);
	}
}

int SetWindowLongA(void *hwnd, int nIndex, int dwNewLong)
{
	Window window = (Window)hwnd;
	Window root, parent, *children = NULL;
	unsigned int childCount;
	Display *d;
	int i, previous = 0;

	if (nIndex != GWL_EXSTYLE) {
		return 0;
	}
	d = begin();
	if (d == NULL) {
		return 0;
	}
	i = find_style(window);
	if (i < 0 && styleCount < MAX_WINDOWS) {
		i = styleCount++;
		styles[i].window = window;
		styles[i].exStyle = 0;
	}
	if (i >= 0) {
		previous = styles[i].exStyle;
		styles[i].exStyle = dwNewLong;
	}
	set_click_through(d, window, dwNewLong & WS_EX_TRANSPARENT);
	if (XQueryTree(d, window, &root, &parent, &children, &childCount)) {
		if (parent != root && parent != None) {
			set_click_through(d, parent, dwNewLong & WS_EX_TRANSPARENT);
		}
		if (children != NULL) {
			XFree(children);
		}
	}
	end();
	return previous;
}
