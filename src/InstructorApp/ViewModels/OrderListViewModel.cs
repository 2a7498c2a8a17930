/*
 * Backs the course list screen. It loads the user's trainings from the web service, from stored
 * offline user data or from course folders on a USB data directory, and turns each one into an
 * OrderViewModel. LoadOrderList runs the chosen loader on a background thread, and the loader's
 * final CallBack passes the result to SetData, which fills Orders, MediaServices and
 * CurrentCustomer and marks the first order selected. SelectCourse then runs a chain of checks
 * (country, payment or licence, training period, offline content folder). These checks write
 * CurrentOrderInfo, may replace CourseDescription with an RTF notice, and set
 * IsCurrentCourseAvailable. A separate group of properties holds the media player choice and the
 * VLC library settings, which VlcAccept hands to Instructor.Instance.
 */
using System;
using System.Text;
using System.Windows.Input;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.ModelView.Views;
using CommonWPFLib.Windows;
using Sfb.App.Client.Properties;
using Sfb.Configuration.Ext;
using Sfb.Shared.Common;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Content;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Policy;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Documents;
using System.Configuration;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sfb.Shared.Offline.User;
using Sfb.Shared.Offline.Model;
using System.Globalization;

namespace InstructorApp.ViewModels
{
    /// <summary>
    /// SelectCourse and the check methods share state through CurrentlySelectedOrder and
    /// AccountData. In a VTK build the checks read AccountData.VtkData, so AccountData has to be
    /// loaded by one of the loaders before a selection is evaluated.
    /// </summary>
    public class OrderListViewModel : BaseViewModel
    {
        /// <summary>
        /// Logger for this type. The checks and loaders write their progress to it at Debug and
        /// Trace level and their failures at Warn.
        /// </summary>
        private readonly Sfb.Shared.Logging.Log Log = Sfb.Shared.Logging.Log.GetLog(typeof (OrderListViewModel));

        /// <summary>
        /// SetData fills this only in online mode. In offline modes it stays empty and SetData does
        /// not set SelectedMediaService.
        /// </summary>
        private ObservableCollection<MediaServiceDataMessage> mediaServices = new ObservableCollection<MediaServiceDataMessage>();
        private MediaServiceDataMessage selectedMediaService;
        private string selectedMediaServiceInfo;
        /// <summary>
        /// Each SetData call clears this collection before adding the new orders, so a refresh
        /// never keeps entries from the previous load.
        /// </summary>
        private ObservableCollection<OrderViewModel> orders = new ObservableCollection<OrderViewModel>();

        private bool advancedSettingsVisible;
        private bool useLibVlcSsl;
        private bool libVlcSslEnabled;
        private string libVlcInstallDir;
        /// <summary>
        /// Once either flag is assigned, the setters of WMPSelected and VLCSelected keep these two
        /// fields opposite. Both start false.
        /// </summary>
        private bool wmpSelected;
        private bool vlcSelected;
        /// <summary>
        /// The default value of Visibility is Visible, so both VLC panel fields start Visible until
        /// one of their setters runs.
        /// </summary>
        private Visibility vlc64BitInstaller;
        private Visibility vlcSettingsPanelVisibility;
        private Visibility vlcSettingsHintVisibility;

        /// <summary>
        /// SelectCourse sets this from its command parameter. The two folder-selection commands
        /// return early while it is null.
        /// </summary>
        public OrderViewModel CurrentlySelectedOrder { get; set; }
        public OrderListViewModel(IController controller) : base(controller) { }

        public ICommand ToggleAdvancedSettingsCommand
        {
            get { return new DelegateCommand(ToggleAdvancedSettings); }
        }

        private void ToggleAdvancedSettings()
        {
            AdvancedSettingsVisible = !AdvancedSettingsVisible;
        }

        public ObservableCollection<MediaServiceDataMessage> MediaServices
        {
            get { return mediaServices; }
        }

        public MediaServiceDataMessage SelectedMediaService
        {
            get { return selectedMediaService; }
            // Derives SelectedMediaServiceInfo before raising its own change. Example: Location
            // "L", Country "C" and DefaultService true give the two lines "Located in: L, C" and
            // "Is Default: True". A null value clears the info text.
            set
            {
                selectedMediaService = value;
                if (value != null)
                    SelectedMediaServiceInfo = string.Format("Located in: {0}, {1}{2}Is Default: {3}", value.Location, value.Country, Environment.NewLine, value.DefaultService);
                else
                    SelectedMediaServiceInfo = null;
                OnPropertyChanged(() => SelectedMediaService);
            }
        }

        public string SelectedMediaServiceInfo
        {
            get { return selectedMediaServiceInfo; }
            set
            {
                selectedMediaServiceInfo = value;
                OnPropertyChanged(() => SelectedMediaServiceInfo);
            }
        }

        public AccountDataMessage AccountData { get; private set; }

        /// <summary>
        /// SetData builds this as a copy of AccountData.Trainings sorted by title, and Orders is
        /// filled from it. AccountData keeps the unsorted list.
        /// </summary>
        public List<TrainingDataMessage> trainingData { get; private set; } 

        public ObservableCollection<OrderViewModel> Orders
        {
            get { return orders; }
        }

        private string courseDescription;
        public string CourseDescription
        {
            get { return courseDescription; }
            set
            {
                courseDescription = value;
                OnPropertyChanged(() => CourseDescription);
                OnPropertyChanged(() => CourseDescriptionAsText);
            }
        }

        /// <summary>
        /// Computed from courseDescription on every read and has no field of its own, which is why
        /// the CourseDescription setter also raises this property's change.
        /// </summary>
        public string CourseDescriptionAsText
        {
            get
            {
                return courseDescription.RtfToText();
            }
        }

        private string currentCustomer;
        public string CurrentCustomer
        {
            get { return currentCustomer; }
            set
            {
                currentCustomer = value;
                OnPropertyChanged(() => CurrentCustomer);
            }
        }

        /// <summary>
        /// False when no controller is attached. The loaders raise its change after SetData so that
        /// bindings read it again once the account data is in place.
        /// </summary>
        public bool IsAuthor
        {
            get { return Controller != null && Controller.IsAuthor; }
        }

        public bool IsTestAccount
        {
            get { return Controller != null && Controller.IsTestAccount; }
        }

        #region LibVlc Settings

        public bool AdvancedSettingsVisible
        {
            get { return advancedSettingsVisible; }
            set 
            {
                advancedSettingsVisible = value;
                OnPropertyChanged(() => AdvancedSettingsVisible);
            }
        }

