// Part of the stand-ins for the outside client libraries: the JSON-over-HTTP call that their clients share.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace StubLibraries
{
    internal static class JsonHttp
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Sends the body as JSON with the token; answers the status and the answer's text.</summary>
        public static (bool success, string body) Send(HttpMethod method, string address, string path, string token, object body = null)
        {
            using var request = new HttpRequestMessage(method, address.TrimEnd('/') + "/" + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = Client.SendAsync(request).GetAwaiter().GetResult();
            return (response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>Sends the request and reads the answer as T; an error answer throws with the server's reason.</summary>
        public static T Get<T>(HttpMethod method, string address, string path, string token, object body = null)
        {
            var (success, text) = Send(method, address, path, token, body);
            if (!success)
                throw new InvalidOperationException(text);
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
