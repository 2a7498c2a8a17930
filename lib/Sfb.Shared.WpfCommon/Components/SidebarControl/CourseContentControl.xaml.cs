using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonWPFLib.Components.SidebarControl
{
    /// <summary>
    /// The course tree (modules, units, topics, steps) of the course view model in the DataContext, with each node's progress.
    /// </summary>
    public partial class CourseContentControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CourseContentControl"/> class.
        /// </summary>
        public CourseContentControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when the user chooses a node of the tree (not when a node is selected from code).
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// Raises <see cref="SelectedItemChanged"/> for the node clicked; the innermost node handles the click.
        /// </summary>
        /// <param name="sender">The tree item.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(((TreeViewItem)sender).DataContext));
        }

        /// <summary>
        /// The data of <see cref="SelectedItemChanged"/>.
        /// </summary>
        public class SelectedItemChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SelectedItemChangedEventArgs"/> class.
            /// </summary>
            /// <param name="selectedItem">The node chosen.</param>
            public SelectedItemChangedEventArgs(object selectedItem)
            {
                this.SelectedItem = selectedItem;
            }

            /// <summary>
            /// Gets the node chosen (a content view model).
            /// </summary>
            public object SelectedItem { get; }
        }
    }
}
