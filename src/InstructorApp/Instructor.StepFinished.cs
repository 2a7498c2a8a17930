using CommonWPFLib.ModelView.ViewModels;


namespace InstructorApp
{
    /// <summary>
    /// The InstructorApp Controller providing everything for the used client application with this interface
    /// Implements the <see cref="CommonWPFLib.ModelView.Controller.IController" />
    /// </summary>
    /// <seealso cref="CommonWPFLib.ModelView.Controller.IController" />
    public partial class Instructor
    {
        /// <summary>
        /// Steps the finished.
        /// </summary>
        public void StepFinished()
        {
            // DataContext is read when the callback runs, not when StepFinished is called.
            this.CallBack(() =>
            {
                // A DataContext that is null or not a BaseContentStepViewModel makes the cast
                // null, so the finished step is ignored.
                var context = this.ContentDescriptionView.DataContext as BaseContentStepViewModel;
                if (context != null)
                {
                    context.PlayNextContent(this.ContentDescriptionView);
                }
            });
        }
    }
}
