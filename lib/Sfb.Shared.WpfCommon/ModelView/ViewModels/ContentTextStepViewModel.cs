using System.Windows.Input;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A step without media: its text is shown (media of an earlier step stop); the step finishes when the learner goes on.
    /// </summary>
    public class ContentTextStepViewModel : BaseContentStepViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentTextStepViewModel"/> class.
        /// </summary>
        /// <param name="content">The step.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        public ContentTextStepViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
        }

        /// <summary>
        /// Gets the command that finishes the step and goes on to the next.
        /// </summary>
        public ICommand NextCommand => new DelegateCommand(this.Finish);

        /// <inheritdoc />
        protected override void Play()
        {
            this.Controller.MediaStop();
        }
    }
}
