using System;

namespace Sfb.Shared.Logging
{
    /// <summary>
    /// One logged message.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Gets or sets the time it was logged.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        /// Gets or sets the name of the logger (the logging type).
        /// </summary>
        public string Logger { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the exception logged with the message.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Returns the entry as one log line (and the exception below it).
        /// </summary>
        /// <returns>The text of the entry.</returns>
        public override string ToString()
        {
            var text = $"{this.Time:yyyy-MM-dd HH:mm:ss.fff} {this.Level,-5} {this.Logger}: {this.Message}";
            return this.Exception == null ? text : text + Environment.NewLine + this.Exception;
        }
    }
}
