/*
 * Checks NoticeViewModel paging and the new-notice flag against the fixture's 23 notices.
 */
using ELSAZO.App.ViewModels;
using Xunit;

namespace ELSAZO.App.Tests;

[Collection("api")]
public class NoticeViewModelTests
{
    public NoticeViewModelTests(ApiFixture _)
    {
    }

    [Fact]
    public async Task LoadNotices_LoadsPageByPageAndNothingPastTheLast()
    {
        var vm = new NoticeViewModel();

        await vm.LoadNotices(1, 10);
        // 23 notices at 10 per page give 3 pages: 10, 10 and 3.
        Assert.Equal((10, 3), (vm.Notices.Count, vm.TotalPages));

        await vm.LoadNoticesMore();
        await vm.LoadNoticesMore();
        Assert.Equal(23, vm.Notices.Count);
        // The two further pages add 10 and 3, newest first: No 23 down to 1.
        Assert.Equal(Enumerable.Range(1, 23).Reverse().Cast<int?>(), vm.Notices.Select(n => n.No));

        // A call after page 3 adds nothing, and CurrentPage stays at 3.
        await vm.LoadNoticesMore();
        Assert.Equal((23, 3), (vm.Notices.Count, vm.CurrentPage));
    }

    [Fact]
    public async Task LoadNotices_MarksNoticesOfTheLastWeekAsNew()
    {
        var vm = new NoticeViewModel();

        await vm.LoadNotices(1, 20);

        // The notice at index i is 1 hour plus i days old. Index 6 is 6 days 1 hour old, so it is
        // new; index 7 is 7 days 1 hour old, so it is not. That makes the first seven new.
        Assert.Equal(Enumerable.Range(0, 20).Select(i => i < 7), vm.Notices.Select(n => n.IsNew));
        Assert.Equal(DateTime.Now.AddHours(-1).ToString("yyyy.MM.dd"), vm.Notices[0].RegDate);
    }
}
