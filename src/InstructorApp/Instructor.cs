using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using CommonLib.Helper;
using CommonWpfLib.Positioning;
using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.Components.SidebarControl;
using CommonWPFLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.ModelView.Views;
using CommonWPFLib.Windows;
using InstructorApp.ViewModels;
using Sfb.App.Client.ViewModels;
using Sfb.App.ViewModel;
using Sfb.Configuration.Ext;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Wpf.ModelView.Views;


namespace InstructorApp
{
    /// <summary>
    /// The InstructorApp Controller providing everything for the used client application with this interface
    /// Implements the <see cref="CommonWPFLib.ModelView.Controller.IController" />
    /// </summary>
    /// <seealso cref="CommonWPFLib.ModelView.Controller.IController" />
    public partial class Instructor : IController
    {
        /// <summary>
        /// The logger of the controller
        /// </summary>
        private readonly Log Log = Sfb.Shared.Logging.Log.GetLog(typeof(Instructor));

        /// <summary>
        /// The synchronization object for the webcam image transfer
        /// </summary>
        private readonly object SyncRoot = new object();

        /// <summary>
        /// The offline user data management view
        /// </summary>
        private OfflineUserDataManagementView offlineUserDataManagementView;

        /// <summary>
        /// The ready handler of the last reconnect, removed when the next reconnect starts
        /// </summary>
        private EventHandler reconnectVmReady;

        #region Implementation of IController

