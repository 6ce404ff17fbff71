/*
 * Runs a small HTTP server on a background thread that answers each exact path and query with the
 * status and body set through Reply, or with 404 and "no existe", and logs every request. One lock
 * on the reply table guards both the table and the request log, because the test thread and the
 * serving thread touch both. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

// The tests share one port, AuthSession.Current and ApiHttp.Shared, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CLCore.Tests
{
    public class ReceivedRequest
    {
        public string Method;
        public string Path;
        public string Authorization;
        public string Body;
    }

    // A web API of the test's own on the address that App.config gives as ApiBaseUri: answers each
    // path and query with the reply set for it, 404 otherwise, and records what it received.
    public sealed class FakeApi : IDisposable
    {
        /// <summary>
        /// Must match the ApiBaseUri setting, or the clients under test call an address nobody
        /// serves.
        /// </summary>
        public const string BaseUri = "http://127.0.0.1:5081/";
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keyed by the raw path and query as HttpListener reports them, so "?channel=beta" is part
        /// of the key.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, string>> _replies = new Dictionary<string, Tuple<int, string>>();
        public readonly List<ReceivedRequest> Requests = new List<ReceivedRequest>();

        public FakeApi()
        {
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Reply(string pathAndQuery, int status, string body)
        {
            // A later reply for the same key replaces the earlier one, which the cache tests rely
            // on.
            lock (_replies)
                _replies[pathAndQuery] = Tuple.Create(status, body);
        }

        public int Count(string path)
        {
            lock (_replies)
                return Requests.Count(r => r.Path == path);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Close in Dispose makes GetContext throw, and the catch below ends the
                    // thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                Tuple<int, string> reply;
                lock (_replies)
                {
                    // The request is logged before the response is written, so the log already
                    // holds it when the client gets its answer.
                    Requests.Add(new ReceivedRequest
                    {
                        Method = request.HttpMethod,
                        Path = request.Url.PathAndQuery,
                        Authorization = request.Headers["Authorization"],
                        Body = new StreamReader(request.InputStream).ReadToEnd()
                    });
                    if (!_replies.TryGetValue(request.Url.PathAndQuery, out reply))
                        reply = Tuple.Create(404, "no existe");
                }
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
