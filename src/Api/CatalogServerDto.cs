/*
 * Shapes for reading the server catalog with Json.NET; each JsonProperty attribute maps a
 * snake_case JSON field to its property.
 */
using Newtonsoft.Json;

namespace CLCore.Api
{
    public class CatalogServerDto
    {
        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so an entry without game_version stays null instead of 0.
        /// </summary>
        [JsonProperty("game_version")]
        public int? GameVersion { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("has_client_build")]
        public bool HasClientBuild { get; set; }

        [JsonProperty("score")]
        public double Score { get; set; }

        /// <summary>
        /// Null when the entry has no promotion object.
        /// </summary>
        [JsonProperty("promotion")]
        public PromotionDto Promotion { get; set; }
    }

    public class PromotionDto
    {
        [JsonProperty("is_featured")]
        public bool IsFeatured { get; set; }
    }

    public class ServerMediaDto
    {
    }
}
