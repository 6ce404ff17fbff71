/*
 * Turns a non-success HTTP response into an HttpRequestException whose message carries the status
 * and, for anything but 429, the response body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CLCore.Api
{
    public static class ApiHttp
    {
        // HttpClient compartido por los clientes del API cuando no se les pasa uno.
        public static HttpClient Shared { get; } = new HttpClient();

        public static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellation)
        {
            if (response.IsSuccessStatusCode)
                return;
            // ServerClient reconoce el 429 por este texto.
            if ((int)response.StatusCode == 429)
                throw new HttpRequestException("Demasiadas peticiones al servidor. Esperá un momento e intentá de nuevo.");
            // Cancellation is checked only after the 429 case, so a rate-limited reply throws its
            // own message even for a cancelled call.
            cancellation.ThrowIfCancellationRequested();
            // A 404 with body "no existe" gives "El servidor respondió 404 (NotFound): no existe";
            // missing content leaves the text after the colon empty.
            var body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new HttpRequestException("El servidor respondió " + (int)response.StatusCode + " (" + response.StatusCode + "): " + body);
        }
    }
}
