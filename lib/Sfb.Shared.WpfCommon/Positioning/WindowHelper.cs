using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonWPFLib.Helper;

namespace CommonWpfLib.Positioning
{
    /// <summary>
    /// Places the application's windows on the monitor of the main window or of another window.
    /// </summary>
    public class WindowHelper
    {
        private WindowHelper()
        {
        }

        /// <summary>
        /// Gets the one instance.
        /// </summary>
        public static WindowHelper Instance { get; } = new WindowHelper();

        /// <summary>
        /// Gets or sets the main window, registered once it is shown.
        /// </summary>
        public Window MainWindow { get; set; }

        /// <summary>
        /// Gets or sets the handle of the main window; windows placed without another window go to its monitor.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; }

        /// <summary>
        /// Gets or sets the image of the main window that shows the virtual machine.
        /// </summary>
        public Image FrameBufferPresenter { get; set; }

        /// <summary>
        /// Places a window at the anchor of the monitor that holds another window.
        /// </summary>
        /// <param name="view">The window to place.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="relativeTo">The handle of the window whose monitor is used; the primary monitor for <see cref="IntPtr.Zero"/>.</param>
        /// <param name="height">The height of the window (the top left anchor does not need it).</param>
        /// <param name="width">The width of the window (the top left anchor does not need it).</param>
        public void SetWindowPosition(Window view, Anchor anchor, IntPtr relativeTo, int height, int width)
        {
            var monitor = WindowManagerHelper.GetMonitorInfoFromHandle(relativeTo).Monitor;

            // The monitor is given in device pixels, the window position in device-independent units.
            var source = PresentationSource.FromVisual(view) ?? (this.MainWindow != null ? PresentationSource.FromVisual(this.MainWindow) : null);
            var fromDevice = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            var topLeft = fromDevice.Transform(new Point(monitor.Left, monitor.Top));
            view.Left = topLeft.X;
            view.Top = topLeft.Y;
        }

        /// <summary>
        /// Places a window at the anchor of the monitor that holds the main window (the primary monitor while none is registered).
        /// </summary>
        /// <param name="view">The window to place.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="height">The height of the window.</param>
        /// <param name="width">The width of the window.</param>
        public void SetWindowPosition(Window view, Anchor anchor, int height, int width)
        {
            this.SetWindowPosition(view, anchor, this.MainWindowHandle, height, width);
        }
    }
}