        /// <summary>
        /// The setter is guarded, so assigning the current value raises no change event. It is
        /// forced to false whenever WMP is selected.
        /// </summary>
        public bool UseLibVlcSsl
        {
             get { return useLibVlcSsl; }
             set 
             {
                 if (useLibVlcSsl != value)
                 {
                     useLibVlcSsl = value;
                     OnPropertyChanged(() => UseLibVlcSsl);
                 }
             }
        }

        /// <summary>
        /// Set to true when VLC is selected and Instructor.Instance reports vlcSslAvailable, and
        /// set to false when WMP is selected.
        /// </summary>
        public bool LibVlcSslEnabled
        {
            get { return libVlcSslEnabled; }
            set
            {
                if (libVlcSslEnabled != value)
                {
                    libVlcSslEnabled = value;
                    OnPropertyChanged(() => LibVlcSslEnabled);
                }
            }
        }

        /// <summary>
        /// Holds a folder only after SelectVlcPath found libvlc.dll in it. An invalid pick sets it
        /// to the empty string instead of keeping the previous folder.
        /// </summary>
        public string LibVlcInstallDir
        {
            get { return libVlcInstallDir; }
            set
            {
                if (libVlcInstallDir != value)
                {
                    libVlcInstallDir = value;
                    OnPropertyChanged(() => LibVlcInstallDir);
                
                }
            }
        }

        /// <summary>
        /// Linked with VLCSelected: each setter gives the other the opposite value, and the
        /// equality guard ends the recursion. Example: with VLC selected, setting this to true
        /// stores true and sets VLCSelected to false. That setter sets WMPSelected to true again,
        /// which is now a no-op, and both change events are raised.
        /// </summary>
        public bool WMPSelected
        {
            get { return wmpSelected; }
            set
            {
                if (wmpSelected != value)
                {
                    wmpSelected = value;
                    VLCSelected = !value;
                    OnPropertyChanged(() => WMPSelected);

                    // Choosing WMP clears both SSL flags, so a later VlcAccept passes useLibVlcSsl
                    // as false.
                    if (wmpSelected)
                    { 
                        UseLibVlcSsl = false;
                        LibVlcSslEnabled = false;
                    }
                }
            }
        }
        public bool VLCSelected
        {
            get { return vlcSelected; }
            set
            {
                if (vlcSelected != value)
                {
                    vlcSelected = value;
                    WMPSelected = !value;
                    OnPropertyChanged(() => VLCSelected);

                    // Only the availability flag is turned on here. UseLibVlcSsl is left for the
                    // user to set.
                    if (vlcSelected && Instructor.Instance.vlcSslAvailable)
                    { LibVlcSslEnabled = true; }
                }
            }
        }

        public Visibility Vlc64BitInstaller
        {
            get { return vlc64BitInstaller; }
            set
            {
                if (vlc64BitInstaller != value)
                {
                    vlc64BitInstaller = value;
                    OnPropertyChanged(() => Vlc64BitInstaller);
                }
            }
        }

