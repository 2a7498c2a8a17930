using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using CommonWPFLib.ModelView.StatusDialog;

namespace CommonWPFLib.Windows
{
    /// <summary>
    /// The window of <see cref="StatusDialog"/>: a message with its icon, and either buttons (a dialog) or a progress bar (the wait box).
    /// </summary>
    internal partial class StatusDialogWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusDialogWindow"/> class.
        /// </summary>
        public StatusDialogWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows a message; the hourglass shows a running progress bar instead of an icon.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="icon">The icon.</param>
        public void SetContent(string message, string title, StatusBoxIcons icon)
        {
            this.Title = title;
            this.messageText.Text = message;
            this.iconImage.Source = IconSource(icon);
            this.iconImage.Visibility = this.iconImage.Source == null ? Visibility.Collapsed : Visibility.Visible;
            this.progress.IsIndeterminate = icon == StatusBoxIcons.Hourglass;
            this.progress.Visibility = icon == StatusBoxIcons.Hourglass ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the progress in percent.
        /// </summary>
        /// <param name="percent">The progress.</param>
        public void SetProgress(int percent)
        {
            this.progress.IsIndeterminate = false;
            this.progress.Value = percent;
            this.progress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the buttons of a dialog.
        /// </summary>
        /// <param name="buttons">The buttons.</param>
        /// <param name="sendError">Sends an error report and tells whether it was sent; null shows no "send error" button.</param>
        public void SetButtons(StatusBoxButtons buttons, Func<bool> sendError)
        {
            this.buttonPanel.Visibility = Visibility.Visible;
            this.okButton.Visibility = buttons == StatusBoxButtons.Ok ? Visibility.Visible : Visibility.Collapsed;
            this.yesButton.Visibility = buttons == StatusBoxButtons.YesNo ? Visibility.Visible : Visibility.Collapsed;
            this.noButton.Visibility = this.yesButton.Visibility;
            if (sendError != null)
            {
                this.sendErrorButton.Visibility = Visibility.Visible;
                this.sendErrorButton.Click += (sender, e) => this.sendErrorButton.IsEnabled = !sendError();
            }
        }

        private static BitmapSource IconSource(StatusBoxIcons icon)
        {
            System.Drawing.Icon systemIcon;
            switch (icon)
            {
                case StatusBoxIcons.Information:
                    systemIcon = System.Drawing.SystemIcons.Information;
                    break;
                case StatusBoxIcons.Question:
                    systemIcon = System.Drawing.SystemIcons.Question;
                    break;
                case StatusBoxIcons.Warning:
                    systemIcon = System.Drawing.SystemIcons.Warning;
                    break;
                case StatusBoxIcons.Error:
                    systemIcon = System.Drawing.SystemIcons.Error;
                    break;
                default:
                    return null;
            }

            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Refuse_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