        /// <summary>
        /// Gets a value indicating whether this instance is debug.
        /// </summary>
        /// <value><c>true</c> if this instance is debug; otherwise, <c>false</c>.</value>
        public bool IsDebug => false;

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>The log level.</value>
        public LogLevel LogLevel
        {
            get => HelpMeViewModel?.LogLevel ?? LogLevel.Trace;
            set
            {
                if (HelpMeViewModel != null)
                {
                    HelpMeViewModel.LogLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is test account.
        /// </summary>
        /// <value><c>true</c> if this instance is test account; otherwise, <c>false</c>.</value>
        public bool IsTestAccount => Customer != null && (Customer.IsAuthor || Customer.IsTestAccount);

        /// <summary>
        /// Gets a value indicating whether this instance is author.
        /// </summary>
        /// <value><c>true</c> if this instance is author; otherwise, <c>false</c>.</value>
        public bool IsAuthor => Customer != null && Customer.IsAuthor;

        /// <summary>
        /// Gets or sets the web supervisor.
        /// </summary>
        /// <value>The web supervisor.</value>
        public DTOCustomer WebSupervisor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [virtual machine touched].
        /// </summary>
        /// <value><c>true</c> if [virtual machine touched]; otherwise, <c>false</c>.</value>
        public bool VirtualMachineTouched { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is reconnect restricted].
        /// </summary>
        /// <value><c>true</c> if [is reconnect restricted]; otherwise, <c>false</c>.</value>
        public bool IsReconnectRestricted { get; set; }

        /// <summary>
        /// Gets or sets the mode before reconnect.
        /// </summary>
        /// <value>The mode before reconnect.</value>
        public InstructorMode? ModeBeforeReconnect { get; private set; }

        /// <summary>
        /// Gets or sets the login view.
        /// </summary>
        /// <value>The login view.</value>
        public LoginView LoginView { get; set; }

        /// <summary>
        /// Gets or sets the login view model.
        /// </summary>
        /// <value>The login view model.</value>
        public LoginViewModel LoginViewModel { get; set; }

        /// <summary>
        /// Gets or sets the offline user data management view model.
        /// </summary>
        /// <value>The offline user data management view model.</value>
        public OfflineUserDataManagementViewModel OfflineUserDataManagementViewModel { get; set; }

        #region ConfigurationSetterGetters

        /// <summary>
        /// Gets the training oid.
        /// </summary>
        /// <value>The training oid.</value>
        public int TrainingOid
        {
            get
            {
                var data = OrderListViewModel?.CurrentlySelectedOrder?.TrainingData;

                if (data != null)
                {
                    return data.TrainingOid ?? -1;
                }

                return -1;
            }
        }

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public TrainingDataMessage Order => OrderListViewModel?.CurrentlySelectedOrder?.TrainingData;

        /// <summary>
        /// Gets the customer.
        /// </summary>
        /// <value>The customer.</value>
        public DTOCustomer Customer => LoginViewModel?.Customer;

        /// <summary>
        /// Gets the last step.
        /// </summary>
        /// <value>The last step.</value>
        public GuideMeLastStepMessage LastStep => CourseStartViewModel?.LastStep;

        /// <summary>
        /// Gets the course.
        /// </summary>
        /// <value>The course.</value>
        public CourseDataMessage Course => CourseStartViewModel?.CurrentSelectedCourse;

        /// <summary>
        /// Gets the software prefix.
        /// </summary>
        /// <value>The software prefix.</value>
        public string SoftwarePrefix => CourseStartViewModel?.SoftwarePrefix;

        /// <summary>
        /// Gets the publisher prefix.
        /// </summary>
        /// <value>The publisher prefix.</value>
        public string PublisherPrefix => CourseStartViewModel?.PublisherPrefix;

        /// <summary>
        /// Gets the offline user data.
        /// </summary>
        /// <value>The offline user data.</value>
        public OfflineData OfflineUserData => LoginViewModel?.SelectedUser;

        /// <summary>
        /// Gets the offline data path.
        /// </summary>
        /// <value>The offline data path.</value>
        public string OfflineDataPath => OrderListViewModel?.CurrentlySelectedOrder?.OfflineContentDataPath;

        /// <summary>
        /// Gets a value indicating whether [use local machine].
        /// </summary>
        /// <value><c>true</c> if [use local machine]; otherwise, <c>false</c>.</value>
        public bool UseLocalMachine => LoginViewModel != null && LoginViewModel.UseLocalConnection;

        #endregion

        #region MainViewModel

        /// <summary>
        /// Gets the main view model.
        /// </summary>
        /// <value>The main view model.</value>
        public IMainViewModel mainViewModel { get; private set; }

        #endregion

        #region MainWindow

        /// <summary>
        /// The main window
        /// </summary>
        public MainWindow mainWindow;

        /// <summary>
        /// Gets the main window.
        /// </summary>
        /// <value>The main window.</value>
        public Window MainWindow => mainWindow;

        #endregion

        #region VncControlView

        /// <summary>
        /// Gets the vnc control view.
        /// </summary>
        /// <value>The vnc control view.</value>
        public VncControlView VncControlView { get; private set; }

        #endregion

        #region SidebarStart

        #region CourseList

        /// <summary>
        /// Gets or sets the order list view model.
        /// </summary>
        /// <value>The order list view model.</value>
        public OrderListViewModel OrderListViewModel { get; set; }

        /// <summary>
        /// Gets the course list view.
        /// </summary>
        /// <value>The course list view.</value>
        public CourseListView CourseListView { get; private set; }

        #endregion

        #region CourseStart

        /// <summary>
        /// Gets or sets the course start view.
        /// </summary>
        /// <value>The course start view.</value>
        public CourseStartView CourseStartView { get; set; }

        /// <summary>
        /// Gets or sets the course start view model.
        /// </summary>
        /// <value>The course start view model.</value>
        public CourseStartViewModel CourseStartViewModel { get; set; }

        #endregion

        #endregion

        #region GuideMe

        /// <summary>
        /// Gets or sets the content course view model.
        /// </summary>
        /// <value>The content course view model.</value>
        public ContentCourseViewModel ContentCourseViewModel { get; set; }

        /// <summary>
        /// Gets or sets the content description view.
        /// </summary>
        /// <value>The content description view.</value>
        public ContentDescriptionView ContentDescriptionView { get; set; }

        #endregion

        #region TestMe

        /// <summary>
        /// Gets or sets the test me view.
        /// </summary>
        /// <value>The test me view.</value>
        public TestMeView TestMeView { get; set; }

        /// <summary>
        /// Gets or sets the test me start view model.
        /// </summary>
        /// <value>The test me start view model.</value>
        public TestMeStartViewModel TestMeStartViewModel { get; set; }

        /// <summary>
        /// Gets or sets the test me result view model.
        /// </summary>
        /// <value>The test me result view model.</value>
        public TestMeResultViewModel TestMeResultViewModel { get; set; }

        /// <summary>
        /// Gets the authentication mode.
        /// </summary>
        /// <value>The authentication mode.</value>
        public UserAuthViewModel.AuthMode AuthMode { get; private set; }

        /// <summary>
        /// Gets the test me user authentication view.
        /// </summary>
        /// <value>The test me user authentication view.</value>
        public TestMeUserAuthView TestMeUserAuthView { get; private set; }

        /// <summary>
        /// Gets the user authentication view model.
        /// </summary>
        /// <value>The user authentication view model.</value>
        public UserAuthViewModel UserAuthViewModel { get; private set; }

        /// <summary>
        /// Gets the supervisor authentication view model.
        /// </summary>
        /// <value>The supervisor authentication view model.</value>
        public SupervisorAuthViewModel SupervisorAuthViewModel { get; private set; }

        /// <summary>
        /// Gets the web cam authentication view model.
        /// </summary>
        /// <value>The web cam authentication view model.</value>
        public WebCamAuthViewModel WebCamAuthViewModel { get; private set; }

        #endregion

        #region HelpMe

        /// <summary>
        /// Gets the help me view.
        /// </summary>
        /// <value>The help me view.</value>
        public HelpMeView HelpMeView { get; private set; }

        /// <summary>
        /// Gets the help me view model.
        /// </summary>
        /// <value>The help me view model.</value>
        public HelpMeViewModel HelpMeViewModel { get; private set; }

        /// <summary>
        /// The help me view model entry list log target
        /// </summary>
        private ILogTarget HelpMeViewModelEntryListLogTarget;

        #endregion

        /// <summary>
        /// Gets or sets the registry.
        /// </summary>
        /// <value>The registry.</value>
        public Registry Registry { get; set; }

        /// <summary>
        /// Gets the software version.
        /// </summary>
        /// <value>The software version.</value>
        public string SoftwareVersion
        {
            get
            {
                if (LoginViewModel == null)
                {
                    return string.Empty;
                }

                return LoginViewModel.SoftwareVersion;
            }
        }

        /// <summary>
        /// Gets the software version short.
        /// </summary>
        /// <value>The software version short.</value>
        public string SoftwareVersionShort
        {
            get
            {
                if (LoginViewModel == null)
                {
                    return string.Empty;
                }

                return LoginViewModel.SoftwareVersionShort;
            }
        }

        #endregion

        #region Singleton

        /// <summary>
        /// The instance
        /// </summary>
        private static Instructor instance;

        /// <summary>
        /// Gets the singleton instance of the class
        /// </summary>
        /// <value>The instance.</value>
        public static Instructor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Instructor();
                }

                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Starts up this instance.
        /// Gets an <see cref="IEnumerable{T}"/> of key value pairs containing the commandline arguments as argument, value information
        /// </summary>
        /// <param name="arguments">The arguments from commandline.</param>
        public void StartUp(IEnumerable<KeyValuePair<string, string>> arguments = null)
        {
            Registry = new Registry(ApplicationType.Client, PlatformConfig.Target);
            LoginView = new LoginView { AnimateHideClose = true };
            LoginViewModel = new LoginViewModel(this, LoginView);
            LoginView.DataContext = LoginViewModel;

            offlineUserDataManagementView = new OfflineUserDataManagementView { AnimateHideClose = true };
            OfflineUserDataManagementViewModel = new OfflineUserDataManagementViewModel(this, offlineUserDataManagementView);
            offlineUserDataManagementView.DataContext = OfflineUserDataManagementViewModel;

            CourseListView = new CourseListView { AnimateHideClose = true };
            OrderListViewModel = new OrderListViewModel(this);
            CourseListView.DataContext = OrderListViewModel;
            OrderListViewModel.CourseEnter += StartUp_OrderListViewModel_CourseEnter;
            CourseStartView = new CourseStartView { AnimateHideClose = true };
            CourseStartViewModel = new CourseStartViewModel(this);
            CourseStartView.DataContext = CourseStartViewModel;
            CourseStartViewModel.StartCourse += CourseStartViewModel_StartCourse;
            CourseStartViewModel.ConnectionFailed += CourseStartViewModel_ConnectionFailed;
            CourseStartViewModel.VirtualMachineReady += CourseStartViewModel_VirtualMachineReady;
            ContentDescriptionView = new ContentDescriptionView { AnimateHideClose = true, IsZOrderManaged = false };
            TestMeView = new TestMeView { AnimateHideClose = true };
            HelpMeView = new HelpMeView { AnimateHideClose = true, IsManaged = false, IsZOrderManaged = false };
            this.HelpMeViewModel = new HelpMeViewModel(null, this) { LogLevel = LogLevel.Trace };
            HelpMeView.DataContext = HelpMeViewModel;
            this.HelpMeViewModelEntryListLogTarget = Log.AddTarget(new LogTargetICollection(this.HelpMeViewModel.LogEntrys) { Level = LogLevel.Error });
            Log.Enabled = true;

            var runtimeCheckResult = this.InitializeVncLayer();

            if (!runtimeCheckResult.HasValue)
            {
                Log.Trace("VC++ Runtine is not available, disable FreePlay and TestMe");
                this.LoginViewModel.IsVcRuntimePresent = false;
            }
            else if (runtimeCheckResult == false)
            {
                Log.Trace("VC++ Runtine is not available, Download was Started, skip Init");
                return;
            }
            else
            {
                Log.Trace("VC++ Runtine is available, Continue Init");
                this.LoginViewModel.IsVcRuntimePresent = true;
            }

            this.VncControlView = new VncControlView { DataContext = mainViewModel };

            this.SupervisorAuthViewModel = new SupervisorAuthViewModel(UserAuthViewModel, this);
            this.WebCamAuthViewModel = new WebCamAuthViewModel(UserAuthViewModel, this);

            this.TestMeUserAuthView = new TestMeUserAuthView { AnimateHideClose = true };
            this.TestMeUserAuthView.IdentSupervisorControl.DataContext = SupervisorAuthViewModel;
            SupervisorAuthViewModel.UserAuthenticated += UserAuthViewModel_UserAuthenticated;
            this.TestMeUserAuthView.IdentWebCamControl.DataContext = WebCamAuthViewModel;
            WebCamAuthViewModel.UserAuthenticated += UserAuthViewModel_UserAuthenticated;

            this.LoginViewModel.LoggedIn += StartUp_LoginViewModel_LoggedIn;

            if (!InstructorApp.Helper.RequirementsHelper.TestMachine())
            {
                if (StatusDialog.ShowStatusDialog(InstructorApp.Helper.RequirementsHelper.ErrorMessage, "Insufficient Requirements", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == false)
                {
                    this.ExitApplication(true);
                }
            }

            this.InitMediaPlayer();

            this.Log.Info("InstructorApp was successfully initiated, display Login Window");

            if (LoginViewModel.OfflineLicenseManager.LicenseExists)
            {
                if (!LoginViewModel.OfflineLicenseManager.ValidateLicense())
                {
                    new OfflinePathHelper(false);

                    StringBuilder message = new StringBuilder();
                    message.AppendLine("Your training period has expired.");
                    message.AppendLine("");
                    message.AppendLine("If you wish to continue, please prolong your license with your account at jalvino.example or contact us:");
                    message.AppendLine("support@jalvino.example");

                    new Thread(() =>
                    {
                        this.CallBack(() =>
                        {
                            StatusDialog.ShowStatusDialog(message.ToString(), "License is expired", StatusBoxButtons.Ok, StatusBoxIcons.Information);
                        });
                    }).Start();
                }
                else
                {
                    this.LoginViewModel.IsOfflineUsbMode = true;
                    new OfflinePathHelper(true);
                    mainWindow.SidebarControl.HelpButton.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                new OfflinePathHelper(false);
            }

            this.LoginView.Show();

            this.LoginViewModel.Init(this.LoginView);
        }

        /// <summary>
        /// Handles the LoggedIn event of the StartUp_LoginViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void StartUp_LoginViewModel_LoggedIn(object sender, EventArgs e)
        {
            this.Log.TraceBeginMethod();


            this.Log.Info($"User {Customer.FirstName } {Customer.Surname }, as {Customer.Principal} was Logged In");

            HelpMeViewModel.Customer = Customer;


            this.SetDataContext(CourseListView, OrderListViewModel, Anchor.TopLeft, null, WindowManagerHelper.WindowToHandle(this.LoginView), false);

            this.Log.Trace("CleanUp LogIn events");
            this.LoginView.Hide(false);

            this.Log.Trace("Create UserAuthViewModel");

            UserAuthViewModel = new UserAuthViewModel(Customer, this);      
            this.TestMeUserAuthView.DataContext = UserAuthViewModel;
            SupervisorAuthViewModel.Parent = UserAuthViewModel;
            WebCamAuthViewModel.Parent = UserAuthViewModel;


            this.Log.Debug("Display and Load CourseList");
            this.CourseListView.Show();
            this.OrderListViewModel.LoadOrderList();

            this.Log.TraceEndMethod();
        }

        /// <summary>
        /// Handles the CourseEnter event of the StartUp_OrderListViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CourseEnterEventArgs"/> instance containing the event data.</param>
        private void StartUp_OrderListViewModel_CourseEnter(object sender, CourseEnterEventArgs e)
        {
            this.Log.TraceBeginMethod();
            this.Log.Trace("Initializing CourseStartView");
            this.CourseStartViewModel.ProgressBarMaximumValue = 100;
            this.CourseStartViewModel.ProgressValue = 1;
            this.CourseStartViewModel.CourseWelcomeMessage = e.OrderViewModel.TrainingData.CourseData.WelcomeText;
            this.CourseStartViewModel.SoftwarePrefix = e.OrderViewModel.TrainingData.CourseData.SoftwarePrefix;
            this.CourseStartViewModel.PublisherPrefix = e.OrderViewModel.TrainingData.CourseData.PublisherPrefix;
            this.SetDataContext(this.CourseStartView, this.CourseStartViewModel, Anchor.TopLeft, null, WindowManagerHelper.WindowToHandle(this.CourseListView), false);
            this.Log.Trace("Hideing CourseListView");
            this.CourseListView.Hide();

            this.Log.Debug("Executing Start Course");
            this.CourseStartView.Show();
            CourseStartView.PlayAudio();

            this.Log.Trace("Begin Loading Course Contents");
            CourseStartViewModel.LoadCourseDetails(() =>
            {
                this.Log.Debug("Course Details are Loaded now, populate Course Structure");
                this.ContentCourseViewModel = new ContentCourseViewModel(this.Course, this);
            });

            if (this.mainViewModel != null)
            {
                this.mainViewModel.StartKeepAlive();
            }

            this.Log.TraceEndMethod();
        }

        #region TestMe

        /// <summary>
        /// Tests the result.
        /// </summary>
        /// <param name="isAborted">if set to <c>true</c> [is aborted].</param>
        /// <param name="oid">The oid of the test.</param>
        public void TestResult(bool isAborted = false, int? oid = null)
        {
            if (TestMeView.Visibility == Visibility.Visible)
            {
                MediaHelper.Instance.Stop();
                TestMeView.Hide();
            }
            StatusDialog.ShowStatus("Please wait while the interactive layer\r\ngenerates the result of your test", "Generating test result", StatusBoxIcons.Hourglass);

            new Thread(() =>
            {
                try
                {
                    DTOTestResult testResult;
                    if (oid != null && oid.HasValue)
                    {
                        testResult = WebServiceHelper.GetExamResult(oid.Value);
                    }
                    else
                    {
                        testResult = WebServiceHelper.GetExamResult(TestMeStartViewModel.Oid);
                    }

                    this.CallBack(() =>
                    {
                        StatusDialog.HideStatus();
                        StageUnblock();
                    });

                    if (testResult == null)
                    {
                        this.CallBack(() =>
                        {
                            StatusDialog.ShowStatusDialog("Error while getting the result", "Error", StatusBoxButtons.Ok, StatusBoxIcons.Error);
                        });
                        return;
                    }
                    this.CallBack(() =>
                    {
                        this.TestResultToLog(testResult);

                        this.TestMeResultViewModel = new TestMeResultViewModel(testResult, this) { TestAborted = isAborted };
                        this.SetDataContext(this.TestMeView, this.TestMeResultViewModel, Anchor.TopLeft, this.mainWindow, WindowManagerHelper.WindowToHandle(this.mainWindow), true);
                        StageUnblock();
                    });
                }
                catch (TimeoutException e)
                {
                    this.CallBack(() =>
                    {
                        StatusDialog.HideStatus();
                        StageUnblock();
                        var message = new StringBuilder();
                        message.AppendLine("There is a timeout occured during connection");
                        message.AppendLine("It is not Possible to show you the result of the test");
                        message.AppendLine("at this point.");
                        message.AppendLine("");
                        message.AppendLine("Please contact us for further steps");
                        throw new TimeoutException(message.ToString(), e);
                    });
                }
                catch (Exception e)
                {
                    this.CallBack(() =>
                    {
                        StatusDialog.HideStatus();
                        StageUnblock();
                        var message = new StringBuilder();
                        message.AppendLine("There is an Exception occured during connection");
                        message.AppendLine("It is not Possible to show you the result of the test");
                        message.AppendLine("at this point.");
                        message.AppendLine("");
                        message.AppendLine("Please contact us for further steps");
                        throw new CommunicationException(message.ToString(), e);
                    });
                }
            })
            { IsBackground = true, Name = "TestResultThread" }.Start();
        }

        private void TestResultToLog(DTOTestResult testResult)
        {
            var message = new StringBuilder();
            message.AppendLine($"Testresult Received");
            message.AppendLine("");
            message.AppendLine($"OveralResult:");
            message.AppendLine($"{ObjectToString(testResult.DTOOverallResult)}");
            message.AppendLine("");
            message.AppendLine($"Module Results: ");
            message.AppendLine("");
            foreach (var item in testResult.DTOModuleResults)
            {
                message.AppendLine($"{ObjectToString(item)}");
            }
            message.AppendLine($"Task Results: ");
            message.AppendLine("");
            foreach (var item in testResult.DTOTaskResults)
            {
                message.AppendLine($"{ObjectToString(item)}");
            }
            this.Log.Trace(message.ToString());
        }

        private static string ObjectToString(object value)
        {
            var message = new StringBuilder();
            message.AppendLine($"{value.GetType().Name}");
            message.AppendLine("");
            foreach (var item in value.GetType().GetProperties())
            {
                message.AppendLine($"{item.Name}: {item.GetValue(value, null)}");
            }
            return message.ToString();
        }

        #endregion

        #region MainWindow

        /// <summary>
        /// Handles the VirtualMachineReady event of the StartUp_CourseStartViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CourseStartViewModel_VirtualMachineReady(object sender, EventArgs e)
        {
            this.mainWindow.Init();
            HelpMeViewModel.SetHelpMeData(CourseStartViewModel.HelpMe);
        }

        /// <summary>
        /// Handles the ConnectionFailed event of the StartUp_CourseStartViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CourseStartViewModel_ConnectionFailed(object sender, EventArgs e)
        {
            this.Log.Warn("Could not connect to the Virtual Machine");
            if (this.mainWindow.Visibility != Visibility.Visible)
            {
                CourseStartView.Hide();
                this.CourseListView.Show();
                this.OrderListViewModel.RefreshOrdersCommand.Execute(this.CourseListView);
            }
            else
            {
                this.CourseStartView.Hide();
                this.mainWindow.SidebarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe);
            }
        }

        /// <summary>
        /// Backs to course list.
        /// </summary>
        public void BackToCourseList()
        {
            //in testme-mode, the function "course list" is disabled
            if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.TestMe)
            {
                var message = new StringBuilder();
                message.AppendLine("Please note, the 'Course list' feature is not available in TestMe mode.");
                message.AppendLine("In order to change to another course, please complete or quit TestMe first and change to GuideMe mode.");
                StatusDialog.ShowStatusDialog(message.ToString(), "TestMe Mode", StatusBoxButtons.Ok, StatusBoxIcons.Warning);
                return;
            }

            //TestMe and FreePlay are exited -> switch to GuideMe
            if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode != InstructorMode.GuideMe)
            {
                this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe);
            }

            //GuideMe mode -> course list
            if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.GuideMe)
            {
                MediaHelper.Instance.Stop();
                BaseWindow.HideAll();
                BaseWindow.UnBlockAll();

                this.MainWindow.Hide();
                this.CourseListView.Show();

                this.OrderListViewModel.RefreshOrdersCommand.Execute(this.CourseListView);
            }
        }

