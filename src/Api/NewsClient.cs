/*
 * Loads the launcher's news feed and sponsor card from the site API. GetFeedAsync sends a GET with
 * the injected or shared HttpClient and deserializes the snake_case JSON into NewsFeedResponse,
 * whose list holds NewsItemDto entries. DefaultSponsor supplies a built-in card for the case where
 * the whole body deserializes to null.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CLCore.Api
{
    public class NewsItemDto
    {
        /// <summary>
        /// Id is a non-nullable long, so a missing id key deserializes to 0.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("excerpt")]
        public string Excerpt { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("published_at")]
        public string PublishedAt { get; set; }
    }

    public class SponsorDto
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty("cta")]
        public string Cta { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }
    }

    public class NewsFeedResponse
    {
        [JsonProperty("news")]
        public List<NewsItemDto> News { get; set; }

        [JsonProperty("sponsor")]
        public SponsorDto Sponsor { get; set; }
    }

    public class NewsClient
    {
        private readonly HttpClient _http;

        /// <summary>
        /// Passing null uses ApiHttp.Shared.
        /// </summary>
        public NewsClient(HttpClient http = null)
        {
            _http = http ?? ApiHttp.Shared;
        }

        public async Task<NewsFeedResponse> GetFeedAsync(CancellationToken cancellation = default)
        {
            var url = ApiConfig.Url("api/v1/launcher/news");
            using (var response = await _http.GetAsync(url, cancellation).ConfigureAwait(false))
            {
                await ApiHttp.EnsureSuccessAsync(response, cancellation).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The fallback applies only when the whole body is JSON null. A body that omits
                // news or sponsor leaves that property null, so callers still need null checks.
                return JsonConvert.DeserializeObject<NewsFeedResponse>(body) ?? new NewsFeedResponse { News = new List<NewsItemDto>(), Sponsor = DefaultSponsor() };
            }
        }

        /// <summary>
        /// Builds a new instance on every call, so a caller may change the returned card without
        /// affecting later results.
        /// </summary>
        public static SponsorDto DefaultSponsor()
        {
            return new SponsorDto
            {
                Title = "Servidores privados listos",
                Subtitle = "¿Querés tu propio servidor de Conquer Online?",
                Cta = "Ver planes",
                Url = "https://www.hostingbrand.example/",
                Brand = "HostingBrand",
            };
        }
    }
}
