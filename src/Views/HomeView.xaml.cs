/*
 * Shows the home page and turns clicks into navigation on the main window. The service and notice
 * buttons open list pages, a click on a service or notice item opens its detail page, and the
 * bottom border opens the configured home URL. The view owns a HomeViewModel as its DataContext
 * and disposes it when unloaded.
 */
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using ELSAZO.App.Navigation;
using ELSAZO.App.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELSAZO.App.Views
{
    public partial class HomeView : UserControl
    {
        HomeViewModel? _vm;
        ServiceDetailView? _serviceDetailView;
        NoticeDetailView? _noticeDetailView;

        public HomeView()
        {
            InitializeComponent();

            _vm = new HomeViewModel();
            DataContext = _vm;

            Unloaded += HomeView_Unloaded; // 이벤트 핸들러 등록
        }

        // Unloaded 이벤트 핸들러
        private void HomeView_Unloaded(object sender, RoutedEventArgs e)
        {
            // 이벤트 핸들러 해제
            Unloaded -= HomeView_Unloaded;

            // ViewModel 이벤트 핸들러 해제
            _vm?.Dispose();
            // After unload the view keeps no view model and has detached its own handler, so
            // loading it again does not rebuild either.
            _vm = null;

            // PageView 해제
            _serviceDetailView = null;
            _noticeDetailView = null;

            // DataContext 해제
            DataContext = null;
        }
        private async void ServiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigation happens only when the application's MainWindow is a MainWindow; otherwise
            // the click does nothing.
            if (Application.Current.MainWindow is MainWindow mw)
                await mw.NavigateToPage(PageFactory.CreateServiceEntry(), false); // SideMenu 활성화 하지 않음
        }

        private async void NoticeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mw)
                await mw.NavigateToPage(new NoticeView(), false); // SideMenu 활성화 하지 않음
        }

        private async void OnServiceClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mw)
            {
                if (sender is FrameworkElement fe && fe.DataContext is ServiceItemModel item)
                {
                    // Items with IsUsed false return before e.Handled is set, so the click stays
                    // unhandled and no page opens.
                    if (item.IsUsed == false)
                    {
                        return;
                    }
                    _serviceDetailView = new ServiceDetailView(item.SubId);
                    await mw.NavigateToPage(_serviceDetailView, false);
                }
            }

            e.Handled = true;
        }

        private async void OnNoticeClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mw)
            {
                if (sender is FrameworkElement fe && fe.DataContext is NoticeItemModel item)
                {
                    // No is nullable, so the int cast below runs only once it has a value.
                    if (item == null || item.No == null)
                    {
                        return;
                    }

                    _noticeDetailView = new NoticeDetailView((int)item.No);
                    await mw.NavigateToPage(_noticeDetailView, false);
                }
            }

            e.Handled = true;
        }

        private void HomePageLink_Click(object sender, MouseButtonEventArgs e)
        {
            // Reads SecureSettings, which App.OnStartup initializes before any window exists, and
            // opens the value through the shell.
            var url = SecureSettings.Options.HomeURL ?? "";

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
