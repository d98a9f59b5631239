/*
 * Side navigation control that switches the main window's page and marks which section is showing.
 * Each section button builds a fresh page and passes it to MainWindow.NavigateToPage, and a
 * handler on App.State's property changes then sets the button tags, so highlighting follows every
 * page change and not only clicks made here. Logout asks for confirmation, wipes stored tokens and
 * auto-login data, disposes the app state, disconnects the VPN when an instance exists, and then
 * opens the login page. The home-page link opens the configured address through the shell, but
 * only for absolute http or https URLs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELSAZO.App.Constants;
using ELSAZO.App.Services;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.ViewModels;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using static ELSAZO.App.Navigation.PageFactory;


namespace ELSAZO.App.Views.Fragments
{
    /// <summary>
    /// NavigationPanel.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        /// <summary>
        /// Created once in the constructor and used only by logout for its confirmation prompt.
        /// </summary>
        private readonly IDialogService _dialogService;
        public NavigationPanel()
        {
            InitializeComponent();
            _dialogService = new DialogService();
            // The handler reacts only to CurrentPage changes, so the tags also update when other
            // code navigates.
            App.State.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppState.CurrentPage))
                {
                    // Each button is tagged "Selected" when the current page is one of its views
                    // and null otherwise. A NoticeDetailView leaves only NOTICE tagged, and a page
                    // of another type, such as LoginView, clears all four.
                    HOME.Tag = App.State.CurrentPage is HomeView ? "Selected" : null;
                    SERVICE.Tag = App.State.CurrentPage is ServiceView ||
                                    App.State.CurrentPage is ServiceDetailView ? "Selected" : null;
                    NOTICE.Tag = App.State.CurrentPage is NoticeView ||
                                    App.State.CurrentPage is NoticeDetailView ? "Selected" : null;
                    SETTING.Tag = App.State.CurrentPage is SettingView ? "Selected" : null;
                }
            };

        }
        private async void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // When the main window is not a MainWindow, the click does nothing.
            if (Application.Current.MainWindow is MainWindow window)
                await window.NavigateToPage(new HomeView());
        }
        private async void ServiceButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow window)
                await window.NavigateToPage(CreateServiceEntry());
        }
        private async void NoticeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow window)
                await window.NavigateToPage(new NoticeView());
        }
        private async void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow window)
                await window.NavigateToPage(new SettingView());
        }
        private void HomePageLink_Click(object sender, RoutedEventArgs e)
        {
            // A null setting becomes an empty string, which fails TryCreate, so nothing opens.
            var url = SecureSettings.Options.HomeURL ?? "";
            // Relative paths and other schemes such as file or mailto are ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        private async void Logout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = _dialogService.ShowConfirm(AppConstants.PopupMessages.LogoutConfirm);
                // Cancelling returns here, before any stored setting or state is touched.
                if (!result) return;
                if (Application.Current.MainWindow is MainWindow window)
                {

                    // Credentials are cleared first, so they are already gone if disposal or
                    // disconnect throws afterwards.
                    SecureSettings.Update(s =>
                    {
                        s.AccessToken = string.Empty;
                        s.RefreshToken = string.Empty;
                        s.IsAutoLogin = false;
                        s.AutoLoginId = string.Empty;
                        s.MemberType = string.Empty;
                    });

                    App.State.Dispose();
        
                    // The VPN is disconnected only when an instance exists.
                    if (VpnConnection.Instance != null)
                        await VpnConnection.Instance.DisconnectAsync();

                                    
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                     // The navigation task is discarded, so InvokeAsync completes without waiting
                     // for the login page to finish loading.
                     _ = window.NavigateToPage(new LoginView());
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the user sees no error, so the current page stays
                // as it was.
                LogManager.Instance.Log("Logout Error " + ex.Message);
            };

        }
    }


}
