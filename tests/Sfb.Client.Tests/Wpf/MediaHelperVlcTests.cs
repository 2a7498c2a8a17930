/*
 * Checks that a MediaHelperVlc built on an empty temp folder throws and leaves the shared
 * MediaHelper.Instance untouched.
 */
using System;
using System.IO;
using CommonWPFLib.Helper;
using Xunit;

namespace Sfb.Client.Tests.Wpf
{
    public class MediaHelperVlcTests
    {
        [Fact]
        public void FolderWithoutLibVlcIsRefusedAndKeepsThePlayerInUse()
        {
            var folder = Path.Combine(Path.GetTempPath(), "vlc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var before = MediaHelper.Instance;

                Assert.ThrowsAny<Exception>(() => new MediaHelperVlc(folder));
                // The failed constructor must not have swapped the singleton for a half-built
                // player.
                Assert.Same(before, MediaHelper.Instance);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
