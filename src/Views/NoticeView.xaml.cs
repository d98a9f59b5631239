/*
 * Shows a scrolling list of notices whose data lives in a NoticeViewModel created in the
 * constructor and used as the DataContext. Loading the control fetches the first batch, and
 * reaching the bottom of the scroll area fetches more. Clicking an item navigates the main window
 * to a detail view for that notice's number. Unloading detaches both lifetime handlers, disposes
 * the view model and clears the DataContext.
 */
using Eonevpn.Core.Services;
using ELSAZO.App.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELSAZO.App.Views;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.Views
{
    public partial class NoticeView : UserControl
    {
        private readonly NoticeViewModel _noticeViewModel;
        private NoticeDetailView? _noticeDetailView;

        public NoticeView()
        {
            InitializeComponent();
            _noticeViewModel = new NoticeViewModel();
            this.DataContext = _noticeViewModel;

            this.Loaded += NoticeView_Loaded;
            this.Unloaded += NoticeView_Unloaded;
        }

        private async void NoticeView_Loaded(object sender, RoutedEventArgs e)
        {
            // UI가 로드된 후 초기 데이터 로드
            await _noticeViewModel.LoadNotices(ViewPaging.NoticePage, ViewPaging.NoticePageSize);
        }

        private void NoticeView_Unloaded(object sender, RoutedEventArgs e)
        {
            // 이벤트 핸들러 정리
            this.Loaded -= NoticeView_Loaded;
            this.Unloaded -= NoticeView_Unloaded;

            // ViewModel 정리
            _noticeDetailView = null;
            _noticeViewModel?.Dispose();
            this.DataContext = null;
        }

        /// <summary>
        /// Clicks are ignored unless the main window is a MainWindow and the clicked element
        /// carries a NoticeItemModel. An item without a No returns before the event is marked
        /// handled.
        /// </summary>
        private async void OnNoticeClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                if (sender is FrameworkElement fe && fe.DataContext is NoticeItemModel item)
                {
                    if (item?.No == null)
                        return;

                    _noticeDetailView = new NoticeDetailView(item.No!.Value);
                    await mainWindow.NavigateToPage(_noticeDetailView, false);
                }
            }
            e.Handled = true;
        }

        private async void ScrollNotice_Change(object? sender, ScrollChangedEventArgs e)
        {
            // 스크롤이 바운드에 도달했는 지 검사 및 바운드(Async 실행)
            if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0) return;
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;
            // A zero scrollable height means the whole list fits, and returning here also keeps
            // the ratio below from being computed with a zero divisor.
            if (scrollViewer.ScrollableHeight == 0) return;

            var verticalOffset = scrollViewer.VerticalOffset;
            var scrollableHeight = scrollViewer.ScrollableHeight;
            // Offset 300 of scrollable 300 gives 1 and loads more, while 299 gives about 0.997 and
            // does not, so only the exact bottom counts.
            var scrollRatio = verticalOffset / scrollableHeight;
            if (scrollRatio >= 1 && !_noticeViewModel.IsMoreLoading)
            {
                await _noticeViewModel.LoadNoticesMore();
            }
        }
    }
}
