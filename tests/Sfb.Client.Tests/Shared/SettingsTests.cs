/*
 * Checks that Registry settings written by one instance are read back by a new one and are kept
 * apart per ApplicationType, and that the Encrypt and Decrypt string extensions round-trip,
 * mapping empty to empty.
 */
using System;
using CommonLib.Enums;
using Sfb.Configuration.Ext;
using Sfb.Shared.Crypting;
using Xunit;

namespace Sfb.Client.Tests.Shared
{
    public class SettingsTests
    {
        [Fact]
        public void RegistrySettingsSurviveANewInstance()
        {
            // A random key name keeps runs from reading each other's values.
            var target = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                var registry = new Registry(ApplicationType.Client, target);
                // Unset string settings read as empty, not null.
                Assert.Equal(string.Empty, registry.Password);
                Assert.Equal(string.Empty, registry.EtcVncSettings);
                registry.VncVmPort = 5901;
                registry.MainWindowFullScreen = true;
                registry.Username = "learner";

                // A new instance shares no state with the first, so these reads prove the setters
                // wrote through to the registry.
                var reread = new Registry(ApplicationType.Client, target);
                Assert.Equal(5901, reread.VncVmPort);
                Assert.True(reread.MainWindowFullScreen);
                Assert.Equal("learner", reread.Username);
                // Another ApplicationType uses a different key, so the flag reads as false there.
                Assert.False(new Registry(ApplicationType.Sfb, target).MainWindowFullScreen);
            }
            finally
            {
                // Deletes the whole test key under the current user; false stops a throw when the
                // key was never created.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree($@"Software\Jalvino\{ApplicationType.Client}\{target}", false);
            }
        }

        [Fact]
        public void EncryptDecryptRoundTripKeepsEmptyEmpty()
        {
            var cipher = "secret password".Encrypt();

            Assert.NotEqual("secret password", cipher);
            Assert.Equal("secret password", cipher.Decrypt());
            Assert.Equal(string.Empty, string.Empty.Encrypt());
            Assert.Equal(string.Empty, string.Empty.Decrypt());
        }
    }
}
