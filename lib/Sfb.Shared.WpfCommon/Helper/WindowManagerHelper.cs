using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CommonWPFLib.Helper
{
    /// <summary>
    /// Window handles and the monitors that hold them.
    /// </summary>
    public static class WindowManagerHelper
    {
        private const uint MonitorDefaultToPrimary = 1;

        /// <summary>
        /// Gets the handle of a window.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>The handle; <see cref="IntPtr.Zero"/> while the window has never been shown.</returns>
        public static IntPtr WindowToHandle(Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// Gets the monitor that holds the larger part of a window; the primary monitor for no window or one outside all monitors.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <returns>The bounds of the monitor, in device pixels.</returns>
        public static MonitorInfo GetMonitorInfoFromHandle(IntPtr hwnd)
        {
            var info = new MonitorInfo { Size = Marshal.SizeOf(typeof(MonitorInfo)) };
            GetMonitorInfo(MonitorFromWindow(hwnd, MonitorDefaultToPrimary), ref info);
            return info;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        /// <summary>
        /// The bounds of a monitor (the Win32 MONITORINFO).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MonitorInfo
        {
            /// <summary>
            /// The size of this structure in bytes.
            /// </summary>
            public int Size;

            /// <summary>
            /// The whole monitor.
            /// </summary>
            public Rect Monitor;

            /// <summary>
            /// The monitor without the task bar.
            /// </summary>
            public Rect WorkArea;

            /// <summary>
            /// 1 for the primary monitor.
            /// </summary>
            public uint Flags;
        }

        /// <summary>
        /// A rectangle in device pixels (the Win32 RECT).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            /// <summary>
            /// The left edge.
            /// </summary>
            public int Left;

            /// <summary>
            /// The top edge.
            /// </summary>
            public int Top;

            /// <summary>
            /// The right edge.
            /// </summary>
            public int Right;

            /// <summary>
            /// The bottom edge.
            /// </summary>
            public int Bottom;
        }
    }
}
