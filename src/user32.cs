/*
 * Finds top-level windows by title through Win32 P/Invoke: getWindowsByTitle hands EnumWindows a
 * callback that reads each window's text and adds matching handles to a list captured by the
 * lambda.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public static class user32
{
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

    /// <summary>
    /// The top-level windows whose title equals title, or with contains true holds it.
    /// </summary>
    public static List<IntPtr> getWindowsByTitle(string title, bool contains)
    {
        var handles = new List<IntPtr>();
        // EnumWindows runs the callback synchronously, so the list is complete when it returns.
        EnumWindows((hWnd, lParam) =>
        {
            var text = new StringBuilder(1024);
            // GetWindowText copies at most nMaxCount - 1 characters plus a terminator, so longer
            // titles are cut to 1023 characters.
            GetWindowText(hWnd, text, text.Capacity);
            var windowTitle = text.ToString();
            if (contains ? windowTitle.contains(title) : windowTitle == title)
            {
                handles.Add(hWnd);
            }
            // Returning true keeps the enumeration going, so every window is checked.
            return true;
        }, IntPtr.Zero);
        return handles;
    }
}
