/*
 * Stand-in for the VPN service's sign-in and data API. It serves the accounts, services and
 * notices of a JSON data file over HTTP on the loopback address, with the paths and JSON names of
 * the core library's ApiContract.cs. Log-in issues an access and a refresh token; the data
 * endpoints answer for the account whose access token comes with the request.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.API.ApiModels;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Text.Json;

namespace ApiServer
{
    public class Account
    {
        public string Id { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// "main" or "sub"; a sub account's id is the subId of its one service.
        /// </summary>
        public string MemberType { get; set; } = "main";
    }

    public class ServiceRow : Service
    {
        /// <summary>
        /// The id of the main account that the service belongs to.
        /// </summary>
        public string Owner { get; set; } = string.Empty;
    }

    public class ApiData
    {
        public List<Account> Accounts { get; set; } = new();
        public List<ServiceRow> Services { get; set; } = new();
        public List<NoticeDetail> Notices { get; set; } = new();
        public string LatestVersion { get; set; } = string.Empty;
    }

    public sealed class StubApiServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly ApiData _data;
        private readonly ConcurrentDictionary<string, Account> _accessTokens = new();
        private readonly ConcurrentDictionary<string, Account> _refreshTokens = new();

        public StubApiServer(string address, int port, string dataPath)
        {
            _data = JsonSerializer.Deserialize<ApiData>(File.ReadAllText(dataPath), ApiPaths.Json) ?? new ApiData();
            _listener.Prefixes.Add($"http://{address}:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = await _listener.GetContextAsync();
                        _ = Task.Run(() => Handle(context));
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        break;
                    }
                }
            });
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var (status, body) = Route(context.Request);
                context.Response.StatusCode = status;
                if (body != null)
                {
                    var bytes = JsonSerializer.SerializeToUtf8Bytes(body, body.GetType(), ApiPaths.Json);
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private (int Status, object? Body) Route(HttpListenerRequest request)
        {
            var path = request.Url!.AbsolutePath.TrimEnd('/');
            var isPost = request.HttpMethod == "POST";

            if (isPost && path == ApiPaths.Login)
            {
                var login = Read<LoginRequest>(request);
                var account = _data.Accounts.FirstOrDefault(a => a.Id == login?.UserId && a.Password == login?.Password);
                if (account == null) return (401, null);
                var refreshToken = Guid.NewGuid().ToString("N");
                _refreshTokens[refreshToken] = account;
                return (200, IssueAccessToken(account, refreshToken));
            }

            if (isPost && path == ApiPaths.Refresh)
            {
                var refresh = Read<RefreshRequest>(request);
                if (refresh == null || !_refreshTokens.TryGetValue(refresh.RefreshToken, out var account)) return (401, null);
                return (200, IssueAccessToken(account, refresh.RefreshToken));
            }

            if (path == ApiPaths.AppVersion)
                return (200, new ApiResponse<VersionResponse> { Data = new VersionResponse { Version = _data.LatestVersion } });

            var token = request.Headers["Authorization"]?.Replace("Bearer ", "");
            if (token == null || !_accessTokens.TryGetValue(token, out var member)) return (401, null);

            var services = _data.Services
                .Where(s => member.MemberType == "sub" ? s.SubId == member.Id : s.Owner == member.Id)
                .Cast<Service>();

            if (path == ApiPaths.Services)
            {
                var keyword = request.QueryString["keyword"];
                return (200, Page(services.Where(s => string.IsNullOrEmpty(keyword) || s.SubId.Contains(keyword)), request.QueryString));
            }

            if (path.StartsWith(ApiPaths.Services + "/"))
            {
                var subId = Uri.UnescapeDataString(path[(ApiPaths.Services.Length + 1)..]);
                var service = services.FirstOrDefault(s => s.SubId == subId);
                return service == null ? (404, null) : (200, new ApiResponse<Service> { Data = service });
            }

            if (path == ApiPaths.Notices)
            {
                var notices = _data.Notices
                    .OrderByDescending(n => n.RegDate, StringComparer.Ordinal)
                    .Select(n => new Notice { No = n.No, Title = n.Title, RegDate = n.RegDate });
                return (200, Page(notices, request.QueryString));
            }

            if (path.StartsWith(ApiPaths.Notices + "/") && int.TryParse(path[(ApiPaths.Notices.Length + 1)..], out var no))
            {
                var notice = _data.Notices.FirstOrDefault(n => n.No == no);
                return notice == null ? (404, null) : (200, new ApiResponse<NoticeDetail> { Data = notice });
            }

            return (404, null);
        }

        private ApiResponse<TokenResponse> IssueAccessToken(Account account, string refreshToken)
        {
            var accessToken = Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = account;
            return new ApiResponse<TokenResponse>
            {
                Data = new TokenResponse { AccessToken = accessToken, RefreshToken = refreshToken, MemberType = account.MemberType }
            };
        }

        /// <summary>
        /// One page of the rows, by the 1-based page and the size of the query.
        /// </summary>
        private static ApiResponse<List<T>> Page<T>(IEnumerable<T> rows, NameValueCollection query)
        {
            var all = rows.ToList();
            var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
            var size = int.TryParse(query["size"], out var s) && s > 0 ? s : 20;
            return new ApiResponse<List<T>>
            {
                Data = all.Skip((page - 1) * size).Take(size).ToList(),
                Pagination = new Pagination { TotalElements = all.Count, TotalPages = (all.Count + size - 1) / size }
            };
        }

        private static T? Read<T>(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
            return JsonSerializer.Deserialize<T>(reader.ReadToEnd(), ApiPaths.Json);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
