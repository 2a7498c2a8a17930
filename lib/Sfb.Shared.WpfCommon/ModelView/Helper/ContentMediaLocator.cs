using System;
using System.IO;
using Sfb.Shared.Communication;

namespace CommonWPFLib.ModelView.Helper
{
    /// <summary>
    /// Locates the media file of a course content node: ContainerFolder/FileGuid+ContentExtension in the offline content folder or on the media server.
    /// </summary>
    public static class ContentMediaLocator
    {
        /// <summary>
        /// Gets the address of a content node's media file.
        /// </summary>
        /// <param name="content">The content node.</param>
        /// <param name="offline">if set to <c>true</c> the file is read from <paramref name="offlineDataPath"/>; otherwise it is streamed from <paramref name="mediaServerAddress"/>.</param>
        /// <param name="offlineDataPath">The offline content folder of the course.</param>
        /// <param name="mediaServerAddress">The host and path of the media server.</param>
        /// <param name="useSsl">if set to <c>true</c> the media server is asked over https; otherwise over http.</param>
        /// <returns>The address.</returns>
        public static Uri GetMediaUri(ContentDataMessage content, bool offline, string offlineDataPath, string mediaServerAddress, bool useSsl)
        {
            var file = content.FileGuid + content.ContentExtension;
            if (offline)
            {
                return new Uri(Path.Combine(offlineDataPath, content.ContainerFolder ?? string.Empty, file));
            }

            var scheme = useSsl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            return new Uri($"{scheme}://{mediaServerAddress.Trim('/')}/{content.ContainerFolder}/{file}");
        }
    }
}
