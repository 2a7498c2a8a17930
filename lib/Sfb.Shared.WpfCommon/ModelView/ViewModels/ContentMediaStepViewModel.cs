using CommonWPFLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A step with a media file: the media play through the media player (from the offline content folder in offline modes, else from the course's media server); the step finishes when they end.
    /// </summary>
    public class ContentMediaStepViewModel : BaseContentStepViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentMediaStepViewModel"/> class.
        /// </summary>
        /// <param name="content">The step.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        public ContentMediaStepViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
        }

        /// <inheritdoc />
        protected override void Play()
        {
            var root = (BaseContentViewModel)this;
            while (root.ParentContent != null)
            {
                root = root.ParentContent;
            }

            var media = ContentMediaLocator.GetMediaUri(
                this.Content,
                this.IsOfflineMode || this.IsOfflineUsbMode,
                this.Controller.OfflineDataPath,
                (root as ContentCourseViewModel)?.Course.MediaServerAddress,
                UseSslMediaConnection);
            var player = MediaHelper.Instance;
            player.MediaEnded -= OnMediaEnded;
            player.MediaEnded += OnMediaEnded;
            player.Play(media);
        }
    }
}
