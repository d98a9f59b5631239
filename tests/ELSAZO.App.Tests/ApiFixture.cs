/*
 * Writes one account, six service rows and 23 notices to a temporary JSON file, with every date
 * counted from now, then starts StubApiServer on a free loopback port to serve that file. It
 * points the core library's settings and allowed hosts at that URL, sets up the VPN singleton and
 * logs in once before any test runs. Dispose stops the server and then deletes the file.
 */
extern alias server;

using Eonevpn.Core.API;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;
using server::ApiServer;

namespace ELSAZO.App.Tests;

/// <summary>
/// Starts the stand-in API server on 127.0.0.1 with a free port and data of its own, dated from
/// today, sets up the core library as App does at start and logs in as LoginViewModel does.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    public const string UserId = "tester";
    private readonly StubApiServer _server;
    private readonly string _dataPath = Path.GetTempFileName();

    public ApiFixture()
    {
        File.WriteAllText(_dataPath, JsonSerializer.Serialize(TestData(), ApiPaths.Json));
        var port = FreePort();
        _server = new StubApiServer("127.0.0.1", port, _dataPath);
        _server.Start();

        var url = $"http://127.0.0.1:{port}";
        SecureSettings.Initialize(new SecureOptions { BrandName = "ELSAZO.Tests", AdmURL = url, AppVersion = "1.0.0.0" });
        ApiClientOptions.AllowedHosts = new HashSet<string> { url };
        VpnConnection.Initialize("ELSAZO");
        // A constructor cannot await, so the login is run to completion here, before the first
        // test starts.
        new AuthClient().Login(UserId, "pw").GetAwaiter().GetResult();
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick an unused port. The listener is then stopped so the
    /// server can bind to that port. Tests also call this to get a port where nothing is listening.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Dates are relative to now, so expiry and remaining-time checks give the same result on any
    /// day the tests run.
    /// </summary>
    private static string Date(TimeSpan fromNow) => (DateTime.Now + fromNow).ToString("yyyy-MM-dd HH:mm:ss");

    private static ApiData TestData()
    {
        // Every row belongs to the logged-in user and has ConnectType "N".
        ServiceRow Row(string subId, string? type, string? pay, string? ip, string? end) => new()
        {
            Owner = UserId, SubId = subId, SrvType = type, PayType = pay, PubIp = ip, EndDate = end, ConnectType = "N"
        };
        // EXPIRED ended a day ago and EMPTY has no type, IP or end date. STATIC and DYNAMIC get an
        // extra hour so their whole-day counts stay at 10 and 5 while the tests run.
        var data = new ApiData
        {
            Accounts = { new Account { Id = UserId, Password = "pw", MemberType = "main" } },
            Services =
            {
                Row("EXPIRED", "StaticIp", "Normal", "192.0.2.4", Date(TimeSpan.FromDays(-1))),
                Row("EMPTY", null, null, null, null),
                Row("STATIC", "StaticIp", "Normal", "192.0.2.1", Date(TimeSpan.FromDays(10) + TimeSpan.FromHours(1))),
                Row("DYNAMIC", "Common", "Normal", "192.0.2.2", Date(TimeSpan.FromDays(5) + TimeSpan.FromHours(1))),
                Row("BILLING", "StaticIp", "Billing", "192.0.2.3", Date(TimeSpan.FromDays(30))),
                Row("DYNAMIC2", "Common", "Billing", "192.0.2.6", Date(TimeSpan.FromDays(30))),
            }
        };
        // 23 notices, No 1 the oldest; No 23 was registered an hour ago.
        for (var no = 1; no <= 23; no++)
            data.Notices.Add(new() { No = no, Title = $"공지 {no}", RegDate = Date(TimeSpan.FromHours(-1) - TimeSpan.FromDays(23 - no)), Content = "<p>본문</p>" });
        return data;
    }

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(_dataPath);
    }
}

/// <summary>
/// Test classes marked [Collection("api")] share one ApiFixture and run one after another. This
/// matters because tests change the VPN singleton and the ADM_URL variable.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
