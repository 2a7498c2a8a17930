/*
 * A target added through one logger is shared by every logger and drops entries below its own
 * level.
 */
using System.Collections.Generic;
using Sfb.Shared.Logging;
using Xunit;

namespace Sfb.Client.Tests.Shared
{
    public class LogTests
    {
        private class First { }

        private class Second { }

        [Fact]
        public void GlobalTargetFiltersByLevelForEveryLogger()
        {
            var entries = new List<LogEntry>();
            var first = Log.GetLog<First>();
            first.AddTarget(new LogTargetICollection(entries) { Level = LogLevel.Warn });

            first.Info("below the level");
            Log.GetLog(typeof(Second)).Warn("from another logger");
            // Trace is below Warn, so this begin-method entry is dropped too.
            first.TraceBeginMethod();

            var entry = Assert.Single(entries);
            Assert.Equal(typeof(Second).FullName, entry.Logger);
            Assert.Equal(LogLevel.Warn, entry.Level);

            first.AddTarget(new LogTargetICollection(entries) { Level = LogLevel.Trace });
            first.TraceBeginMethod();
            // Only the new Trace target records it, so it lands at index 1; the message names the
            // calling test method.
            Assert.Equal("Begin GlobalTargetFiltersByLevelForEveryLogger", entries[1].Message);
        }
    }
}
