using System.Collections.Generic;
using CommonLib.Enums;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// A node of a course tree: module, unit, topic or step.
    /// </summary>
    public class ContentDataMessage
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int ContentOid { get; set; }

        /// <summary>
        /// Gets or sets the position among its siblings.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the title shown in the course tree.
        /// </summary>
        public string MenuTitle { get; set; }

        /// <summary>
        /// Gets or sets the text of the node (for a step, the text shown with it).
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the screen position the step text is shown at.
        /// </summary>
        public string Anchor { get; set; }

        /// <summary>
        /// Gets or sets the folder of the step's media file.
        /// </summary>
        public string ContainerFolder { get; set; }

        /// <summary>
        /// Gets or sets the file name of the step's media file, without extension.
        /// </summary>
        public string FileGuid { get; set; }

        /// <summary>
        /// Gets or sets the extension of the step's media file.
        /// </summary>
        public string ContentExtension { get; set; }

        /// <summary>
        /// Gets or sets the progress state.
        /// </summary>
        public Status Status { get; set; }

        /// <summary>
        /// Gets or sets the child nodes.
        /// </summary>
        public List<ContentDataMessage> Children { get; set; }
    }
}
