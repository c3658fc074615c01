// Stand-in for the launcher's backend: the apis/... methods that 005's clients POST to (form body
// "data=<json>", URL-encoded) and the manifest host that 004 reads. Users, services,
// applications, news, package files and manifests come from the data folder; tokens are issued and
// kept in memory while it runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace IxriNo.Stubs.BackendStandIn
{
    public sealed class Backend
    {
        private const long cDefaultChecksumChunkSize = 1024 * 1024;
        private const int cDefaultTokenLifetimeSeconds = 3600;

        private readonly string mRoot;
        private readonly ConcurrentDictionary<string, (int UserId, DateTimeOffset Expiry)> mAccessTokens = new ConcurrentDictionary<string, (int, DateTimeOffset)>();
        private readonly ConcurrentDictionary<string, int> mRefreshTokens = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Size and checksums of each package file, worked out the first time it is asked for, as
        /// the backend indexes an upload; a file replaced later keeps its first index.
        /// </summary>
        private readonly ConcurrentDictionary<string, JsonObject> mPackageIndex = new ConcurrentDictionary<string, JsonObject>();

        public Backend(string dataFolder)
        {
            mRoot = Path.GetFullPath(dataFolder);
        }

        public async Task<IResult> HandleAsync(HttpContext context, string api, string method)
        {
            // A bearer token must be one this stand-in issued and not yet expired.
            var authorization = context.Request.Headers.Authorization.ToString();
            if (authorization.StartsWith("Bearer ", StringComparison.Ordinal)
                && !(mAccessTokens.TryGetValue(authorization.Substring(7), out var token) && token.Expiry > DateTimeOffset.UtcNow))
            {
                return Results.Unauthorized();
            }

            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            var data = form != null && form.ContainsKey("data") ? JsonNode.Parse(form["data"].ToString()).AsObject() : new JsonObject();

            switch (api + "/" + method)
            {
                case "launcher/user-login":
                    return Results.Json(Login(data));
                case "ixrino/get-service-status":
                    return Results.Json(new JsonObject { ["services"] = Read("services.json") });
                case "launcher/get-applications":
                    var type = (string)data["type"];
                    return Results.Json(new JsonObject { ["applications"] = Select("applications.json", a => string.IsNullOrEmpty(type) || (string)a["type"] == type) });
                case "ixrino/get-news":
                    return Results.Json(new JsonObject { ["news"] = Select("news.json", n => (string)n["category"] == (string)data["category"]) });
                case "ixrino/get-user-details":
                    return GetUserDetails(data);
                case "launcher/get-package-details":
                    return Results.Json(new JsonObject { ["packages"] = new JsonArray(data["packages"].AsArray().Select(p => (JsonNode)GetPackageDetails(p.AsObject())).ToArray()) });
                case "launcher/get-package":
                    return await SendPackageAsync(context, data);
                default:
                    return Results.NotFound();
            }
        }

        public IResult GetManifest([FromQuery(Name = "app")] string applicationId, string version)
        {
            var path = DataPath("manifests", applicationId, version + ".xml");
            return File.Exists(path) ? Results.File(path, "text/xml") : Results.NotFound();
        }

        private JsonObject Login(JsonObject data)
        {
            var refreshToken = (string)data["refreshToken"];
            var isRefresh = refreshToken != null;
            JsonNode user;
            if (isRefresh)
            {
                user = mRefreshTokens.TryGetValue(refreshToken, out var userId) ? FindUser(u => (int)u["id"] == userId) : null;
            }
            else
            {
                user = FindUser(u => string.Equals((string)u["username"], (string)data["username"], StringComparison.OrdinalIgnoreCase)
                                     && (string)u["password"] == (string)data["password"]);
                refreshToken = NewToken();
            }

            if (user == null)
            {
                return new JsonObject { ["error"] = isRefresh ? "invalid-refresh-token" : "invalid-credentials" };
            }

            var accessToken = NewToken();
            var expiry = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ((int?)user["token-lifetime"] ?? cDefaultTokenLifetimeSeconds);
            mAccessTokens[accessToken] = ((int)user["id"], DateTimeOffset.FromUnixTimeSeconds(expiry));
            mRefreshTokens[refreshToken] = (int)user["id"];

            var studioLevels = user["studio-userlevels"]?.AsObject() ?? new JsonObject();
            return new JsonObject
            {
                ["session-token"] = NewToken(),
                ["accessToken"] = accessToken,
                ["accessTokenExpiry"] = expiry,
                ["refreshToken"] = refreshToken,
                ["userid"] = (int)user["id"],
                ["username"] = (string)user["username"],
                ["displayname"] = (string)user["displayname"],
                ["userlevel"] = (string)user["userlevel"],
                ["studio-userLevel"] = new JsonArray(studioLevels.Select(s => (JsonNode)new JsonObject { ["studio-id"] = s.Key, ["userlevel"] = (string)s.Value }).ToArray()),
            };
        }

        private IResult GetUserDetails(JsonObject data)
        {
            var user = data["id"] != null
                ? FindUser(u => (int)u["id"] == (int)data["id"])
                : FindUser(u => string.Equals((string)u["username"], (string)data["username"], StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return Results.NotFound();
            }

            var result = new JsonObject { ["id"] = (int)user["id"], ["username"] = (string)user["username"] };
            if (user["avatar-uri"] != null)
            {
                result["avatar-uri"] = (string)user["avatar-uri"];
            }
            return Results.Json(result);
        }

        /// <summary>
        /// Answers with the names as asked; an unversioned package gets no "version".
        /// </summary>
        private JsonObject GetPackageDetails(JsonObject package)
        {
            var result = new JsonObject { ["name"] = (string)package["name"], ["category"] = (string)package["category"] };
            if (package["subcategory"] != null)
            {
                result["subcategory"] = (string)package["subcategory"];
            }
            if (!string.IsNullOrEmpty((string)package["version"]))
            {
                result["version"] = (string)package["version"];
            }

            var path = PackagePath(package);
            if (!File.Exists(path))
            {
                result["error"] = "package-not-found";
                return result;
            }

            foreach (var item in mPackageIndex.GetOrAdd(path, IndexPackage))
            {
                result[item.Key] = item.Value.DeepClone();
            }
            return result;
        }

        private JsonObject IndexPackage(string path)
        {
            var chunkSize = (long?)Read("settings.json")?["checksum-chunk-size"] ?? cDefaultChecksumChunkSize;
            var content = File.ReadAllBytes(path);
            var chunks = new JsonObject();
            for (long offset = 0; offset < content.Length; offset += chunkSize)
            {
                chunks[offset.ToString()] = Convert.ToHexStringLower(SHA256.HashData(content.AsSpan((int)offset, (int)Math.Min(chunkSize, content.Length - offset))));
            }

            return new JsonObject
            {
                ["size"] = content.Length,
                ["checksum"] = Convert.ToHexStringLower(SHA256.HashData(content)),
                ["checksum-chunk-size"] = chunkSize,
                ["checksum-chunks"] = chunks,
            };
        }

        /// <summary>
        /// Sends the package file, or with "Range: bytes=N-" (or N-M) the part asked for as 206.
        /// </summary>
        private async Task<IResult> SendPackageAsync(HttpContext context, JsonObject package)
        {
            var path = PackagePath(package);
            if (!File.Exists(path))
            {
                return Results.NotFound();
            }

            long length = new FileInfo(path).Length;
            long first = 0, last = length - 1;
            var range = Regex.Match(context.Request.Headers.Range.ToString(), @"^bytes=(\d+)-(\d*)$");
            if (range.Success)
            {
                first = long.Parse(range.Groups[1].Value);
                if (range.Groups[2].Value.Length > 0)
                {
                    last = Math.Min(last, long.Parse(range.Groups[2].Value));
                }
                if (first > last)
                {
                    context.Response.Headers.ContentRange = $"bytes */{length}";
                    return Results.StatusCode(StatusCodes.Status416RangeNotSatisfiable);
                }
                context.Response.StatusCode = StatusCodes.Status206PartialContent;
                context.Response.Headers.ContentRange = $"bytes {first}-{last}/{length}";
            }

            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = last - first + 1;
            await context.Response.SendFileAsync(path, first, last - first + 1);
            return Results.Empty;
        }

        private string PackagePath(JsonObject package)
        {
            return DataPath(new[] { "packages", (string)package["category"], (string)package["subcategory"], (string)package["version"], package["name"] + ".package" }
                                .Where(part => !string.IsNullOrEmpty(part)).ToArray());
        }

        /// <summary>
        /// A path under the data folder; parts that would lead out of it give a path that does not exist.
        /// </summary>
        private string DataPath(params string[] parts)
        {
            var path = Path.GetFullPath(Path.Combine(mRoot, Path.Combine(parts)));
            return path.StartsWith(mRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : string.Empty;
        }

        private JsonNode Read(string fileName)
        {
            var path = DataPath(fileName);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }

        private JsonArray Select(string fileName, Func<JsonNode, bool> predicate)
        {
            return new JsonArray((Read(fileName)?.AsArray() ?? new JsonArray()).Where(predicate).Select(node => node.DeepClone()).ToArray());
        }

        private JsonNode FindUser(Func<JsonNode, bool> predicate)
        {
            return (Read("users.json")?.AsArray() ?? new JsonArray()).FirstOrDefault(predicate);
        }

        private static string NewToken()
        {
            return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        }
    }
}
