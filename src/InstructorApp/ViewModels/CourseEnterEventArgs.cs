namespace InstructorApp.ViewModels
{
    /// <summary>
    /// Carries the order view model passed along with a course-enter event.
    /// </summary>
    public class CourseEnterEventArgs
    {
        public CommonWPFLib.ModelView.ViewModels.OrderViewModel OrderViewModel { get; set; }
    }
}
