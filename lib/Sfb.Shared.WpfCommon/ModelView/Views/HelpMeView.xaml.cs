using System.ComponentModel;
using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.ModelView.ViewModels;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The HelpMe window: help text, support request, log, reconnect and new virtual machine.
    /// </summary>
    public partial class HelpMeView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpMeView"/> class.
        /// </summary>
        public HelpMeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the window: closing it runs the view model's close command, which hides it.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            (this.DataContext as BaseViewModel)?.CloseCommand.Execute(this);
        }
    }
}
