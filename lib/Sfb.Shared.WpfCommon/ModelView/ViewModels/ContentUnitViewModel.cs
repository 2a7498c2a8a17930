using CommonWPFLib.ModelView.Controller;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A unit of the course tree; its children are topics.
    /// </summary>
    public class ContentUnitViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentUnitViewModel"/> class.
        /// </summary>
        /// <param name="content">The unit.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        public ContentUnitViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
            this.AddChildren(content.Children, topic => new ContentTopicViewModel(topic, this, controller));
        }
    }
}
