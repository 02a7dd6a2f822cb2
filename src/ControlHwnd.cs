/*
 * Holds a control's text, name, ID and native window handle together.
 */
using System;

public struct ControlHwnd
{
    public string Text;
    public string Name;
    public int ID;
    /// <summary>
    /// Defaults to IntPtr.Zero when never set.
    /// </summary>
    public IntPtr Hwnd;
}
