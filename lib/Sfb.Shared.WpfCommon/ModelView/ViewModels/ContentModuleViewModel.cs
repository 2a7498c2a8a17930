using CommonWPFLib.ModelView.Controller;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A module of the course tree; its children are units.
    /// </summary>
    public class ContentModuleViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentModuleViewModel"/> class.
        /// </summary>
        /// <param name="content">The module.</param>
        /// <param name="parentContent">The parent node.</param>
        /// <param name="controller">The controller.</param>
        public ContentModuleViewModel(ContentDataMessage content, BaseContentViewModel parentContent, IController controller)
            : base(content, parentContent, controller)
        {
            this.AddChildren(content.Children, unit => new ContentUnitViewModel(unit, this, controller));
        }
    }
}
