/*
 * Plain data holders with no logic: ServerConfiguration is one entry of the launcher's server
 * list, ServerDatGroup groups entries, and LoaderConfig holds the local preferences that
 * ServerMapper merges with the catalog.
 */
using System.Collections.Generic;

namespace CLCore.Models
{
    // A server as the launcher lists and starts it.
    public class ServerConfiguration
    {
        public string Slug { get; set; }
        public string ServerName { get; set; }
        public uint ServerVersion { get; set; }
        public string LoginHost { get; set; }
        /// <summary>
        /// The tests expect it filled from the login host when the server detail gives no separate
        /// game host.
        /// </summary>
        public string GameHost { get; set; }
        public uint LoginPort { get; set; }
        public uint GamePort { get; set; }
        public string ExecutableName { get; set; }
        public bool EnableHostName { get; set; }
        public bool UseDirectX9 { get; set; }
        public string ServerNameMemoryAddress { get; set; }
        public string ServerIcon { get; set; }
        public string Website { get; set; }
        public bool HasClientBuild { get; set; }
        public bool IsFeatured { get; set; }
        public bool IsFavorite { get; set; }
        /// <summary>
        /// The tests expect the merge to set it on local servers that have no slug.
        /// </summary>
        public bool IsManual { get; set; }
        public ServerDatGroup Group { get; set; }
    }

    public class ServerDatGroup
    {
        public string GroupName { get; set; }
        public string GroupIcon { get; set; }
        public List<ServerConfiguration> Servers { get; set; }
    }

    // The user's local preferences: favourite slugs and the servers kept on this machine.
    public class LoaderConfig
    {
        public List<string> FavoriteSlugs { get; set; }
        public List<ServerConfiguration> Servers { get; set; }
    }
}
