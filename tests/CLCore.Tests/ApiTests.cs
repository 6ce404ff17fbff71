/*
 * Drives the CLCore API clients against FakeApi on the address the configured base URI names, each
 * test opening its own FakeApi in a using block so the port is free for the next. Replies are set
 * per path and query before each call, and the checks cover both what the client returns and what
 * FakeApi recorded. Process-wide state, meaning the ServerClient version cache and
 * AuthSession.Current, is reset at the start or in a finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CLCore.Api;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CLCore.Tests
{
    // The Api clients as the launcher builds them: default constructor, ApiHttp.Shared, and the
    // base address read from App.config.
    public class ApiTests
    {
        /// <summary>
        /// The expected value has no spaces or trailing slash, so the setting is trimmed on read;
        /// ApiConfig.Url then puts back one slash between base and path.
        /// </summary>
        [Fact]
        public void ApiBaseUriComesFromAppConfig()
        {
            // App.config holds " http://127.0.0.1:5081/ ".
            Assert.Equal(FakeApi.BaseUri.TrimEnd('/'), CLServerConfig.APIBaseUri);
        }

        [Fact]
        public async Task LauncherVersionForChannel()
        {
            using (var api = new FakeApi())
            {
                // The reply is keyed to channel=beta while the call passes " beta ", so the
                // channel must be trimmed or FakeApi answers 404; launcherVersion, sha256 and
                // notes land in Version, LauncherSha256 and Message.
                api.Reply("/api/v1/launcher/version?channel=beta", 200,
                    "{\"launcherVersion\":\"2.1.0\",\"launcherUrl\":\"http://dl/l.exe\",\"sha256\":\"ab12\",\"notes\":\"Arreglos\"}");

                var remote = await new LauncherVersionClient().GetAsRemoteVersionAsync(" beta ");

                Assert.Equal("2.1.0", remote.Version);
                Assert.Equal("http://dl/l.exe", remote.LauncherUrl);
                Assert.Equal("ab12", remote.LauncherSha256);
                Assert.Equal("Arreglos", remote.Message);
            }
        }

        [Fact]
        public async Task NewsFeedWithSponsor()
        {
            using (var api = new FakeApi())
            {
                // The snake_case image_url must land in ImageUrl; the sponsor carries only a
                // brand.
                api.Reply("/api/v1/launcher/news", 200,
                    "{\"news\":[{\"id\":7,\"title\":\"Parche 2\",\"image_url\":\"http://img/7.png\"}],\"sponsor\":{\"brand\":\"Hosty\"}}");

                var feed = await new NewsClient().GetFeedAsync();

                Assert.Equal("Parche 2", feed.News.Single().Title);
                Assert.Equal("http://img/7.png", feed.News[0].ImageUrl);
                Assert.Equal("Hosty", feed.Sponsor.Brand);
            }
        }

        [Fact]
        public async Task ServerDetailMapsIntoConfiguration()
        {
            using (var api = new FakeApi())
            {
                // The detail gives no game host, executable or build flag, so the asserts below
                // fix the defaults: game host from login_host, "Conquer.exe", and a client build
                // with only current_build given.
                api.Reply("/api/v1/servers/alpha", 200,
                    "{\"slug\":\"alpha\",\"name\":\"Alpha\",\"game_version\":5617,\"promotion\":{\"is_featured\":true}," +
                    "\"login_host\":\"login.alpha\",\"login_port\":9958,\"game_port\":5816,\"use_dx9\":true," +
                    "\"current_build\":{\"is_servable\":true}}");
                // A 200 with an empty object must raise InvalidOperationException rather than map
                // into a blank server.
                api.Reply("/api/v1/servers/broken", 200, "{}");
                var client = new ServerClient();

                var server = ServerMapper.FromDetail(await client.GetServerAsync("alpha"));

                Assert.Equal("Alpha", server.ServerName);
                Assert.Equal(5617u, server.ServerVersion);
                Assert.Equal("login.alpha", server.GameHost);
                Assert.Equal(9958u, server.LoginPort);
                Assert.Equal(5816u, server.GamePort);
                Assert.Equal("Conquer.exe", server.ExecutableName);
                Assert.True(server.UseDirectX9 && server.HasClientBuild && server.IsFeatured);
                await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetServerAsync("broken"));
            }
        }

        [Fact]
        public async Task ClientBuildIsCachedUntilRefreshedOrInvalidated()
        {
            // The version cache outlives ServerClient instances, so it is cleared before this test
            // counts requests.
            ServerClient.InvalidateRemoteCache();
            using (var api = new FakeApi())
            {
                const string path = "/api/v1/servers/cached/client";
                api.Reply(path, 200, "{\"version\":\"1.0\"}");
                var client = new ServerClient();

                var first = await client.GetClientRemoteVersionAsync("cached");
                api.Reply(path, 200, "{\"version\":\"1.1\"}");
                // Still the first object after the reply changed to 1.1: the slug is trimmed into
                // the same cache key and no request goes out.
                Assert.Same(first, await client.GetClientRemoteVersionAsync(" cached "));
                Assert.Equal("1.1", (await client.GetClientRemoteVersionAsync("cached", forceRefresh: true)).Version);

                api.Reply(path, 200, "{\"version\":\"1.2\"}");
                ServerClient.InvalidateRemoteCache("cached");
                Assert.Equal("1.2", (await client.GetClientRemoteVersionAsync("cached")).Version);
                // Three requests: the first call, the forced refresh and the call after
                // invalidation.
                Assert.Equal(3, api.Count(path));
            }
        }

        [Fact]
        public async Task ClientBuildBacksOffAfter429AndReportsOtherFailures()
        {
            ServerClient.InvalidateRemoteCache();
            using (var api = new FakeApi())
            {
                const string path = "/api/v1/servers/busy/client";
                api.Reply(path, 429, "");
                var client = new ServerClient();

                var limited = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetClientRemoteVersionAsync("busy"));
                Assert.Contains("Demasiadas peticiones", limited.Message);
                api.Reply(path, 200, "{\"version\":\"2.0\"}");
                // After a 429 the slug keeps failing without a request, even though a 200 is now
                // set; the count stays 1 until forceRefresh.
                await Assert.ThrowsAsync<HttpRequestException>(() => client.GetClientRemoteVersionAsync("busy"));
                Assert.Equal(1, api.Count(path));
                Assert.Equal("2.0", (await client.GetClientRemoteVersionAsync("busy", forceRefresh: true)).Version);

                // No reply is set for "missing", so FakeApi answers 404 with "no existe", which
                // EnsureSuccessAsync puts into the message.
                var missing = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetClientRemoteVersionAsync("missing"));
                Assert.Contains("404", missing.Message);
                Assert.Contains("no existe", missing.Message);
            }
        }

        [Fact]
        public async Task SocialApiNeedsSignInButForStreamsAndClips()
        {
            using (var api = new FakeApi())
            {
                api.Reply("/api/v1/streams", 200, "[{\"id\":1}]");
                api.Reply("/api/v1/friends", 200, "");
                var social = new SocialApi();
                try
                {
                    Assert.Single(await social.RequestAsync("GET", "api/v1/streams"));
                    // Without a token the POST must fail before sending: FakeApi records only the
                    // streams GET, and that one has no Authorization header.
                    await Assert.ThrowsAsync<InvalidOperationException>(() => social.RequestAsync("POST", "api/v1/friends", new { name = "Ana" }));
                    Assert.Null(api.Requests.Single().Authorization);

                    AuthSession.Current.AccessToken = "tok-1";
                    // A leading slash still reaches /api/v1/friends, the empty reply body comes
                    // back as a JObject, and the body goes out as compact JSON.
                    var reply = await social.RequestAsync("POST", "/api/v1/friends", new { name = "Ana" });

                    Assert.IsType<JObject>(reply);
                    var sent = api.Requests.Last();
                    Assert.Equal("POST /api/v1/friends Bearer tok-1 {\"name\":\"Ana\"}",
                        sent.Method + " " + sent.Path + " " + sent.Authorization + " " + sent.Body);
                }
                finally
                {
                    // The token lives on the process-wide session, so it is cleared and
                    // ApplyToHttp drops the header from ApiHttp.Shared for later tests.
                    AuthSession.Current.AccessToken = null;
                    AuthSession.ApplyToHttp();
                }
            }
        }

        [Fact]
        public async Task HttpRequestsBlockAndTurnFailuresInto500()
        {
            using (var api = new FakeApi())
            {
                api.Reply("/status", 200, "ok");
                var get = HttpRequests.GET(FakeApi.BaseUri + "status");
                Assert.Equal("ok", await get.Content.ReadAsStringAsync());
                // No reply is set for /save, so the 404 comes back as a status, not an exception.
                Assert.Equal(HttpStatusCode.NotFound, HttpRequests.JsonPOST(FakeApi.BaseUri + "save", new { id = 3 }).StatusCode);
                Assert.Equal("{\"id\":3}", api.Requests.Last().Body);
            }

            // Binding port 0 and then stopping leaves a port nobody listens on, so the failed
            // connection must show up as status 500.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            Assert.Equal(HttpStatusCode.InternalServerError, HttpRequests.GET("http://127.0.0.1:" + port + "/").StatusCode);
        }
    }
}
