using CommonWPFLib.Components.CommonControls;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The login window: online, offline and USB login with the preferences (proxy, local virtual machine).
    /// </summary>
    public partial class LoginView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView"/> class.
        /// </summary>
        public LoginView()
        {
            this.InitializeComponent();
            WindowCloseButton.RunCloseCommand(this);
        }
    }
}
