using System;
using System.Windows;
using System.Windows.Controls;

namespace CommonWPFLib.Components.SidebarControl
{
    /// <summary>
    /// The sidebar of the main window: course title, mode buttons, a content area (course tree, a text or a control)
    /// and the buttons for the course list, help, full screen and exit. It can be collapsed to a small button.
    /// </summary>
    public partial class SidebarControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SidebarControl"/> class.
        /// </summary>
        public SidebarControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when the user asks to exit the application.
        /// </summary>
        public event EventHandler ApplicationExit;

        /// <summary>
        /// Occurs when the user asks for help.
        /// </summary>
        public event EventHandler HelpRequested;

        /// <summary>
        /// Occurs when the user switches between full screen and window.
        /// </summary>
        public event EventHandler ToggleFullscreen;

        /// <summary>
        /// Occurs when the user asks for the course list.
        /// </summary>
        public event EventHandler BackToCourses;

        /// <summary>
        /// Gets the course tree.
        /// </summary>
        public CourseContentControl CourseContent => this.courseContent;

        /// <summary>
        /// Gets the mode buttons.
        /// </summary>
        public ModeSwitchControl ModeSwitcher => this.modeSwitcher;

        /// <summary>
        /// Gets the help button.
        /// </summary>
        public Button HelpButton => this.helpButton;

        /// <summary>
        /// Sets the course title shown at the top.
        /// </summary>
        public string CourseTitle
        {
            set => this.courseTitle.Text = value;
        }

        /// <summary>
        /// Collapses the sidebar to the button that expands it again.
        /// </summary>
        public void Collapse()
        {
            this.expandedPanel.Visibility = Visibility.Collapsed;
            this.expandButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Expands the sidebar.
        /// </summary>
        public void Expand()
        {
            this.expandButton.Visibility = Visibility.Collapsed;
            this.expandedPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the course tree in the content area.
        /// </summary>
        public void ShowCourseContent()
        {
            this.ShowContent(this.courseContent);
        }

        /// <summary>
        /// Shows a text in the content area.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetContentText(string text)
        {
            this.contentText.Text = text;
            this.ShowContent(this.contentText);
        }

        /// <summary>
        /// Shows a control (the virtual machine's controls) below the content area; it stays while the content area changes.
        /// </summary>
        /// <param name="content">The control.</param>
        public void SetContentControl(UIElement content)
        {
            this.contentHost.Content = content;
        }

        private void ShowContent(UIElement shown)
        {
            this.courseContent.Visibility = shown == this.courseContent ? Visibility.Visible : Visibility.Collapsed;
            this.contentText.Visibility = shown == this.contentText ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CollapseButton_Click(object sender, RoutedEventArgs e) => this.Collapse();

        private void ExpandButton_Click(object sender, RoutedEventArgs e) => this.Expand();

        private void BackToCoursesButton_Click(object sender, RoutedEventArgs e) => this.BackToCourses?.Invoke(this, EventArgs.Empty);

        private void HelpButton_Click(object sender, RoutedEventArgs e) => this.HelpRequested?.Invoke(this, EventArgs.Empty);

        private void FullscreenButton_Click(object sender, RoutedEventArgs e) => this.ToggleFullscreen?.Invoke(this, EventArgs.Empty);

        private void ExitButton_Click(object sender, RoutedEventArgs e) => this.ApplicationExit?.Invoke(this, EventArgs.Empty);
    }
}
