/*
 * Drives the login window. It fills the form from settings kept in the registry, lets the user
 * choose online, offline or offline-USB sign-in, and raises LoggedIn once Customer holds the
 * signed-in user. Init must be called with the view after construction, because the password boxes
 * are read and written directly on the LoginView. Every login path checks its input with
 * CheckUserName, then saves the form with SaveSettings, then either compares against the cached
 * OfflineData users filled in by LoadOfflineUsers or authenticates against the server on a
 * background thread. IsOfflineMode, IsOfflineModeEnabled and SaveCredentials write through to the
 * registry as they change, so these choices survive a restart.
 */
namespace InstructorApp.ViewModels
{
    using CommonLib.DataTransferObject;
    using CommonLib.Helper;
    using CommonWPFLib.ModelView.Controller;
    using CommonWPFLib.ModelView.Helper;
    using CommonWPFLib.ModelView.StatusDialog;
    using CommonWPFLib.ModelView.ViewModels;
    using CommonWPFLib.ModelView.Views;
    using CommonWPFLib.Windows;
    using Sfb.Configuration.Ext;
    using Sfb.Shared.Communication;
    using Sfb.Shared.Communication.Helper;
    using Sfb.Shared.Crypting;
    using Sfb.Shared.Logging;
    using Sfb.Shared.Offline;
    using Sfb.Shared.Offline.Helper;
    using Sfb.Shared.Wpf.ModelView.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel.Security;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Defines the <see cref="LoginViewModel" />
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Defines the Log
        /// </summary>
        private readonly Log Log = Log.GetLog<LoginViewModel>();

        /// <summary>
        /// Defines the registry
        /// </summary>
        private readonly Registry registry;

        /// <summary>
        /// Defines the softwareVersion
        /// </summary>
        private string softwareVersion;

        /// <summary>
        /// Defines the username
        /// </summary>
        private string username = string.Empty;

        /// <summary>
        /// Defines the saveCredentials
        /// </summary>
        private bool saveCredentials;

        /// <summary>
        /// Defines the useProxy
        /// </summary>
        private bool useProxy;

        /// <summary>
        /// Defines the proxyAdress
        /// </summary>
        private string proxyAdress = string.Empty;

        /// <summary>
        /// Defines the proxyPort
        /// </summary>
        private string proxyPort = string.Empty;

        /// <summary>
        /// Defines the proxyDomain
        /// </summary>
        private string proxyDomain = string.Empty;

        /// <summary>
        /// Defines the proxyUser
        /// </summary>
        private string proxyUser = string.Empty;

        /// <summary>
        /// Defines the isPropertyContainerCollapsed
        /// </summary>
        private bool isPropertyContainerCollapsed = true;

        /// <summary>
        /// Defines the offlineUsers
        /// </summary>
        private ObservableCollection<OfflineData> offlineUsers;

        /// <summary>
        /// Defines the isOfflineModeEnabled
        /// </summary>
        private bool isOfflineModeEnabled;

        /// <summary>
        /// Defines the selectedUser
        /// </summary>
        private OfflineData selectedUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        /// <param name="controller">The controller<see cref="IController"/></param>
        /// <param name="owner">The owner<see cref="Window"/></param>
        public LoginViewModel(IController controller, Window owner)
            : base(controller)
        {
            // The license manager is rooted at a bin folder inside the parent of the application's
            // base directory, not at the base directory itself.
            var parent = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
            var usbPath = Path.Combine(parent, "bin");
            var usbDirectoryInfo = new DirectoryInfo(usbPath);

            this.OfflineLicenseManager = new OfflineLicenseManager(usbDirectoryInfo.FullName);
            // The registry comes from the controller and backs every setting that Init restores
            // and that SaveSettings and several property setters write back.
            this.registry = controller.Registry;

            this.Owner = owner;
        }

