/*
 * IsTimeInSync compares ServerTime with the local UTC clock: four minutes off either way is in
 * sync and six minutes either way is not, so the allowed skew lies between the two.
 */
using System;
using Sfb.Shared.Communication;
using Xunit;

namespace Sfb.Client.Tests.Shared
{
    public class TimeSyncMessageTests
    {
        [Theory]
        [InlineData(4, true)]
        [InlineData(-4, true)]
        [InlineData(6, false)]
        [InlineData(-6, false)]
        public void IsTimeInSyncWithinTheAllowedSkew(int minutesOff, bool inSync)
        {
            var message = new TimeSyncMessage { ServerTime = DateTime.UtcNow.AddMinutes(minutesOff) };

            Assert.Equal(inSync, message.IsTimeInSync());
        }
    }
}
