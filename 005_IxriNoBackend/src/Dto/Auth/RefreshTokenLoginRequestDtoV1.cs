/*
 * Carries a refresh token, named for System.Text.Json serialization.
 */
using System.Text.Json.Serialization;

namespace IxriNo.Backend.Dto.Auth
{
    public class RefreshTokenLoginRequestDtoV1
    {
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
