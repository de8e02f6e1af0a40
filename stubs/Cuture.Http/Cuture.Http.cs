// Stands in for Cuture.Http (fluent HTTP requests): a request built from a URL string, sent on HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cuture.Http
{
    public static class HttpRequestExtensions
    {
        public static HttpRequest CreateHttpRequest(this string url)
        {
            return new HttpRequest(new Uri(url));
        }
    }

    public class HttpRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Uri uri;

        public HttpRequest(Uri uri) { this.uri = uri; }

        public HttpMethod Method { get; set; } = HttpMethod.Get;

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>Sends the request; failures come back in Exception with Data left null.</summary>
        public async Task<HttpOperationResult<string>> TryGetAsStringAsync()
        {
            var result = new HttpOperationResult<string>();
            try
            {
                var message = new HttpRequestMessage(Method, uri);
                foreach (var header in Headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                result.ResponseMessage = await client.SendAsync(message);
                result.Data = await result.ResponseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }

    public class HttpOperationResult<T>
    {
        public T Data { get; set; }
        public HttpResponseMessage ResponseMessage { get; set; }
        public Exception Exception { get; set; }
    }
}
