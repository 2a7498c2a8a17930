/*
 * Writes a course tree as content.xml into a fresh temporary folder and checks
 * OfflineContentDataHelper against it. xUnit builds a new instance for each test, so every test
 * gets its own folder, which Dispose deletes with its contents. One test loads the matching course
 * and expects its tree and its progress reports. The other expects a folder of another course, an
 * empty folder and a missing folder to be refused with different exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sfb.Shared.Offline.Content;
using Sfb.Shared.Offline.Helper;
using Xunit;

namespace Sfb.Client.Tests.Offline
{
    public class OfflineContentTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "course" + Guid.NewGuid().ToString("N")));

        public OfflineContentTests()
        {
            var step = new ContentData { ContentOid = 501, ContentTitle = "Open a file", ContentOrder = 1, ContainerFolder = "media", FileGuid = "3f2a", ContentExtension = ".mp4" };
            // The children are written in the order 2, 1, so the asserts below show that the
            // loader keeps file order instead of sorting by ContentOrder. ChildrenData = { step }
            // adds to the list that the ContentData already holds.
            var course = new ContentData
            {
                ContentOid = 42,
                ContentTitle = "Basics",
                ContentDescription = "The basics",
                ChildrenData = new List<ContentData> { new ContentData { ContentOid = 2, ContentOrder = 2 }, new ContentData { ContentOid = 1, ContentOrder = 1, ChildrenData = { step } } }
            };
            using (var stream = File.Create(Path.Combine(this.folder.FullName, "content.xml")))
            {
                new XmlSerializer(typeof(ContentData)).Serialize(stream, course);
            }
        }

        public void Dispose()
        {
            this.folder.Delete(true);
        }

        [Fact]
        public void CourseFolderLoadsTheTreeAndReportsProgressUpTo100()
        {
            var reported = new List<double>();
            // This passes only because oid 42 and the title Basics match content.xml; the other
            // test shows that a mismatch throws.
            OfflineContentDataHelper.CheckOfflineContent(42, "Basics", this.folder.FullName);
            var course = OfflineContentDataHelper.LoadCourseContent(42, this.folder.FullName, reported.Add);

            Assert.Equal("Basics", OfflineContentDataHelper.GetCourseInfo(this.folder).ContentTitle);
            Assert.Equal(new int?[] { 2, 1 }, course.ChildrenData.ConvertAll(c => c.ContentOid).ToArray());
            Assert.Equal(new[] { 2, 1 }, course.ChildrenData.ConvertAll(c => c.ContentOrder).ToArray());
            var step = Assert.Single(course.ChildrenData[1].ChildrenData);
            Assert.Equal("media/3f2a.mp4", step.ContainerFolder + "/" + step.FileGuid + step.ContentExtension);
            Assert.Equal(0, reported[0]);
            Assert.Equal(100, reported[reported.Count - 1]);
            // OrderBy is stable, so this holds only when every report is at least the one before
            // it, as in 0, 50, 100.
            Assert.Equal(reported.OrderBy(p => p), reported);
        }

        [Fact]
        public void AnotherCoursesFolderIsRefusedWithItsTitle()
        {
            var refused = Assert.Throws<InvalidDataException>(() => OfflineContentDataHelper.CheckOfflineContent(43, "Advanced", this.folder.FullName));
            Assert.Contains("Basics", refused.Message);
            Assert.Throws<InvalidDataException>(() => OfflineContentDataHelper.LoadCourseContent(43, this.folder.FullName, p => { }));
            // The empty subfolder exists but has no content.xml, which is a different case from
            // the missing folder on the next line.
            Assert.Throws<FileNotFoundException>(() => OfflineContentDataHelper.CheckOfflineContent(42, "Basics", this.folder.CreateSubdirectory("empty").FullName));
            Assert.Throws<DirectoryNotFoundException>(() => OfflineContentDataHelper.CheckOfflineContent(42, "Basics", Path.Combine(this.folder.FullName, "none")));
        }
    }
}
