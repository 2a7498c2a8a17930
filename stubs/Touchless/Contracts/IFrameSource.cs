// STAND-IN: for the frame source contract of the Touchless webcam library (Touchless.Vision.Contracts.IFrameSource).
using System;

namespace Touchless.Vision.Contracts
{
    /// <summary>
    /// A source of pictures that the <see cref="Service.TouchlessService"/> starts and stops.
    /// </summary>
    public interface IFrameSource
    {
        /// <summary>
        /// Occurs for every picture taken: the source, the picture and the frames per second.
        /// </summary>
        event Action<IFrameSource, Frame, double> NewFrame;

        /// <summary>
        /// Starts taking pictures.
        /// </summary>
        void StartCapture();

        /// <summary>
        /// Stops taking pictures.
        /// </summary>
        void StopCapture();
    }
}
