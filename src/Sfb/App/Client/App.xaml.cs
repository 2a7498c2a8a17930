/*
 * Runs the WPF client as a single process: Main asks SingleInstance<App> whether this is the first
 * instance under the entry assembly's name, and only then builds the App, runs it and cleans up,
 * while a later launch is routed to SignalExternalCommandLineArgs on the running instance, which
 * brings a window to the front. On startup the thread culture is fixed, user settings are migrated
 * once per upgrade, console logging is attached and the Instructor is started with the arguments
 * stored by Execute. Unhandled dispatcher exceptions are logged and shown in a dialog that can
 * look up a stored message for the exception type and can shut the application down.
 */
namespace Sfb.App.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Shell;
    using CommonWPFLib.Components.CommonControls;
    using CommonWPFLib.Windows;
    using Sfb.Shared.Logging;
    using Sfb.Shared.Communication.Helper;
    using System.ServiceModel;
    using Sfb.Shared.Communication;
    using System.Text;

    /// <summary>
    /// Application Class for the Windows Client
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        private readonly Log Log = Log.GetLog<App>();

        /// <summary>
        /// Arguments handed to Execute and kept until the startup handler forwards them to the
        /// Instructor; Main passes null, so a normal launch gives the Instructor null.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> arguments;

        /// <summary>
        /// Fires when Application Start
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Log.Debug("Configuring Globalization Settings");

            // Both the formatting culture and the resource culture of the current thread are set
            // to en-GB before anything else runs, so numbers and dates handled later on this
            // thread follow that culture rather than the machine's.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");

            // Patch-Setting: Upgrade of Settings
            if (global::Sfb.App.Client.Properties.Settings.Default.UpgradeRequired)
            {
                Log.Trace("Upgrading AppConfig Settings");
                // Upgrade copies the user settings saved by the previous version into this one;
                // UpgradeRequired defaults to True, so each new version sees true once, and
                // clearing and saving it keeps the copy from repeating on every later start.
                Sfb.App.Client.Properties.Settings.Default.Upgrade();
                Sfb.App.Client.Properties.Settings.Default.UpgradeRequired = false;
                Sfb.App.Client.Properties.Settings.Default.Save();
            }

            // Log Console
            var logTarget = new LogTargetConsole();
            // The console target is given the Info level, so Debug and Trace calls such as the
            // ones above are not meant for this output.
            logTarget.Level = LogLevel.Info;
            Log.AddTarget(logTarget);

            // Start the Instructor with the given Arguments
            Current.Dispatcher.Invoke(() =>
            {
                // The Instructor is started through the application's dispatcher at Normal
                // priority, and Invoke waits until StartUp has returned before the handler ends.
                InstructorApp.Instructor.Instance.StartUp(arguments);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Main Method
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The entry assembly name is the identity shared by all launches; when this is not the
            // first instance, Main returns without creating an App, and the arguments are passed
            // to the running one instead.
            if (SingleInstance<App>
                .InitializeAsFirstInstance(Assembly.GetEntryAssembly().GetName().Name))
            {
                var application = new App();
                application.Execute(null);
                // Cleanup runs only after Run has returned, that is once the application has shut
                // down.
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// The arguments are stored before InitializeComponent and Run, because the Startup event
        /// whose handler reads them is raised from inside Run.
        /// </summary>
        public void Execute(IEnumerable<KeyValuePair<string, string>> arguments)
        {
            this.arguments = arguments;
            InitializeComponent();
            base.Run();
        }

        /// <summary>
        /// Receives Notification from another App Instance started
        /// e.g. focus App Main Window of this App Instance and exit 
        /// the new Instance
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Get Visible Main window
            var mainWindow = BaseWindow.CurrentWindows
                .FirstOrDefault(w => w.Visibility == Visibility.Visible);
            // No visible BaseWindow exists: fall back to the application's main window, unless
            // that one is hidden as well, in which case nothing is brought forward and true is
            // still returned.
            if (mainWindow == null) // Hidden
            {
                if (System.Windows.Application.Current.MainWindow.Visibility != Visibility.Visible)
                    // Do nothing if MainWindow is designed to be e.g. hidden
                    return true; // returns true only satisify the interface implementation

                mainWindow = System.Windows.Application.Current.MainWindow;
            }

            // Display Main Window
            if (!mainWindow.IsVisible)
                mainWindow.Show();

            // Restore if minimized
            if (mainWindow.WindowState == WindowState.Minimized)
                mainWindow.WindowState = WindowState.Normal;

            // Move to top end Focus
            mainWindow.Activate();
            // Switching Topmost on and straight off again lifts the window above other
            // applications without leaving it pinned on top.
            mainWindow.Topmost = true;
            mainWindow.Topmost = false;
            // For sure, let focus the window
            mainWindow.Focus();
            return true;
        }

        /// <summary>
        /// Logs the exception together with the method of its first stack frame, then shows the
        /// dialog through the current thread's dispatcher.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Log Exception
            Log.Error("Unhandled Exception occured",
                (new System.Diagnostics.StackTrace(e.Exception)).GetFrames()[0].GetMethod(), e.Exception);

            if (System.Windows.Threading.Dispatcher.CurrentDispatcher != null)
            {
                // Show Messagebox also from non UI Thread
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // ShowUnhandledException marks the exception as handled, so the application
                    // keeps running unless the user declines to continue.
                    ShowUnhandledException(e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Builds the caption and text of the error dialog. For a WCF
        /// FaultException&lt;ExceptionDetail&gt; the server-side type name, or that of its first
        /// inner detail, is resolved on the client and, if that type has a parameterless
        /// constructor, a fresh instance of it stands in for the exception when looking up the
        /// message and naming the type; in all other cases the original exception is used.
        /// </summary>
        public static void ShowUnhandledException(DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            var stb = new StringBuilder();
            var caption = string.Empty;
            var faultDetail = (e.Exception as FaultException<ExceptionDetail>)?.Detail;
            var isServiceFault = faultDetail != null;

            var exceptionType = isServiceFault ? Type.GetType(faultDetail.Type) : null;

            // Example: a fault whose Detail.Type cannot be resolved here gives null, so the inner
            // detail's type is tried; if neither resolves, exception below falls back to
            // e.Exception itself.
            if (exceptionType == null && faultDetail?.InnerException != null)
                exceptionType = Type.GetType(faultDetail.InnerException.Type);

            var exception = (exceptionType?.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(exceptionType) as Exception : null) ?? e.Exception;

            ExceptionMessage exceptionMessage = null;

            // The stored message is looked up by the full type name; any failure of the lookup
            // leaves exceptionMessage null, so the generic text and the detailed report are used.
            try
            {
                exceptionMessage = new ExceptionMessage
                {
                    ExceptionName = exception.GetType().FullName
                };

                exceptionMessage = WebServiceHelper.GetExceptionMessage(exceptionMessage);
            }
            catch
            {
                exceptionMessage = null;
            }

            string err;

            // Exceptions whose own type lies in a System.ServiceModel namespace, such as
            // FaultException, are labelled Webservice, everything else Application.
            if (e.Exception.GetType().Namespace.StartsWith("System.ServiceModel"))
                err = "Webservice";
            else
                err = "Application";

            // Example: an EndpointNotFoundException with no stored message gives the caption
            // "Webservice Error: System.ServiceModel.EndpointNotFoundException".
            caption = $"{err} Error: ";
            stb.AppendLine("An Error occurred in the " + err);

            // A stored message that exists supplies the caption title and the description line;
            // otherwise the caption ends with the exception's type name.
            if (exceptionMessage != null && exceptionMessage.Exists)
            {
                caption += exceptionMessage.Title;
                stb.AppendLine(exceptionMessage.Description);
            }
            else
                caption = caption + exception.GetType();

            // The detailed report with a YesNo prompt is shown when no stored message exists or
            // the stored message asks for the send-error dialog; otherwise only an Ok box with the
            // stored description appears.
            if (exceptionMessage == null || !exceptionMessage.Exists || exceptionMessage.ShowSendErrorDialog)
            {
                stb.AppendLine();
                stb.AppendLine("This error occurs cause there seems to be a malfunction in the application.");

                // VtkBuild leaves out the request to report the error.
                if (!Sfb.Configuration.Ext.PlatformConfig.VtkBuild)
                {
                    stb.AppendLine("Please report this error to Jalvino using the  \"send error\" button below,");
                    stb.AppendLine("so we can fix this error as soon as possible.");
                }

                stb.AppendLine();
                ExceptionDetail innerDetail;  

                if (isServiceFault)
                {
                    stb.AppendLine("Server Fault is occured");
                    stb.AppendLine("Server Error: " + faultDetail.Type);
                    stb.AppendLine("Server Message: " + faultDetail.Message);
                    stb.AppendLine();

                    // Walks the server-side chain of inner details, one Type and Message block per
                    // level, until InnerException is null.
                    for (innerDetail = faultDetail.InnerException; innerDetail != null; innerDetail = innerDetail.InnerException)
                    {
                        stb.AppendLine($"InnerException: {innerDetail.Type}");
                        stb.AppendLine($"Message: {innerDetail.Message}");
                        stb.AppendLine();
                    }
                }
                else
                {
                    stb.AppendLine("Error: " + exception.GetType());
                    stb.AppendLine("Message: " + exception.Message);
                    stb.AppendLine();

                    // Same walk over the client-side inner exceptions of the exception chosen
                    // above.
                    for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                    {
                        stb.AppendLine($"InnerException: {inner.GetType()}");
                        stb.AppendLine($"Message: {inner.Message}");
                        stb.AppendLine();
                    }
                }

                stb.Append("Do you want to continue?");

                var result = StatusDialog.ShowErrorDialog(e.Exception, stb.ToString(),
                    caption, CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.YesNo, InstructorApp.Instructor.Instance);

                // Only a result equal to false (the No answer) shuts the application down; any
                // other result keeps it running, as the exception is already marked handled.
                if (result ==  false)
                    Current.Shutdown();
            }
            else
                StatusDialog.ShowStatusDialog(stb.ToString(), caption,
                    CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.Ok, CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Error);
        }
    }
}
