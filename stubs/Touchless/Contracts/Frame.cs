// STAND-IN: for the picture type of the Touchless webcam library (Touchless.Vision.Contracts.Frame).
using System.Drawing;

namespace Touchless.Vision.Contracts
{
    /// <summary>
    /// One picture of a frame source. The picture is valid while the frame event is handled: clone it to keep it.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Frame"/> class.
        /// </summary>
        /// <param name="image">The picture.</param>
        public Frame(Bitmap image)
        {
            this.Image = image;
        }

        /// <summary>
        /// Gets the picture.
        /// </summary>
        public Bitmap Image { get; }
    }
}
