using System.ComponentModel;
using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.ModelView.ViewModels;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The authentication before a test: the customer data, then the supervisor sign-in (<see cref="IdentSupervisorControl"/>) or the webcam (<see cref="IdentWebCamControl"/>).
    /// </summary>
    public partial class TestMeUserAuthView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeUserAuthView"/> class.
        /// </summary>
        public TestMeUserAuthView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the window: closing it cancels the authentication through the view model's close command.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            (this.DataContext as BaseViewModel)?.CloseCommand.Execute(this);
        }
    }
}
