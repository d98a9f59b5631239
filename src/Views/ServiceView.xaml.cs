/*
 * Lists the user's subscribed services from a ServiceViewModel that serves as the DataContext. It
 * fetches a first batch on load and further items when the scroll area hits bottom. Clicking a
 * service whose IsUsed flag is set opens a detail view keyed by its SubId in the main window. The
 * Unloaded handler unhooks itself and the Loaded handler, drops the cached detail view and
 * disposes the view model.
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
    public partial class ServiceView : UserControl
    {
        private readonly ServiceViewModel _serviceViewModel;
        private ServiceDetailView? _serviceDetailView;

        public ServiceView()
        {
            InitializeComponent();
            _serviceViewModel = new ServiceViewModel();
            this.DataContext = _serviceViewModel;

            this.Loaded += ServiceView_Loaded;
            this.Unloaded += ServiceView_Unloaded;
        }

        private async void ServiceView_Loaded(object sender, RoutedEventArgs e)
        {
            // UI가 로드된 후 초기 데이터 로드
            await _serviceViewModel.LoadServices(ViewPaging.ServicePage, ViewPaging.ServicePageSize);
        }

        private void ServiceView_Unloaded(object sender, RoutedEventArgs e)
        {
            // 이벤트 핸들러 정리
            this.Loaded -= ServiceView_Loaded;
            this.Unloaded -= ServiceView_Unloaded;

            // ViewModel 정리
            _serviceDetailView = null;
            _serviceViewModel?.Dispose();
            this.DataContext = null;
        }

        private async void OnServiceClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                if (sender is FrameworkElement fe && fe.DataContext is ServiceItemModel item)
                {
                    // Services with IsUsed false are not opened, and the early return leaves
                    // e.Handled unset, so the click keeps routing to outer elements.
                    if (!item.IsUsed)
                        return;

                    _serviceDetailView = new ServiceDetailView(item.SubId);
                    await mainWindow.NavigateToPage(_serviceDetailView, false);
                }
            }
            e.Handled = true;
        }

        private async void ScrollService_Change(object? sender, ScrollChangedEventArgs e)
        {
            // 스크롤이 바운드에 도달했는 지 검사 및 바운드(Async 실행)
            if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0) return;
            // Only pure scroll events get here, because changes caused by items being added or by
            // the viewport resizing were rejected above.
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;
            if (scrollViewer.ScrollableHeight == 0) return;

            var verticalOffset = scrollViewer.VerticalOffset;
            var scrollableHeight = scrollViewer.ScrollableHeight;
            var scrollRatio = verticalOffset / scrollableHeight;
            // IsMoreLoading is consulted so that a request is skipped while the view model reports
            // a load already running.
            if (scrollRatio >= 1 && !_serviceViewModel.IsMoreLoading)
            {
                await _serviceViewModel.LoadServicesMore();
            }
        }
    }
}
