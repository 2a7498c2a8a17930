using System.ComponentModel;
using CommonWPFLib.Components.CommonControls;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The test window: the start page, the tasks and the result, with the live webcam picture (<see cref="IdentWebCamControl"/>) of a webcam-watched test.
    /// </summary>
    public partial class TestMeView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeView"/> class.
        /// </summary>
        public TestMeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the window, which is shown again and again: its pages hide it (at shutdown it closes).
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
