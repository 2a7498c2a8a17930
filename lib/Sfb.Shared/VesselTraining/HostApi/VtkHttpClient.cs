using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Sfb.Shared.VesselTraining.HostApi
{
    /// <summary>
    /// Posts JSON to the VTK host API and reads its JSON answer. Creating it connects to nothing.
    /// </summary>
    public class VtkHttpClient
    {
        private readonly string url;

        private readonly HttpClient http;

        /// <summary>
        /// Initializes a new instance of the <see cref="VtkHttpClient"/> class.
        /// </summary>
        /// <param name="url">The base address of the API (may be empty where the API is not used).</param>
        /// <param name="timeoutSeconds">The time a call may take.</param>
        public VtkHttpClient(string url, int timeoutSeconds)
        {
            this.url = (url ?? string.Empty).TrimEnd('/');
            this.http = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
        }

        /// <summary>
        /// Posts a request to a path of the API.
        /// </summary>
        /// <typeparam name="TRequest">The request type.</typeparam>
        /// <typeparam name="TResponse">The answer type.</typeparam>
        /// <param name="path">The path below the base address.</param>
        /// <param name="request">The request.</param>
        /// <returns>The answer.</returns>
        /// <exception cref="HttpRequestException">The host answered with an error status.</exception>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string path, TRequest request)
        {
            var body = new MemoryStream();
            new DataContractJsonSerializer(typeof(TRequest)).WriteObject(body, request);
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            using (var response = await this.http.PostAsync(this.url + "/" + path, content).ConfigureAwait(false))
            {
                var answer = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{path}: {(int)response.StatusCode} {Encoding.UTF8.GetString(answer)}");
                }

                return (TResponse)new DataContractJsonSerializer(typeof(TResponse)).ReadObject(new MemoryStream(answer));
            }
        }
    }
}
