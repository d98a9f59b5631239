/*
 * Stand-in for the core library's API clients (Eonevpn.Core.API). They talk to the admin API at
 * SecureSettings.Options.AdmURL, or at the environment variable ADM_URL when it is set (the setting
 * that points a run at the stand-in API server on this machine). Data requests carry the access
 * token; on a 401 the refresh token is tried once, and when that fails too the log-out is requested.
 */
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.Security;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Eonevpn.Core.API
{
    public static class ApiClientOptions
    {
        /// <summary>
        /// The base addresses that requests may go to.
        /// </summary>
        public static HashSet<string> AllowedHosts { get; set; } = new();
    }

    public static class AuthEvents
    {
        /// <summary>
        /// Raised when the server refuses the session and the refresh token too.
        /// </summary>
        public static event Action? OnLogoutRequired;

        internal static void RaiseLogoutRequired() => OnLogoutRequired?.Invoke();
    }

    public abstract class ApiClientBase : IDisposable
    {
        private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

        private static string BaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("ADM_URL");
                if (string.IsNullOrEmpty(url))
                {
                    url = SecureSettings.Options.AdmURL;
                    if (!ApiClientOptions.AllowedHosts.Contains(url))
                        throw new InvalidOperationException("허용되지 않은 호스트입니다: " + url);
                }
                return url.TrimEnd('/');
            }
        }

        protected Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body = null, string? token = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (body != null) request.Content = JsonContent.Create(body, options: ApiPaths.Json);
            if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return _http.SendAsync(request);
        }

        protected static async Task<ApiResponse<T>?> ReadAsync<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<ApiResponse<T>>(ApiPaths.Json);
        }

        /// <summary>
        /// A data request with the access token, retried once after a refresh when the server
        /// answers 401.
        /// </summary>
        protected async Task<ApiResponse<T>?> GetDataAsync<T>(string path)
        {
            using (var response = await SendAsync(HttpMethod.Get, path, token: SecureSettings.Load().AccessToken))
            {
                if (response.StatusCode != HttpStatusCode.Unauthorized) return await ReadAsync<T>(response);
            }

            if (await RefreshAsync())
            {
                using var retry = await SendAsync(HttpMethod.Get, path, token: SecureSettings.Load().AccessToken);
                if (retry.StatusCode != HttpStatusCode.Unauthorized) return await ReadAsync<T>(retry);
            }

            AuthEvents.RaiseLogoutRequired();
            throw new UnauthorizedAccessException("세션이 만료되었습니다.");
        }

        private async Task<bool> RefreshAsync()
        {
            var refreshToken = SecureSettings.Load().RefreshToken;
            if (string.IsNullOrEmpty(refreshToken)) return false;

            using var response = await SendAsync(HttpMethod.Post, ApiPaths.Refresh, new RefreshRequest { RefreshToken = refreshToken });
            if (!response.IsSuccessStatusCode) return false;

            var token = (await ReadAsync<TokenResponse>(response))?.Data;
            if (token == null) return false;
            SecureSettings.Update(s => s.AccessToken = token.AccessToken);
            return true;
        }

        public void Dispose() => _http.Dispose();
    }

    public class AuthClient : ApiClientBase
    {
        /// <summary>
        /// Stores the tokens and the member type on success; throws UnauthorizedAccessException
        /// when the server refuses the credentials.
        /// </summary>
        public async Task Login(string userId, string password)
        {
            using var response = await SendAsync(HttpMethod.Post, ApiPaths.Login, new LoginRequest { UserId = userId, Password = password });
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new UnauthorizedAccessException("아이디 / 비밀번호가 일치하지 않습니다.");

            var token = (await ReadAsync<TokenResponse>(response))?.Data
                        ?? throw new InvalidOperationException("로그인 응답이 비어 있습니다.");
            SecureSettings.Update(s =>
            {
                s.AccessToken = token.AccessToken;
                s.RefreshToken = token.RefreshToken;
                s.MemberType = token.MemberType;
            });
        }
    }

    public class ServiceClient : ApiClientBase
    {
        public Task<ApiResponse<List<Service>>?> FetchServices(int page, int size, string keyword = "") =>
            GetDataAsync<List<Service>>($"{ApiPaths.Services}?page={page}&size={size}&keyword={Uri.EscapeDataString(keyword)}");

        public Task<ApiResponse<Service>?> GetServiceDetail(string subId) =>
            GetDataAsync<Service>($"{ApiPaths.Services}/{Uri.EscapeDataString(subId)}");
    }

    public class NoticeClient : ApiClientBase
    {
        public Task<ApiResponse<List<Notice>>?> FetchNotices(int page, int size) =>
            GetDataAsync<List<Notice>>($"{ApiPaths.Notices}?page={page}&size={size}");

        public Task<ApiResponse<NoticeDetail>?> FetchNoticeDetail(int no) =>
            GetDataAsync<NoticeDetail>($"{ApiPaths.Notices}/{no}");
    }
}
