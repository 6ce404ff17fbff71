/*
 * Sends JSON requests of any HTTP method to the site API and returns the parsed reply as a JToken.
 * RequestAsync checks the session, calls AuthSession.ApplyToHttp, serializes the body, sends it
 * through the injected or shared HttpClient and parses the reply.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CLCore.Api
{
    public class SocialApi
    {
        private readonly HttpClient _http;

        public SocialApi(HttpClient http = null)
        {
            _http = http ?? ApiHttp.Shared;
        }

        public async Task<JToken> RequestAsync(string method, string relativePath, object body = null, CancellationToken cancellation = default)
        {
            // Without a logged-in session, only paths that begin with api/v1/streams or
            // api/v1/clips go ahead. Any other path throws before a request is built.
            if (!AuthSession.Current.IsLoggedIn &&
                !relativePath.StartsWith("api/v1/streams", StringComparison.OrdinalIgnoreCase) &&
                !relativePath.StartsWith("api/v1/clips", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Iniciá sesión con Discord para usar esta función.");

            AuthSession.ApplyToHttp();
            var url = ApiConfig.Url(relativePath.TrimStart('/'));
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                // GET requests never carry a body. A string body is sent as it is, and any other
                // object is serialized by Json.NET.
                if (body != null && !string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase))
                {
                    var json = body is string s ? s : JsonConvert.SerializeObject(body);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                using (var response = await _http.SendAsync(request, cancellation).ConfigureAwait(false))
                {
                    await ApiHttp.EnsureSuccessAsync(response, cancellation).ConfigureAwait(false);
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An empty or whitespace reply becomes an empty JObject, so callers never get
                    // null.
                    if (string.IsNullOrWhiteSpace(text))
                        return new JObject();
                    return JToken.Parse(text);
                }
            }
        }
    }
}
