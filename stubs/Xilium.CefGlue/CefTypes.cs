// Stand-in for the Xilium.CefGlue value types and enumerations the web viewer uses.
using System;

namespace Xilium.CefGlue
{
    public struct CefRectangle
    {
        public CefRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public struct CefRange
    {
        public int From { get; set; }

        public int To { get; set; }
    }

    public struct CefColor
    {
        public CefColor(byte alpha, byte red, byte green, byte blue)
        {
            A = alpha;
            R = red;
            G = green;
            B = blue;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }

    public struct CefMouseEvent
    {
        public int X { get; set; }

        public int Y { get; set; }

        public CefEventFlags Modifiers { get; set; }
    }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }

        public CefEventFlags Modifiers { get; set; }

        public int WindowsKeyCode { get; set; }

        public int NativeKeyCode { get; set; }

        public bool IsSystemKey { get; set; }
    }

    [Flags]
    public enum CefEventFlags : uint
    {
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6
    }

    public enum CefMouseButtonType
    {
        Left,
        Middle,
        Right
    }

    public enum CefKeyEventType
    {
        RawKeyDown,
        KeyUp,
        Char
    }

    public enum CefPaintElementType
    {
        View
    }

    public enum CefReturnValue
    {
        Cancel,
        Continue
    }

    public enum CefState
    {
        Enabled
    }

    public enum CefLogSeverity
    {
        Disable = 99
    }

    [Flags]
    public enum CefSchemeOptions
    {
        Local = 1 << 1,
        CspBypassing = 1 << 5
    }

    /// <summary>
    /// CefErrorCode, CefTransitionType and CefCursorType have no named members in this stub, unlike
    /// the library's enums, so a value of these types can only come from casting a number.
    /// </summary>
    public enum CefErrorCode
    {
    }

    public enum CefTransitionType
    {
    }

    public enum CefCursorType
    {
    }
}
