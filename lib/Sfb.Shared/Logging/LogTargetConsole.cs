using System;

namespace Sfb.Shared.Logging
{
    /// <summary>
    /// Writes log entries to the console.
    /// </summary>
    public class LogTargetConsole : ILogTarget
    {
        /// <inheritdoc />
        public LogLevel Level { get; set; }

        /// <inheritdoc />
        public void Write(LogEntry entry)
        {
            Console.WriteLine(entry);
        }
    }
}