        /// <summary>
        /// The Init
        /// </summary>
        /// <param name="loginView">The loginView<see cref="LoginView"/></param>
        public void Init(LoginView loginView)
        {
            // Proxy settings are restored first. The stored proxy password stays encrypted in the
            // registry and is decrypted only to fill the view's password box, which SaveSettings
            // reads back later.
            this.UseProxy = this.registry.UseProxy;
            this.ProxyAdress = this.registry.ProxyAdress;
            this.ProxyPort = this.registry.ProxyPort;
            this.ProxyUser = this.registry.ProxyUser;
            this.ProxyDomain = this.registry.ProxyDomain;
            loginView.proxyPassword.Password = this.registry.ProxyPassword.Decrypt();
            this.UseEtcLogo = this.registry.UseEtcLogo;

            // The saved username is read here, before any offline user loading below, and
            // LoadOfflineUsers consults the same registry value to preselect a user.
            this.Username = this.registry.Username;

            // In a VtkBuild the saved-password flag and the stored password are not restored, so
            // the login password box stays as the view created it.
            if (!PlatformConfig.VtkBuild)
            {
                this.SaveCredentials = this.registry.SavePassword;
                loginView.password.Password = this.registry.Password.Decrypt();
            }

            // USB mode forces offline sign-in and loads the cached users at once, regardless of
            // the registry's IsOfflineMode value.
            if (this.IsOfflineUsbMode)
            {
                this.IsOfflineMode = true;
                this.SoftwareVersion = $"Version: {this.SoftwareVersionShort} (USB Mode)";

                this.IsOfflineModeEnabled = false; //// Enforce always follow offline mode
                this.LoadOfflineUsers();
            }
            else
            {
                // Outside USB mode the enabled flag and the offline choice come from the registry.
                // ToggleOfflineMode flips IsOfflineMode and loads the cached users when the
                // flipped value is offline.
                this.IsOfflineModeEnabled = this.registry.IsOfflineModeEnabled;
                this.SoftwareVersion = $"Version: {this.SoftwareVersionShort} ({PlatformConfig.Target})";
                if (this.registry.IsOfflineMode)
                {
                    this.ToggleOfflineMode();
                }
            }

            // The VM settings are copied from the registry as they are. Unlike the proxy and login
            // passwords, the VM password passes through neither Encrypt nor Decrypt.
            this.VmAddress = this.registry.VncVmAddress;
            this.VmPort = this.registry.VncVmPort;
            this.VmPassword = this.registry.VncVmPassword;
            this.UseLocalConnection = this.registry.VncUseLocal;
            loginView.vmPassword.Password = this.VmPassword;
        }

        /// <summary>
        /// Defines the LoggedIn
        /// </summary>
        public event EventHandler LoggedIn;

