// STAND-IN: for the camera frame source of the Touchless webcam library (Touchless.Vision.Camera.CameraFrameSource).
using System;
using Touchless.Vision.Contracts;

namespace Touchless.Vision.Camera
{
    /// <summary>
    /// A frame source that hands on the pictures of a camera.
    /// </summary>
    public class CameraFrameSource : IFrameSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraFrameSource"/> class.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public CameraFrameSource(Camera camera)
        {
            this.Camera = camera;
        }

        /// <inheritdoc />
        public event Action<IFrameSource, Frame, double> NewFrame;

        /// <summary>
        /// Gets the camera.
        /// </summary>
        public Camera Camera { get; }

        /// <inheritdoc />
        public void StartCapture()
        {
            this.Camera.StartCapture(image => this.NewFrame?.Invoke(this, new Frame(image), this.Camera.Fps));
        }

        /// <inheritdoc />
        public void StopCapture()
        {
            this.Camera.StopCapture();
        }
    }
}
