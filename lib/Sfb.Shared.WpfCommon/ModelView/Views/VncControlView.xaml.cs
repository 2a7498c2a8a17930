using System.Windows.Controls;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The sidebar content while the learner works on the virtual machine: the commands of the main view model
    /// (Alt+Tab, reconnect, new virtual machine); a command the view model does not have is not shown.
    /// </summary>
    public partial class VncControlView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VncControlView"/> class.
        /// </summary>
        public VncControlView()
        {
            this.InitializeComponent();
        }
    }
}
