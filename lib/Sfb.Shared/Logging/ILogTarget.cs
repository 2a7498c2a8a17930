namespace Sfb.Shared.Logging
{
    /// <summary>
    /// A place log entries are written to.
    /// </summary>
    public interface ILogTarget
    {
        /// <summary>
        /// Gets or sets the lowest level written to this target.
        /// </summary>
        LogLevel Level { get; set; }

        /// <summary>
        /// Writes the entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        void Write(LogEntry entry);
    }
}
