// STAND-IN: for the camera enumeration of the Touchless webcam library (Touchless.Vision.Camera.CameraService); the one device is a generated camera.
using System.Collections.Generic;

namespace Touchless.Vision.Camera
{
    /// <summary>
    /// The cameras connected to this machine.
    /// </summary>
    public static class CameraService
    {
        private static readonly Camera[] Cameras = { new Camera("Generated test camera") };

        /// <summary>
        /// Gets the available cameras.
        /// </summary>
        public static IEnumerable<Camera> AvailableCameras => Cameras;
    }
}
