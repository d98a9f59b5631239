/*
 * Stand-in for the core library's API contract (Eonevpn.Core.API): the paths and JSON shapes of the
 * VPN service's admin API. The stand-in API server (stubs/ApiServer) compiles this same file, so the
 * clients and the server share one definition.
 */
using System.Text.Json;

namespace Eonevpn.Core.API
{
    public static class ApiPaths
    {
        public const string Login = "/api/auth/login";
        public const string Refresh = "/api/auth/refresh";
        /// <summary>
        /// A page of services: ?page=&amp;size=&amp;keyword=; one service: /{subId}.
        /// </summary>
        public const string Services = "/api/services";
        /// <summary>
        /// A page of notices: ?page=&amp;size=; one notice: /{no}.
        /// </summary>
        public const string Notices = "/api/notices";
        /// <summary>
        /// The latest version of the program: ?appType=.
        /// </summary>
        public const string AppVersion = "/api/app/version";

        /// <summary>
        /// The JSON names of both sides: camelCase.
        /// </summary>
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    }
}

namespace Eonevpn.Core.API.ApiModels
{
    public class ApiResponse<T>
    {
        public T? Data { get; set; }
        public Pagination Pagination { get; set; } = new();
    }

    public class Pagination
    {
        public int TotalElements { get; set; }
        public int TotalPages { get; set; }
    }

    public class Service
    {
        public string SubId { get; set; } = string.Empty;
        /// <summary>
        /// A SrvTypeCode name, or null for an empty slot.
        /// </summary>
        public string? SrvType { get; set; }
        public string? PayType { get; set; }
        public string? PubIp { get; set; }
        public string? EndDate { get; set; }
        public string? ConnectType { get; set; }
        /// <summary>
        /// "Y" or "N".
        /// </summary>
        public string ServiceEndedYn { get; set; } = "N";
    }

    public class Notice
    {
        public int? No { get; set; }
        public string? Title { get; set; }
        public string? RegDate { get; set; }
    }

    public class NoticeDetail : Notice
    {
        /// <summary>
        /// The notice as HTML.
        /// </summary>
        public string? Content { get; set; }
    }

    public class LoginRequest
    {
        public string UserId { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class RefreshRequest
    {
        public string RefreshToken { get; set; } = string.Empty;
    }

    public class TokenResponse
    {
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        /// <summary>
        /// "main" or "sub".
        /// </summary>
        public string MemberType { get; set; } = string.Empty;
    }

    public class VersionResponse
    {
        public string Version { get; set; } = string.Empty;
    }
}
