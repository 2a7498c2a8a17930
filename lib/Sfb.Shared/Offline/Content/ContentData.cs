using System.Collections.Generic;

namespace Sfb.Shared.Offline.Content
{
    /// <summary>
    /// One node of an offline course's content tree (course, module, unit, topic or step), as stored in the content
    /// description file of a course folder. A step's media file is ContainerFolder/FileGuid+ContentExtension in that folder.
    /// </summary>
    public class ContentData
    {
        /// <summary>
        /// Gets or sets the content oid (the course oid for the root node).
        /// </summary>
        public int? ContentOid { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string ContentTitle { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string ContentDescription { get; set; }

        /// <summary>
        /// Gets or sets the number shown before the title in the menu (e.g. "1.2").
        /// </summary>
        public string ContentNumber { get; set; }

        /// <summary>
        /// Gets or sets the position among the siblings.
        /// </summary>
        public int ContentOrder { get; set; }

        /// <summary>
        /// Gets or sets where the step's description is shown.
        /// </summary>
        public string Anchor { get; set; }

        /// <summary>
        /// Gets or sets the folder of the step's media file, relative to the course folder.
        /// </summary>
        public string ContainerFolder { get; set; }

        /// <summary>
        /// Gets or sets the name of the step's media file without its extension.
        /// </summary>
        public string FileGuid { get; set; }

        /// <summary>
        /// Gets or sets the extension of the step's media file, with its dot.
        /// </summary>
        public string ContentExtension { get; set; }

        /// <summary>
        /// Gets or sets the child nodes.
        /// </summary>
        public List<ContentData> ChildrenData { get; set; } = new List<ContentData>();
    }
}
