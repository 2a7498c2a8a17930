/*
 * Prepares the native media and remote-view layer at startup and picks the media-player backend.
 * InitializeVncLayer creates the main window, copies the native libraries that match the process
 * bitness next to the executable, builds the main view model and hooks its connection events. If
 * that fails, it consults the VC++ runtime check and reports the outcome through a three-state
 * result. InitMediaPlayer probes the standard and registry-configured VLC folders into shared
 * flags and directory fields. CheckRestartNeed, SetChanges and SetCustomInstallationPath read
 * those flags to choose between the VLC and WMP helpers, or to relaunch through a 32-bit loader
 * executable. InstallVlc downloads a VLC installer to the temp folder and starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.Windows;
using Sfb.App.Client.ViewModels;
using Sfb.App.ViewModel;
using Sfb.Configuration.Ext;
using Sfb.Shared.VesselTraining;
using Sfb.Shared.VesselTraining.HostApi;

namespace InstructorApp
{
    /// <summary>
    /// The InstructorApp Controller providing everything for the used client application with this interface
    /// Implements the <see cref="CommonWPFLib.ModelView.Controller.IController" />
    /// </summary>
    /// <seealso cref="CommonWPFLib.ModelView.Controller.IController" />
    public partial class Instructor
    {
        /// <summary>
        /// Created together with the instance whatever the build type, but only handed on to
        /// VtkMainViewModel when PlatformConfig.VtkBuild is set.
        /// </summary>
        private readonly IVtkApiClient _vtkApiClient = new VtkApiClient(new VtkHttpClient(PlatformConfig.VtkApiUrl,
            5));

        /// <summary>
        /// Creates the main window and the main view model, copies the native libraries
        /// </summary>
        /// <returns><c>true</c> if everything is available, <c>false</c> if a runtime download was started, <c>null</c> if the runtime is missing or the main view model could not be created.</returns>
        private bool? InitializeVncLayer()
        {
            // Created before the try block so the window exists even when view-model construction
            // fails; StartUp later reaches mainWindow.SidebarControl on every path that continues
            // initialisation.
            this.mainWindow = new MainWindow();
            try
            {
                string target = null;
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this selects the
                // Lib\x32 or Lib\x64 source folder.
                if (IntPtr.Size == 4)
                {
                    target = LIB_X32_ARCHITECTURE;
                }
                else
                {
                    target = LIB_X64_ARCHITECTURE;
                }

                // Each library is copied on its own: a missing file or a locked destination only
                // logs a warning and does not stop the other copies or the view-model creation.
                foreach (var lib in new[] { "WebCamLib", "LibVLC.NET", "LibVLC.NET.Presentation", "clr-viewer-core" })
                {
                    try
                    {
                        CopyLib(target, lib);
                    }
                    catch (Exception copyException)
                    {
                        this.Log.Warn($"Could Not Perform CopyLib Actions: {copyException}");
                    }
                }

                // The build flag decides the view-model type; only the VTK variant receives the
                // API client.
                if (PlatformConfig.VtkBuild)
                {
                    this.mainViewModel = new VtkMainViewModel(this, this.mainWindow.frameBufferPresenter, _vtkApiClient);
                }
                else
                {
                    this.mainViewModel = new OnlineMainViewModel(this, this.mainWindow.FrameBufferPresenter);
                }

                this.mainWindow.DataContext = this.mainViewModel;
                // These handlers drive the automatic reconnect logic: Connected resets the retry
                // counter to 5, and Disconnected either counts down and reconnects or asks the
                // user.
                this.mainViewModel.Disconnected += mainViewModel_Disconnected;
                this.mainViewModel.Connected += mainViewModel_Connected;
            }
            catch (Exception ex)
            {
                // Every exception from the try block lands here. Unless FreePlay is enabled in the
                // settings, the method returns null with no runtime check.
                this.Log.Error("Could not initialize MainViewModel", null, ex);
                if (Sfb.App.Client.Properties.Settings.Default.FreePlayEnabled)
                {
                    // The check yields a bool?: null means the state could not be determined,
                    // false means the download was skipped, and any other value means a download
                    // was started.
                    var runtimeCheck = Sfb.App.Client.Helper.VcRuntimeHelper.CheckVisualCPlusPlusRuntime();
                    if (!runtimeCheck.HasValue)
                    {
                        this.Log.Warn("Check VC++ Runtime failed, WebCam and VNC Player are not available");
                        var message = new StringBuilder();
                        message.AppendLine("Visual C++ Runtime is not available")
                            .AppendLine("It was not possible to check Installation Status")
                            .AppendLine()
                            .AppendLine("You can download and install VC++ Runtime at your own")
                            .AppendLine("Until this was done Virtual Machine and WebCam Auth will be NOT USABLE!");
                        StatusDialog.ShowStatusDialog(message.ToString(), "Missing Requirements", StatusBoxButtons.Ok, StatusBoxIcons.Error);
                        // Null makes StartUp set LoginViewModel.IsVcRuntimePresent to false but
                        // continue initialisation without a main view model.
                        return null;
                    }

                    if (runtimeCheck == false)
                    {
                        this.Log.Warn("VC++ Runtime not Present, user skipped download, WebCam and VNC Player are not available");
                        var message = new StringBuilder();
                        message.AppendLine("Visual C++ Runtime is not available")
                            .AppendLine("And download was skipped.")
                            .AppendLine()
                            .AppendLine("You can download and install VC++ Runtime at your own")
                            .AppendLine("Until this was done Virtual Machine and WebCam Auth will be NOT USABLE!");
                        StatusDialog.ShowStatusDialog(message.ToString(), "Missing Requirements", StatusBoxButtons.Ok, StatusBoxIcons.Error);
                        return null;
                    }

                    this.Log.Info("VC++ Runtime not Present, user started download, wait until it is comeplete and exit Application");
                    // False makes StartUp return at once and skip the rest of initialisation,
                    // leaving only the running download.
                    return false;
                }

                return null;
            }

            // Reached only when the try block completed without an exception; no runtime check
            // runs on this path despite the log text.
            this.Log.Info("VC++ Runtine is present everything is OK");
            return true;
        }

        /// <summary>
        /// Loads a library of the given architecture.
        /// </summary>
        /// <param name="target">The architecture folder.</param>
        /// <param name="file">The library name.</param>
        private void LoadLib(string target, string file)
        {
            var libDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LIB_FOLDER_LOCATION, target);
            var library = Directory.GetFiles(libDirectory)
                .Select(f => new FileInfo(f))
                .Where(f => f.Name.StartsWith(file + ".dll"))
                .First();
            Assembly.LoadFrom(library.FullName);
        }

        /// <summary>
        /// Copies a library of the given architecture into the application folder.
        /// </summary>
        /// <param name="target">The architecture folder.</param>
        /// <param name="file">The library name.</param>
        private static void CopyLib(string target, string file)
        {
            var libDirectory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LIB_FOLDER_LOCATION, target));
            // The StartsWith filter can also match names such as "WebCamLib.dll.config". First
            // then takes whichever match GetFiles lists first, and that order is not guaranteed by
            // the file system API.
            var source = Directory.GetFiles(libDirectory.FullName)
                .Select(f => new FileInfo(f))
                .Where(f => f.Name.StartsWith(file + ".dll"))
                .First();
            var destination = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, source.Name);
            // An existing copy is deleted first because File.Copy without the overwrite flag
            // throws when the destination exists. The copy keeps the source file name.
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }

            File.Copy(source.FullName, destination);
        }

        private void InitMediaPlayer()
        {
            // Must run first: it sets vlcAvailable, vlcX32Available and vlcSslAvailable, and may
            // replace x32VlcDir or x64VlcDir with the registry path.
            this.CheckVLCInstallation();

            // Defaults are no SSL for media and WMP selected; only the VLC branch below overrides
            // them.
            CommonWPFLib.ModelView.ViewModels.BaseContentViewModel.UseSslMediaConnection = false;
            OrderListViewModel.WMPSelected = true;

            if (this.vlcAvailable)
            {
                OrderListViewModel.VlcSettingsHintVisibility = Visibility.Hidden;

                if (Registry.VlcLibEnabled)
                {
                    // CheckRestartNeed(false) returns false after it has launched the loader
                    // executable and requested shutdown. The WMP helper is then created for the
                    // remaining lifetime of this process.
                    if (this.CheckRestartNeed(false))
                    {
                        OrderListViewModel.LibVlcInstallDir = Registry.VlcLibInstallDir;
                        OrderListViewModel.VLCSelected = true;
                        // Chooses the folder by process bitness. The helper instance is not
                        // stored, so only its constructor's effects are used here, the same call
                        // CheckDll uses as a load test.
                        new CommonWPFLib.Helper.MediaHelperVlc(Environment.Is64BitProcess ? x64VlcDir : x32VlcDir);
                        // The SSL option is offered only when a 32-bit VLC was detected. The
                        // registry HTTPS setting then decides whether media connections use SSL.
                        if (this.vlcSslAvailable)
                        {
                            OrderListViewModel.UseLibVlcSsl = Registry.VlcLibHttpsEnabled;
                            OrderListViewModel.LibVlcSslEnabled = true;
                            CommonWPFLib.ModelView.ViewModels.BaseContentViewModel.UseSslMediaConnection = OrderListViewModel.UseLibVlcSsl;
                        }
                        else
                        {
                            OrderListViewModel.LibVlcSslEnabled = false;
                        }
                    }
                    else
                    {
                        new CommonWPFLib.Helper.MediaHelperWmp();
                    }
                }
                else
                {
                    new CommonWPFLib.Helper.MediaHelperWmp();
                }
            }
            else
            {
                // Without any usable VLC, the settings panel is hidden. The 64-bit installer
                // option is shown only to a 64-bit process, and WMP is used.
                OrderListViewModel.VlcSettingsPanelVisibility = Visibility.Hidden;
                if (Environment.Is64BitProcess)
                {
                    OrderListViewModel.Vlc64BitInstaller = Visibility.Visible;
                }
                else
                {
                    OrderListViewModel.Vlc64BitInstaller = Visibility.Hidden;
                }

                new CommonWPFLib.Helper.MediaHelperWmp();
            }
        }

        /// <summary>
        /// The default folders are not readonly because CheckVlcCustomInstallation can replace them
        /// with a registry path. In a 32-bit process on 64-bit Windows, SpecialFolder.ProgramFiles
        /// also resolves to the x86 folder.
        /// </summary>
        private string x32VlcDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "VideoLAN", "VLC");
        private string x64VlcDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VideoLAN", "VLC");
        /// <summary>
        /// The download source and temp-file name for each bitness; InstallVlc picks a pair from
        /// its vlc64 argument.
        /// </summary>
        private const string x64VlcUri = "https://get.videolan.org/vlc/3.0.21/win64/vlc-3.0.21-win64.exe";
        private const string x32VlcUri = "https://get.videolan.org/vlc/3.0.21/win32/vlc-3.0.21-win32.exe";
        private const string x64VlcFile = "vlc-3.0.21-win64.exe";
        private const string x32VlcFile = "vlc-3.0.21-win32.exe";
        /// <summary>
        /// Carries its own leading backslash so it can be appended straight to a directory path;
        /// the directory therefore must not end with a separator.
        /// </summary>
        private const string vlcLibDll = @"\libvlc.dll";
        private const string LIB_FOLDER_LOCATION = "Lib";

        /// <summary>
        /// The detection flags are shared by the probing, restart and settings methods. The checks
        /// only ever set them to true, so a later probe can add a source but never removes one.
        /// </summary>
        private bool vlcAvailable = false;
        private bool vlcX64Available = false;
        private bool vlcX32Available = false;
        public bool vlcSslAvailable = false;

        /// <summary>
        /// Names of the architecture folders under Lib, and of the loader executable and its
        /// config, which CheckRestartNeed copies into the application folder.
        /// </summary>
        private const string LIB_X32_ARCHITECTURE = "x32";
        private const string LIB_X64_ARCHITECTURE = "x64";
        private const string SWITCH_ARCH_EXECUTABLE = "Sfb.Client.App.Noarch.exe";
        private const string SWITCH_ARCH_EXECUTABLE_CONFIG = "Sfb.Client.App.Noarch.exe.config";

        private void CheckVLCInstallation()
        {
            // Only checks whether libvlc.dll exists in each default folder; loadability is tested
            // separately through CheckDll.
            bool vlc32 = File.Exists(x32VlcDir + vlcLibDll);
            bool vlc64 = File.Exists(x64VlcDir + vlcLibDll);

            // Because && binds tighter than ||, this reads as (x86 DLL present, 64-bit process and
            // the x86 load test fails) or (32-bit process and the x86 load test succeeds). A hit
            // also enables SSL support.
            if (vlc32 && Environment.Is64BitProcess && !CheckDll(x32VlcDir) || !Environment.Is64BitProcess && CheckDll(x32VlcDir))
            {
                vlcX32Available = true;
                vlcSslAvailable = true;
                this.vlcAvailable = true;
            }
            // The x64 install counts only when the DLL exists and the helper can be constructed
            // from that folder.
            if (vlc64 && CheckDll(x64VlcDir))
            {
                vlcX64Available = true;
                this.vlcAvailable = true;
            }
            // A registry path that differs from both default folders is probed as a custom
            // installation; a blank path is rejected inside the probe.
            if(Registry.VlcLibInstallDir != x32VlcDir && Registry.VlcLibInstallDir != x64VlcDir)
            {
                CheckVlcCustomInstallation(Registry.VlcLibInstallDir);
            }
        }

        private void CheckVlcCustomInstallation(string path)
        {
            // Requires a non-blank path that contains libvlc.dll; otherwise no flag or directory
            // changes.
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path + vlcLibDll))
            {
                // In a 64-bit process, a loadable library is taken as the x64 install and its
                // folder replaces x64VlcDir.
                if (Environment.Is64BitProcess && CheckDll(path))
                {
                    this.vlcX64Available = true;
                    this.x64VlcDir = path;
                    this.vlcAvailable = true;
                }
                else if ((Environment.Is64BitProcess && !CheckDll(path)) || CheckDll(path))
                {
                    this.vlcX32Available = true;
                    this.vlcSslAvailable = true;
                    this.x32VlcDir = path;
                    this.vlcAvailable = true;
                }
            }
        }

        /// <summary>
        /// Uses construction of MediaHelperVlc as a load probe: any exception, of whatever type,
        /// yields false.
        /// </summary>
        private static bool CheckDll(string path)
        {
            try
            {
                new CommonWPFLib.Helper.MediaHelperVlc(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when this process can keep running with VLC, and false after starting the
        /// loader and shutting down. The switch happens only with a 32-bit VLC present in a 64-bit
        /// process, when HTTPS is enabled or no x64 VLC is usable. Example: only x86 VLC found, so
        /// vlcX32Available is true and vlcX64Available false, which forces the switch.
        /// </summary>
        private bool CheckRestartNeed(bool message)
        {
            this.Log.Trace("Check whether Arch switch is needed");

            if (vlcX32Available)
            {
                if ((Registry.VlcLibHttpsEnabled && Environment.Is64BitProcess) || (Environment.Is64BitProcess && !vlcX64Available))
                {
                    this.Log.Info($"Architecture Switch needed");

                    string source = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LIB_FOLDER_LOCATION, LIB_X32_ARCHITECTURE, SWITCH_ARCH_EXECUTABLE);
                    string destination = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SWITCH_ARCH_EXECUTABLE);

                    this.Log.Debug($"Copy loader application from: {source} to: {destination}");

                    // The loader is copied from Lib\x32 over any earlier copy, because the
                    // overwrite flag is true.
                    File.Copy(source, destination, true);

                    // The running executable's .exe.config is copied under the loader's config
                    // name, so the relaunched process reads the same settings.
                    string configSource = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Assembly.GetExecutingAssembly().GetName().Name + ".exe.config");
                    string configDestination = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SWITCH_ARCH_EXECUTABLE_CONFIG);
                    this.Log.Debug($"Copy client config from: {configSource} to: {configDestination}");
                    File.Copy(configSource, configDestination, true);
                    // Only the settings path (SetChanges) passes true; startup relaunches without
                    // a dialog.
                    if (message)
                        StatusDialog.ShowStatusDialog("For save changes and take there effects, Client need to restart.", "Restart needed!", StatusBoxButtons.Ok, StatusBoxIcons.Information);
                    // Restart starts the loader and shuts down this application; returning false
                    // tells callers not to set up VLC here.
                    Restart(SWITCH_ARCH_EXECUTABLE);
                    return false;
                }
            }

            this.Log.Trace("Arch switch not needed");
            return true;
        }

        /// <summary>
        /// Writes each setting to the registry only when it differs from the stored value, then
        /// applies the backend.
        /// </summary>
        public void SetChanges(bool useLibVlc, bool useLibVlcSsl, string libVlcInstallDir)
        {
            if (Registry.VlcLibHttpsEnabled != useLibVlcSsl)
            {
                Registry.VlcLibHttpsEnabled = useLibVlcSsl;
                // The shared SSL switch takes its value from OrderListViewModel.UseLibVlcSsl, not
                // from the useLibVlcSsl argument.
                CommonWPFLib.ModelView.ViewModels.BaseContentViewModel.UseSslMediaConnection = OrderListViewModel.UseLibVlcSsl;
            }

            if (Registry.VlcLibInstallDir != libVlcInstallDir)
            {
                Registry.VlcLibInstallDir = libVlcInstallDir;
                // A changed folder is probed at once so the flags reflect it before
                // CheckRestartNeed evaluates them.
                this.CheckVlcCustomInstallation(Registry.VlcLibInstallDir);
            }

            if (Registry.VlcLibEnabled != useLibVlc)
            {
                Registry.VlcLibEnabled = useLibVlc;
            }
            // With && short-circuiting, CheckRestartNeed runs only when VLC is requested. If it
            // starts a relaunch, the else branch still creates the WMP helper before shutdown.
            if (useLibVlc && this.CheckRestartNeed(true))
            {
                new CommonWPFLib.Helper.MediaHelperVlc(Environment.Is64BitProcess ? x64VlcDir : x32VlcDir);
            }
            else
            {
                new CommonWPFLib.Helper.MediaHelperWmp();
            }
        }

        /// <summary>
        /// Stores the path even if the probe then finds no usable library; the hint and SSL option
        /// change only when the probe succeeds.
        /// </summary>
        public void SetCustomInstallationPath(string path)
        {
            Registry.VlcLibInstallDir = path;
            this.CheckVlcCustomInstallation(path);
            if (vlcAvailable)
            {
                OrderListViewModel.VlcSettingsHintVisibility = Visibility.Hidden;
                if (vlcSslAvailable)
                {
                    OrderListViewModel.LibVlcSslEnabled = true;
                }
            }
        }

        /// <summary>
        /// Static, so it can be called without the instance; it reaches the instance only through
        /// Instance when the download completes.
        /// </summary>
        public static void InstallVlc(bool vlc64)
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("Press Yes to download {0} VLC from videolan website.", (vlc64 ? "64 bit" : "32 bit"));
            message.AppendLine();
            if (vlc64)
            {
                // Matches the detection logic, where SSL support is enabled only for a 32-bit VLC.
                message.AppendLine("If you want to use SSL for streams, please install 32 bit VLC!");
            }
            message.AppendLine("After download VLC, the installation is starting automatically.");
            message.AppendLine("Please finish this process and Restart this application!");

            // Only an explicit Yes (true) continues; No or a null dialog result returns without
            // downloading.
            if (StatusDialog.ShowStatusDialog(message.ToString(), "VLC Download", StatusBoxButtons.YesNo, StatusBoxIcons.Information) != true)
                return;

            string uri = x32VlcUri;
            string file = x32VlcFile;
            if (vlc64)
            {
                uri = x64VlcUri;
                file = x64VlcFile;
            }

            message.Clear();
            message.AppendLine("Please Wait while Downloading Installation Package");
            message.AppendLine("from videolan website");
            StatusDialog.ShowStatus(message.ToString(), "Downloading VLC Installer", StatusBoxIcons.Information);
            // The download runs asynchronously; progress events update the status dialog
            // percentage while the caller returns at once.
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += (s1, e1) =>
            {
                StatusDialog.SetStatusProgress(e1.ProgressPercentage);
            };
            // On completion the status is hidden and the client disposed. A download error is
            // rethrown into the catch and shown in a message box; otherwise the installer is
            // started from the temp folder and the application exits without a prompt.
            wc.DownloadFileCompleted += (s1, e1) =>
            {
                StatusDialog.HideStatus();
                wc.Dispose();
                try
                {
                    if (e1.Error != null)
                        throw e1.Error;
                    Process.Start(Path.Combine(Path.GetTempPath(), file));
                    Instance.ExitApplication(true);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.GetType() + Environment.NewLine + e.Message);
                }
            };
            wc.DownloadFileAsync(new Uri(uri), Path.Combine(Path.GetTempPath(), file));
        }

        private static void Restart(string archExecutable)
        {
            // Uses the shell to start the executable from the application folder, with that folder
            // as working directory; this instance then shuts down.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), archExecutable);
            startInfo.WorkingDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);
            Application.Current.Shutdown();
        }
    }
}
