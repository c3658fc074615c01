/*
 * Carries password login credentials, named by System.Text.Json attributes rather than
 * data-contract ones.
 */
using System.Text.Json.Serialization;

namespace IxriNo.Backend.Dto.Auth
{
    public class PasswordLoginRequestDtoV1
    {
        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }
    }
}
