/*
 * Checks ServiceViewModel against the fixture's six services: list order, how each type and
 * payment is shown, the connected service, paging, and an unreachable server.
 */
using ELSAZO.App.ViewModels;
using Eonevpn.Core.Constants;
using Eonevpn.Core.Services;
using Xunit;

namespace ELSAZO.App.Tests;

[Collection("api")]
public class ServiceViewModelTests
{
    public ServiceViewModelTests(ApiFixture _)
    {
    }

    [Fact]
    public async Task LoadServices_FillsTheListWithUsedServicesFirst()
    {
        var vm = new ServiceViewModel();

        await vm.LoadServices(1, 20);

        Assert.Equal(6, vm.TotalElements);
        // The fixture lists EXPIRED and EMPTY first, yet both unused entries end up at the end.
        Assert.Equal(new[] { true, true, true, true, false, false }, vm.Services.Select(s => s.IsUsed));
        Assert.False(vm.IsLoading);
    }

    [Fact]
    public async Task LoadServices_ShowsEachServiceByItsTypeAndPayment()
    {
        var vm = new ServiceViewModel();
        await vm.LoadServices(1, 20);
        ServiceItemModel Item(string subId) => vm.Services.Single(s => s.SubId == subId);

        var expired = Item("EXPIRED");
        Assert.Equal("이용중 서비스 없음", expired.SrvType);
        // An expired service shows "-" for its IP, remaining time and end date.
        Assert.Equal(new[] { "-", "-", "-" }, new[] { expired.PubIp, expired.RemainTimes, expired.EndDate });

        Assert.Equal("이용중 서비스 없음", Item("EMPTY").SrvType);

        var normal = Item("STATIC");
        // 10 days 1 hour left is shown as whole days only, so "10일".
        Assert.Equal(("통신사 고정 아이피", "일반 결제", "192.0.2.1", "10일"),
            (normal.SrvType, normal.PayType, normal.PubIp, normal.RemainTimes));
        Assert.Equal(DateTime.Now.AddDays(10).AddHours(1).ToString("yyyy-MM-dd"), normal.EndDate);

        var dynamic = Item("DYNAMIC");
        // A Common-type service that is not connected shows "-" for its IP.
        Assert.Equal(("통신사 유동 아이피", "-", "5일"), (dynamic.SrvType, dynamic.PubIp, dynamic.RemainTimes));

        // A Billing payment shows "정기 결제" in place of the remaining time.
        Assert.Equal("정기 결제", Item("BILLING").RemainTimes);
    }

    [Fact]
    public async Task LoadServices_PutsTheConnectedServiceFirstWithTheSessionIp()
    {
        // In the stub connection this succeeds because DYNAMIC2 is found, has not ended and ends
        // 30 days ahead. The session's IP becomes 192.0.2.6.
        Assert.True(await VpnConnection.Instance.ConnectAsync(VPNProtocol.IKEV2, "DYNAMIC2", SrvTypeCode.Common));
        try
        {
            var vm = new ServiceViewModel();
            await vm.LoadServices(1, 20);

            var first = vm.Services[0];
            // The connected service moves to the front and takes its IP from the session.
            Assert.Equal(("DYNAMIC2", true, "192.0.2.6"), (first.SubId, first.IsConnected, first.PubIp));
            Assert.All(vm.Services.Skip(1), s => Assert.False(s.IsConnected));
            // The other Common service is not connected, so it still shows "-".
            Assert.Equal("-", vm.Services.Single(s => s.SubId == "DYNAMIC").PubIp);
        }
        finally
        {
            // Disconnecting in finally means later tests in the shared collection start with no
            // connection.
            await VpnConnection.Instance.DisconnectAsync();
        }
    }

    [Fact]
    public async Task LoadServicesMore_AddsTheNextPageAndNothingPastTheLast()
    {
        var vm = new ServiceViewModel();
        await vm.LoadServices(1, 4);
        // 6 services at 4 per page give 2 pages.
        Assert.Equal((4, 2), (vm.Services.Count, vm.TotalPages));

        await vm.LoadServicesMore();
        Assert.Equal(6, vm.Services.Count);
        // Six distinct SubIds show that page 2 repeats nothing from page 1.
        Assert.Equal(6, vm.Services.Select(s => s.SubId).Distinct().Count());

        await vm.LoadServicesMore();
        // A call after the last page adds nothing and leaves CurrentPage at 2.
        Assert.Equal((6, 2), (vm.Services.Count, vm.CurrentPage));
        Assert.False(vm.IsMoreLoading);
    }

    [Fact]
    public async Task LoadServices_WithTheServerUnreachable_LeavesTheListEmpty()
    {
        // Points ADM_URL at a freed port with no listener. The test expects the API clients to use
        // this variable instead of the fixture's URL.
        Environment.SetEnvironmentVariable("ADM_URL", $"http://127.0.0.1:{ApiFixture.FreePort()}");
        try
        {
            var vm = new ServiceViewModel();
            await vm.LoadServices(1, 20);

            Assert.Empty(vm.Services);
            Assert.False(vm.IsLoading);
        }
        finally
        {
            // Clearing the variable lets later tests reach the fixture server again.
            Environment.SetEnvironmentVariable("ADM_URL", null);
        }
    }
}
