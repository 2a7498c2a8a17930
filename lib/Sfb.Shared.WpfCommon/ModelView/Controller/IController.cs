using System;
using System.Windows;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using Sfb.Configuration.Ext;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;

namespace CommonWPFLib.ModelView.Controller
{
    /// <summary>
    /// The application controller as the view models see it: what they read of it and what they call back.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Gets the user's settings.
        /// </summary>
        Registry Registry { get; }

        /// <summary>
        /// Gets the logged-in customer.
        /// </summary>
        DTOCustomer Customer { get; }

        /// <summary>
        /// Gets a value indicating whether the customer is an author.
        /// </summary>
        bool IsAuthor { get; }

        /// <summary>
        /// Gets a value indicating whether the customer is a test account (or an author).
        /// </summary>
        bool IsTestAccount { get; }

        /// <summary>
        /// Gets the selected offline user.
        /// </summary>
        OfflineData OfflineUserData { get; }

        /// <summary>
        /// Gets the offline content folder of the selected order.
        /// </summary>
        string OfflineDataPath { get; }

        /// <summary>
        /// Gets the software prefix of the selected course's virtual machine.
        /// </summary>
        string SoftwarePrefix { get; }

        /// <summary>
        /// Gets the publisher prefix of the selected course's virtual machine.
        /// </summary>
        string PublisherPrefix { get; }

        /// <summary>
        /// Gets the software version shown in window titles.
        /// </summary>
        string SoftwareVersion { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the learner worked on the virtual machine.
        /// </summary>
        bool VirtualMachineTouched { get; set; }

        /// <summary>
        /// Gets the main window.
        /// </summary>
        Window MainWindow { get; }

        /// <summary>
        /// Exits the application, asking the user unless forced.
        /// </summary>
        /// <param name="force">if set to <c>true</c> the user is not asked.</param>
        /// <returns><c>true</c> if the application exits; otherwise, <c>false</c>.</returns>
        bool ExitApplication(bool force = false);

        /// <summary>
        /// Shows the offline user data management dialog.
        /// </summary>
        /// <param name="param">The owner window, if any.</param>
        /// <returns>The dialog result.</returns>
        bool? DisplayOfflineUserManagementDialog(object param);

        /// <summary>
        /// Reconnects the virtual machine if allowed.
        /// </summary>
        void Reconnect();

        /// <summary>
        /// Reconnects the virtual machine without the allowance check.
        /// </summary>
        /// <param name="replace">if set to <c>true</c> a new virtual machine is requested.</param>
        void ForcedReconnect(bool replace);

        /// <summary>
        /// Stops the running media.
        /// </summary>
        void MediaStop();

        /// <summary>
        /// Starts (resumes) the media.
        /// </summary>
        void MediaStart();

        /// <summary>
        /// Called when a step has finished: the next step is played.
        /// </summary>
        void StepFinished();

        /// <summary>
        /// Records in the offline data that a step was started.
        /// </summary>
        /// <param name="oid">The step oid.</param>
        void LogStepProgress(int oid);

        /// <summary>
        /// Records in the offline data that a step was completed.
        /// </summary>
        /// <param name="oid">The step oid.</param>
        /// <param name="start">The time the step was started.</param>
        void LogStepCompletition(int oid, DateTime start);

        /// <summary>
        /// Evaluates a task of the test and moves on.
        /// </summary>
        /// <param name="oid">The assigned task oid.</param>
        /// <param name="multipleChoiceResult">The chosen answers; null for a practical task.</param>
        void EvaluateTask(int oid, DTOMultipleChoiceResult multipleChoiceResult);

        /// <summary>
        /// Shows the task now in the test window and starts its time.
        /// </summary>
        void DisplayNextTask();

        /// <summary>
        /// Shows the result of the test.
        /// </summary>
        /// <param name="isAborted">if set to <c>true</c> the test was aborted.</param>
        /// <param name="oid">The exam oid; the started test's when null.</param>
        void TestResult(bool isAborted = false, int? oid = null);

        /// <summary>
        /// Blocks the stage and all windows.
        /// </summary>
        void StageBlock();

        /// <summary>
        /// Unblocks the stage and all windows.
        /// </summary>
        void StageUnblock();

        /// <summary>
        /// Resets the stage.
        /// </summary>
        void StageReset();

        /// <summary>
        /// Sends a helpdesk ticket with the log.
        /// </summary>
        /// <param name="logLevel">The lowest level of the log lines sent.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="message">The message.</param>
        /// <param name="department">The department.</param>
        /// <returns>The ticket number, or null if sending failed.</returns>
        string SendHelpdeskTicket(LogLevel logLevel, string subject, string message, KayakoDepartment department);
    }
}
