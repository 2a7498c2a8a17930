namespace Sfb.App.Client.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        
        #region Singleton & Constructor
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        #endregion

        /// <summary>
        /// Patch-Setting: Ist f체r jedes setup-tool-update erforderlich, da sich die benutzergesteuerten 
        /// Einstellungen (user-settings) mit jedem neuen Update upgraden.
        /// 
        /// Codebeispiel zur Realisierung in der Anwendungsklasse:
        /// if (global::Sfb.App.Client.Properties.Settings.Default.UpgradeRequired)
        /// {
        ///     global::Sfb.App.Client.Properties.Settings.Default.Upgrade();
        ///     global::Sfb.App.Client.Properties.Settings.Default.UpgradeRequired = false;
        ///     global::Sfb.App.Client.Properties.Settings.Default.Save();
        /// }
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }

        /// <summary>
        /// Enables or disables Free Play
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FreePlayEnabled {
            get {
                return ((bool)(this["FreePlayEnabled"]));
            }
        }
    }
}