        /// <summary>
        /// Resets the progress status.
        /// Clears the current course progress. Used when user wants to redo his course from the beginning
        /// </summary>
        private void ResetProgressStatus()
        {
            foreach (BaseContentViewModel module in ContentCourseViewModel.ContentChildren)
            {
                ResetProgressStep(module);
            }
        }

        /// <summary>
        /// Resets the progress step.
        /// Recourses through all children and resets their status
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>BaseContentViewModel.</returns>
        private BaseContentViewModel ResetProgressStep(BaseContentViewModel parent)
        {
            parent.Status = Status.Open;

            foreach (BaseContentViewModel child in parent.ContentChildren)
            {
                ResetProgressStep(child);
            }

            return parent;
        }

        #endregion

        #region StartCourse

        /// <summary>
        /// Handles the StartCourse event of the StartUp_CourseStartViewModel control.
        /// Shows the main window and continues the course at the last step or starts the learning structure
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void CourseStartViewModel_StartCourse(object sender, EventArgs e)
        {
            WindowManagerHelper.MonitorInfo monitor = WindowManagerHelper.GetMonitorInfoFromHandle(WindowManagerHelper.WindowToHandle(this.CourseStartView));
            this.CourseStartView.Hide();
            this.mainWindow.Left = monitor.Monitor.Left;
            this.mainWindow.Top = monitor.Monitor.Top;
            this.mainWindow.Show();
            this.mainWindow.Stage.HudImageVisible = true;

            if (CheckMainViewModel())
            {
                this.mainViewModel.OnWindowTitleChanged();
            }

            if (this.Order.GuideMe == FunctionStatus.Enabled)
            {
                ContentModuleViewModel module = null;
                ContentUnitViewModel unit = null;
                ContentTopicViewModel topic = null;
                BaseContentStepViewModel step = null;
                Action startFirstContent = () =>
                {
                    this.ContentCourseViewModel.ContentChildren[0].IsSelected = true;
                    this.SetDataContext(this.ContentDescriptionView, this.ContentCourseViewModel.ContentChildren[0], Anchor.TopLeft, this.mainWindow, IntPtr.Zero);
                    this.ContentCourseViewModel.ContentChildren[0].StartContent();
                };

                if (this.CourseStartViewModel.LastStep?.StepOid != null)
                {
                    module = this.ContentCourseViewModel.GetChildByOid(this.LastStep.ModuleOid ?? 0) as ContentModuleViewModel;
                    if (module != null)
                    {
                        unit = module.GetChildByOid(this.LastStep.UnitOid ?? 0) as ContentUnitViewModel;
                        if (unit != null)
                        {
                            topic = unit.GetChildByOid(this.LastStep.ComponentOid ?? 0) as ContentTopicViewModel;
                            if (topic != null)
                            {
                                step = topic.GetChildByOid(this.LastStep.StepOid ?? 0) as BaseContentStepViewModel;
                            }
                        }
                    }

                    if (step == null)
                    {
                        startFirstContent();
                        return;
                    }

                    var message = new StringBuilder();
                    message.AppendLine("You left the course in Topic " + topic.MenuTitle);
                    message.AppendLine("Step " + step.ContentTitle);
                    message.AppendLine("");
                    message.AppendLine("Do you want to continue from this point?");
                    if (StatusDialog.ShowStatusDialog(message.ToString(), "Continue with last topic?", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == true)
                    {
                        module.IsExpanded = true;
                        unit.IsSelected = true;
                        this.SetDataContext(this.ContentDescriptionView, step, Anchor.TopLeft, this.mainWindow, IntPtr.Zero);
                        step.StartContent(this.ContentDescriptionView);
                    }
                    else if (this.LoginViewModel.IsOfflineUsbMode
                        && StatusDialog.ShowStatusDialog("If YES the progress starts with a clean state.", "Reset progress?", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == true)
                    {
                        var order = this.OfflineUserData.Orders.Find(eOrder => eOrder.Training.TrainingOid == this.OrderListViewModel.CurrentlySelectedOrder.TrainingData.TrainingOid);
                        if (order == null)
                        {
                            throw new NullReferenceException("Order not found in the offlineData definition");
                        }

                        order.TrainingProgress.Clear();
                        order.LastStep = null;
                        OfflineUserDataHelper.SaveUserData(this.OfflineUserData);
                        this.ResetProgressStatus();
                        startFirstContent();
                    }
                    else
                    {
                        startFirstContent();
                    }
                }
                else
                {
                    startFirstContent();
                }
            }
            else
            {
                this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.FreePlay);
                this.mainWindow.SidebarControl.SetContentControl(this.VncControlView);
            }
            if (!PlatformConfig.VtkBuild)
            {
                new Thread(CourseDurationWatcher) { Name = "CourseDurationWatcher", IsBackground = true }.Start();
            }
        }

        private void CourseDurationWatcher()
        {
            var hardLimitReached = false;
            var softLimitReached = false;

            try
            {
                for(;;)
                {
                    var endDate = this.Order.CourseStartDate.Value.Add(TimeSpan.FromDays(this.Course.Duration));
                    var currentEndDate = new DateTime(TimeSpan.FromDays(Math.Ceiling(TimeSpan.FromTicks(endDate.Ticks).TotalDays)).Ticks);

                    if (DateTime.UtcNow > currentEndDate)
                    {
                        var message = new StringBuilder();
                        message.AppendLine("Your booking is expired");
                        message.AppendLine("");
                        message.AppendLine("Application Exit");
                        this.CallBack(() =>
                        {
                            StatusDialog.ShowStatusDialog(message.ToString(), "expired", StatusBoxButtons.Ok, StatusBoxIcons.Warning);
                        });
                        this.ExitApplication(true);
                    }

                    if (DateTime.UtcNow.Add(TimeSpan.FromMinutes(10)) > currentEndDate && !hardLimitReached)
                    {
                        // booking will expire in x minutes
                        hardLimitReached = true;
                        softLimitReached = true;
                        var message = new StringBuilder();
                        message.AppendLine("Your booking will expire in");
                        message.AppendLine($"less then {(endDate - DateTime.UtcNow).TotalMinutes - 1} Minutes");
                        this.CallBack(() =>
                        {
                            StatusDialog.ShowStatusDialog(message.ToString(), "Expire", StatusBoxButtons.Ok, StatusBoxIcons.Information);
                        });
                    }
                    if (DateTime.UtcNow.Add(TimeSpan.FromHours(5)) > currentEndDate && !softLimitReached)
                    {
                        // booking will expire in x hours
                        softLimitReached = true;
                        var message = new StringBuilder();
                        message.AppendLine("Your booking will expire in");
                        message.AppendLine($"less then {(endDate - DateTime.UtcNow).TotalHours - 1} Hours");
                        this.CallBack(() =>
                        {
                            StatusDialog.ShowStatusDialog(message.ToString(), "Expire", StatusBoxButtons.Ok, StatusBoxIcons.Information);
                        });
                    }

                    Thread.Sleep(60 * 1000);
                }
            }
            catch (Exception e)
            {
                this.CallBack(() =>
                {
                    throw new Exception($"Error in Watcher Thread, Message:\r\n{e}");
                });
            }
        }

        #region Gui

        /// <summary>
        /// Changes the instructor mode. (GuideMe, TestMe, FreePlay, Help) executes action based on current mode
        /// </summary>
        /// <param name="e">The <see cref="ModeSwitchControl.ModeSwitchingEventArgs"/> instance containing the event data.</param>
        public void ChangeInstructorMode(ModeSwitchControl.ModeSwitchingEventArgs e)
        {
            // Check whether we are switching from history (mode is restored in code behind, and CurrentMode is set accordingly)
            bool historyRestore = false;
            if (this.ModeBeforeReconnect != null)
            {
                historyRestore = true;
                e.CurrentMode = this.ModeBeforeReconnect.Value;
                this.ModeBeforeReconnect = null;
            }

            var userAuthViewModel = this.TestMeUserAuthView.DataContext as UserAuthViewModel;
            if (userAuthViewModel != null)
            {
                //If user is in authentification, cancel it in order to have same behavior in all cases
                userAuthViewModel.CloseCommand.Execute(this.TestMeUserAuthView);
            }

            switch (e.CurrentMode)
            {
                case InstructorMode.GuideMe:
                    this.mainWindow.Stage.HudImageVisible = false;

                    if (e.NewMode != InstructorMode.GuideMe)
                    {
                        VirtualMachineTouched = true;
                    }

                    if (this.ContentDescriptionView.Visibility == Visibility.Visible)
                    {
                        StageReset();
                        var viewModel = ContentDescriptionView.DataContext as BaseContentViewModel;
                        if (viewModel != null)
                        {
                            IsReconnectRestricted = true;
                            if (!viewModel.IsPauseOn)
                            {
                                viewModel.PlayPauseCommand.Execute(null);
                            }
                            viewModel.CloseCommand.Execute(this.ContentDescriptionView);
                            IsReconnectRestricted = false;
                        }

                        if (this.ContentDescriptionView.Visibility == Visibility.Visible)
                        {
                            if (viewModel != null && viewModel.IsPauseOn)
                            {
                                viewModel.PlayPauseCommand.Execute(null);
                            }
                            e.Cancel = true;
                            return;
                        }
                        if (viewModel != null && viewModel.IsPauseOn)
                        {
                            viewModel.PlayPauseCommand.Execute(null);
                        }
                    }
                    break;
                case InstructorMode.TestMe:
                    if (!historyRestore && e.NewMode == InstructorMode.TestMe)
                    {
                        StatusDialog.ShowStatusDialog("You already running TestMe Mode", "TestMe mode", StatusBoxButtons.Ok, StatusBoxIcons.Information);

                        return;
                    }

                    if (this.TestMeView.Visibility == Visibility.Visible)
                    {
                        var dataContext = this.TestMeView.DataContext as BaseTestMeViewModel;
                        if (this.TestMeView.DataContext is TestMeStartViewModel)
                        {
                            this.TestMeView.Hide();
                        }
                        else if (dataContext != null)
                        {
                            dataContext.CloseCommand.Execute(this.TestMeView);
                        }

                        if (this.TestMeView.Visibility == Visibility.Visible)
                        {
                            e.Cancel = true;
                            return;
                        }

                        //Stop WebCam
                        WebCamAuthViewModel.StopTestCapturing();
                        this.TestMeView.IdentWebCamControl.DataContext = null;
                    }
                    break;
                case InstructorMode.FreePlay:
                    if (e.NewMode != InstructorMode.FreePlay)
                    {
                        var message = new StringBuilder();
                        message.AppendLine("You are leaving FreePlay mode.");
                        message.AppendLine("The Virtual Machine will stay reserved for you, so you can connect to it again");
                        message.AppendLine("And continue your work later by switching back into FreePlay mode.");

                        StatusDialog.ShowStatusDialog(message.ToString(), "Leaving FreePlay Mode", StatusBoxButtons.Ok, StatusBoxIcons.Information);

                        if (this.CourseStartView.DataContext is InstructorApp.ViewModels.CourseStartViewModel)
                        {
                            this.CourseStartView.Hide();
                        }
                    }
                    else if (!historyRestore)
                    {
                        StatusDialog.ShowStatusDialog("You already running FreePlay Mode", "FreePlay Mode", StatusBoxButtons.Ok, StatusBoxIcons.Information);
                        return;
                    }
                    break;
                case InstructorMode.Help:
                    break;
            }

            this.CallBack(() =>
            {
                MediaHelper.Instance.Stop();
            });
            switch (e.NewMode)
            {
                case InstructorMode.GuideMe:
                    this.mainWindow.Stage.HudImageVisible = true;
                    this.Log.Debug("Switching into GuideMe Mode, disconnecting VM without to release it");
                    this.Disconnect(false);
                    this.mainWindow.SideBarControl.ShowCourseContent();

                    if (e.Argument == null)
                    {
                        break;
                    }
                    var module = e.Argument as ContentModuleViewModel;
                    if (module != null && module.ContentChildren.Count > 0)
                    {
                        module.ContentChildren[0].IsSelected = true;
                    }
                    var viewModel = e.Argument as BaseContentViewModel;

                    this.SetDataContext(ContentDescriptionView, viewModel, Anchor.TopLeft, this.mainWindow, IntPtr.Zero);

                    viewModel.StartContent();
                    break;
                case InstructorMode.TestMe:
                    TestMe(e);
                    break;
                case InstructorMode.FreePlay:
                    if (!historyRestore)
                    {
                        this.ModeBeforeReconnect = InstructorMode.FreePlay;
                        this.Reconnect(InstructorMode.FreePlay, e.Argument);
                    }
                    else
                    {
                        this.VirtualMachineTouched = true;
                        this.mainWindow.SideBarControl.Collapse();
                    }
                    break;
                case InstructorMode.Help:
                    if (this.VirtualMachineTouched)
                    {
                        e.Cancel = true;
                        this.ModeBeforeReconnect = InstructorMode.Help;
                        this.Reconnect(InstructorMode.Help, e.Argument);
                    }
                    break;
            }
        }
        #endregion

        #endregion

        #region LoginView and UserEntitlementManagement

        /// <summary>
        /// Displays the user management dialog.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>System.Nullable{System.Boolean}.</returns>
        public bool? DisplayOfflineUserManagementDialog(object param)
        {
            Window win = param as Window;
            this.Log.Debug("Displaying Offline User Management Dialog");
            this.OfflineUserDataManagementViewModel.LoadOfflineUsers();

            if (win != null)
            {
                this.offlineUserDataManagementView.Owner = win;
            }

            return this.offlineUserDataManagementView.ShowDialog();
        }

        #endregion

        #region Stage

        #region NavigationControl

        /// <summary>
        /// Resets the code controller.
        /// </summary>
        public void ResetCodeController()
        {
            this.Log.Debug("Sending Stop Code Execution");
            this.VirtualMachineTouched = false;
            this.ContentDescriptionView.Hide();
        }

        /// <summary>
        /// Reloads the course content.
        /// </summary>
        public void ReloadCourseContent()
        {
            this.Log.TraceBeginMethod();
            this.Log.Debug($"Begin Reloading course Details");
            StatusDialog.ShowStatus("Please wait while Reloading Course Content", "Reloading Course Content", StatusBoxIcons.Hourglass);
            this.Log.Trace("Begin Loading Course Contents");


            CourseStartViewModel.LoadCourseDetails(() =>
            {
                this.Log.Debug("Course Details are Loaded now, populate Course Structure");
                this.ContentCourseViewModel = new ContentCourseViewModel(this.Course, this);
                this.mainWindow.Init();
                StatusDialog.HideStatus();
            });
            this.Log.TraceEndMethod();
        }

        #endregion

        /// <summary>
        /// Changes the log level.
        /// </summary>
        public void ChangeLogLevel()
        {
        }

        /// <summary>
        /// Stages the block.
        /// </summary>
        public void StageBlock()
        {
            this.Log.TraceBeginMethod();

            BaseWindow.BlockAll();
            mainWindow.Stage.Hud.Block(false);

            this.Log.TraceEndMethod();
        }

        /// <summary>
        /// Stages the Unblock.
        /// </summary>
        public void StageUnblock()
        {
            this.Log.TraceBeginMethod();
            this.Log.Debug("Begin Unblocking Stage and Content Windows");
            BaseWindow.UnBlockAll();

            if (this.mainWindow.Stage != null && this.mainWindow.Stage.Hud != null)
            {
                mainWindow.Stage.Hud.UnBlock();
            }

            this.Log.Trace("Complete Unblocking Stage and Content Windows");
            this.Log.TraceEndMethod();
        }

        /// <summary>
        /// Sends the helpdesk ticket.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="message">The message.</param>
        /// <param name="department">The department.</param>
        /// <returns>The FD ticket ID or null if sending failed</returns>
        public string SendHelpdeskTicket(LogLevel logLevel, string subject, string message, KayakoDepartment department)
        {
            if (this.Customer == null)
            {
                return null;
            }
            var bodyMessage = new StringBuilder();
            bodyMessage.AppendLine($"The Client {this.Customer.FirstName} {this.Customer.Surname}");
            bodyMessage.AppendLine($"Username: {this.Customer.Principal}");
            bodyMessage.AppendLine($"Oid: {this.Customer.Oid}");
            bodyMessage.AppendLine($"Role: {this.Customer.UserRole ?? "NULL"}");
            bodyMessage.AppendLine($"Group: {(this.Customer.CustomerGroup != null ? this.Customer.CustomerGroup.Company : "NULL")}");
            bodyMessage.AppendLine();
            bodyMessage.AppendLine("Send via Jalvino Client");
            bodyMessage.AppendLine(this.LoginViewModel.SoftwareVersion);
            bodyMessage.AppendLine();
            bodyMessage.AppendLine($"Machine: {Environment.MachineName}");
            bodyMessage.AppendLine($"OS: {Environment.OSVersion}");
            bodyMessage.AppendLine($"ProcessorCount: {Environment.ProcessorCount}");
            bodyMessage.AppendLine($"Is64Bit: {Environment.Is64BitOperatingSystem}");
            bodyMessage.AppendLine($"IsAuthor: {this.IsAuthor}");
            bodyMessage.AppendLine();
            bodyMessage.AppendLine($"Remote Ip: {this.Customer.RemoteIp}");
            bodyMessage.AppendLine($"RemoteCountry: {this.Customer.RemoteCountry ?? "country not found"}");
            bodyMessage.AppendLine();
            if (this.Course != null)
            {
                bodyMessage.Append($"Course, Oid: {this.Course.ContentOid}");
                bodyMessage.AppendLine($", Title: {this.Course.Title}");
                bodyMessage.AppendLine();
            }
            if (this.CourseStartViewModel != null && this.CourseStartViewModel.CurrentVirtualMachineId != 0)
            {
                bodyMessage.AppendLine($"VirtualMachineID: {this.CourseStartViewModel.CurrentVirtualMachineId}");
                bodyMessage.AppendLine();
            }

            var subjectMessage = new StringBuilder();
            subjectMessage.Append(subject);
            bodyMessage.Append("Subject: ");
            bodyMessage.AppendLine(subject);
            BaseContentViewModel cvm = null;

            this.CallBack(() =>
            {
                cvm = this.ContentDescriptionView.DataContext as BaseContentViewModel;
            });

            if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.FreePlay)
            {
                subjectMessage.Append(", while: FreePlay");
                bodyMessage.AppendLine("Occured while: FreePlay");
            }
            else
            {
                if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.TestMe)
                {
                    subjectMessage.Append(", while: TestMe ");
                    bodyMessage.AppendLine("Occured while: TestMe ");
                }
                else if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.GuideMe)
                {
                    subjectMessage.Append(", while: ShowMe ");
                    bodyMessage.AppendLine("Occured while: ShowMe ");
                }
                if (cvm != null)
                {
                    subjectMessage.Append(", " + cvm.MenuTitle);
                    bodyMessage.AppendLine("Occured in:" + cvm.MenuTitle);
                }
            }
            bodyMessage.AppendLine();
            bodyMessage.AppendLine(message);
            bodyMessage.AppendLine();
            bodyMessage.AppendLine("Log:");
            bodyMessage.AppendLine(this.HelpMeViewModel.GetLog(100, logLevel));
            bodyMessage.AppendLine();


            var courseOid = 0;

            if (this.Course != null)
            {
                courseOid = this.Course.ContentOid;
            }
            else if (this.Order != null)
            {
                courseOid = this.Order.CourseData.ContentOid;
            }

            var fdTicketNo = WebServiceHelper.AddTicket(new DTOTicket
            {
                CourseOid = courseOid,
                Body = bodyMessage.ToString().Replace("&", "and"),
                CustomerOid = this.Customer.Oid,
                Subject = subjectMessage.ToString().Replace("&", "and"),
                KayakoDepartment = department,
                VirtualMachineOid = this.CourseStartViewModel.CurrentVirtualMachineId
            });

            var boxMessage = new StringBuilder();
            boxMessage.Append("Your Request ");
            if (!string.IsNullOrEmpty(fdTicketNo))
            {
                boxMessage.Append($"with ID: {fdTicketNo} ");
            }
            boxMessage.AppendLine("has been successfully submitted.");
            boxMessage.AppendLine("");
            boxMessage.AppendLine("We'll take care of it as soon as possible");
            boxMessage.AppendLine("");
            boxMessage.AppendLine("Thank you for you message.");

            this.CallBack(() =>
            {
                StatusDialog.ShowStatusDialog(boxMessage.ToString(), "Request Submitted", StatusBoxButtons.Ok, StatusBoxIcons.Information);
            });


            return fdTicketNo;
        }

        /// <summary>
        /// Opens the side bar.
        /// </summary>
        public void OpenSideBar()
        {
            this.mainWindow.SideBarControl.Expand();
        }

        /// <summary>
        /// Closes the side bar.
        /// </summary>
        public void CloseSideBar()
        {
            this.mainWindow.SideBarControl.Collapse();
        }

        #region Reconnect

        /// <summary>
        /// Performs a Reconnect if this is allowed
        /// Requested by gui.
        /// </summary>
        public void Reconnect()
        {
            if (this.IsReconnectRestricted)
            {
                return;
            }

            MediaHelper.Instance.Stop();
            BaseWindow.HideAll();
            BaseWindow.UnBlockAll();

            if (this.VirtualMachineTouched)
            {
                this.Reconnect(InstructorMode.GuideMe, null);
            }
            else
            {
                this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe);
                this.mainWindow.SideBarControl.Expand();
            }
        }

        /// <summary>
        /// Forces the reconnect.
        /// Force from the system, skip the allowence check
        /// </summary>
        public void ForcedReconnect(bool replace)
        {
            MediaHelper.Instance.Stop();
            this.TestMeView.Hide();
            this.ContentDescriptionView.Hide();
            if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.FreePlay)
            {
                this.Reconnect(this.CloseSideBar, replace);
            }
            else if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.TestMe)
            {
                this.Reconnect(() =>
                {
                    var context = this.TestMeView.DataContext as BaseTestMeViewModel;
                    if (context == null)
                    {
                        this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe);
                        return;
                    }

                    this.CloseSideBar();
                    context.StartContent();
                }, replace);
            }
            else if (this.mainWindow.SideBarControl.ModeSwitcher.CurrentMode == InstructorMode.GuideMe)
            {
                this.Reconnect(() =>
                {
                    var context = this.ContentDescriptionView.DataContext as BaseContentStepViewModel;
                    if (context == null)
                    {
                        if (this.ContentDescriptionView.DataContext != null)
                        {
                            this.ContentDescriptionView.Show();
                        }
                        return;
                    }

                    context.PlayNextContent(this.ContentDescriptionView);
                }, replace);
            }
            else
            {
                this.Reconnect();
            }
        }

        /// <summary>
        /// Performs a Reconnect to the VM, and then jumps into the desired mode
        /// Called from gui
        /// </summary>
        /// <param name="desiredMode">The new mode.</param>
        /// <param name="argument">The argument.</param>
        public void Reconnect(InstructorMode desiredMode, object argument)
        {
            MediaHelper.Instance.Stop();
            this.Reconnect(() =>
            {
                this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(desiredMode, argument);
            }, false);
        }

        /// <summary>
        /// Reconnect Function
        /// The central of all available Reconnect Types, Hides all
        /// Combines with other asserts and performs neserssary steps, invokes the callback after reconnect
        /// </summary>
        /// <param name="callBack">The desired callback.</param>
        /// <param name="replaceVirtualMachine">if set to <c>true</c> the virtual machine is replaced.</param>
        public void Reconnect(Action callBack, bool replaceVirtualMachine)
        {
            MediaHelper.Instance.Stop();
            BaseWindow.HideAll();
            BaseWindow.UnBlockAll();
            Thread.Sleep(500);
            this.VirtualMachineTouched = false;
            EventHandler vmReady = null;

            vmReady = (sender, e) =>
            {
                this.mainWindow.Show();
                this.CourseStartView.Hide();
                this.CallBack(callBack);
                this.CourseStartViewModel.VirtualMachineReady -= vmReady;
                this.mainWindow.SidebarControl.SetContentControl(this.VncControlView);
            };
            this.CourseStartViewModel.VirtualMachineReady -= this.reconnectVmReady;
            this.reconnectVmReady = vmReady;
            this.CourseStartViewModel.VirtualMachineReady += vmReady;
            this.CourseStartViewModel.ProgressValue = 1;
            this.CourseStartViewModel.ProgressBarMaximumValue = 61;
            StringBuilder message = new StringBuilder();

            if (this.LoginViewModel.UseLocalConnection)
            {
                message.AppendLine("Connection to the Locally Configured Virtual Machine");
                message.AppendLine();
                message.AppendLine("This process may take several seconds.");
                message.AppendLine("If connection to the Virtual Machine takes too much time");
                message.AppendLine("Then check whether the Virtual Machine is running and accessible over Network");
                message.AppendLine();
                message.AppendLine("Alternatively check whether there is Firewall on the VM which could block incomming");
                message.AppendLine($"Connection on the configured Port ({this.LoginViewModel.VmPort})");
            }
            else
            {
                message.AppendLine("Preparing new virtual learning environment.");
                message.AppendLine();
                message.AppendLine("This process may take several seconds.");
                message.AppendLine("If connection to the Virtual Machine takes too much time");
                message.AppendLine("Then wait short time and try again");
                message.AppendLine("If the problem Persists for a longer time period");
                message.AppendLine("Then there could be a Problem on the Virtualization layer");
                message.AppendLine();
                message.AppendLine("In this case please contact Jalvino Support Team");
                message.AppendLine("support@jalvino.example");
            }
            this.CourseStartViewModel.CourseWelcomeMessage = RichTextBoxPropertyExtender.TextToRtf(message.ToString());

            this.SetDataContext(this.CourseStartView, this.CourseStartViewModel, Anchor.TopLeft, null, IntPtr.Zero);
            this.CourseStartViewModel.IsCourseReady = false;
            this.CourseStartViewModel.Connect(replaceVirtualMachine);
        }

        #endregion

        #region mediaHelper

        /// <summary>
        /// Mediastop function called from other assembly.
        /// </summary>
        public void MediaStop()
        {
            //if currently is some task or video running, stop it
            MediaHelper.Instance.Stop();
        }

        /// <summary>
        /// Mediastart function called from other assembly.
        /// </summary>
        public void MediaStart()
        {
            MediaHelper.Instance.Play(true);
        }

        #endregion

        #endregion
    }
}
