/*
 * Holds a token response read by Json.NET, mapping snake_case fields access_token, expires_in and
 * token_type onto properties.
 */
using Newtonsoft.Json;

namespace LanlaZa.Mobile.HttpHandling.Authentication.Dto
{
    public class TokenResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
