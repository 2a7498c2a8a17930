using System.Collections.Generic;

namespace Sfb.Shared.Logging
{
    /// <summary>
    /// Adds log entries to a collection (the log shown in the HelpMe window).
    /// </summary>
    public class LogTargetICollection : ILogTarget
    {
        private readonly ICollection<LogEntry> collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogTargetICollection"/> class.
        /// </summary>
        /// <param name="collection">The collection the entries are added to.</param>
        public LogTargetICollection(ICollection<LogEntry> collection)
        {
            this.collection = collection;
        }

        /// <inheritdoc />
        public LogLevel Level { get; set; }

        /// <inheritdoc />
        public void Write(LogEntry entry)
        {
            lock (this.collection)
            {
                this.collection.Add(entry);
            }
        }
    }
}
