using System;

namespace CommonWPFLib.Helper
{
    /// <summary>
    /// The media player of the course steps. Constructing a player makes it the one in use (<see cref="Instance"/>).
    /// </summary>
    public abstract class MediaHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaHelper"/> class and makes it the player in use.
        /// </summary>
        protected MediaHelper()
        {
            Instance = this;
        }

        /// <summary>
        /// Occurs when the media played has ended.
        /// </summary>
        public event EventHandler MediaEnded;

        /// <summary>
        /// Gets the player in use.
        /// </summary>
        public static MediaHelper Instance { get; private set; }

        /// <summary>
        /// Plays a media file or stream from its start.
        /// </summary>
        /// <param name="media">The file path or URL.</param>
        public abstract void Play(Uri media);

        /// <summary>
        /// Plays the current media.
        /// </summary>
        /// <param name="resume">if set to <c>true</c> playing goes on where it was paused; otherwise it starts over.</param>
        public abstract void Play(bool resume);

        /// <summary>
        /// Pauses the media.
        /// </summary>
        public abstract void Pause();

        /// <summary>
        /// Stops the media, if any is playing.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Raises <see cref="MediaEnded"/>.
        /// </summary>
        protected void OnMediaEnded()
        {
            this.MediaEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
