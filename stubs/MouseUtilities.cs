// Stand-in for MouseUtilities of the WPF.JoshSmith controls library, which no package registry
// serves. It gives the cursor's position in a visual's coordinates, read from Win32, since WPF's
// own mouse position does not follow the cursor during a drag-and-drop.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace WPF.JoshSmith.Controls.Utilities
{
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct CursorPoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out CursorPoint point);

        public static Point GetMousePosition(Visual relativeTo)
        {
            CursorPoint cursor;
            GetCursorPos(out cursor);
            return relativeTo.PointFromScreen(new Point(cursor.X, cursor.Y));
        }
    }
}
