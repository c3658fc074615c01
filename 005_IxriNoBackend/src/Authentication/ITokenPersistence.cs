/*
 * Stores the refresh token the authentication model reads, replaces and clears.
 */
using System.Text.Json;

namespace IxriNo.Backend.Authentication
{
    public interface ITokenPersistence
    {
        string? RefreshToken { get; set; }
    }
}
