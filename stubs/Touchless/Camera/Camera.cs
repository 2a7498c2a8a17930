// STAND-IN: for a webcam of the Touchless webcam library (Touchless.Vision.Camera.Camera); the device generates its pictures (a moving bar, the camera name and the time).
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Touchless.Vision.Camera
{
    /// <summary>
    /// A camera. While capturing it takes <see cref="Fps"/> pictures a second of <see cref="CaptureWidth"/> x <see cref="CaptureHeight"/> pixels.
    /// </summary>
    public class Camera : IDisposable
    {
        private CancellationTokenSource capture;

        private int frameNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera"/> class.
        /// </summary>
        /// <param name="name">The device name.</param>
        internal Camera(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the pictures taken per second.
        /// </summary>
        public int Fps { get; set; } = 30;

        /// <summary>
        /// Gets or sets the picture width.
        /// </summary>
        public int CaptureWidth { get; set; } = 640;

        /// <summary>
        /// Gets or sets the picture height.
        /// </summary>
        public int CaptureHeight { get; set; } = 480;

        /// <summary>
        /// Gets or sets how each picture is rotated and flipped.
        /// </summary>
        public RotateFlipType RotateFlip { get; set; }

        /// <summary>
        /// Shows the settings of the device.
        /// </summary>
        public void ShowPropertiesDialog()
        {
            MessageBox.Show($"{this.Name}{Environment.NewLine}{this.CaptureWidth} x {this.CaptureHeight} pixels, {this.Fps} pictures per second", "Camera properties");
        }

        /// <summary>
        /// Stops capturing and releases the device.
        /// </summary>
        public void Dispose()
        {
            this.StopCapture();
        }

        /// <summary>
        /// Starts taking pictures on a background thread; each picture is disposed after it was handed on.
        /// </summary>
        /// <param name="onFrame">Receives each picture.</param>
        internal void StartCapture(Action<Bitmap> onFrame)
        {
            this.StopCapture();
            var run = new CancellationTokenSource();
            this.capture = run;
            new Thread(() =>
            {
                while (!run.IsCancellationRequested)
                {
                    using (var image = this.TakePicture())
                    {
                        onFrame(image);
                    }

                    run.Token.WaitHandle.WaitOne(1000 / Math.Max(1, this.Fps));
                }
            })
            { IsBackground = true, Name = "Camera " + this.Name }.Start();
        }

        /// <summary>
        /// Stops taking pictures.
        /// </summary>
        internal void StopCapture()
        {
            this.capture?.Cancel();
            this.capture = null;
        }

        private Bitmap TakePicture()
        {
            var number = Interlocked.Increment(ref this.frameNumber);
            var image = new Bitmap(this.CaptureWidth, this.CaptureHeight);
            using (var graphics = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 16))
            {
                graphics.Clear(Color.DimGray);
                var barWidth = this.CaptureWidth / 8;
                graphics.FillRectangle(Brushes.Orange, number * 8 % (this.CaptureWidth + barWidth) - barWidth, 0, barWidth, this.CaptureHeight);
                graphics.DrawString($"{this.Name}{Environment.NewLine}{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}{Environment.NewLine}#{number}", font, Brushes.White, 10, 10);
            }

            // The device delivers its rows bottom-up, as DIB cameras do; RotateFlip is the caller's correction.
            image.RotateFlip(RotateFlipType.RotateNoneFlipY);
            image.RotateFlip(this.RotateFlip);
            return image;
        }
    }
}
