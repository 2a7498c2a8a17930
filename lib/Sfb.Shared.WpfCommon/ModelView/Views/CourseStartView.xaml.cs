using CommonWPFLib.Components.CommonControls;

namespace CommonWPFLib.ModelView.Views
{
    /// <summary>
    /// The course start window: the welcome message, the progress of loading the course and connecting the virtual machine, and Start.
    /// </summary>
    public partial class CourseStartView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CourseStartView"/> class.
        /// </summary>
        public CourseStartView()
        {
            this.InitializeComponent();
            WindowCloseButton.RunCloseCommand(this);
        }

        /// <summary>
        /// Plays the course welcome audio from its start, if the course has one.
        /// </summary>
        public void PlayAudio()
        {
            if (this.audioPlayer.Source != null)
            {
                this.audioPlayer.Stop();
                this.audioPlayer.Play();
            }
        }
    }
}
