using CommonWPFLib.ModelView.Controller;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A topic of the course tree; its children are steps: media steps where a media file is given, text steps otherwise.
    /// </summary>
    public class ContentTopicViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentTopicViewModel"/> class.
        /// </summary>
        /// <param name="content">The topic.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        public ContentTopicViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
            this.AddChildren(
                content.Children,
                step => string.IsNullOrEmpty(step.FileGuid)
                    ? (BaseContentViewModel)new ContentTextStepViewModel(step, this, controller)
                    : new ContentMediaStepViewModel(step, this, controller));
        }
    }
}
