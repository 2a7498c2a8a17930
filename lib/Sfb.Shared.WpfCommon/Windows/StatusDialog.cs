using System;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.StatusDialog;

namespace CommonWPFLib.Windows
{
    // PLACEHOLDER: the signatures the code calls; the dialog itself is written with the rest of CommonWPFLib.
    public static class StatusDialog
    {
        public static bool? ShowStatusDialog(string message, string title, StatusBoxButtons buttons = StatusBoxButtons.Ok, StatusBoxIcons icon = StatusBoxIcons.Information) => throw new NotImplementedException();

        public static bool? ShowErrorDialog(Exception exception, string message, string title, StatusBoxButtons buttons, IController controller) => throw new NotImplementedException();

        public static void ShowStatus(string message, string title, StatusBoxIcons icon) => throw new NotImplementedException();

        public static void HideStatus() => throw new NotImplementedException();

        public static void SetStatusProgress(int percent) => throw new NotImplementedException();
    }
}
