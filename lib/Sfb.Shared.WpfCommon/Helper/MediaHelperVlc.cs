using System;
using System.Threading;
using LibVLCSharp.Shared;

namespace CommonWPFLib.Helper
{
    /// <summary>
    /// The media player on an installed VLC (libvlc).
    /// </summary>
    public class MediaHelperVlc : MediaHelper
    {
        private readonly LibVLC libVlc;

        private readonly MediaPlayer player;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaHelperVlc"/> class on the VLC installed in the folder and makes it the player in use.
        /// </summary>
        /// <param name="vlcInstallDir">The VLC installation folder holding libvlc.</param>
        /// <exception cref="Exception">libvlc cannot be loaded from the folder; the player in use stays as it was.</exception>
        public MediaHelperVlc(string vlcInstallDir) : this(LoadLibVlc(vlcInstallDir))
        {
        }

        private MediaHelperVlc(LibVLC libVlc)
        {
            this.libVlc = libVlc;
            this.player = new MediaPlayer(libVlc);

            // libvlc raises its events on its own thread, which must not call back into the player.
            this.player.EndReached += (sender, e) => ThreadPool.QueueUserWorkItem(state => this.OnMediaEnded());
        }

        /// <inheritdoc />
        public override void Play(Uri media)
        {
            using (var item = new Media(this.libVlc, media))
            {
                this.player.Play(item);
            }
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
            this.player.SetPause(true);
        }

        /// <inheritdoc />
        public override void Stop()
        {
            this.player.Stop();
        }

        /// <summary>
        /// Loads libvlc from the folder before the base constructor registers the player, so a folder without it leaves the player in use unchanged.
        /// </summary>
        private static LibVLC LoadLibVlc(string vlcInstallDir)
        {
            Core.Initialize(vlcInstallDir);
            return new LibVLC();
        }
    }
}
