using System;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The platform's clock, to check the computer's clock against it.
    /// </summary>
    public class TimeSyncMessage : ServiceMessage
    {
        /// <summary>
        /// The largest difference between the clocks that the platform's message security accepts.
        /// </summary>
        public static readonly TimeSpan MaxClockSkew = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Gets or sets the platform's time (UTC).
        /// </summary>
        public DateTime? ServerTime { get; set; }

        /// <summary>
        /// Determines whether the computer's clock is within <see cref="MaxClockSkew"/> of the platform's.
        /// </summary>
        /// <returns><c>true</c> if the clocks agree; otherwise, <c>false</c>.</returns>
        public bool IsTimeInSync()
        {
            return this.ServerTime != null && this.Difference().Duration() <= MaxClockSkew;
        }

        /// <inheritdoc />
        public override string GetMessage()
        {
            return $"The time of your computer ({DateTime.UtcNow:u}) differs from the server time ({this.ServerTime:u}) by {Math.Abs(this.Difference().TotalMinutes):0} minutes.\r\n"
                   + $"At most {MaxClockSkew.TotalMinutes:0} minutes are allowed.";
        }

        /// <inheritdoc />
        public override string GetTitle()
        {
            return "Computer time not in sync";
        }

        private TimeSpan Difference()
        {
            return DateTime.UtcNow - (this.ServerTime ?? DateTime.UtcNow).ToUniversalTime();
        }
    }
}
