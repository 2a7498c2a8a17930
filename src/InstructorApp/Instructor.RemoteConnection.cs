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
        /// Toggles the RDP block.
        /// </summary>
        public void ToggleRdpBlock()
        {
        }
    }
}