        /// <summary>
        /// Paired with VlcSettingsHintVisibility so that after a change exactly one of the two is
        /// Visible. Example: setting the panel to Visible sets the hint to Hidden, whose setter
        /// sets the panel to Visible again, which is a no-op. Setting the panel to Collapsed makes
        /// the hint Visible, whose setter then sets the panel to Hidden, so Collapsed is not kept.
        /// </summary>
        public Visibility VlcSettingsPanelVisibility
        {
            get { return vlcSettingsPanelVisibility; }
            set
            {
                if (vlcSettingsPanelVisibility != value)
                {
                    vlcSettingsPanelVisibility = value;
                    VlcSettingsHintVisibility = (value == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
                    OnPropertyChanged(() => VlcSettingsPanelVisibility);
                }
            }
        }

        /// <summary>
        /// SelectVlcPath also reads this value to decide whether a newly picked folder is passed on
        /// at once as the custom installation path.
        /// </summary>
        public Visibility VlcSettingsHintVisibility
        {
            get { return vlcSettingsHintVisibility; }
            set
            {
                if (vlcSettingsHintVisibility != value)
                {
                    vlcSettingsHintVisibility = value;
                    VlcSettingsPanelVisibility = (value == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
                    OnPropertyChanged(() => VlcSettingsHintVisibility);
                }
            }
        }

        /// <summary>
        /// Both install commands call the static Instructor.InstallVlc with a flag: false from
        /// LibVlcInstall32 and true from LibVlcInstall64.
        /// </summary>
        public ICommand LibVlcInstall32
        {
            get { return new DelegateCommand(VlcInstall32); }
        }

        private void VlcInstall32()
        {
            Instructor.InstallVlc(false);
        }

        public ICommand LibVlcInstall64
        {
            get { return new DelegateCommand(VlcInstall64); }
        }

        private void VlcInstall64()
        {
            Instructor.InstallVlc(true);
        }

        public ICommand LibVlcSettingsAcceptCommand
	    {
		    get { return new DelegateCommand(VlcAccept); }
	    }

        /// <summary>
        /// Sends the backing fields to SetChanges. Apart from SetCustomInstallationPath in
        /// SelectVlcPath, toggling the player options in this class reaches Instructor.Instance
        /// only when this command runs.
        /// </summary>
        private void VlcAccept()
        {
            Instructor.Instance.SetChanges(vlcSelected, useLibVlcSsl, libVlcInstallDir);
        }

        public ICommand LibVlcInstallDirSelectCommand
	    {
		    get { return new DelegateCommand(SelectVlcPath); }
	    }

        /// <summary>
        /// Needs a selected order before it opens the dialog, although the folder it picks is not
        /// tied to that order.
        /// </summary>
        private void SelectVlcPath()
        { 
            if (CurrentlySelectedOrder == null)
            {
                Log.Debug("No Vlc Media Player Path Selected");
                return;
            }

            // OpenFileDialog cannot pick a folder directly. With name validation and the
            // file-exists check turned off, the user can browse into a folder and accept the dummy
            // file name, and the folder is then taken from the directory part of that path.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.ValidateNames = false;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.FileName = "Folder Selection";

            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool. Cancel or close gives false or null, and
            // LibVlcInstallDir stays unchanged.
            if (result == true)
            {
                string folderPath = Path.GetDirectoryName(dlg.FileName);

                // A folder counts as a VLC install only if it holds libvlc.dll. Example: accepting
                // "Folder Selection" inside C:\VLC gives folderPath C:\VLC, and the code checks
                // for C:\VLC\libvlc.dll.
                if (File.Exists(folderPath + "\\libvlc.dll"))
                {
                    LibVlcInstallDir = folderPath;

                    // When the hint is shown instead of the settings panel, the path is applied
                    // immediately rather than waiting for VlcAccept.
                    if (VlcSettingsHintVisibility == Visibility.Visible)
                        Instructor.Instance.SetCustomInstallationPath(LibVlcInstallDir);
                }
                else
                {
                    Log.Debug("No valid Vlc Media Player Path Selected");
                    LibVlcInstallDir = string.Empty;                  
                }
            }          
        }

        #endregion

        #region Offline/OfflineUsb Mode

        /// <summary>
        /// Name of the folder inside the parent of the application directory that
        /// LoadOrderList_OfflineUsb scans for course folders.
        /// </summary>
        public const string OfflineUsbDataPath = "data";

        /// <summary>
        /// Clears the info text and the description first. A null parameter leaves both empty while
        /// IsCurrentCourseAvailable keeps its previous value.
        /// </summary>
        protected override void SelectCourse(object param)
        {
            Log.Debug("Course sekection changed, begin check Course Availability");
            CurrentOrderInfo = String.Empty;
            CourseDescription = String.Empty;

            CurrentlySelectedOrder = param as OrderViewModel;
            if (CurrentlySelectedOrder == null)
            {
                Log.Warn("No Order selected, abort processing");
                return;
            }

            Log.Trace("Set Course Description");
            // Set before the checks because CheckCourseAvailability may overwrite it with an RTF
            // notice explaining why the course is blocked.
            CourseDescription = CurrentlySelectedOrder.CourseDescription;

            // The path has to be in place before CheckOfflineContentPath reads it below, and the
            // label shows it even when the course turns out to be unavailable.
            if (IsOfflineMode || IsOfflineUsbMode)
            {
                SetOfflineContentPath();
            }

            // Once a check fails, the later ones are skipped. CheckCourseAvailability covers
            // country, payment and VTK licence. In a VTK build a course that passes skips the
            // training period, so CurrentOrderInfo stays empty. Otherwise CheckTrainingPeriod
            // writes the expiry text, and only offline mode then validates the content folder.
            bool isAvailable = CheckCourseAvailability();

            if (isAvailable && PlatformConfig.VtkBuild)
            {
                if (AccountData.VtkData.IsValidLicensed)
                {
                    isAvailable = true;
                }
            }
            else if (isAvailable)
            {
                isAvailable = CheckTrainingPeriod();
            }
            if (isAvailable && IsOfflineMode)
            {
                isAvailable = CheckOfflineContentPath();
            }
            IsCurrentCourseAvailable = isAvailable;
            Log.TraceEndMethod();
        }

        /// <summary>
        /// A path is guessed only when the order has none: base directory, then the OfflineDataPath
        /// app setting, then the course title. Example: base C:\App\, setting Content and title
        /// Intro give C:\App\Content\Intro, which is used only if that folder exists.
        /// </summary>
        private void SetOfflineContentPath()
        {
            Log.Debug("Setting Offline Data Path on Offline/OfflineUsb mode");
            if (String.IsNullOrWhiteSpace(CurrentlySelectedOrder.OfflineContentDataPath))
            {
                try 
                {
                    string probableContentPath =
                    Path.Combine(
                        AppDomain.CurrentDomain.BaseDirectory,
                        (string)new AppSettingsReader().GetValue("OfflineDataPath", typeof(string)),
                        CurrentlySelectedOrder.CourseTitle);
                    if(Directory.Exists(probableContentPath))
                    {
                        CurrentlySelectedOrder.OfflineContentDataPath = probableContentPath;
                    }  
                }
                catch(Exception)
                {
                    // AppSettingsReader throws when the key is missing. The order keeps no path,
                    // and the label then shows the choose-directory prompt.
                    Log.Warn("no offline Data Path setting found");
                }
            }
            Log.Trace("Set Offline Content Path");
            OfflineContentPath = CurrentlySelectedOrder.OfflineContentDataPath;
        }

        /// <summary>
        /// Works out whole days left with Math.Floor, so a partial day counts as the lower number.
        /// Example: a 30-day period that started 25.5 days ago leaves 4.5, which gives 4. A span of
        /// 0.7 gives 0 (expires today), and -0.3 gives -1 (expired). A null duration counts as 0
        /// and a null start as the default DateTime.
        /// </summary>
        private bool CheckTrainingPeriod()
        {
            Log.Debug("Checking Training period for validity");
            bool res;

            TimeSpan periodDuration = TimeSpan.FromDays((double)(CurrentlySelectedOrder.PeriodDurationDays ?? 0));

            DateTime courseStartDate = CurrentlySelectedOrder.CourseStartDate ?? new DateTime();
            TimeSpan span1 = (courseStartDate.Add(periodDuration) - DateTime.UtcNow);
            int leftDays = (int)Math.Floor(span1.TotalDays);

            if (IsOfflineUsbMode)
            {
                res = CheckTrainingPeriod_OfflineUsb(periodDuration, courseStartDate, leftDays);
            }
            else
            {
                res = CheckTrainingPeriod_Online(periodDuration, courseStartDate, leftDays);
            }

            return res;
        }

        /// <summary>
        /// Used in every mode except USB. A default start date means the course was never started,
        /// and it is allowed with a prompt to start. A negative day count blocks the course and
        /// sets the expiry notice.
        /// </summary>
        private bool CheckTrainingPeriod_Online(TimeSpan periodDuration, DateTime courseStartDate, int leftDays)
        {
            Log.Debug("Checking Training Period for Online/Vtk");
            String orderInfo;
            bool res;
            if (courseStartDate == new DateTime())
            {
                Log.Debug("Course is not yet started, set Order Info to Start String");
                orderInfo = "Please start your training";
                res = true;
            }
            else if (leftDays >= 0)
            {
                Log.Debug("Training Started, set order Info Expiration info");
                // From 7 days left the full expiry date is shown, formatted in US English. Below
                // that a day count is shown, and at 0 the text reads "today".
                if (leftDays >= 7)
                {
                    orderInfo = "Your training expires on " +
                                courseStartDate.Add(periodDuration).ToString("dddd dd MMMM yyyy",
                                                                             new CultureInfo("en-US"));
                }
                else if (leftDays == 0)
                {
                    orderInfo = "Your training expires today";
                }
                else
                {
                    orderInfo = string.Format("Your training expires in {0} Days", leftDays);
                }
                res = true;

            }
            else
            {
                Log.Debug("Training expired, set ordder info to expired string");
                StringBuilder sb = new StringBuilder()
                    .AppendLine("Your training period has expired.")
                    .AppendLine("")
                    .AppendLine(
                        "If you wish to continue, please prolong your license with your account at trainingportal.example or contact us:")
                    .AppendLine("support@trainingportal.example");
                orderInfo = sb.ToString();
                res = false;
            }
            CurrentOrderInfo = orderInfo;
            return res;
        }

        /// <summary>
        /// Unlike the online check, this one does not treat a default start date as not started.
        /// With such a date leftDays is far negative, and the course counts as expired. The
        /// threshold for the date versus the day count is 14 days.
        /// </summary>
        private bool CheckTrainingPeriod_OfflineUsb(TimeSpan periodDuration, DateTime courseStartDate, int leftDays)
        {
            Log.Debug("Checking Training Period for OfflineUsb");
            String orderInfo =
            "Your license expires on " +
            (courseStartDate.Add(periodDuration).ToString("dddd dd MMMM yyyy",
             new CultureInfo("en-US")));

            bool res;
            if (leftDays >= 0)
            {
                if (leftDays >= 14)
                {
                    orderInfo =
                    "Your training expires on " +
                    (courseStartDate.Add(periodDuration).ToString("dddd dd MMMM yyyy",
                     new CultureInfo("en-US")));
                }
                else if (leftDays == 0)
                {
                    orderInfo = "Your training expires today";
                }
                else
                {
                    orderInfo = string.Format("Your training expires in {0} Days", leftDays);
                }
                if (leftDays < 14)
                {
                    // The dialog starts on a new thread that goes through BaseViewModel.CallBack.
                    // SelectCourse therefore returns and sets IsCurrentCourseAvailable without
                    // waiting for the user to close it.
                    new Thread(() => BaseViewModel.CallBack(() =>
                        StatusDialog.ShowStatusDialog(orderInfo, "License will expire", StatusBoxButtons.Ok,
                                                      StatusBoxIcons.Error))).Start();
                }
                res = true;
            }
            else
            {
                StringBuilder sb = new StringBuilder()
                    .AppendLine("Your training period has expired.")
                    .AppendLine("")
                    .AppendLine(
                        "If you wish to continue, please prolong your license with your account at trainingportal.example or contact us:")
                    .AppendLine("support@trainingportal.example");
                orderInfo = sb.ToString();
                res = false;
                new Thread(() => BaseViewModel.CallBack(() =>
                    StatusDialog.ShowStatusDialog(orderInfo, "License is expired", StatusBoxButtons.Ok,
                                                  StatusBoxIcons.Error))).Start();
            }
            CurrentOrderInfo = orderInfo;
            return res;
        }

        /// <summary>
        /// The sentinel string marks a folder that has already failed. Such an order, or one with
        /// no path, fails here at once without another dialog. A folder that fails
        /// CheckOfflineContent is replaced by the sentinel in both the label and the order, so
        /// selecting it again takes the quick path until SelectOfflineContentPath stores a new
        /// folder.
        /// </summary>
        private bool CheckOfflineContentPath()
        {
            Log.Debug("Checking Offline Data Path");
            if (CurrentlySelectedOrder.OfflineContentDataPath == null
                || CurrentlySelectedOrder.OfflineContentDataPath == "Invalid Offline Content Path")
            {
                return false;
            }
            try
            {
                // A null CourseOid is passed as -1.
                OfflineContentDataHelper.CheckOfflineContent(CurrentlySelectedOrder.CourseOid ?? -1,
                    CurrentlySelectedOrder.CourseTitle,
                    CurrentlySelectedOrder.OfflineContentDataPath);
                IsOfflineContentPathValid = true;
                return true;
            }
            catch (Exception exception)
            {
                Log.Warn(exception.Message);
                DisplayInvalidOfflineContentPathErrorMessage(exception);
                OfflineContentPath = "Invalid Offline Content Path";
                CurrentlySelectedOrder.OfflineContentDataPath = "Invalid Offline Content Path";
                IsOfflineContentPathValid = false;
                return false;
            }
        }

        /// <summary>
        /// The branches are tested in order, and only one of them applies, so a blacklisted country
        /// hides a pending payment. Each failing branch replaces CourseDescription with a notice.
        /// The passing branch keeps the description that SelectCourse set.
        /// </summary>
        private bool CheckCourseAvailability()
        {
            Log.Debug("Checking Course availability for course: " + CurrentlySelectedOrder.CourseOid);
            bool isAvailable;

            Func<IEnumerable<string>, FlowDocument> createFlowDocument = (lines) =>
                {
                    // Builds one centered Arial paragraph at size 16 and adds each given string to
                    // it as a Run, in order.
                    FlowDocument fd = new FlowDocument { FontSize = 16, FontFamily = new FontFamily("Arial") };
                    Paragraph paragraph = new Paragraph { TextAlignment = TextAlignment.Center };
                    lines.ForEach(l => paragraph.Inlines.Add(new Run(l)));
                    fd.Blocks.Add(paragraph);
                    return fd;
                };

            // Serialises the document to RTF through a TextRange and stores the text in
            // CourseDescription, which also refreshes CourseDescriptionAsText. A document with no
            // blocks leaves the description as it was.
            Action<FlowDocument> formatCommentMessage = doc =>
                {
                    Log.Trace("Formatting Description message");
                    if (!doc.Blocks.IsNullOrEmptyCollection())
                    {
                        TextRange source = new TextRange(doc.ContentStart, doc.ContentEnd);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            source.Save(ms, DataFormats.Rtf);
                            Encoding.Default.GetString(ms.ToArray());
                            CourseDescription = Encoding.Default.GetString(ms.ToArray());
                        }
                    }
                };
            // check geo blacklisting
            if (CurrentlySelectedOrder.IsForbiddenCountry == true)
            {
                isAvailable = false;

                FlowDocument trainingMessage = createFlowDocument(new[]
                        {
                            string.Format("We are sorry but your current IP Address: {0}", Controller.Customer.RemoteIp),
                            string.Format("Points to a Country: {0}, which was blacklisted", Controller.Customer.RemoteCountry),
                            "by the Software vendor for this course.",
                            "Please contact us for further assistance."
                        });

                formatCommentMessage(trainingMessage);

            }

            // skip the payment and validity check if this a vtk build
            else if (PlatformConfig.VtkBuild == false && CurrentlySelectedOrder.PaymentStatus != PaymentStatus.Paid)
            {
                // Orders from the USB loader are always Paid, so they pass here. Orders from the
                // offline loader carry their stored status and can be blocked.
                isAvailable = false;

                FlowDocument trainingMessage = createFlowDocument(new[]
                        {
                            "Payment pending. This course will become available as soon as the payment has been confirmed.",
                            "Order reference No.: " + CurrentlySelectedOrder.TrainingData.OrderOid
                        });

                formatCommentMessage(trainingMessage);

            }
            else if (PlatformConfig.VtkBuild && AccountData.VtkData.IsValidLicensed == false)
            {
                // The text from the licence check becomes the second line of the notice.
                isAvailable = false;

                FlowDocument trainingMessage = createFlowDocument(new[]
                        {
                            "Your Vtk License is not valid. Please import a valid license.  See below details: ",
                            AccountData.VtkData.CheckLicenseMessage
                        });

                formatCommentMessage(trainingMessage);
            }
            else
            {
                isAvailable = true;
            }
            return isAvailable;
        }



        /// <summary>
        /// Returns at once. The loader runs on a background thread, which does not keep the process
        /// alive on exit, and the loader's final CallBack hides the status box shown here.
        /// </summary>
        public void LoadOrderList()
        {
            Log.Debug("Loading Order List, Offline mode active: " + IsOfflineMode);
            var loadOrderListThread = new Thread(
            () =>
            {
                // The USB loader runs only when both IsOfflineMode and IsOfflineUsbMode are set.
                // IsOfflineUsbMode alone leads to the online loader.
                if (IsOfflineMode)
                {
                    if (IsOfflineUsbMode)
                    {
                        LoadOrderList_OfflineUsb();
                    }
                    else
                    {
                        LoadOrderList_Offline();
                    }
                }
                else
                {
                    LoadOrderList_Online();
                }
            }
            )
            { IsBackground = true, Name = "LoadOrderListThread" };
            loadOrderListThread.Start();
            ShowStatusBox("List of available trainings\r\nis currently being loaded", "Loading training Data");
        }

        private void LoadOrderList_Online()
        {
            string errorMessage = String.Empty;
            try
            {
                Log.Debug("Loading Account Data from Web service: " + PlatformConfig.CustomerService.ServerAddress);
                // Only the logged-in customer's Oid is sent. The reply replaces AccountData before
                // the final CallBack passes it to SetData.
                AccountData = WebServiceHelper.GetAccountData(
                    new AccountDataMessage
                    {
                        UserOid = Instructor.Instance.Customer.Oid
                    });
            }
            catch (TimeoutException)
            {
                // A timeout leaves AccountData unchanged and is shown as a dialog instead of being
                // rethrown.
                errorMessage = "Action Failed. \r\nThere is a timeOut occured during connection";
            }
            catch (Exception exception)
            {
                // The exception is rethrown on the UI thread through CallBack, after the status box
                // is hidden and refresh is enabled again. The final CallBack below is skipped.
                CallBack(() =>
                    {
                        HideStatusBox();
                        RefreshButtonEnabled = true;
                        throw exception;
                    });
                return;
            }

            // Only a timeout fills errorMessage. Any other failure has returned above.
            CallBack(() =>
                {
                    HideStatusBox();
                    if (errorMessage != String.Empty)
                    {
                        StatusDialog.ShowStatusDialog(errorMessage, "Action Failed");
                        RefreshButtonEnabled = true;
                    }
                    else
                    {
                        // In online mode refresh is turned back on after both success and timeout,
                        // while the offline loaders leave it disabled.
                        SetData(AccountData);
                        RefreshButtonEnabled = true;
                        OnPropertyChanged(() => IsAuthor);
                        OnPropertyChanged(() => IsTestAccount);
                    }
                });
        }

        /// <summary>
        /// Builds the account from disk instead of a server. Each subfolder of the data directory
        /// is read as a course and kept only when the selected user has an order for that course
        /// Oid.
        /// </summary>
        private void LoadOrderList_OfflineUsb()
        {
            string errorMessage = String.Empty;
            try
            {
                var accountData = new AccountDataMessage
                        {
                            UserOid = Instructor.Instance.Customer.Oid
                        };

                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                DirectoryInfo dataDir =
                    new DirectoryInfo(Path.Combine(
                        dir.Parent.FullName,
                        OfflineUsbDataPath
                        ));

                // The login's offline licence is used when one exists. Otherwise a local licence
                // is built that runs one month from now, and its end date sets the training length
                // below.
                OfflineLicense license = null;
                if (Instructor.Instance.LoginViewModel.OfflineLicenseManager.OfflineLicense != null)
                {
                    license = Instructor.Instance.LoginViewModel.OfflineLicenseManager.OfflineLicense;
                }
                else
                {
                    license = new OfflineLicense
                    {
                        ActivationKey = "ACTIVATION_KEY_PLACEHOLDER",
                        CompanyName = Instructor.Instance.Customer.CustomerGroup.Company,
                        CompanyOid = (int) Instructor.Instance.Customer.CustomerGroup.CompanyOid,
                        DeviceProductId = "287f",
                        DeviceVendorId = "76bn",
                        LastAccessDate = DateTime.UtcNow,
                        LicenseEndDate = DateTime.UtcNow.AddMonths(1)
                    };
                }

                List<TrainingDataMessage> trainings = new List<TrainingDataMessage>();
                // Folders without a matching order are skipped. When several orders match, the
                // first one is used.
                foreach (DirectoryInfo course in dataDir.EnumerateDirectories())
                {
                    var courseData = OfflineContentDataHelper.GetCourseInfo(course);
                    var order =
                        Instructor.Instance.LoginViewModel.SelectedUser.Orders.Where(
                            x => x.Training.CourseOid == courseData.ContentOid);
                    if (order != null && order.Count() != 0)
                    {
                        var currentOrder = order.ToArray()[0];

                        Log.Trace("Create Dto for Course:" + courseData.ContentTitle);
                        // The period length is the days from the training start to midnight of the
                        // licence end date, truncated, plus one. Example: a start at 06:00 and a
                        // licence ending ten days later give 9.75, truncated to 9, plus 1 makes
                        // 10, so expiry falls at 06:00 on the day after the licence end date. A
                        // training not yet started starts now. TestMe needs the offline tool
                        // beside the executable, and Freeplay needs a local connection plus the
                        // setting.
                        var trainingData = new TrainingDataMessage()
                        {
                            CourseData = new CourseDataMessage
                            {
                                ContentOid = courseData.ContentOid ?? 0,
                                Title = courseData.ContentTitle,
                                Description = courseData.ContentDescription,
                                WelcomeText = "Offline USB Mode".TextToRtf()
                            },
                            TrainingOid = currentOrder.Training.TrainingOid,
                            CourseStartDate = currentOrder.TrainingStartDate ?? DateTime.UtcNow,
                            PeriodDurationDays = (int)(license.LicenseEndDate.Date - (currentOrder.TrainingStartDate ?? DateTime.UtcNow)).TotalDays + 1,
                            TestMe =
                                File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                         "Sfb.Tools.OfflineTestMe.exe"))
                                    ? FunctionStatus.Enabled
                                    : FunctionStatus.Hidden,
                            GuideMe = FunctionStatus.Enabled,
                            QuizMe = FunctionStatus.Hidden,
                            Freeplay =
                                (Instructor.Instance.LoginViewModel.UseLocalConnection &&
                                 Settings.Default.FreePlayEnabled) ? FunctionStatus.Enabled : FunctionStatus.Hidden,
                            PaymentStatus = PaymentStatus.Paid,
                            IsForbiddenCountry = false,
                            OrderOid = 0,
                            OfflineContentDataPath = course.FullName,
                            LastStepOid = (currentOrder.LastStep == null) ? (int?)null : currentOrder.LastStep.StepOid
                        };
                        trainings.Add(trainingData);
                    }
                }
                accountData.Trainings = trainings;
                Log.Debug(accountData.Trainings.Count() + " Orders were founded in the Offline Data Object");
                AccountData = accountData;
            }
            catch (Exception exception)
            {
                CallBack(() =>
                {
                    throw exception;
                });
            }

