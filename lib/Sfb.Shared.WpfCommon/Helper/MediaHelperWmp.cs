using System;
using System.Windows.Media;

namespace CommonWPFLib.Helper
{
    /// <summary>
    /// The media player on the Windows Media Player engine of WPF.
    /// </summary>
    public class MediaHelperWmp : MediaHelper
    {
        private readonly MediaPlayer player = new MediaPlayer();

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaHelperWmp"/> class and makes it the player in use.
        /// </summary>
        public MediaHelperWmp()
        {
            this.player.MediaEnded += (sender, e) => this.OnMediaEnded();
        }

        /// <inheritdoc />
        public override void Play(Uri media)
        {
            this.player.Open(media);
            this.player.Play();
        }

        /// <inheritdoc />
        public override void Play(bool resume)
        {
            if (!resume)
            {
                this.player.Stop();
            }

            this.player.Play();
        }

        /// <inheritdoc />
        public override void Pause()
        {
            this.player.Pause();
        }

        /// <inheritdoc />
        public override void Stop()
        {
            this.player.Stop();
        }
    }
}
