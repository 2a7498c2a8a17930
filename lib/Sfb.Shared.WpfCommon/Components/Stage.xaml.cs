using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonWPFLib.ModelView.Controller;

namespace CommonWPFLib.Components
{
    /// <summary>
    /// The layer over the virtual machine's picture: the HUD image (the course title over the picture in GuideMe)
    /// and the <see cref="Hud"/> that blocks the input. Where nothing is shown, the mouse goes through to the picture.
    /// </summary>
    public partial class Stage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Stage"/> class.
        /// </summary>
        public Stage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when the stage has been set up by <see cref="Init"/>.
        /// </summary>
        public event EventHandler OnCompleted;

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        public IController Controller { get; set; }

        /// <summary>
        /// Gets the head-up display that blocks the input.
        /// </summary>
        public Hud Hud => this.hud;

        /// <summary>
        /// Sets a value indicating whether the HUD image is shown.
        /// </summary>
        public bool HudImageVisible
        {
            set => this.hudImage.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the stage up for the presenter. The HUD image is laid out at the reference size and scaled to the size
        /// the presenter has at any time, so the presenter's and the screen's sizes at this moment need no further use.
        /// </summary>
        /// <param name="presenterWidth">The presenter's width.</param>
        /// <param name="presenterHeight">The presenter's height.</param>
        /// <param name="refWidth">The reference width the HUD is laid out at.</param>
        /// <param name="refHeight">The reference height the HUD is laid out at.</param>
        /// <param name="screenWidth">The width of the monitor holding the window.</param>
        /// <param name="screenHeight">The height of the monitor holding the window.</param>
        /// <param name="keepAspectRatio">if set to <c>true</c> the HUD keeps its aspect ratio; otherwise it is stretched to the presenter.</param>
        public void Init(int presenterWidth, int presenterHeight, int refWidth, int refHeight, int screenWidth, int screenHeight, bool keepAspectRatio)
        {
            this.hudImageContent.Width = refWidth;
            this.hudImageContent.Height = refHeight;
            this.hudImage.Stretch = keepAspectRatio ? Stretch.Uniform : Stretch.Fill;
            this.OnCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets the stage: the input to the virtual machine is unblocked.
        /// </summary>
        public void StageReset()
        {
            this.hud.UnBlock();
        }
    }
}
