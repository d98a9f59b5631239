/*
 * Stand-in for the helper library PentaVPN.Helper: the mouse cursor's position in the units that a
 * WPF window's Left and Top use.
 */
using System.Runtime.InteropServices;

namespace PentaVPN.Helper
{
    public static class ScaleParseHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// The cursor position in screen pixels divided by the screen's DPI scale.
        /// </summary>
        public static void getMouseCursorPosition(out System.Drawing.Point point)
        {
            GetCursorPos(out var cursor);
            var scale = GetDpiForSystem() / 96.0;
            point = new System.Drawing.Point((int)(cursor.X / scale), (int)(cursor.Y / scale));
        }
    }
}
