using System.ComponentModel;
using CommonWPFLib.Components.CommonControls;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The description window of the course content: the text of the node or step playing, play/pause and close.
    /// </summary>
    public partial class ContentDescriptionView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentDescriptionView"/> class.
        /// </summary>
        public ContentDescriptionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the window, which is shown again and again: its close button hides it (at shutdown it closes).
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
