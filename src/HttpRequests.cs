/*
 * Sends blocking HTTP GET, POST, JSON POST and PUT requests, each through a fresh HttpClient with
 * a five-second timeout that is disposed after the call. Every exception, including timeouts and
 * network errors, is caught and turned into a synthetic 500 response. Callers must therefore check
 * StatusCode instead of catching exceptions, and cannot tell a local failure from a real server
 * 500.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

namespace CLCore
{
    public static class HttpRequests
    {
        /// <summary>
        /// Error message boxes appear only when this flag is true and a debugger is attached.
        /// </summary>
        static bool DebugMode = false;

        public static HttpResponseMessage GET(string Uri)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(5);
            try
            {
                // .Result blocks until the request completes, and failures surface as
                // AggregateException, which the general catch also handles.
                return client.GetAsync(Uri).Result;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached && DebugMode)
                {
                    MessageBox.Show(e.Message);
                }
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.InternalServerError
                };
            }
            finally
            {
                // GetAsync buffers the response body by default, so the returned message stays
                // readable after the client is disposed.
                client.Dispose();
            }
        }

        public static HttpResponseMessage POST(string Uri, string Content)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(5);
            try
            {
                // Raw UTF-8 bytes are sent without any Content-Type header, unlike JsonPOST.
                var content = new ByteArrayContent(Encoding.UTF8.GetBytes(Content));
                return client.PostAsync(Uri, content).Result;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached && DebugMode)
                {
                    MessageBox.Show(e.Message);
                }
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.InternalServerError
                };
            }
            finally
            {
                client.Dispose();
            }
        }

        public static HttpResponseMessage JsonPOST<T>(string Uri, T Model)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(5);
            try
            {
                // Serializes with default Json.NET settings and labels the body application/json
                // with UTF-8 charset.
                var content = new StringContent(
                       JsonConvert.SerializeObject(Model),
                       Encoding.UTF8,
                       "application/json");
                return client.PostAsync(Uri, content).Result;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached && DebugMode)
                {
                    MessageBox.Show(e.Message);
                }
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.InternalServerError
                };
            }
            finally
            {
                client.Dispose();
            }
        }

        public static HttpResponseMessage PUT(string Uri, string Content)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(5);
            try
            {
                var content = new ByteArrayContent(Encoding.UTF8.GetBytes(Content));
                // The body is encoded the same way as in POST, with no Content-Type set.
                return client.PutAsync(Uri, content).Result;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached && DebugMode)
                {
                    MessageBox.Show(e.Message);
                }
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.InternalServerError
                };
            }
            finally
            {
                client.Dispose();
            }
        }
    }
}