            CallBack(() =>
                {
                    HideStatusBox();
                    if (errorMessage != String.Empty)
                    {
                        Log.Error(errorMessage, null, null);
                        StatusDialog.ShowStatusDialog(errorMessage, "Failed load Course Data");
                    }
                    else
                    {
                        SetData(AccountData);
                        RefreshButtonEnabled = false;
                        OnPropertyChanged(() => IsAuthor);
                        OnPropertyChanged(() => IsTestAccount);
                    }
                });
        }

        /// <summary>
        /// Plain offline mode takes the order list from Controller.OfflineUserData, which
        /// SelectOfflineContentPath also updates and saves.
        /// </summary>
        private void LoadOrderList_Offline()
        {
            string errorMessage = String.Empty;
            try
            {
                AccountData = ComposeOfflineCourseList(Controller.OfflineUserData);
            }
            catch (Exception exception)
            {
                CallBack(() =>
                {
                    throw exception;
                });
            }

            CallBack(() =>
                {
                    HideStatusBox();
                    if (errorMessage != String.Empty)
                    {
                        Log.Error(errorMessage, null, null);
                        StatusDialog.ShowStatusDialog(errorMessage, "Failed load Course Data");
                    }
                    else
                    {
                        SetData(AccountData);
                        RefreshButtonEnabled = false;
                        OnPropertyChanged(() => IsAuthor);
                        OnPropertyChanged(() => IsTestAccount);
                    }
                });
        }

