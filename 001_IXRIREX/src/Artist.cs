/*
 * Holds an artist's name and two streaming-service links, with JsonProperty attributes mapping
 * each property to a snake_case JSON key for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;

namespace IXRIREX
{
    public class Artist
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("apple_music_url")]
        public string ApplMusicURL { get; set; }

        [JsonProperty("spotify_url")]
        public string SpotifyUrl { get; set; }
    }
}
