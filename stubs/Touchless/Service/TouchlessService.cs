// STAND-IN: for the frame processing service of the Touchless webcam library (Touchless.Vision.Service.TouchlessService).
using System.Collections.Generic;
using Touchless.Vision.Contracts;

namespace Touchless.Vision.Service
{
    /// <summary>
    /// Runs the registered frame sources while frame processing is on.
    /// </summary>
    public class TouchlessService
    {
        private readonly List<IFrameSource> sources = new List<IFrameSource>();

        private bool processing;

        /// <summary>
        /// Registers a frame source; it starts at once when frame processing is on.
        /// </summary>
        /// <param name="source">The frame source.</param>
        public void Register(IFrameSource source)
        {
            lock (this.sources)
            {
                this.sources.Add(source);
                if (this.processing)
                {
                    source.StartCapture();
                }
            }
        }

        /// <summary>
        /// Stops and removes a frame source.
        /// </summary>
        /// <param name="source">The frame source.</param>
        public void Unregister(IFrameSource source)
        {
            lock (this.sources)
            {
                if (this.sources.Remove(source))
                {
                    source.StopCapture();
                }
            }
        }

        /// <summary>
        /// Starts all registered frame sources.
        /// </summary>
        public void StartFrameProcessing()
        {
            lock (this.sources)
            {
                this.processing = true;
                this.sources.ForEach(source => source.StartCapture());
            }
        }

        /// <summary>
        /// Stops all registered frame sources.
        /// </summary>
        public void StopFrameProcessing()
        {
            lock (this.sources)
            {
                this.processing = false;
                this.sources.ForEach(source => source.StopCapture());
            }
        }
    }
}
