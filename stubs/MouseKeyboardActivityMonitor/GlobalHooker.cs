// Stand-in for the outside library MouseKeyboardActivityMonitor, which cannot be had: the hooker
// that selects global (screen-wide) hooks. The X11 listener needs no hook handle, so it holds
// nothing.
namespace MouseKeyboardActivityMonitor.WinApi
{
    public class GlobalHooker
    {
    }
}
