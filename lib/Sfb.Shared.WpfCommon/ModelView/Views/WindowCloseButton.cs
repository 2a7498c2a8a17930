using System;
using System.Windows;
using System.Windows.Interop;
using CommonWPFLib.ModelView.ViewModels;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// Lets the close button of a window run the close command of its view model.
    /// </summary>
    internal static class WindowCloseButton
    {
        private const int WmSysCommand = 0x0112;

        private const int ScClose = 0xF060;

        /// <summary>
        /// Makes the window's close button (and Alt+F4) run <see cref="BaseViewModel.CloseCommand"/> with the window instead of closing it,
        /// so the view model decides whether the window is hidden; a close from code (such as the application's shutdown) is left alone.
        /// </summary>
        /// <param name="window">The window.</param>
        internal static void RunCloseCommand(Window window)
        {
            window.SourceInitialized += (sender, e) => HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(
                (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    if (msg == WmSysCommand && (wParam.ToInt64() & 0xFFF0) == ScClose)
                    {
                        handled = true;
                        (window.DataContext as BaseViewModel)?.CloseCommand.Execute(window);
                    }

                    return IntPtr.Zero;
                });
        }
    }
}
