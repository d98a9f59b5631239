/*
 * Checks that a new HomeViewModel loads services and notices from the fixture server by itself,
 * with no call from the test.
 */
using ELSAZO.App.ViewModels;
using Xunit;

namespace ELSAZO.App.Tests;

[Collection("api")]
public class HomeViewModelTests
{
    public HomeViewModelTests(ApiFixture _)
    {
    }

    [Fact]
    public async Task Construction_LoadsFourServicesUsedFirstAndNineNotices()
    {
        var vm = new HomeViewModel();

        // Loading starts in the constructor and is not awaited, so the test polls for up to 100 ×
        // 50 ms = 5 s.
        for (var i = 0; i < 100 && vm.Notices.Count < 9; i++)
            await Task.Delay(50);

        Assert.Equal(new[] { true, true, false, false }, vm.Services.Select(s => s.IsUsed));
        Assert.Equal(9, vm.Notices.Count);
        Assert.Equal(23, vm.Notices[0].No);
    }
}
