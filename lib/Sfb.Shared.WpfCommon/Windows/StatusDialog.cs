using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommonLib.Enums;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.StatusDialog;
using Sfb.Configuration.Ext;
using Sfb.Shared.Logging;

namespace CommonWPFLib.Windows
{
    /// <summary>
    /// The message boxes of the application: modal dialogs, the error dialog and one non-modal wait box. Every method may be called from any thread; the windows live on the UI thread.
    /// </summary>
    public static class StatusDialog
    {
        private static StatusDialogWindow statusWindow;

        private static Dispatcher Dispatcher => Application.Current.Dispatcher;

        /// <summary>
        /// Shows a modal message box and waits for the answer.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="icon">The icon.</param>
        /// <returns><c>true</c> for Yes or OK, <c>false</c> for No, <c>null</c> when the box was closed otherwise.</returns>
        public static bool? ShowStatusDialog(string message, string title, StatusBoxButtons buttons = StatusBoxButtons.Ok, StatusBoxIcons icon = StatusBoxIcons.Information)
        {
            return ShowDialog(message, title, buttons, icon, null);
        }

        /// <summary>
        /// Shows a modal error box whose "send error" button sends the error with the exception details as a helpdesk ticket.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        /// <param name="caption">The title, also the subject of the ticket.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="controller">The controller that sends the ticket; without one with a signed-in customer (and in the VTK build) there is no "send error" button.</param>
        /// <returns><c>true</c> for Yes or OK, <c>false</c> for No, <c>null</c> when the box was closed otherwise.</returns>
        public static bool? ShowErrorDialog(Exception exception, string message, string caption, StatusBoxButtons buttons, IController controller)
        {
            Func<bool> sendError = null;
            if (controller?.Customer != null && !PlatformConfig.VtkBuild)
            {
                sendError = () => controller.SendHelpdeskTicket(LogLevel.Debug, caption,
                    message + Environment.NewLine + Environment.NewLine + exception, KayakoDepartment.ErrorReport) != null;
            }

            return ShowDialog(message, caption, buttons, StatusBoxIcons.Error, sendError);
        }

        /// <summary>
        /// Shows the wait box, or changes its text when it is shown already. It stays until <see cref="HideStatus"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="icon">The icon; the hourglass shows a running progress bar.</param>
        public static void ShowStatus(string message, string title, StatusBoxIcons icon)
        {
            Dispatcher.Invoke(() =>
            {
                if (statusWindow == null)
                {
                    statusWindow = new StatusDialogWindow { Topmost = true };
                    statusWindow.Closed += (sender, e) =>
                    {
                        if (statusWindow == sender)
                        {
                            statusWindow = null;
                        }
                    };
                }

                statusWindow.SetContent(message, title, icon);
                statusWindow.Show();
            });
        }

        /// <summary>
        /// Closes the wait box, if it is shown.
        /// </summary>
        public static void HideStatus()
        {
            Dispatcher.Invoke(() => statusWindow?.Close());
        }

        /// <summary>
        /// Shows a progress in the wait box, if it is shown.
        /// </summary>
        /// <param name="percent">The progress in percent.</param>
        public static void SetStatusProgress(int percent)
        {
            Dispatcher.Invoke(() => statusWindow?.SetProgress(percent));
        }

        private static bool? ShowDialog(string message, string title, StatusBoxButtons buttons, StatusBoxIcons icon, Func<bool> sendError)
        {
            return Dispatcher.Invoke(() =>
            {
                var dialog = new StatusDialogWindow();
                dialog.SetContent(message, title, icon);
                dialog.SetButtons(buttons, sendError);
                dialog.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive && window != statusWindow);
                if (dialog.Owner != null)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                return dialog.ShowDialog();
            });
        }
    }
}
