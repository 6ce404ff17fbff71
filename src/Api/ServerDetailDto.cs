/*
 * Describes one server's detail response. It adds connection, build and status fields to the
 * catalog fields inherited from CatalogServerDto, which include the Slug that GetServerAsync
 * requires.
 */
using Newtonsoft.Json;

namespace CLCore.Api
{
    public class ServerDetailDto : CatalogServerDto
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("media")]
        public System.Collections.Generic.List<ServerMediaDto> Media { get; set; }

        [JsonProperty("login_host")]
        public string LoginHost { get; set; }

        /// <summary>
        /// Nullable, so an absent or null port stays null instead of reading as 0; GamePort follows
        /// the same rule.
        /// </summary>
        [JsonProperty("login_port")]
        public uint? LoginPort { get; set; }

        [JsonProperty("game_host")]
        public string GameHost { get; set; }

        [JsonProperty("game_port")]
        public uint? GamePort { get; set; }

        [JsonProperty("executable_name")]
        public string ExecutableName { get; set; }

        /// <summary>
        /// Non-nullable bool and number fields in this class default to false or 0 when their keys
        /// are absent.
        /// </summary>
        [JsonProperty("use_dx9")]
        public bool UseDx9 { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("uptime_7d")]
        public double Uptime7d { get; set; }

        [JsonProperty("latency_ms")]
        public int? LatencyMs { get; set; }

        [JsonProperty("subdomain_url")]
        public string SubdomainUrl { get; set; }

        /// <summary>
        /// Null when the response has no current_build object.
        /// </summary>
        [JsonProperty("current_build")]
        public CurrentBuildDto CurrentBuild { get; set; }
    }

    /// <summary>
    /// Counts and sizes are nullable, so a build that lacks them keeps null rather than 0.
    /// </summary>
    public class CurrentBuildDto
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("game_version")]
        public int? GameVersion { get; set; }

        [JsonProperty("files_count")]
        public int? FilesCount { get; set; }

        [JsonProperty("total_bytes")]
        public long? TotalBytes { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("is_servable")]
        public bool IsServable { get; set; }
    }
}
