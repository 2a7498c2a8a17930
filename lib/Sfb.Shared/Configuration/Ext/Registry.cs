using CommonLib.Enums;
using Microsoft.Win32;

namespace Sfb.Configuration.Ext
{
    /// <summary>
    /// The user's settings, kept under HKCU\Software\Jalvino\&lt;application type&gt;\&lt;target&gt;.
    /// Every setter writes at once.
    /// </summary>
    public class Registry
    {
        private readonly string keyPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="Registry"/> class.
        /// </summary>
        /// <param name="type">The application whose settings are kept.</param>
        /// <param name="target">The build target.</param>
        public Registry(ApplicationType type, string target)
        {
            this.keyPath = $@"Software\Jalvino\{type}\{target}";
        }

        /// <summary>
        /// Gets or sets a value indicating whether a proxy is used.
        /// </summary>
        public bool UseProxy { get => this.GetBool(nameof(UseProxy)); set => this.Set(nameof(UseProxy), value); }

        /// <summary>
        /// Gets or sets the proxy address.
        /// </summary>
        public string ProxyAdress { get => this.GetString(nameof(ProxyAdress)); set => this.Set(nameof(ProxyAdress), value); }

        /// <summary>
        /// Gets or sets the proxy port.
        /// </summary>
        public string ProxyPort { get => this.GetString(nameof(ProxyPort)); set => this.Set(nameof(ProxyPort), value); }

        /// <summary>
        /// Gets or sets the proxy user.
        /// </summary>
        public string ProxyUser { get => this.GetString(nameof(ProxyUser)); set => this.Set(nameof(ProxyUser), value); }

        /// <summary>
        /// Gets or sets the proxy domain.
        /// </summary>
        public string ProxyDomain { get => this.GetString(nameof(ProxyDomain)); set => this.Set(nameof(ProxyDomain), value); }

        /// <summary>
        /// Gets or sets the encrypted proxy password.
        /// </summary>
        public string ProxyPassword { get => this.GetString(nameof(ProxyPassword)); set => this.Set(nameof(ProxyPassword), value); }

        /// <summary>
        /// Gets a value indicating whether the ETC logo and the per-course VNC settings are used.
        /// </summary>
        public bool UseEtcLogo => this.GetBool(nameof(UseEtcLogo));

        /// <summary>
        /// Gets the per-course VNC settings: "courseOid:enabled:address:port:password:cursorLocal", separated by ";".
        /// </summary>
        public string EtcVncSettings => this.GetString(nameof(EtcVncSettings));

        /// <summary>
        /// Gets or sets the last user name.
        /// </summary>
        public string Username { get => this.GetString(nameof(Username)); set => this.Set(nameof(Username), value); }

        /// <summary>
        /// Gets or sets a value indicating whether the password is remembered.
        /// </summary>
        public bool SavePassword { get => this.GetBool(nameof(SavePassword)); set => this.Set(nameof(SavePassword), value); }

        /// <summary>
        /// Gets or sets the encrypted password.
        /// </summary>
        public string Password { get => this.GetString(nameof(Password)); set => this.Set(nameof(Password), value); }

        /// <summary>
        /// Gets or sets a value indicating whether offline mode can be chosen.
        /// </summary>
        public bool IsOfflineModeEnabled { get => this.GetBool(nameof(IsOfflineModeEnabled)); set => this.Set(nameof(IsOfflineModeEnabled), value); }

        /// <summary>
        /// Gets or sets a value indicating whether the client starts in offline mode.
        /// </summary>
        public bool IsOfflineMode { get => this.GetBool(nameof(IsOfflineMode)); set => this.Set(nameof(IsOfflineMode), value); }

        /// <summary>
        /// Gets or sets the address of the local virtual machine.
        /// </summary>
        public string VncVmAddress { get => this.GetString(nameof(VncVmAddress)); set => this.Set(nameof(VncVmAddress), value); }

        /// <summary>
        /// Gets or sets the VNC port of the local virtual machine.
        /// </summary>
        public int VncVmPort { get => (int)this.Get(nameof(VncVmPort), 5900); set => this.Set(nameof(VncVmPort), value); }

        /// <summary>
        /// Gets or sets the VNC password of the local virtual machine.
        /// </summary>
        public string VncVmPassword { get => this.GetString(nameof(VncVmPassword)); set => this.Set(nameof(VncVmPassword), value); }

        /// <summary>
        /// Gets or sets a value indicating whether the local virtual machine is used.
        /// </summary>
        public bool VncUseLocal { get => this.GetBool(nameof(VncUseLocal)); set => this.Set(nameof(VncUseLocal), value); }

        /// <summary>
        /// Gets or sets a value indicating whether VLC plays the media.
        /// </summary>
        public bool VlcLibEnabled { get => this.GetBool(nameof(VlcLibEnabled)); set => this.Set(nameof(VlcLibEnabled), value); }

        /// <summary>
        /// Gets or sets the VLC folder.
        /// </summary>
        public string VlcLibInstallDir { get => this.GetString(nameof(VlcLibInstallDir)); set => this.Set(nameof(VlcLibInstallDir), value); }

        /// <summary>
        /// Gets or sets a value indicating whether VLC streams the media over https.
        /// </summary>
        public bool VlcLibHttpsEnabled { get => this.GetBool(nameof(VlcLibHttpsEnabled)); set => this.Set(nameof(VlcLibHttpsEnabled), value); }

        /// <summary>
        /// Gets or sets a value indicating whether the main window is shown full screen.
        /// </summary>
        public bool MainWindowFullScreen { get => this.GetBool(nameof(MainWindowFullScreen)); set => this.Set(nameof(MainWindowFullScreen), value); }

        private object Get(string name, object defaultValue)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.keyPath))
            {
                return key?.GetValue(name, defaultValue) ?? defaultValue;
            }
        }

        private string GetString(string name) => (string)this.Get(name, string.Empty);

        private bool GetBool(string name) => (int)this.Get(name, 0) != 0;

        private void Set(string name, string value) => this.Write(name, value ?? string.Empty, RegistryValueKind.String);

        private void Set(string name, int value) => this.Write(name, value, RegistryValueKind.DWord);

        private void Set(string name, bool value) => this.Write(name, value ? 1 : 0, RegistryValueKind.DWord);

        private void Write(string name, object value, RegistryValueKind kind)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.keyPath))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
