/*
 * Reads a game server's details and its client build manifest, as a RemoteVersion, from the site
 * API. GetServerAsync always sends a GET. GetClientRemoteVersionAsync goes through a static cache
 * that every instance shares, keyed by the trimmed slug without regard to case. A good result is
 * served for 60 seconds. A throttled request blocks new fetches for 45 seconds, and during that
 * time the last good result, or an error, is returned. InvalidateRemoteCache drops entries early.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CLCore.Updater;
using Newtonsoft.Json;

namespace CLCore.Api
{
    public class ServerClient
    {
        private readonly HttpClient _http;
        // Cache en memoria por slug para GET /client. Se invalida via InvalidateRemoteCache(slug).
        private static readonly ConcurrentDictionary<string, CacheEntry> RemoteCache =
            new ConcurrentDictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);
        private static readonly TimeSpan RemoteCacheTtl = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Remote and FetchedUtc record the last good fetch. RateLimitedUntilUtc, when set, blocks
        /// requests for the slug until that time.
        /// </summary>
        private sealed class CacheEntry
        {
            public RemoteVersion Remote;
            public DateTime FetchedUtc;
            public DateTime? RateLimitedUntilUtc;
        }

        public ServerClient(HttpClient http = null)
        {
            _http = http ?? ApiHttp.Shared;
        }

        public async Task<ServerDetailDto> GetServerAsync(string slug, CancellationToken cancellation = default)
        {
            if (string.IsNullOrWhiteSpace(slug))
                throw new ArgumentException("Falta el slug del servidor.", nameof(slug));
            var url = ApiConfig.Url("api/v1/servers/" + Uri.EscapeDataString(slug.Trim()));
            using (var response = await _http.GetAsync(url, cancellation).ConfigureAwait(false))
            {
                await ApiHttp.EnsureSuccessAsync(response, cancellation).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var dto = JsonConvert.DeserializeObject<ServerDetailDto>(body);
                // An empty body, or one without a slug, throws rather than returning a half-filled
                // DTO.
                if (dto == null || string.IsNullOrWhiteSpace(dto.Slug))
                    throw new InvalidOperationException("Respuesta de servidor invalida para slug " + slug);
                return dto;
            }
        }

        public async Task<RemoteVersion> GetClientRemoteVersionAsync(string slug, CancellationToken cancellation = default)
        {
            return await GetClientRemoteVersionAsync(slug, forceRefresh: false, cancellation).ConfigureAwait(false);
        }

        /// <param name="forceRefresh">
        /// Opcional: ignora el cache en memoria y fuerza un GET fresco.
        /// </param>
        public async Task<RemoteVersion> GetClientRemoteVersionAsync(string slug, bool forceRefresh, CancellationToken cancellation = default)
        {
            if (string.IsNullOrWhiteSpace(slug))
                throw new ArgumentException("Falta el slug del servidor.", nameof(slug));

            var key = slug.Trim();
            CacheEntry entry;
            // Fresh hit: with Remote fetched at t=0, calls made before t=60s return it without a
            // request, unless forceRefresh is set.
            if (!forceRefresh && RemoteCache.TryGetValue(key, out entry) && entry != null &&
                entry.Remote != null &&
                DateTime.UtcNow - entry.FetchedUtc < RemoteCacheTtl)
                return entry.Remote;

            // Negative cache for 429-throttled slugs
            if (!forceRefresh && RemoteCache.TryGetValue(key, out entry) && entry != null &&
                entry.RateLimitedUntilUtc.HasValue && entry.RateLimitedUntilUtc.Value > DateTime.UtcNow)
            {
                // Inside a throttle window the last good Remote is returned even when it is older
                // than the TTL. For example, if it was fetched at t=0 and throttled at t=70, calls
                // until t=115 still get the t=0 result.
                if (entry.Remote != null)
                    return entry.Remote;
                // With no earlier result there is nothing to serve, so the call fails without
                // sending a request.
                throw new HttpRequestException("Demasiadas peticiones al servidor. Esperá un momento e intentá de nuevo.");
            }

            var url = ApiConfig.Url("api/v1/servers/" + Uri.EscapeDataString(key) + "/client");
            try
            {
                using (var response = await _http.GetAsync(url, cancellation).ConfigureAwait(false))
                {
                    await ApiHttp.EnsureSuccessAsync(response, cancellation).ConfigureAwait(false);
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var dto = JsonConvert.DeserializeObject<RemoteVersion>(body);
                    // An invalid manifest throws InvalidOperationException, which the catch below
                    // does not handle, so the cache keeps its previous entry.
                    if (dto == null || string.IsNullOrWhiteSpace(dto.Version))
                        throw new InvalidOperationException("RemoteVersion invalido para slug " + slug);
                    // A successful fetch replaces the whole entry, which clears any throttle mark
                    // and restarts the 60-second window.
                    RemoteCache[key] = new CacheEntry { Remote = dto, FetchedUtc = DateTime.UtcNow, RateLimitedUntilUtc = null };
                    return dto;
                }
            }
            catch (HttpRequestException ex)
            {
                // Throttling is recognized only by this text in the exception message. Other HTTP
                // failures are rethrown without touching the cache.
                if (ex.Message != null && ex.Message.IndexOf("Demasiadas peticiones", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // 429: cache negative result 45s so we don't spam.
                    CacheEntry prev;
                    RemoteCache.TryGetValue(key, out prev);
                    // Keeps the previous Remote and FetchedUtc so that the throttle branch above
                    // can still serve them.
                    RemoteCache[key] = new CacheEntry
                    {
                        Remote = prev != null ? prev.Remote : null,
                        FetchedUtc = prev != null ? prev.FetchedUtc : DateTime.MinValue,
                        RateLimitedUntilUtc = DateTime.UtcNow.AddSeconds(45)
                    };
                }
                throw;
            }
        }

        /// <summary>
        /// Limpia el cache del manifest para un slug, o todo el cache si no se indica slug,
        /// sin esperar el TTL de 60s.
        /// </summary>
        public static void InvalidateRemoteCache(string slug = null)
        {
            // A null or whitespace slug clears every entry. Otherwise the slug is trimmed to match
            // the keys written by GetClientRemoteVersionAsync, and the comparer ignores case.
            if (string.IsNullOrWhiteSpace(slug))
            {
                RemoteCache.Clear();
                return;
            }
            CacheEntry removed;
            RemoteCache.TryRemove(slug.Trim(), out removed);
        }
    }
}
