/*
 * Runs the CLCore library once from start to end and prints each result: the stable launcher
 * build, news and sponsor, two server details mapped and merged with local preferences, each
 * client build, social API calls before and after a sign-in, screen settings and a file index in a
 * throwaway directory, and one line over the loader port. Every step awaits the one before. Only
 * the unknown client build has its failure caught, so any other failed call ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CLCore.Api;
using CLCore.Models;
using CLCore.Updater;
using Newtonsoft.Json;

namespace CLCore.Example
{
    // Uses CLCore as the launcher does; App.config points ApiBaseUri at the stand-in service.
    internal static class Program
    {
        private static async Task Main()
        {
            Console.WriteLine("API: " + CLServerConfig.APIBaseUri);
            var launcher = await new LauncherVersionClient().GetAsRemoteVersionAsync("stable");
            Console.WriteLine("Launcher (stable): " + launcher.Version + " from " + launcher.LauncherUrl + ": " + launcher.Message);

            var feed = await new NewsClient().GetFeedAsync();
            foreach (var item in feed.News)
                Console.WriteLine("News: " + item.Title);
            Console.WriteLine("Sponsor: " + feed.Sponsor.Brand + ", " + feed.Sponsor.Title);

            var servers = new ServerClient();
            // Both details are fetched one after the other and kept in a list, because the same
            // list feeds the mapping, the merge with preferences and the client-build lookups
            // below.
            var details = new List<ServerDetailDto> { await servers.GetServerAsync("alpha"), await servers.GetServerAsync("beta") };
            foreach (var server in details.Select(ServerMapper.FromDetail))
                Console.WriteLine("Server: " + server.ServerName + " at " + server.LoginHost + ":" + server.LoginPort + ", " + server.ExecutableName);
            // The favourite "alpha" matches a catalog slug, and the slugless server exists only
            // locally, so the merged list shows the featured, favourite and manual markers.
            var prefs = new LoaderConfig
            {
                FavoriteSlugs = new List<string> { "alpha" },
                Servers = new List<ServerConfiguration> { new ServerConfiguration { ServerName = "My own server", LoginHost = "localhost", LoginPort = 9958 } }
            };
            foreach (var server in ServerMapper.MergeCatalogWithPrefs(details, prefs))
                Console.WriteLine("  list: " + server.ServerName + (server.IsFeatured ? " [featured]" : "") +
                                  (server.IsFavorite ? " [favourite]" : "") + (server.IsManual ? " [manual]" : ""));

            foreach (var detail in details)
                Console.WriteLine("Client build of " + detail.Slug + ": " + (await servers.GetClientRemoteVersionAsync(detail.Slug)).Version);
            // A slug the service doesn't know makes the call throw HttpRequestException, and
            // printing its message lets the run go on.
            try
            {
                await servers.GetClientRemoteVersionAsync("unknown");
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("Client build of unknown: " + e.Message);
            }

            var social = new SocialApi();
            Console.WriteLine("Streams, signed out: " + (await social.RequestAsync("GET", "api/v1/streams")).ToString(Formatting.None));
            // Streams are read signed out; setting the token on the shared session is what lets
            // the friends POST and GET through.
            AuthSession.Current.AccessToken = "example-token";
            await social.RequestAsync("POST", "api/v1/friends", new { name = "Ana" });
            Console.WriteLine("Friends, signed in: " + (await social.RequestAsync("GET", "api/v1/friends")).ToString(Formatting.None));

            // A fresh GUID in "N" form (32 hex digits, no dashes) keeps each run's directory
            // apart, and the directory is deleted recursively at the end.
            var clientDirectory = Path.Combine(Path.GetTempPath(), "clcore-example-" + Guid.NewGuid().ToString("N"));
            ClientScreenSettings.Apply(clientDirectory, new ServerLaunchProfile { Resolution = " 1024 x 768 ", FullScreen = true }, 5617);
            Console.WriteLine("ini/GameSetup.ini:");
            Console.WriteLine(File.ReadAllText(Path.Combine(clientDirectory, "ini", "GameSetup.ini")).TrimEnd());
            var executable = new FileInfo(Path.Combine(clientDirectory, "Conquer.exe"));
            File.WriteAllText(executable.FullName, "client");
            var index = new ClientIndex { Version = "5617.4" };
            index.Record("Conquer.exe", executable, "0f3a");
            index.Save(clientDirectory);
            // The row was recorded as "Conquer.exe" but is looked up in lower case; a null result
            // from Find would throw on the next line.
            var row = ClientIndex.Load(clientDirectory).Find("conquer.exe");
            Console.WriteLine("Index: conquer.exe, " + row.Size + " bytes, sha256 " + row.Sha256);
            Directory.Delete(clientDirectory, true);

            var loader = new CLClient("127.0.0.1", CLServerConfig.ServerPort);
            Console.WriteLine("Loader reply: " + loader.SendAndGetMessage("hello loader").MessageString);
            loader.Disconnect();
        }
    }
}