        /// <summary>
        /// Maps each stored order one to one and keeps its payment status, start date, duration and
        /// content folder, so SelectCourse applies the full payment, period and folder checks.
        /// TestMe is always Disabled here, and Freeplay depends only on the local connection flag.
        /// </summary>
        private AccountDataMessage ComposeOfflineCourseList(Sfb.Shared.Offline.OfflineData offlineUserData)
        {
            AccountDataMessage accountData = new AccountDataMessage();
            accountData.UserOid = offlineUserData.User.UserOid;

            List<TrainingDataMessage> trainings = new List<TrainingDataMessage>();
            foreach (var order in offlineUserData.Orders)
            {
                Log.Trace(String.Format("Create DTO for Order: {0}, Course: {1}", order.PaymentOid, order.Training.CourseName));
                TrainingDataMessage trainingData = new TrainingDataMessage
                {
                    CourseData = new CourseDataMessage
                    {
                        ContentOid = order.Training.CourseOid ?? 0,
                        Title = order.Training.CourseTitle,
                        Description = order.Training.CourseDescription,
                        WelcomeText = order.Training.CourseWellcomeText
                    },
                    TrainingOid = order.Training.TrainingOid,
                    CourseStartDate = order.TrainingStartDate,
                    PeriodDurationDays = order.TrainingDuration,
                    TestMe = FunctionStatus.Disabled,
                    GuideMe = FunctionStatus.Enabled,
                    QuizMe = FunctionStatus.Hidden,
                    Freeplay =
                        (Instructor.Instance.LoginViewModel.UseLocalConnection)
                            ? FunctionStatus.Enabled
                            : FunctionStatus.Disabled,
                    PaymentStatus = order.PaymentStatus,
                    IsForbiddenCountry = false,
                    OrderOid = order.PaymentOid,
                    OfflineContentDataPath = order.OfflineContentDataPath,
                    LastStepOid = (order.LastStep == null) ? (int?)null : order.LastStep.StepOid
                };

                trainings.Add(trainingData);
            }
            accountData.Trainings = trainings;
            Log.Debug(accountData.Trainings.Count() + " Orders were founded in the Offline Data Object");
            return accountData;
        }

