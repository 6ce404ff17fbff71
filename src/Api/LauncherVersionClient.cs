/*
 * Fetches the launcher's release record for a channel from the site API and maps it to the
 * updater's RemoteVersion. GetVersionAsync builds the query, sends a GET and deserializes the
 * camelCase JSON into LauncherVersionDto. GetAsRemoteVersionAsync passes that result to the static
 * ToRemoteVersion mapper, which can also be called on its own.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CLCore.Updater;
using Newtonsoft.Json;

namespace CLCore.Api
{
    public class LauncherVersionDto
    {
        [JsonProperty("launcherVersion")]
        public string LauncherVersion { get; set; }

        [JsonProperty("launcherUrl")]
        public string LauncherUrl { get; set; }

        [JsonProperty("launcherSha256")]
        public string LauncherSha256 { get; set; }

        /// <summary>
        /// Fallback hash that ToRemoteVersion reads when launcherSha256 is null, empty or
        /// whitespace.
        /// </summary>
        [JsonProperty("sha256")]
        public string Sha256 { get; set; }

        [JsonProperty("installerUrl")]
        public string InstallerUrl { get; set; }

        [JsonProperty("installerSha256")]
        public string InstallerSha256 { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("mandatory")]
        public bool Mandatory { get; set; }

        [JsonProperty("changelog")]
        public string Changelog { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("publishedAt")]
        public string PublishedAt { get; set; }
    }

    public class LauncherVersionClient
    {
        private readonly HttpClient _http;

        /// <summary>
        /// A null argument selects ApiHttp.Shared.
        /// </summary>
        public LauncherVersionClient(HttpClient http = null)
        {
            _http = http ?? ApiHttp.Shared;
        }

        public async Task<LauncherVersionDto> GetVersionAsync(string channel = "stable", CancellationToken cancellation = default)
        {
            var path = "api/v1/launcher/version";
            // A null or whitespace channel sends no query at all; otherwise the channel is trimmed
            // and escaped, so "  beta " becomes ?channel=beta.
            if (!string.IsNullOrWhiteSpace(channel))
                path += "?channel=" + Uri.EscapeDataString(channel.Trim());
            var url = ApiConfig.Url(path);
            using (var response = await _http.GetAsync(url, cancellation).ConfigureAwait(false))
            {
                await ApiHttp.EnsureSuccessAsync(response, cancellation).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body of JSON null deserializes to null and is replaced by an empty DTO, so
                // this method never returns null.
                return JsonConvert.DeserializeObject<LauncherVersionDto>(body) ?? new LauncherVersionDto();
            }
        }

        /// <summary>Compat: devuelve la version del launcher como RemoteVersion.</summary>
        public async Task<RemoteVersion> GetAsRemoteVersionAsync(string channel = "stable", CancellationToken cancellation = default)
        {
            var dto = await GetVersionAsync(channel, cancellation).ConfigureAwait(false);
            return ToRemoteVersion(dto);
        }

        public static RemoteVersion ToRemoteVersion(LauncherVersionDto dto)
        {
            // A null DTO yields an empty RemoteVersion instead of throwing.
            if (dto == null)
                return new RemoteVersion();
            // The hash prefers launcherSha256 over sha256, and Message falls back to notes only
            // when changelog is null, so an empty changelog still wins. The DTO's LauncherVersion
            // fills both LauncherVersion and Version.
            var sha = !string.IsNullOrWhiteSpace(dto.LauncherSha256) ? dto.LauncherSha256 : dto.Sha256;
            return new RemoteVersion
            {
                LauncherVersion = dto.LauncherVersion,
                LauncherUrl = dto.LauncherUrl,
                InstallerUrl = dto.InstallerUrl,
                LauncherSha256 = sha,
                Message = dto.Changelog ?? dto.Notes,
                Version = dto.LauncherVersion
            };
        }
    }
}
