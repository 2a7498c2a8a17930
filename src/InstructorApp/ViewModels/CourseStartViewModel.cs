/*
 * Drives the course start screen. It loads the selected order's course tree, last step and help
 * data on a background thread, either from offline content or from web service calls. Separately,
 * it connects to the virtual machine through Instructor.Instance, retrying while the machine is
 * not ready. Both paths report progress through ProgressStatus and ProgressValue, and hand UI work
 * to CallBack. HandleReady is reached from both paths, but it only marks the course ready and
 * raises VirtualMachineReady once ContentLoaded is true. Failures show a status dialog and raise
 * ConnectionFailed, and the Enter command raises StartCourse.
 */
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using CommonLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.ModelView.Views;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Content;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Offline.Progress;
using Sfb.Shared.Offline.User;
using Sfb.Shared.VesselTraining;
using CommonWPFLib.Windows;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace InstructorApp.ViewModels
{
    /// <summary>
    /// View model for the course start view; the hosting code listens to its three events to react
    /// to start, readiness and failure.
    /// </summary>
    public class CourseStartViewModel : BaseViewModel
    {
        #region Public Events

        /// <summary>
        /// Raised by the Enter command after IsCourseReady has been cleared.
        /// </summary>
        public event EventHandler StartCourse;
        /// <summary>
        /// Raised by HandleReady each time it gets past the ContentLoaded check.
        /// </summary>
        public event EventHandler VirtualMachineReady;
        /// <summary>
        /// Raised by every error handler, whether or not a dialog was shown.
        /// </summary>
        public event EventHandler ConnectionFailed;

        #endregion

        #region Private Fields

        private readonly Log Log = Log.GetLog<CourseStartViewModel>();
        private int courseOid;
        private string courseWelcomeMessage;
        private bool isCourseReady;
        private string progressStatus;
        /// <summary>
        /// Background thread that runs the content loading started by LoadCourseDetails; a new
        /// thread is created on each call.
        /// </summary>
        private Thread modulesLoadingThread;

        #endregion

        #region Public Constructor

        public CourseStartViewModel(IController controller)
            : base(controller)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gate for HandleReady: LoadCourseDetails clears it before loading and sets it only after
        /// all content has arrived.
        /// </summary>
        public bool ContentLoaded { get; set; }
        public int CurrentVirtualMachineId { get; set; }
        public CourseDataMessage CurrentSelectedCourse { get; set; }
        public DTORemoteConnection CurrentRemoteConnection { get; set; }
        public HelpMeMessage HelpMe { get; set; }
        public GuideMeLastStepMessage LastStep { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Setting it raises a change notification for AudioPlayerUri rather than for itself.
        /// </summary>
        private int CourseOid
        {
            get { return courseOid; }
            set
            {
                courseOid = value;
                OnPropertyChanged(() => AudioPlayerUri);
            }
        }

        #endregion
     
        public Uri AudioPlayerUri
        {
            // Bindings to this property always receive null.
            get { return null; }
        }

        public string CourseWelcomeMessage
        {
            get { return courseWelcomeMessage; }
            set
            {
                courseWelcomeMessage = value;
                OnPropertyChanged(() => CourseWelcomeMessage);
                // The text form is derived from the same field, so it must be announced together
                // with the raw value.
                OnPropertyChanged(() => CourseWelcomeMessageAsText);
            }
        }

        public string CourseWelcomeMessageAsText
        {
            // Converts from RTF on every read; nothing is cached.
            get { return RichTextBoxPropertyExtender.RtfToText(courseWelcomeMessage); }
        }

        public string PublisherPrefix { get; set; }

        public string SoftwarePrefix { get; set; }

        public bool IsCourseReady
        {
            get { return isCourseReady; }
            set
            {
                isCourseReady = value;
                OnPropertyChanged(() => IsCourseReady);
            }
        }

        public string ProgressStatus
        {
            get { return progressStatus; }
            set
            {
                progressStatus = value;
                OnPropertyChanged(() => ProgressStatus);
            }
        }

        public ICommand EnterCommand
        {
            // A new command object is built on each read of the property.
            get { return new DelegateCommand<object>(Enter); }
        }

        private void Enter(object param)
        {
            // Cleared first so the course cannot be entered again until HandleReady sets it once
            // more.
            IsCourseReady = false;
            if (StartCourse != null)
                StartCourse(this, EventArgs.Empty);
        }
        
        public ICommand ReconnectCommand
        {
            get { return new DelegateCommand<object>(Reconnect); }
        }

        /// <summary>
        /// ConnectionReset runs before Connect so the event handlers are removed before Connect
        /// adds them again; otherwise each reconnect would add another subscription. It also resets
        /// ProgressValue to 0.
        /// </summary>
        private void Reconnect(object param)
        {
            IsCourseReady = false;
            ConnectionReset();
            Connect(false);
        }

        protected override void Close(object param)
        {
            var view = param as CourseStartView;
            // The view is hidden only when the controller agrees to exit; with no controller
            // nothing happens.
            if (Controller != null && Controller.ExitApplication())
                view?.Hide();
        }

        /// <summary>
        /// When replace is true, the current session is disconnected first and the connect loop
        /// starts from the disconnect callback; otherwise the loop starts at once on a task.
        /// </summary>
        public void Connect(bool replace)
        {
            {
                Log.Info("Going to Connect Virtul Machine");
                ProgressStatus = "Connecting to the virtual machine";
                // Relative step: the progress bar moves up by 20 from wherever loading has left
                // it.
                ProgressValue += 20;
                // These subscriptions are removed by ConnectionReset in every outcome handler;
                // calling Connect twice without a reset would attach them twice.
                Instructor.Instance.mainViewModel.Connected += mainViewModel_Connected;
                Instructor.Instance.mainViewModel.ConnectionError += mainViewModel_ConnectionError;

                Func<Task> connect = async () =>
                {
                    // Retries only on VtkVmNotReadyException, waiting one second per try; any
                    // other exception ends the loop after one attempt.
                    int tryCount = 0;
                    bool fatalException = false;
                    bool isdone;
                    do
                    {
                        Log.Debug($"Trying to connect, to the virtual machine {tryCount + 1} time");
                        isdone = true;
                        try
                        {
                            await Instructor.Instance.Connect();
                        }
                        catch (VtkVmNotReadyException ex)
                        {
                            Log.Warn($"Connection not successfull because {ex.Message}, try {tryCount + 1}");
                            isdone = false;
                            tryCount++;
                            await Task.Delay(1000);
                            // The bar advances by one on every second failed try, so the full 120
                            // tries add 60.
                            if (tryCount % 2 == 0)
                                ProgressValue++;

                            // tryCount is incremented before this check, so the 121st not-ready
                            // failure (about two minutes of one-second waits) sets fatalException
                            // and ends the loop.
                            if (tryCount > 2 * 60)
                            {
                                fatalException = true;
                                Log.Error("The VM was not able to get ready within 2 minutes. This is considered fatal, please contact our Support-Team.");
                                CallBack(() =>
                                {
                                    ConnectionReset();
                                    HandleVmConnectionError(ex.Message);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // The loop still exits here because isdone stays true on this path;
                            // fatalException itself is only set inside the callback.
                            Log.Error("The VM was not able to connect", null, ex);
                            CallBack(() =>
                            {
                                ConnectionReset();
                                HandleVmConnectionError(ex.Message);
                                fatalException = true;
                            });
                        }
                    } while (!fatalException && !isdone);
                };

                // Flows from the Reconnect command (false) or from external callers that pass
                // true.
                Log.Debug($"Replace flag is {replace}, executing Handler");
                if (replace)
                    Instructor.Instance.Disconnect(true, () => Task.Factory.StartNew(connect));
                else
                    Task.Factory.StartNew(connect);
            }
        }

        /// <summary>
        /// Shared by every connection outcome: zeroes the progress bar and detaches the handlers
        /// added in Connect, so a later event cannot run the outcome twice.
        /// </summary>
        private void ConnectionReset()
        {
            Log.Debug("Going to reset connection handler, remove events");
            ProgressValue = 0;
            Instructor.Instance.mainViewModel.Connected -= mainViewModel_Connected;
            Instructor.Instance.mainViewModel.ConnectionError -= mainViewModel_ConnectionError;
        }

        /// <summary>
        /// Runs on whatever thread raises the event; the UI work is handed to CallBack.
        /// </summary>
        private void mainViewModel_ConnectionError(object sender, GenericEventArgs<string> e)
        {
            Log.Warn($"Handle Connection Error: {e.Value1 ?? "no Info"}");
            CallBack(() =>
            {
                ConnectionReset();
                // A non-null message is treated as "training system busy" and shows that dialog; a
                // null message goes to HandleVmConnectionError, which shows no dialog but still
                // raises ConnectionFailed.
                if (e.Value1 != null)
                    HandleTrainingSystemBusyError(e.Value1);
                else
                    HandleVmConnectionError(e.Value1);
            });
        }
        
        /// <summary>
        /// Goes through HandleReady, so a connection that finishes before the content has loaded
        /// changes nothing visible; the load path calls HandleReady again when it completes.
        /// </summary>
        private void mainViewModel_Connected(object sender, EventArgs e)
        {
            Log.Info("Successfully Connected to the Virtual Machine, handle ready vm");
            CallBack(() =>
            {
                ConnectionReset();
                HandleReady();
            });
        }

        /// <summary>
        /// In online mode, a missing media server list or selection throws on the caller's thread
        /// before any loading starts. All later errors are caught on the loading thread and
        /// reported through HandleCourseEnterError. callBack runs on the CallBack path after the
        /// content has loaded, and only on success.
        /// </summary>
        public void LoadCourseDetails(Action callBack)
        {
            var order = Instructor.Instance.OrderListViewModel.CurrentlySelectedOrder.TrainingData;
            MediaServiceDataMessage curMediaServer = null;
            if (!IsOfflineMode && !IsOfflineUsbMode)
            {
                Log.Debug($"We are in Online Mode, Check Media Server Selection");
                if ((Instructor.Instance.OrderListViewModel.AccountData.MediaServers == null) ||
                    (!Instructor.Instance.OrderListViewModel.AccountData.MediaServers.Any()))
                    throw new NullReferenceException("There are no Media Services reported by the Platform");

                curMediaServer = Instructor.Instance.OrderListViewModel.SelectedMediaService;
                if (curMediaServer == null)
                    throw new NullReferenceException("No Media Server was Selected can not proceed");
            }

            // Reset before the thread starts, so a Connected event arriving meanwhile cannot make
            // HandleReady report readiness.
            ContentLoaded = false;
            ProgressStatus = "Loading course content";
            {
                modulesLoadingThread = new Thread(() =>
                    {
                        try
                        {
                            if ((IsOfflineMode) || (IsOfflineUsbMode))
                                CurrentSelectedCourse = LoadCourseDetails_Offline();
                            else
                            {
                                // The request carries exactly one media server and one training,
                                // built from the selected order, with the language fixed to
                                // BritishEnglish.
                                var courseDetailRequest = new AccountDataMessage
                                {
                                    MediaServers = new System.Collections.Generic.List<MediaServiceDataMessage>
                                        {new MediaServiceDataMessage {ServerOid = curMediaServer?.ServerOid}},
                                    Trainings = new System.Collections.Generic.List<TrainingDataMessage>
                                    {
                                        new TrainingDataMessage
                                        {
                                            TrainingOid = order.TrainingOid,
                                            PeriodOid = order.PeriodOid,
                                            Language = Language.BritishEnglish,
                                            CourseData = new CourseDataMessage {ContentOid = order.CourseData.ContentOid}
                                        }
                                    }
                                };

                                CurrentSelectedCourse = WebServiceHelper.GetCourseContent(courseDetailRequest);
                            }

                            // Two updates are queued back to back, so the status moves from 80 to
                            // 90 before the last step is fetched.
                            CallBack(() =>
                            {
                                ProgressStatus = "Content - loaded";
                                ProgressValue = 80;
                            });

                            CallBack(() =>
                            {
                                ProgressStatus = "Loading your course status";
                                ProgressValue = 90;
                            });

                            // The last step must be loaded after CurrentSelectedCourse is set,
                            // because the offline lookup searches that course tree.
                            if (IsOfflineMode)
                                LastStep = LoadLastStep_Offline();
                            else
                                LastStep = WebServiceHelper.GetLastStep(order.TrainingOid ?? -1);

                            CallBack(() =>
                            {
                                ProgressStatus = "Loading Online Help Contents";
                                ProgressValue = 100;
                            });

                            if ((IsOfflineMode) || (IsOfflineUsbMode))
                                HelpMe = LoadHelpMe_Offline();
                            else
                                HelpMe = WebServiceHelper.GetHelpMe();

                            // ContentLoaded is set before HandleReady runs so the readiness check
                            // passes; callBack runs first, then the status is changed, then
                            // HandleReady.
                            CallBack(() =>
                            {
                                ContentLoaded = true;
                                callBack?.Invoke();
                                ProgressStatus = "Loading course completed - Preparing system";
                                HandleReady();
                            });
                        }
                        catch (TimeoutException)
                        {
                            // Timeouts get a fixed message; every other exception shows its type
                            // name and message.
                            CallBack(() => HandleCourseEnterError("There is a timeout occured during connection"));
                        }
                        catch (Exception ex)
                        {
                            CallBack(() =>
                            {
                                // An AggregateException shows its inner exception's message, e.g.
                                // "AggregateException: " followed by that text.
                                if (ex is AggregateException)
                                    HandleCourseEnterError($"{ex.GetType().Name}: {ex.InnerException.Message}");
                                else
                                    HandleCourseEnterError($"{ex.GetType().Name}: {ex.Message}");
                            });
                        }
                    }){IsBackground = true, Name = nameof(modulesLoadingThread)};
                modulesLoadingThread.Start();
            }
        }

        /// <summary>
        /// Builds the course from offline content for the selected order, then attaches the child
        /// tree with progress taken from the matching offline order. Throws NullReferenceException
        /// when no offline order has the same TrainingOid; LoadCourseDetails reports that as a
        /// course-enter error.
        /// </summary>
        private CourseDataMessage LoadCourseDetails_Offline()
        {
            var orderVm = Instructor.Instance.OrderListViewModel.CurrentlySelectedOrder;
            Log.Trace("Initialize new Course DTO");
            var trainingData = new TrainingDataMessage();
            Log.Trace("Loading Course Offline Content Data");
            // Captured once so the progress callback scales from a fixed base.
            var startProgress = ProgressValue;
            var courseData =
                OfflineContentDataHelper.LoadCourseContent(orderVm.CourseOid ?? -1, orderVm.OfflineContentDataPath,
                    (double progress) => 
                    {
                        // Maps loader progress onto the bar as startProgress + 0.7 × progress,
                        // rounded; with a start of 20 and a reported 50, the bar shows 55.
                        CallBack(() => ProgressValue = (int) Math.Round(startProgress + 0.7 * progress));
                    });
            Log.Trace("Converting Course Data into Dto Structure");
            // A missing start date becomes default(DateTime).
            trainingData.CourseStartDate = orderVm.CourseStartDate ?? default(DateTime);
            trainingData.CourseData = new CourseDataMessage
            {
                ContentOid = courseData.ContentOid ?? 0,
                Description = courseData.ContentDescription,
                Duration = orderVm.PeriodDurationDays ?? 0,
                Title = courseData.ContentTitle,
                WelcomeText = orderVm.TrainingData.CourseData.WelcomeText
            };
            CallBack(() =>
            {
                ProgressStatus = "Composing Course Content";
                // Sets an absolute 70, replacing whatever the scaled loader progress reached.
                ProgressValue = 70;
            });
            var offlineOrder = base.Controller.OfflineUserData.Orders.Find(order => order.Training.TrainingOid
                                                                             == orderVm.TrainingData.TrainingOid);
            if (offlineOrder == null)
                throw new NullReferenceException("Order not found in the offlineData definition");
            trainingData.CourseData.Children = LoadChildren_Offline(courseData.ChildrenData, offlineOrder);
            return trainingData.CourseData;
        }

        /// <summary>
        /// Recursively converts offline content nodes into message nodes, sorted by ContentOrder at
        /// each level. Leaves take their status from the order's step progress. Parent nodes derive
        /// theirs from their converted children.
        /// </summary>
        private System.Collections.Generic.List<ContentDataMessage>
            LoadChildren_Offline(
                System.Collections.Generic.List<ContentData> childrenData,
                OrderData orderData)
        {
            Log.Trace("Initialising new Children List");
            var children = new System.Collections.Generic.List<ContentDataMessage>();
            foreach (var childData in childrenData.OrderBy(od => od.ContentOrder))
            {
                var child = new ContentDataMessage
                {
                    Anchor = childData.Anchor,
                    ContentOid = childData.ContentOid ?? 0,
                    Description = childData.ContentDescription,
                    MenuTitle = $"{childData.ContentNumber} - {childData.ContentTitle}",
                    Order = childData.ContentOrder,
                    Title = childData.ContentTitle,
                    ContainerFolder = childData.ContainerFolder,
                    FileGuid = childData.FileGuid,
                    ContentExtension = childData.ContentExtension
                };
                if ((childData.ChildrenData != null) && (childData.ChildrenData.Count > 0))
                {
                    Log.Trace("Loading children data for content node");
                    child.Children = LoadChildren_Offline(childData.ChildrenData, orderData);
                    Log.Trace("Calculationg Child Progres");
                    // All children Done makes the parent Done; otherwise any child not Open makes
                    // it InProgress; if every child is Open, Status is left unset. For example,
                    // children [Done, Open] give 1 of 2 Done, then 1 not Open, so the parent is
                    // InProgress.
                    if (child.Children?.Count(ch => ch.Status == Status.Done) == child.Children?.Count)
                        child.Status = Status.Done;
                    else if (child.Children?.Count(ch => ch.Status != Status.Open) > 0)
                        child.Status = Status.InProgress;
                }
                else
                {
                    Log.Trace("Loading Step Progress");
                    // A leaf matches a progress record whose StepOid equals its ContentOid; with
                    // no record, Status is left unset.
                    var stepData = orderData.TrainingProgress
                        .Find(sd => sd.StepOid == childData.ContentOid);
                    if (stepData != null)
                    {
                        // A recorded End time counts as Done whatever the stored status says.
                        if (stepData.End != null)
                            child.Status = Status.Done;
                        else child.Status = stepData.ProgressStatus;
                    }
                }

                children.Add(child);
            }

            return children;
        }

        /// <summary>
        /// Finds the order's last step by searching exactly four levels (module, unit, topic, step)
        /// of CurrentSelectedCourse, with missing child lists treated as empty. Returns null when
        /// the order has no LastStepOid or no step at that depth matches; otherwise it returns the
        /// first match with the Oids of all four levels.
        /// </summary>
        private GuideMeLastStepMessage LoadLastStep_Offline()
        {
            var lastStep = new GuideMeLastStepMessage();
            var orderVm = Instructor.Instance.OrderListViewModel.CurrentlySelectedOrder;
            if (orderVm.TrainingData.LastStepOid != null)
            {
                var step = (CurrentSelectedCourse.Children ?? new System.Collections.Generic.List<ContentDataMessage>())
                               .SelectMany(mod => mod.Children ?? new System.Collections.Generic.List<ContentDataMessage>(),
                                   (mod, un) => new {mod, un})
                               .SelectMany(e => e.un.Children ?? new System.Collections.Generic.List<ContentDataMessage>(),
                                   (e, top) => new {e, top})
                               .SelectMany(e => e.top.Children ?? new System.Collections.Generic.List<ContentDataMessage>(),
                                   (e, st) => new {e, st})
                               .Where(e => e.st.ContentOid == orderVm.TrainingData.LastStepOid.Value)
                               .Select(e => new {Module = e.e.e.mod, Unit = e.e.e.un, Topic = e.e.top, Step = e.st});
                if (step.Any())
                {
                    var findStep = step.First();
                    lastStep.ModuleOid = findStep.Module.ContentOid;
                    lastStep.UnitOid = findStep.Unit.ContentOid;
                    lastStep.ComponentOid = findStep.Topic.ContentOid;
                    lastStep.StepOid = findStep.Step.ContentOid;
                    return lastStep;
                }
            }

            return null;
        }

        private HelpMeMessage LoadHelpMe_Offline()
        {
            // Offline mode has no help data, so an empty message is returned instead of null.
            return new HelpMeMessage();
        }

        /// <summary>
        /// Called from the load completion and from the Connected handler; it acts only once
        /// content has loaded, and it adds 10 and raises VirtualMachineReady again each time it
        /// gets past the check.
        /// </summary>
        private void HandleReady()
        {
            Log.TraceBeginMethod();
            Log.Trace($"Is ContentLoaded '{ContentLoaded}'");
            if (ContentLoaded == false)
                return;
            Log.Trace("VirtualMachine is Ready, Inform User about it");
            ProgressStatus = "Course content is ready - To enter the course press \"Start\"";
            // Relative step, like the others in Connect, so the resulting value depends on which
            // path called it.
            ProgressValue += 10;
            IsCourseReady = true;
            Log.Trace("Raise Event VirtualMachine is Ready");
            VirtualMachineReady?.Invoke(this, EventArgs.Empty);
            Log.Trace("The Event VirtualMachine_Ready has been raised just now.");
            Log.Trace("In principle, we are done with the method - waiting to exit...");
            Log.TraceEndMethod();
        }

        private void HandleTrainingSystemBusyError(string errorMessage)
        {
            // A null message shows no dialog, but ConnectionFailed is raised in both cases.
            if (errorMessage != null)
                StatusDialog.ShowStatusDialog(new StringBuilder()
                        .AppendLine("We are starting a new training machine for you.")
                        .AppendLine("This might take a few minutes.")
                        .AppendLine("Please try to connect again later.")
                        .ToString(),
                    "Training System busy - please wait a moment",
                    StatusBoxButtons.OK,
                    StatusBoxIcons.Warning);
            ConnectionFailed?.Invoke(this, EventArgs.Empty);
        }

        private void HandleVmConnectionError(string errorMessage)
        {
            // Same pattern: the dialog includes the error text when one is given, and
            // ConnectionFailed is always raised.
            if (errorMessage != null)
                StatusDialog.ShowStatusDialog(new StringBuilder()
                        .AppendLine("We are sorry, but an error occured while connecting virtual machine.")
                        .AppendLine("Error message: " + errorMessage)
                        .AppendLine()
                        .Append("Please try again later or select a different course.")
                        .ToString(),
                    "Could not Connect Virtual Machine",
                    StatusBoxButtons.OK,
                    StatusBoxIcons.Warning);
            ConnectionFailed?.Invoke(this, EventArgs.Empty);
        }

        private void HandleCourseEnterError(string errorMessage)
        {
            // Used for every failure on the content loading thread; the dialog appears only for a
            // non-null message, which all current callers supply.
            if (errorMessage != null)
                StatusDialog.ShowStatusDialog(new StringBuilder()
                        .AppendLine("We are sorry, but an error occured while entering course.")
                        .AppendLine("Error message: " + errorMessage)
                        .AppendLine()
                        .Append("Please try again later or select a different course.")
                        .ToString(),
                    "Could not enter Course",
                    StatusBoxButtons.OK,
                    StatusBoxIcons.Warning);
            ConnectionFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
