/*
 * Win32 user32 entry points that together let a caller walk the top-level windows, read each
 * window's title and hide a window.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TorroDor;

internal static class NativeMethods
{
    /// <summary>
    /// ShowWindow command value for hiding a window.
    /// </summary>
    public const int SW_HIDE = 0;

    public delegate bool EnumWindowsProc(IntPtr handle, IntPtr lParam);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetWindowText(IntPtr handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindow(IntPtr handle, int command);
}
