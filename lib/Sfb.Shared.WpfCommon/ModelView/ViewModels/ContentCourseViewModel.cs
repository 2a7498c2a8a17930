using CommonWPFLib.ModelView.Controller;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The course: the root of the course tree, built from the course's content (modules, units, topics, steps) with their progress states.
    /// </summary>
    public class ContentCourseViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentCourseViewModel"/> class.
        /// </summary>
        /// <param name="course">The course with its content.</param>
        /// <param name="controller">The controller.</param>
        public ContentCourseViewModel(CourseDataMessage course, IController controller)
            : base(null, null, controller)
        {
            this.Course = course;
            this.Oid = course.ContentOid;
            this.ContentTitle = course.Title;
            this.MenuTitle = course.Title;
            this.Description = course.Description;
            this.AddChildren(course.Children, module => new ContentModuleViewModel(module, this, controller));
        }

        /// <summary>
        /// Gets the course.
        /// </summary>
        public CourseDataMessage Course { get; }
    }
}