        /// <summary>
        /// Gets the SoftwareVersionShort
        /// </summary>
        public string SoftwareVersionShort
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the SoftwareVersion
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return this.softwareVersion;
            }

            set
            {
                this.softwareVersion = value;
                this.OnPropertyChanged(() => this.SoftwareVersion);
            }
        }

        /// <summary>
        /// Gets or sets the Username
        /// </summary>
        public string Username
        {
            get
            {
                return this.username;
            }

            set
            {
                // Restored from the registry in Init. It is the name sent for online login and is
                // saved by SaveSettings when not in offline mode.
                this.username = value;
                this.OnPropertyChanged(() => this.Username);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SaveCredentials
        /// </summary>
        public bool SaveCredentials
        {
            get
            {
                return this.saveCredentials;
            }

            set
            {
                // The flag is written to the registry at once, including when Init restores it, so
                // it is stored even if no login follows.
                this.saveCredentials = value;
                this.registry.SavePassword = value;
                this.OnPropertyChanged(() => this.SaveCredentials);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseProxy
        /// </summary>
        public bool UseProxy
        {
            get
            {
                return this.useProxy;
            }

            set
            {
                // IsAdvancedConfigActive is computed from this flag and has no setter, so its
                // change is announced here as well.
                this.useProxy = value;
                this.OnPropertyChanged(() => this.UseProxy);
                this.OnPropertyChanged(() => this.IsAdvancedConfigActive);
            }
        }

        /// <summary>
        /// Gets or sets the ProxyAdress
        /// </summary>
        public string ProxyAdress
        {
            get
            {
                return this.proxyAdress;
            }

            set
            {
                this.proxyAdress = value;
                this.OnPropertyChanged(() => this.ProxyAdress);
            }
        }

        /// <summary>
        /// Gets or sets the ProxyPort
        /// </summary>
        public string ProxyPort
        {
            get
            {
                return this.proxyPort;
            }

            set
            {
                this.proxyPort = value;
                this.OnPropertyChanged(() => this.ProxyPort);
            }
        }

        /// <summary>
        /// Gets or sets the ProxyDomain
        /// </summary>
        public string ProxyDomain
        {
            get
            {
                return this.proxyDomain;
            }

            set
            {
                this.proxyDomain = value;
                this.OnPropertyChanged(() => this.ProxyDomain);
            }
        }

        /// <summary>
        /// Gets or sets the ProxyUser
        /// </summary>
        public string ProxyUser
        {
            get
            {
                return this.proxyUser;
            }

            set
            {
                this.proxyUser = value;
                this.OnPropertyChanged(() => this.ProxyUser);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsPropertyContainerCollapsed
        /// </summary>
        public bool IsPropertyContainerCollapsed
        {
            get
            {
                return this.isPropertyContainerCollapsed;
            }

            set
            {
                this.isPropertyContainerCollapsed = value;
                this.OnPropertyChanged(() => this.IsPropertyContainerCollapsed);
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsAdvancedConfigActive
        /// </summary>
        public bool IsAdvancedConfigActive
        {
            // True when either the proxy or the local connection is on. For example, UseProxy
            // false and UseLocalConnection true gives true.
            get { return this.UseProxy || this.UseLocalConnection; }
        }

        /// <summary>
        /// Gets or sets the Customer
        /// </summary>
        public DTOCustomer Customer { get; set; }

        /// <summary>
        /// Gets or sets the LocalRemoteConnection
        /// </summary>
        public DTORemoteConnection LocalRemoteConnection { get; set; }

        /// <summary>
        /// Gets the PreferencesButtonVisibility
        /// </summary>
        public Visibility PreferencesButtonVisibility
        {
            get
            {
                // The preferences button is hidden in USB mode and in VTK builds, and is visible
                // otherwise.
                if (this.IsOfflineUsbMode || this.IsVtkBuild)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            set
            {
                // The setter ignores the assigned value and only raises a change notice, which
                // makes the view read the computed getter again.
                this.OnPropertyChanged(() => this.PreferencesButtonVisibility);
            }
        }

        /// <summary>
        /// Gets the OfflineLicenseManager
        /// </summary>
        public OfflineLicenseManager OfflineLicenseManager { get; private set; }

        /// <summary>
        /// Gets the TogglePreferencesCommand
        /// </summary>
        public ICommand TogglePreferencesCommand
        {
            get
            {
                // Each read builds a new command object. The bound view keeps whichever instance
                // it read.
                return new BaseCommand(this.TogglePreferences);
            }
        }

        /// <summary>
        /// Gets the ExitCommand
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                return new BaseCommand(this.Exit);
            }
        }

        /// <summary>
        /// Gets the LoginUserCommand
        /// </summary>
        public ICommand LoginUserCommand
        {
            get
            {
                return new DelegateCommand<object>(this.LoginUser);
            }
        }

        /// <summary>
        /// Gets the ToggleOfflineModeCommand
        /// </summary>
        public ICommand ToggleOfflineModeCommand
        {
            get
            {
                // The can-execute delegate always returns true, so the command itself never
                // disables the toggle.
                return new DelegateCommand(this.ToggleOfflineMode, () => true);
            }
        }

        /// <summary>
        /// Gets the DisplayOfflineUserManagementWindowCommand
        /// </summary>
        public ICommand DisplayOfflineUserManagementWindowCommand
        {
            get
            {
                return new DelegateCommand<object>(this.DisplayOfflineUserManagementWindow);
            }
        }

        /// <summary>
        /// Gets or sets the OfflineUsers
        /// </summary>
        public ObservableCollection<OfflineData> OfflineUsers
        {
            get
            {
                // The collection is created on first access so LoadOfflineUsers can clear and fill
                // it without a null check. The same instance is kept across reloads, so bindings
                // follow Clear and Add.
                if (this.offlineUsers == null)
                {
                    this.offlineUsers = new ObservableCollection<OfflineData>();
                }

                return this.offlineUsers;
            }

            set
            {
                // Assigning the same reference is ignored and raises no change notice.
                if (this.offlineUsers == value)
                {
                    return;
                }

                this.offlineUsers = value;
                this.OnPropertyChanged(() => this.OfflineUsers);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOfflineMode
        /// </summary>
        public override bool IsOfflineMode
        {
            get => base.IsOfflineMode;
            set
            {
                // Preserve Selected mode
                this.registry.IsOfflineMode = value;
                // The registry is updated above before the base value changes. As a result,
                // automatic fallbacks to online mode from LoadOfflineUsers are remembered for the
                // next start too.
                base.IsOfflineMode = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOfflineModeEnabled
        /// </summary>
        public bool IsOfflineModeEnabled
        {
            get => this.isOfflineModeEnabled;
            set
            {
                // Assigning the current value returns early without touching the registry or the
                // offline mode.
                if (this.isOfflineModeEnabled == value)
                {
                    return;
                }

                this.isOfflineModeEnabled = value;
                this.registry.IsOfflineModeEnabled = value;
                // Disabling offline mode also switches back to online mode, and the IsOfflineMode
                // setter persists that too.
                if (!value)
                {
                    this.IsOfflineMode = false;
                }

                this.OnPropertyChanged(() => this.IsOfflineModeEnabled);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedUser
        /// </summary>
        public OfflineData SelectedUser
        {
            get
            {
                return this.selectedUser;
            }

            set
            {
                if (this.selectedUser == value)
                {
                    return;
                }

                this.selectedUser = value;
                this.OnPropertyChanged(() => this.SelectedUser);
            }
        }

        /// <summary>
        /// The OnLoggedIn
        /// </summary>
        public virtual void OnLoggedIn()
        {
            // Every successful login path raises this only after Customer has been set.
            this.LoggedIn?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The LoadOfflineUsers
        /// </summary>
        private void LoadOfflineUsers()
        {
            // Any exception that escapes the inner handlers reaches the outer catch, which
            // switches to online mode and rethrows to the caller. This includes the
            // InvalidDataException thrown for an unreadable file.
            try
            {
                this.Log.Trace("Clear user List");
                // The existing collection is cleared rather than replaced, so a reload keeps the
                // instance the view is bound to.
                this.OfflineUsers.Clear();

                this.Log.Debug("Checking Users Directory");

                string[] userFiles;
                try
                {
                    userFiles = OfflineUserDataHelper.CheckUserOfflineFiles();
                }
                catch (Exception exception)
                {
                    // A failure while listing the files is logged and then treated like finding no
                    // files.
                    this.Log.Error($"Error while enumerating OfflineUsers", null, exception);
                    userFiles = null;
                }

                // Without files offline sign-in is impossible, so the mode falls back to online.
                if (userFiles == null || userFiles.Count() == 0)
                {
                    this.IsOfflineMode = false;
                    return;
                }

                foreach (var userFile in userFiles)
                {
                    // A file that was listed but no longer exists is skipped with a warning
                    // instead of stopping the load.
                    if (!File.Exists(userFile))
                    {
                        this.Log.Warn($"User File: {userFile} does not exists any more");
                        continue;
                    }

                    OfflineData userData;
                    try
                    {
                        userData = OfflineDataFileHelper.LoadOfflineData<OfflineData>(userFile);
                    }
                    catch (Exception exception)
                    {
                        // A file that cannot be parsed aborts the whole load. The outer catch then
                        // turns offline mode off and the exception propagates.
                        throw new InvalidDataException($"Could not load user Data from: {userFile}, userdata is corrupted", exception);
                    }

                    try
                    {
                        // Validation gets the users accepted so far and whether USB mode is
                        // active. A false result skips only this file. A thrown exception shows an
                        // error dialog, turns offline mode off and ends the loop, and the users
                        // added before it stay in the list.
                        var isValid = OfflineUserDataHelper.ValitateUserOfflineData(userData, this.offlineUsers, this.IsOfflineUsbMode);
                        if (isValid)
                        {
                            this.OfflineUsers.Add(userData);
                        }
                        else
                        {
                            this.Log.Warn($"Offline data is not usable package for Login");
                            continue;
                        }
                    }
                    catch (Exception exception)
                    {
                        HandleError(exception.Message);
                        this.IsOfflineMode = false;
                        return;
                    }
                }

                // If every file was skipped or rejected, offline mode is turned off.
                if (this.OfflineUsers.Count == 0)
                {
                    this.Log.Warn($"No available users loaded, turn offline mode off");
                    this.IsOfflineMode = false;
                    return;
                }

                // A single loaded user is selected automatically. For example, one valid file
                // gives SelectedUser = OfflineUsers[0] without consulting the saved username.
                if (this.OfflineUsers.Count == 1)
                {
                    this.SelectedUser = this.OfflineUsers[0];
                    return;
                }

                // With two or more users, the one whose Username equals the name last saved by
                // SaveSettings is preselected. If none matches, SelectedUser keeps its previous
                // value.
                var savedUserName = this.registry.Username;
                var user = this.offlineUsers.FirstOrDefault(ou => ou.User.Username == savedUserName);
                if (user != null)
                {
                    this.SelectedUser = user;
                }
            }
            catch (Exception expt)
            {
                this.IsOfflineMode = false;
                throw expt;
            }
        }

        /// <summary>
        /// The HandleError
        /// </summary>
        /// <param name="errorMessage">The errorMessage<see cref="string"/></param>
        private static void HandleError(string errorMessage)
        {
            // Wraps the exception text in a fixed explanation and shows it in a modal dialog with
            // only an OK button.
            StringBuilder message = new StringBuilder();
            message.AppendLine($"Could not process user offline data, because of Error:");
            message.AppendLine();
            message.AppendLine(errorMessage);
            message.AppendLine();
            message.AppendLine("Please ensure user data is a valid file");

            StatusDialog.ShowStatusDialog(message.ToString(), "Error while Offline Data Processing", StatusBoxButtons.OK, StatusBoxIcons.Exclamation);
        }

        /// <summary>
        /// Close the LoginDialog View
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        protected override void Close(object param)
        {
            // ExitApplication is asked first. The view is hidden only when that call returns true
            // and the parameter really is a LoginView. With a null Controller the window is left
            // as it is.
            var view = param as LoginView;
            var exitApplication = Controller != null && Controller.ExitApplication();
            if (exitApplication && view != null)
            {
                view.Hide(defaultBehaviour: true);
            }
        }

        /// <summary>
        /// The TogglePreferenses
        /// </summary>
        private void TogglePreferences()
        {
            // The preferences area starts collapsed, so the first call expands it.
            this.IsPropertyContainerCollapsed = !this.IsPropertyContainerCollapsed;
        }

        /// <summary>
        /// The Exit
        /// </summary>
        private void Exit()
        {
            // The result of ExitApplication is ignored here, unlike in Close.
            if (this.Controller != null)
            {
                this.Controller.ExitApplication();
            }
        }

        /// <summary>
        /// The LoginUser
        /// </summary>
        /// <param name="param">Login View form view param<see cref="object"/></param>
        private void LoginUser(object param)
        {
            // The parameter is cast with as and handed to the chosen path. Offline mode goes to
            // the USB path or the cached-user path depending on IsOfflineUsbMode; otherwise the
            // server is asked.
            var view = param as LoginView;

            if (this.IsOfflineMode)
            {
                if (IsOfflineUsbMode)
                {
                    this.LoginUser_OfflineUsb(view);
                }
                else
                {
                    this.LoginUser_Offline(view);
                }
            }
            else
            {
                this.LoginUser_Online(view);
            }
        }

        /// <summary>
        /// The LoginUser_OfflineUsb
        /// </summary>
        /// <param name="view">The view<see cref="LoginView"/></param>
        private void LoginUser_OfflineUsb(LoginView view)
        {
            this.Log.Info("Login User in Offline Usb Mode");

            // In offline mode CheckUserName only makes sure a cached user is selected.
            if (!this.CheckUserName())
            {
                return;
            }

            // Settings are saved before the password is checked, so they persist even if the login
            // then fails.
            this.SaveSettings(view);

            // A blank stored password means the package has no password yet. The user sets one by
            // typing it a second time in a modal dialog, and it must match the login form's entry.
            if (string.IsNullOrWhiteSpace(this.SelectedUser.User.Password))
            {
                using (var passwordView = new PasswordEnterAndChangeView() { Owner = this.Owner })
                {
                    passwordView.ViewModel.Description = "Please reenter password to set it!";
                    passwordView.ViewModel.IsPasswordChanging = false;

                    var result = passwordView.ShowDialog();

                    // Cancelling asks for confirmation. Yes aborts the login, while No restarts
                    // the whole USB login from the top, which repeats CheckUserName and
                    // SaveSettings and opens a fresh dialog.
                    if (result != true)
                    {
                        var message = new StringBuilder();
                        message.AppendLine("You have canceled password setting procedure!");
                        message.AppendLine("This causes the operation to be aborted");
                        message.Append("Do you really want to cancel password setting?");
                        result = StatusDialog.ShowStatusDialog(message.ToString(), "Password setting canceled", StatusBoxButtons.YesNo, StatusBoxIcons.Question);
                        if (result == true)
                        {
                            this.Log.Debug($"Operation Canceled on user request");
                            return;
                        }

                        this.LoginUser_OfflineUsb(view);
                    }
                    else
                    {
                        // A mismatch between the dialog entry and the login password box shows an
                        // error and leaves the stored password blank.
                        if (passwordView.ViewModel.Password != view.password.Password)
                        {
                            var message = new StringBuilder();
                            message.AppendLine("Password you have provided does not match the password");
                            message.Append("Please try again");
                            StatusDialog.ShowStatusDialog(message.ToString(), "Invalid Password", StatusBoxButtons.OK, StatusBoxIcons.Exclamation);
                            return;
                        }

                        this.Log.Debug($"Password setting complete");
                        this.Log.Debug($"Logging In User: {this.SelectedUser.User.Firstname} {this.SelectedUser.User.Surname}");

                        this.Customer = ComposeCustomerDto(this.SelectedUser);

                        // The entered password becomes the user's stored password and is written
                        // back with SaveUserData before LoggedIn is raised. Later logins with this
                        // user then take the comparison branch below.
                        this.SelectedUser.User.Password = view.password.Password;
                        OfflineUserDataHelper.SaveUserData(this.SelectedUser);

                        this.OnLoggedIn();
                    }
                }
            }
            else
            {
                // With a stored password, login succeeds only when the entry matches it exactly
                // and is not blank.
                if (this.SelectedUser.User.Password == view.password.Password && !string.IsNullOrWhiteSpace(this.SelectedUser.User.Password))
                {
                    this.Log.Debug($"Logging In User: {this.SelectedUser.User.Firstname} {this.SelectedUser.User.Surname}");

                    this.Customer = ComposeCustomerDto(this.SelectedUser);
                    this.OnLoggedIn();
                }
                else
                {
                    StatusDialog.ShowStatusDialog("Login failed.\r\nPlease check your Username and Password and try again", "Login failed", StatusBoxButtons.OK, StatusBoxIcons.Stop);
                }
            }
        }

        /// <summary>
        /// The LoginUser_Offline
        /// </summary>
        /// <param name="view">The view<see cref="LoginView"/></param>
        private void LoginUser_Offline(LoginView view)
        {
            this.Log.Info("Login User in Offline Mode");

            if (!this.CheckUserName())
            {
                return;
            }

            this.SaveSettings(view);

            // The selected user's stored password is compared to the password box text with
            // ordinal string equality, so letter case matters.
            if (this.SelectedUser.User.Password == view.password.Password)
            {
                this.Log.Debug($"Logging In User: {this.SelectedUser.User.Firstname} {this.SelectedUser.User.Surname}");

                this.Customer = ComposeCustomerDto(this.SelectedUser);
                this.OnLoggedIn();
            }
            else
            {
                StatusDialog.ShowStatusDialog("Login failed.\r\nPlease check your Username and Password and try again", "Login failed", StatusBoxButtons.OK, StatusBoxIcons.Stop);
            }
        }

        /// <summary>
        /// The ComposeCustomerDto
        /// </summary>
        /// <param name="userData">The userData<see cref="OfflineData"/></param>
        /// <returns>The <see cref="DTOCustomer"/></returns>
        private static DTOCustomer ComposeCustomerDto(OfflineData userData)
        {
            // Maps the cached user onto the same customer DTO type that online authentication
            // returns.
            var customerDto = new DTOCustomer();
            customerDto.FirstName = userData.User.Firstname;
            customerDto.Principal = userData.User.Username;
            customerDto.Surname = userData.User.Surname;
            // A missing UserOid becomes 0. For example, a null UserOid gives Oid 0, and UserOid 42
            // gives 42.
            customerDto.Oid = userData.User.UserOid.HasValue ? userData.User.UserOid.Value : 0;
            customerDto.IsTestAccount = userData.User.IsTestAccount;

            ////Company
            if (userData.User.CompanyOid.HasValue)
            {
                // A customer group is attached only when CompanyOid has a value; otherwise
                // CustomerGroup stays unset.
                customerDto.CustomerGroup = new DTOCustomerGroup()
                {
                    Company = userData.User.Company,
                    CompanyOid = userData.User.CompanyOid
                };
            }

            return customerDto;
        }

        /// <summary>
        /// The LoginUser_Online
        /// </summary>
        /// <param name="view">The view<see cref="LoginView"/></param>
        private void LoginUser_Online(LoginView view)
        {
            this.Log.Info("Login User in Online Mode");
            // Online, CheckUserName rejects a Username equal to string.Empty.
            if (!this.CheckUserName())
            {
                return;
            }

            // SaveSettings also installs the process-wide web proxy through SetUpWebProxy when
            // UseProxy is on, so it runs before any request below.
            this.SaveSettings(view);

            // The shared PlatformConfig credentials receive the typed name and password before the
            // thread starts.
            PlatformConfig.Credentials.Username = this.Username;
            PlatformConfig.Credentials.Password = view.password.Password;
            // Customer is cleared so the final callback can tell whether this attempt produced a
            // customer.
            this.Customer = null;

            // The server round trips run on a background thread, which does not keep the process
            // alive on exit. All dialog and event work is passed to CallBack.
            Thread loginThread = new Thread(() =>
            {
                var errorMessage = string.Empty;
                try
                {
                    TimeSyncMessage time;
                    try
                    {
                        // A NullReferenceException from the time request is treated the same as
                        // getting no answer.
                        time = WebServiceHelper.GetServerTime();
                    }
                    catch (NullReferenceException)
                    {
                        time = null;
                    }

                    // No time answer means the server could not be reached. A dialog explains this
                    // and the lambda returns, so neither authentication nor the final callback
                    // below runs.
                    if (time is null)
                    {
                        CallBack(() =>
                        {
                            this.HideStatusBox();
                            var message = new StringBuilder();
                            message.AppendLine("Could not reach Jalvino Server, check internet connection.");
                            message.AppendLine("If you are using Proxy or Content Filter System, allow Jalvino Client to pass it.");
                            message.AppendLine();
                            message.AppendLine("For further information please Contact your IT Department");
                            StatusDialog.ShowStatusDialog(message.ToString(), "Server Communication not Possible", StatusBoxButtons.OK, StatusBoxIcons.Stop);
                        });
                        return;
                    }

                    // An error reported inside the time answer is only logged, and authentication
                    // still goes ahead.
                    if (time.IsError)
                    {
                        this.Log.Error($"Server: {time.Exception}: {time.ErrorMessage}");
                    }
                    else if (!(time is null))
                    {
                        // When the answer carries a server time and the local clock is out of
                        // sync, the answer's own message and title are shown and login stops.
                        if (time.ServerTime != null && !time.IsTimeInSync())
                        {
                            CallBack(() =>
                            {
                                this.HideStatusBox();
                                StatusDialog.ShowStatusDialog(time.GetMessage(), time.GetTitle(), StatusBoxButtons.OK, StatusBoxIcons.Stop);
                            });
                            return;
                        }
                    }

                    // Only the username is passed here; the password was placed in
                    // PlatformConfig.Credentials before the thread started.
                    this.Customer = WebServiceHelper.Authenticate(this.Username);
                }
                catch (MessageSecurityException mse)
                {
                    // For message security failures the inner exception's message is shown when
                    // there is one, and the outer message otherwise.
                    errorMessage = string.Format("Login failed (MSE) because of:\r\n{0}", (mse.InnerException ?? mse).Message);
                }
                catch (SecurityNegotiationException sne)
                {
                    errorMessage = "Login failed (SNE). \r\nPlease check your Username and Password and try again.";
                }
                catch (TimeoutException eto)
                {
                    errorMessage = "Login failed (TOE). \r\nA timeout occured during the connection attempt.";
                }
                catch (Exception ex)
                {
                    // Any other exception is rethrown inside CallBack instead of on this thread.
                    // errorMessage stays empty, so the final callback hides the status box and
                    // shows no dialog.
                    CallBack(() => { throw ex; });
                }

                // Reached after a completed authentication or a handled exception. With a Customer
                // it raises LoggedIn; otherwise it shows the collected error message, if there is
                // one.
                CallBack(() =>
                {
                    this.HideStatusBox();

                    if (this.Customer != null)
                    {
                        this.Log.Debug($"Logged In Customer: {this.Customer.FirstName} {this.Customer.Surname}");
                        this.Log.Debug($"Remote IP: {(this.Customer.RemoteIp ?? "unknown")}, RemoteCountry: {(this.Customer.RemoteCountry ?? "unkonwn")}");
                        this.OnLoggedIn();
                    }
                    else if (errorMessage != string.Empty)
                    {
                        StatusDialog.ShowStatusDialog(errorMessage, "Login failed", StatusBoxButtons.OK, StatusBoxIcons.Stop);
                    }
                });
            }) { IsBackground = true, Name = "LoginThread" };
            loginThread.Start();

            // The status box is shown only after the thread has started, and the callbacks above
            // hide it when the attempt ends.
            this.ShowStatusBox("Your login request\r\nis being processed", "Logging in...");
        }

        /// <summary>
        /// The ToggleOfflineMode
        /// </summary>
        private void ToggleOfflineMode()
        {
            // Flipping the property persists the new choice through the IsOfflineMode setter.
            this.IsOfflineMode = !this.IsOfflineMode;

            /// Load Users, on Offline Mode Activation
            if (this.IsOfflineMode)
            {
                this.LoadOfflineUsers();

                // Count is zero when LoadOfflineUsers found nothing usable, and in that case it
                // has already switched back to online. The dialog then offers to open the import
                // dialog, owned by this window.
                if (this.OfflineUsers.Count == 0)
                {
                    var message = new StringBuilder();
                    message.AppendLine("There currently no Offline User Data cached");
                    message.AppendLine("Please Import at least one Offline User Data package");
                    message.AppendLine("in order to use Offline Mode");
                    message.AppendLine();
                    message.AppendLine("Do you want to import User Data now?");
                    var result = StatusDialog.ShowStatusDialog(message.ToString(), "No User Data Present", StatusBoxButtons.YesNo, StatusBoxIcons.Question);
                    if (result == true)
                    {
                        this.Log.Debug($"Showing Offline Data Management Dialog");
                        this.Controller.DisplayOfflineUserManagementDialog(this.Owner);
                    }
                }
            }
        }

        /// <summary>
        /// The DisplayOfflineUserManagementWindow
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void DisplayOfflineUserManagementWindow(object param)
        {
            if (this.Controller != null)
            {
                // Users are reloaded once the management call returns, so any imports or removals
                // made there appear in the list.
                this.Controller.DisplayOfflineUserManagementDialog(param);
                this.LoadOfflineUsers();
            }
        }

        /// <summary>
        /// The CheckUserName
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        private bool CheckUserName()
        {
            // In offline mode the typed username is ignored, and only a selected cached user is
            // required.
            if (this.IsOfflineMode)
            {
                if (this.SelectedUser is null)
                {
                    StatusDialog.ShowStatusDialog("Please select user for Offline Login", "Error on user login", StatusBoxButtons.OK, StatusBoxIcons.Exclamation);
                    return false;
                }

                return true;
            }

            if (this.Username == string.Empty)
            {
                StatusDialog.ShowStatusDialog("Username can not be empty", "Error on user login", StatusBoxButtons.OK, StatusBoxIcons.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The SaveSettings
        /// </summary>
        /// <param name="view">The view<see cref="LoginView"/></param>
        private void SaveSettings(LoginView view)
        {
            /// Preserve Offline mode for UI
            this.registry.IsOfflineMode = this.IsOfflineMode;

            // Proxy values are written to the registry before SetUpWebProxy runs, because it reads
            // address, port, user, domain and password from the registry rather than from these
            // properties.
            this.registry.UseProxy = this.UseProxy;
            this.registry.ProxyAdress = this.ProxyAdress;
            this.registry.ProxyPort = this.ProxyPort;
            this.registry.ProxyUser = this.ProxyUser;
            this.registry.ProxyDomain = this.ProxyDomain;

            // The VM password is taken from the view's password box, since edits to it live only
            // there.
            this.VmPassword = view.vmPassword.Password;
            this.registry.VncVmAddress = this.VmAddress;
            this.registry.VncVmPort = this.VmPort;
            this.registry.VncVmPassword = this.VmPassword;
            this.registry.VncUseLocal = this.UseLocalConnection;

            // The proxy password is stored encrypted only while UseProxy is on, and turning the
            // proxy off clears it. The process-wide proxy is changed only when the proxy is on.
            if (this.UseProxy)
            {
                this.registry.ProxyPassword = view.proxyPassword.Password.Encrypt();
                this.SetUpWebProxy();
            }
            else
            {
                this.registry.ProxyPassword = string.Empty;
            }

            ///// If Offline mode use selectedUser and apply it username
            if (this.IsOfflineMode)
            {
                // Offline, the selected user's name is saved so LoadOfflineUsers can preselect the
                // same user next time.
                this.registry.Username = this.SelectedUser.User.Username;
            }
            else
            {
                this.registry.Username = this.Username;
            }

            // The login password is kept, encrypted, only when SaveCredentials is on. Otherwise an
            // empty string overwrites any earlier stored value.
            if (this.SaveCredentials)
            {
                this.registry.Password = view.password.Password.Encrypt();
            }
            else
            {
                this.registry.Password = string.Empty;
            }
        }

        /// <summary>
        /// The SetUpWebProxy
        /// </summary>
        private void SetUpWebProxy()
        {
            var message = string.Empty;
            // Only an empty address is checked. It shows an error dialog and leaves
            // WebRequest.DefaultWebProxy unchanged.
            if (this.ProxyAdress == string.Empty)
            {
                message = message + "Proxy Adress can not be Empty" + Environment.NewLine;
            }

            if (message.Length > 0)
            {
                message = string.Format("There are errors in Proxy Configuration:{0}{0}{1}", Environment.NewLine, message);
                StatusDialog.ShowStatusDialog(message, "Errors in Proxy Configuration", StatusBoxButtons.OK, StatusBoxIcons.Exclamation);
                return;
            }
            WebProxy proxy = null;
            // A port string is parsed with Convert.ToInt32; for example, "8080" gives 8080, and a
            // non-numeric port throws FormatException. With no port, only the address is passed to
            // WebProxy.
            if (this.ProxyPort.Length > 0)
            {
                proxy = new WebProxy(this.registry.ProxyAdress, Convert.ToInt32(this.registry.ProxyPort));
            }
            else
            {
                proxy = new WebProxy(this.registry.ProxyAdress);
            }

            // Credentials are attached only when a proxy user is set. The password is the registry
            // value written by SaveSettings, decrypted again.
            if (this.registry.ProxyUser.Length > 0)
            {
                proxy.Credentials = new NetworkCredential(this.registry.ProxyUser, this.registry.ProxyPassword.Decrypt(), this.registry.ProxyDomain);
            }

            // Local addresses are sent through the proxy as well. The proxy then becomes the
            // default for later WebRequest instances that set no proxy of their own.
            proxy.BypassProxyOnLocal = false;
            WebRequest.DefaultWebProxy = proxy;
        }

        /// <summary>
        /// Defines the useLocalConnection
        /// </summary>
        private bool useLocalConnection;

        /// <summary>
        /// Gets or sets a value indicating whether UseLocalConnection
        /// </summary>
        public bool UseLocalConnection
        {
            get
            {
                return this.useLocalConnection;
            }

            set
            {
                // Like UseProxy, this flag feeds IsAdvancedConfigActive, so both change notices
                // are raised.
                this.useLocalConnection = value;
                this.OnPropertyChanged(() => this.UseLocalConnection);
                this.OnPropertyChanged(() => this.IsAdvancedConfigActive);
            }
        }

        /// <summary>
        /// Defines the vmAddress
        /// </summary>
        private string vmAddress;

        /// <summary>
        /// Gets or sets the VmAddress
        /// </summary>
        public string VmAddress
        {
            get
            {
                return this.vmAddress;
            }

            set
            {
                // Restored from the registry in Init and written back to it in SaveSettings.
                this.vmAddress = value;
                this.OnPropertyChanged(() => this.VmAddress);
            }
        }

        /// <summary>
        /// Defines the vmPort
        /// </summary>
        private int vmPort;

        /// <summary>
        /// Gets or sets the VmPort
        /// </summary>
        public int VmPort
        {
            get
            {
                return this.vmPort;
            }

            set
            {
                // VmPort is an int, so it moves between the registry and this property without the
                // string parsing used for ProxyPort.
                this.vmPort = value;
                this.OnPropertyChanged(() => this.VmPort);
            }
        }

        /// <summary>
        /// Defines the vmPassword
        /// </summary>
        private string vmPassword;

        /// <summary>
        /// Gets or sets the VmPassword
        /// </summary>
        public string VmPassword
        {
            get
            {
                return this.vmPassword;
            }

            set
            {
                // Init fills the view's VM password box from this value, and SaveSettings
                // overwrites it from that box.
                this.vmPassword = value;
                this.OnPropertyChanged(() => this.VmPassword);
            }
        }

        /// <summary>
        /// Defines the vmCursorLocal
        /// </summary>
        private bool vmCursorLocal;

        /// <summary>
        /// Gets or sets the VmCursorLocal
        /// </summary>
        public bool VmCursorLocal
        {
            get
            {
                return this.vmCursorLocal;
            }

            set
            {
                // Only raises a change notice; neither Init nor SaveSettings reads or writes this
                // value.
                this.vmCursorLocal = value;
                this.OnPropertyChanged(() => this.VmCursorLocal);
            }
        }
    }
}
