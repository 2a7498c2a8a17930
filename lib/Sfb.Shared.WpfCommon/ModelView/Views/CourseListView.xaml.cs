using System.Windows.Controls;
using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.ModelView.ViewModels;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The course list: the orders of the user, the description and availability of the selected one, the media server,
    /// the offline content folder and the media player settings.
    /// </summary>
    public partial class CourseListView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CourseListView"/> class.
        /// </summary>
        public CourseListView()
        {
            this.InitializeComponent();
            WindowCloseButton.RunCloseCommand(this);
        }

        /// <summary>
        /// Runs the view model's course selection for the order selected in the list.
        /// </summary>
        /// <param name="sender">The list.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void Orders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.orders.SelectedItem != null)
            {
                (this.DataContext as BaseViewModel)?.SelectCourseCommand.Execute(this.orders.SelectedItem);
            }
        }
    }
}