        public ICommand SelectOfflineContentPathCommand
        {
            get { return new DelegateCommand<object>(SelectOfflineContentPath); }
        }

        /// <summary>
        /// When the CourseListView invokes it, the dialog is owned by the main window. Other
        /// callers get a dialog without an owner.
        /// </summary>
        private void SelectOfflineContentPath(object param)
        {
            if (CurrentlySelectedOrder == null)
            {
                Log.Debug("No course Selected");
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.ValidateNames = false;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.FileName = "Folder Selection";

            bool? result;

            if (param is CourseListView)
            {
                result = dlg.ShowDialog(Controller.MainWindow);
            }
            else
            {
                result = dlg.ShowDialog();
            }

            if (result == true)
            {
                string folderPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                // A folder that fails the content check is reported and dropped. The order and the
                // stored data keep their previous path.
                try
                {
                    Log.Debug("Checking Offline Data");
                    OfflineContentDataHelper.CheckOfflineContent(CurrentlySelectedOrder.CourseOid ?? -1,
                        CurrentlySelectedOrder.CourseTitle,
                        folderPath);
                }
                catch (Exception exception)
                {
                    Log.Warn(exception.Message);
                    DisplayInvalidOfflineContentPathErrorMessage(exception);
                    return;
                }
                Log.Debug("Offline Data was checked and is valid");

                // The stored order is matched by TrainingOid. A missing entry throws before
                // anything is changed or saved.
                var orderData = Controller.OfflineUserData.Orders.FirstOrDefault(
                    or => or.Training.TrainingOid == CurrentlySelectedOrder.TrainingOid);
                if (orderData == null)
                {
                    throw new NullReferenceException(string.Format("Offline Data for Training Oid: {0} was not found, Offline Data seems to be corrupted", CurrentlySelectedOrder.TrainingOid));
                }
                // Updates the view model and the stored order, saves the offline data, then runs
                // SelectCourse again. Availability and the path label then reflect the new folder,
                // which is checked once more there.
                CurrentlySelectedOrder.OfflineContentDataPath = folderPath;
                orderData.OfflineContentDataPath = folderPath;
                OfflineUserDataHelper.SaveUserData(Controller.OfflineUserData);
                Log.Debug("Link of Offline Data was Successful, execute SelectCourse");
                SelectCourse(CurrentlySelectedOrder);
            }

        }

        /// <summary>
        /// Any exception while building or showing the dialog is swallowed. This method is called
        /// from catch blocks, where a second exception would replace the one being handled.
        /// </summary>
        private void DisplayInvalidOfflineContentPathErrorMessage(Exception ex)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("Offline ContentFolder could not be linked with the Training " +
                              CurrentlySelectedOrder.CourseTitle);
                sb.AppendLine("because Offline Content directory seems to be not applicable for this Training");
                sb.AppendLine("Reason: ");
                sb.AppendLine(ex.Message);
                sb.AppendLine(
                    "Please ensure the Directory specified contains valid Data, or choose another one");
                sb.AppendLine("then try again");
                StatusDialog.ShowStatusDialog(sb.ToString(),
                                              "Error while importing Offline Content", StatusBoxButtons.Ok,
                                              StatusBoxIcons.Warning);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The getter returns display text, not the stored path: a blank path gives the prompt, and
        /// anything else gets the "Content Path: " prefix. Reading the property and writing it back
        /// would add the prefix again. The setter raises the colour change even when the value is
        /// unchanged.
        /// </summary>
        public string OfflineContentPath
        {
            get
            {
                if (String.IsNullOrWhiteSpace(offlineContentPath))
                {
                    return "Please choose directory where Offline Content is stored";
                }
                return "Content Path: " + offlineContentPath;
            }
            set
            {
                if (offlineContentPath != value)
                {
                    offlineContentPath = value;
                    OnPropertyChanged(() => OfflineContentPath);
                }
                OnPropertyChanged(() => OfflineContentPathForegroundColor);
            }
        }

        private String offlineContentPath;
        private SolidColorBrush offlineContentPathForeColor;

        /// <summary>
        /// The getter builds a new brush on every read: red when the path is blank or not marked
        /// valid, black otherwise. It follows the changes raised by OfflineContentPath and
        /// IsOfflineContentPathValid.
        /// </summary>
        public SolidColorBrush OfflineContentPathForegroundColor
        {
            get
            {

                if (String.IsNullOrWhiteSpace(offlineContentPath) || !IsOfflineContentPathValid)
                {
                    offlineContentPathForeColor = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    offlineContentPathForeColor = new SolidColorBrush(Colors.Black);
                }
                return offlineContentPathForeColor;
            }
            set
            {
                if (offlineContentPathForeColor == value)
                {
                    return;
                }
                offlineContentPathForeColor = value;
                OnPropertyChanged(() => OfflineContentPathForegroundColor);
            }
        }

        private bool isOfflineContentPathValid;
        /// <summary>
        /// Only CheckOfflineContentPath sets this. It also raises the colour change because the
        /// brush depends on it.
        /// </summary>
        public bool IsOfflineContentPathValid
        {
            get
            {
                return isOfflineContentPathValid;
            }
            set
            {
                if (isOfflineContentPathValid == value)
                {
                    return;
                }
                isOfflineContentPathValid = value;
                OnPropertyChanged(() => IsOfflineContentPathValid);
                OnPropertyChanged(() => OfflineContentPathForegroundColor);
            }
        }

        #endregion

        #region input properties and commands from xaml

        public ICommand EnterCommand
        {
            get { return new DelegateCommand(Enter); }
        }

        public ICommand BackCommand
        {
            get { return new DelegateCommand<object>(Back); }
        }

        public ICommand RefreshOrdersCommand
        {
            get { return new DelegateCommand(RefreshOrders); }
        }

        private bool refreshButtonEnabled;
        /// <summary>
        /// RefreshOrders turns this off before reloading. Only the online loader turns it back on,
        /// and it does so after a timeout as well as after success.
        /// </summary>
        public bool RefreshButtonEnabled
        {
            get { return refreshButtonEnabled; }
            set 
            {
                refreshButtonEnabled = value;
                OnPropertyChanged(() => RefreshButtonEnabled);
            }
        }

        private bool isCurrentCourseAvailable;
        /// <summary>
        /// Holds the result of the checks in SelectCourse. A null selection leaves the previous
        /// value in place.
        /// </summary>
        public bool IsCurrentCourseAvailable
        {
            get { return isCurrentCourseAvailable; }
            set
            {
                isCurrentCourseAvailable = value;
                OnPropertyChanged(() => IsCurrentCourseAvailable);
            }
        }

        private string currentOrderInfo;
        public string CurrentOrderInfo
        {
            get { return currentOrderInfo; }
            set
            {
                currentOrderInfo = value;
                OnPropertyChanged(() => CurrentOrderInfo);
            }
        }

        public event CourseEnterEventHandler CourseEnter;

        public delegate void CourseEnterEventHandler(object sender, CourseEnterEventArgs e);

        /// <summary>
        /// Before CourseEnter is raised, a start date earlier than the cutoff, such as the default
        /// DateTime, is replaced on the order's TrainingData with the current UTC time. A null
        /// start date compares false and is left alone.
        /// </summary>
        public virtual void OnCourseEnter(CourseEnterEventArgs ea)
        {
            if (CurrentlySelectedOrder.CourseStartDate < new DateTime(2010, 1,1))
            {
                CurrentlySelectedOrder.TrainingData.CourseStartDate = DateTime.UtcNow;
            }
            
            // The handler is copied to a local before the null test, so an unsubscribe between the
            // test and the call cannot leave a null delegate.
            CourseEnterEventHandler handler = CourseEnter;
            if (handler != null)
            {
                handler(this, ea);
            }
        }

        private new void Enter()
        {
            OnCourseEnter(new CourseEnterEventArgs { OrderViewModel = CurrentlySelectedOrder });
        }

        /// <summary>
        /// Hides the course list view only when it is passed as the parameter, then shows the login
        /// view again.
        /// </summary>
        protected void Back(object param)
        {
            CourseListView courseListView = param as CourseListView;
            if(courseListView != null)
            courseListView.Hide(false);

            Instructor.Instance.LoginView.Show();
        }
        /// <summary>
        /// The view is hidden only when a controller exists and ExitApplication(false) returns
        /// true. Otherwise the window stays open.
        /// </summary>
        protected override void Close(object param)
        {
            CourseListView courseListView = param as CourseListView;

            if (Controller != null)
            if(Controller.ExitApplication(false))
            if (courseListView != null)
            {
                courseListView.Hide(true);
            }      
        }

        /// <summary>
        /// Disables the refresh button before the background load starts.
        /// </summary>
        private void RefreshOrders()
        {
            RefreshButtonEnabled = false;
            LoadOrderList();
        }


        /// <summary>
        /// Argument.IsNull is called on the copied trainings and on MediaServers before any list is
        /// cleared.
        /// </summary>
        public void SetData(AccountDataMessage accountData)
        {
            AccountData = accountData;
            trainingData = new List<TrainingDataMessage>(accountData.Trainings);

            Argument.IsNull(trainingData, "Training Data");
            Argument.IsNull(AccountData.MediaServers, "AccountData.MediaServers");

            Log.Debug("Populate List of Assigned Training Courses for User");
            // Ordinal comparison is case-sensitive and ignores culture. "Zeta" sorts before
            // "alpha" because uppercase letters have lower code points.
            trainingData.Sort(
                (first, second) => string.Compare(first.CourseData.Title, second.CourseData.Title, StringComparison.Ordinal));
            Orders.Clear();

            CheckVncRelatedModesAvailability(AccountData);

            trainingData.ForEach(
                td =>
                    {
                        Log.Trace(string.Format("Course Oid: {0}, Training: {1}, Forbidden: {2}, Payment: {3}", td.CourseData.ContentOid, td.TrainingOid, td.IsForbiddenCountry, td.PaymentStatus));
                        Orders.Add(new OrderViewModel(td));
                    });

            Log.Debug("Populating List of Available Media Services");
            MediaServices.Clear();
            if (!IsOfflineMode && !IsOfflineUsbMode)
            {
                Log.Debug("We are in Online Mode, populate DMC List");
                AccountData.MediaServers.ForEach(
                    ms =>
                    {
                        Log.Trace(string.Format("Media Server Oid: {0}, Name: {1}, Location: {2}, Country: {3}", ms.ServerOid, ms.ServiceName, ms.Location, ms.Country));
                        MediaServices.Add(ms);
                    });

                Log.Debug("Select Default Media Server");
                // First throws InvalidOperationException when no server is flagged as default, so
                // online account data needs at least one default server.
                SelectedMediaService = MediaServices.First(ms => ms.DefaultService);
            }

            // With no orders, a centered RTF notice with a hyperlink is built the same way as in
            // CheckCourseAvailability and replaces the course description.
            if (orders.Count > 0)
            {
                orders[0].IsSelected = true;
            }
            else
            {
                Hyperlink link = new Hyperlink(new Run("www.trainingportal.example")) { NavigateUri = new Uri("http://www.trainingportal.example") };
                FlowDocument trainingMessage = new FlowDocument { FontSize = 16, FontFamily = new FontFamily("Arial") };
                Paragraph paragraph = new Paragraph { TextAlignment = TextAlignment.Center };
                paragraph.Inlines.Add(new Run("You have no active courses."));
                trainingMessage.Blocks.Add(paragraph);
                paragraph = new Paragraph { TextAlignment = TextAlignment.Center };
                trainingMessage.Blocks.Add(paragraph);

                paragraph = new Paragraph { TextAlignment = TextAlignment.Center };
                paragraph.Inlines.Add(new Run("Please visit  "));
                paragraph.Inlines.Add(link);
                paragraph.Inlines.Add(" to book your courses.");
                trainingMessage.Blocks.Add(paragraph);

                TextRange source = new TextRange(trainingMessage.ContentStart, trainingMessage.ContentEnd);

                using (MemoryStream ms = new MemoryStream())
                {
                    source.Save(ms, DataFormats.Rtf);
                    Encoding.Default.GetString(ms.ToArray());
                    CourseDescription = Encoding.Default.GetString(ms.ToArray());
                }
            }

            // In USB mode only the company is shown, and nothing is set when the customer has no
            // group. In other modes the text is first name and surname, followed by " - " and the
            // company when a group exists.
            DTOCustomer customer = Instructor.Instance.Customer;
            if (IsOfflineUsbMode)
            {
                if (customer.CustomerGroup != null)
                {
                    CurrentCustomer = string.Format("Licensed for: {0}", customer.CustomerGroup.Company);
                }
            }
            else
            {
                CurrentCustomer = (customer.CustomerGroup != null) ? string.Format("{0} {1} - {2}",
                customer.FirstName,
                customer.Surname,
                customer.CustomerGroup.Company) : string.Format("{0} {1}", customer.FirstName, customer.Surname);
            }
        }

        /// <summary>
        /// Returns at once when the VC runtime is present. Otherwise every training in the account
        /// gets Freeplay and TestMe set to Disabled, overriding what the loaders set.
        /// </summary>
        private void CheckVncRelatedModesAvailability(AccountDataMessage accountData)
        {
            Log.Debug("Begin Check whether Vnc Related Modes are Available in this Instance of the Application");
            if (IsVcRuntimePresent)
            {
                return;
            }

            Log.Warn("VcRuntine is not Present, FreePlay and TestMe functions will be deactivated");
            accountData.Trainings.ForEach(t =>
                {
                    t.Freeplay = FunctionStatus.Disabled;
                    t.TestMe = FunctionStatus.Disabled;
                });
        }

        #endregion
    }
}
