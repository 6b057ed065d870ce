// Stand-in for the Windows user32 API that the game calls through Cyrotor.Interop.User32, as on a machine
// with no window system: no window or monitor is found, so nothing is restyled or moved, and a message box
// that cannot be shown writes its caption and text to the console and answers 0, the failure answer, which
// takes none of the choices that its callers act on.
using System;

namespace Cyrotor.Interop
{
    public static class User32
    {
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        public enum SpecialWindowHandles
        {
            HWND_NOTOPMOST = -2,
        }

        public enum WindowLongFlags
        {
            GWL_STYLE = -16,
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_OVERLAPPED = 0x00000000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_THICKFRAME = 0x00040000,
            WS_SYSMENU = 0x00080000,
            WS_DLGFRAME = 0x00400000,
            WS_BORDER = 0x00800000,
            WS_CAPTION = WS_BORDER | WS_DLGFRAME,
            WS_CLIPCHILDREN = 0x02000000,
            WS_VISIBLE = 0x10000000,
        }

        [Flags]
        public enum WindowStylesFlags : uint
        {
            WS_DLGFRAME = WindowStyles.WS_DLGFRAME,
            WS_BORDER = WindowStyles.WS_BORDER,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_DRAWFRAME = 0x0020,
            SWP_SHOWWINDOW = 0x0040,
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public struct MONITORINFOEX
        {
            public RECT rcMonitor;
            public RECT rcWork;

            /// <summary>Empties the record before the call that fills it.</summary>
            public void Clear()
            {
                this = default(MONITORINFOEX);
            }
        }

        /// <summary>Writes the box's caption and text to the console; no box can be shown, so the answer is 0.</summary>
        public static int MessageBox(IntPtr hWnd, string text, string caption, uint type)
        {
            Console.WriteLine("[{0}] {1}", caption, text);
            return 0;
        }

        public static IntPtr FindWindow(string className, string windowName)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetWindowLongPtr(IntPtr hWnd, WindowLongFlags index)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, WindowLongFlags index, int newLong)
        {
            return IntPtr.Zero;
        }

        public static int SetWindowLong(IntPtr hWnd, WindowLongFlags index, int newLong)
        {
            return 0;
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, SetWindowPosFlags flags)
        {
            return false;
        }

        /// <summary>No window system gives the frame sizes: the call fails and leaves the rectangle as it is.</summary>
        public static bool AdjustWindowRect(ref RECT rect, WindowStyles style, bool menu)
        {
            return false;
        }

        public static IntPtr MonitorFromWindow(IntPtr hWnd, uint flags)
        {
            return IntPtr.Zero;
        }

        public static bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX monitorInfo)
        {
            return false;
        }
    }
}
