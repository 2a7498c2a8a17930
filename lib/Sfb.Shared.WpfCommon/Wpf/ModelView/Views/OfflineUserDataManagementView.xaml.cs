using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.ModelView.Views;

namespace Sfb.Shared.Wpf.ModelView.Views
{
    /// <summary>
    /// The offline user data dialog: the imported user packages with their courses, and activation request, import,
    /// synchronization export and delete. Closing it hides it, so it can be shown again.
    /// </summary>
    public partial class OfflineUserDataManagementView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineUserDataManagementView"/> class.
        /// </summary>
        public OfflineUserDataManagementView()
        {
            this.InitializeComponent();
            WindowCloseButton.RunCloseCommand(this);
        }
    }
}
