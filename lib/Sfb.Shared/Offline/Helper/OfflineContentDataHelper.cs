using System;
using System.IO;
using System.Xml.Serialization;
using Sfb.Shared.Offline.Content;

namespace Sfb.Shared.Offline.Helper
{
    /// <summary>
    /// Reads offline course folders. A course folder holds the content description file content.xml (the
    /// <see cref="ContentData"/> tree, its root being the course) and the steps' media files at
    /// ContainerFolder/FileGuid+ContentExtension.
    /// </summary>
    public static class OfflineContentDataHelper
    {
        private const string ContentDescriptionFileName = "content.xml";

        /// <summary>
        /// Reads the course of a course folder.
        /// </summary>
        /// <param name="courseDirectory">The course folder.</param>
        /// <returns>The course: its oid, title and description, with its content tree.</returns>
        public static ContentData GetCourseInfo(DirectoryInfo courseDirectory)
        {
            using (var stream = File.OpenRead(Path.Combine(courseDirectory.FullName, ContentDescriptionFileName)))
            {
                return (ContentData)new XmlSerializer(typeof(ContentData)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Checks that a folder holds the content of a course.
        /// </summary>
        /// <param name="courseOid">The course oid.</param>
        /// <param name="courseTitle">The course title, for the message.</param>
        /// <param name="contentPath">The folder.</param>
        /// <exception cref="DirectoryNotFoundException">The folder does not exist.</exception>
        /// <exception cref="FileNotFoundException">The folder holds no content description.</exception>
        /// <exception cref="InvalidDataException">The folder holds another course.</exception>
        public static void CheckOfflineContent(int courseOid, string courseTitle, string contentPath)
        {
            var directory = new DirectoryInfo(contentPath);
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException($"The folder {contentPath} does not exist.");
            }

            if (!File.Exists(Path.Combine(contentPath, ContentDescriptionFileName)))
            {
                throw new FileNotFoundException($"The folder {contentPath} holds no course content: the content description {ContentDescriptionFileName} is missing.");
            }

            var course = GetCourseInfo(directory);
            if (course.ContentOid != courseOid)
            {
                throw new InvalidDataException($"The folder {contentPath} holds the content of the course \"{course.ContentTitle}\", not of \"{courseTitle}\".");
            }
        }

        /// <summary>
        /// Loads the content tree of a course from its folder.
        /// </summary>
        /// <param name="courseOid">The course oid.</param>
        /// <param name="contentPath">The course folder.</param>
        /// <param name="progress">Called with the progress in percent, from 0 to 100, on the calling thread.</param>
        /// <returns>The course with its content tree.</returns>
        /// <exception cref="InvalidDataException">The folder holds another course.</exception>
        public static ContentData LoadCourseContent(int courseOid, string contentPath, Action<double> progress)
        {
            ContentData course;
            progress(0);
            using (var file = File.OpenRead(Path.Combine(contentPath, ContentDescriptionFileName)))
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[64 * 1024];
                int read;
                while ((read = file.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                    progress(90.0 * buffer.Length / file.Length);
                }

                buffer.Position = 0;
                course = (ContentData)new XmlSerializer(typeof(ContentData)).Deserialize(buffer);
            }

            if (course.ContentOid != courseOid)
            {
                throw new InvalidDataException($"The folder {contentPath} holds the content of the course \"{course.ContentTitle}\", not of the selected course.");
            }

            progress(100);
            return course;
        }
    }
}
