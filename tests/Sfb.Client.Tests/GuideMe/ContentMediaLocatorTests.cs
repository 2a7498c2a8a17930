using System.IO;
using CommonWPFLib.ModelView.Helper;
using Sfb.Shared.Communication;
using Xunit;

namespace Sfb.Client.Tests.GuideMe
{
    public class ContentMediaLocatorTests
    {
        private static readonly ContentDataMessage Step = new ContentDataMessage { ContainerFolder = "m1", FileGuid = "4f2a", ContentExtension = ".mp3" };

        [Theory]
        [InlineData(false, "http://localhost:8081/media/m1/4f2a.mp3")]
        [InlineData(true, "https://localhost:8081/media/m1/4f2a.mp3")]
        public void StepMediaStreamFromTheCourseMediaServer(bool useSsl, string expected)
        {
            var media = ContentMediaLocator.GetMediaUri(Step, false, null, "localhost:8081/media/", useSsl);

            Assert.Equal(expected, media.AbsoluteUri);
        }

        [Fact]
        public void OfflineStepMediaComeFromTheContentFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "course-content");

            var media = ContentMediaLocator.GetMediaUri(Step, true, folder, "localhost:8081", true);

            Assert.True(media.IsFile);
            Assert.Equal(Path.Combine(folder, "m1", "4f2a.mp3"), media.LocalPath);
        }
    }
}
