/*
 * Drives the system-tray menu: show the main window, open settings, log in or out, open the home
 * page, and exit. Every command first hides the tray menu on the UI dispatcher. The login/logout
 * label and flag follow App.State.IsLogin, read once at construction and again on each change.
 * Logout here repeats the control panel's sequence without a confirmation prompt: clear the stored
 * tokens, reset App.State, disconnect the VPN, go to the login view. Exit disconnects the VPN,
 * hides the tray icon and shuts the application down, and runs at most once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using ELSAZO.App.Services;
using ELSAZO.App.ViewModels;
using ELSAZO.App.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ELSAZO.App.ViewModels
{
    public class TrayMenuModel : ObservableObject
    {
        /// <summary>
        /// Used as a 0/1 flag through Interlocked so that exit runs only once.
        /// </summary>
        private int _isExiting;
        private string _loginStateText;
        private bool _isLogin;
        public string LoginStateText { get => _loginStateText; set => SetProperty(ref _loginStateText, value);}

        public bool IsLogin { get => _isLogin; set => SetProperty(ref _isLogin, value); }
        public ICommand ShowMainWindowCommand { get; }
        public ICommand MoveSettingWindowCommand { get; }
        public ICommand MoveLoginOrLogoutCommand { get; }
        public ICommand HomePageLinkCommand { get; }
        public ICommand OnExitCommand { get; }

        public TrayMenuModel()
        {
            ShowMainWindowCommand = new RelayCommand(_ => ShowMainWindow());
            MoveSettingWindowCommand = new RelayCommand(async _ => await MoveSettingWindow());
            MoveLoginOrLogoutCommand = new RelayCommand(async _ => await MoveLoginOrLogout());
            HomePageLinkCommand = new RelayCommand(_ => HomePageLink());
            OnExitCommand = new RelayCommand(async _ => await OnExit());

            // Reading the state once here lets the label be correct even if login happened before
            // the menu was built.
            UpdateLoginText();

            App.State.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppState.IsLogin))
                {
                    UpdateLoginText();
                }
            };
        }
        private void UpdateLoginText()
        {
            IsLogin = App.State.IsLogin;
            LoginStateText = App.State.IsLogin ? "로그아웃" : "로그인";
        }

        #region 트레이 메뉴 명령 실행 메서드
        /// <summary>
        /// Brings the main window forward: restores it if minimized, shows it, and activates it.
        /// </summary>
        private void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current as App).TrayMenu.Hide();
            });

            var main = Application.Current.MainWindow;
            if (main == null) return;

            if (main.WindowState == WindowState.Minimized)
                main.WindowState = WindowState.Normal;

            main.Show();
            main.Activate();

            // Topmost 깜빡임으로 포커스 강제
            main.Topmost = true;
            // Turning Topmost on and then off raises the window without leaving it pinned above
            // other windows.
            main.Topmost = false;
            main.Focus();
        }

        /// <summary>
        /// Navigates to the settings page first, then reveals the window, so the page is already in
        /// place when the window appears.
        /// </summary>
        private async Task MoveSettingWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current as App).TrayMenu.Hide();
            });

            if (Application.Current.MainWindow is MainWindow window)
            {
                await window.NavigateToPage(new SettingView(),false);
                ShowMainWindow();
            }
        }

        private async Task MoveLoginOrLogout()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current as App).TrayMenu.Hide();
            });

            // The same menu item logs out when signed in and goes to the login page otherwise.
            if (App.State.IsLogin)
            {
                try
                {

                    


                    if (Application.Current.MainWindow is MainWindow window)
                    {
                        SecureSettings.Update(s =>
                        {
                            s.AccessToken = string.Empty;
                            s.RefreshToken = string.Empty;
                            s.IsAutoLogin = false;
                            s.AutoLoginId = string.Empty;
                            s.MemberType = string.Empty;
                        });
                        App.State.Dispose();
                        if (VpnConnection.Instance != null)
                            await VpnConnection.Instance.DisconnectAsync();

                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            await window.NavigateToPage(new LoginView());
                        });
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("Logout Error " + ex.Message);
                }  
            } else
            {
                // When signed out, the login page is shown and the window is brought forward. The
                // logout branch above does not bring the window forward.
                if (Application.Current.MainWindow is MainWindow window)
                {
                    await window.NavigateToPage(new LoginView(),false);
                    ShowMainWindow();
                }
            }
        }

        private async Task OnExit()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current as App).TrayMenu.Hide();
            });

            // Exchange returns the previous value, so a second click that arrives while the VPN is
            // still disconnecting returns here. The menu is still hidden on every call because
            // that happens before this check.
            if (Interlocked.Exchange(ref _isExiting, 1) == 1) return;
            if (VpnConnection.Instance != null)
                await VpnConnection.Instance.DisconnectAsync();
            (Application.Current as App)._isExit = true;
            (Application.Current as App).TrayIcon.Visible = false;
            // The exit flag and hidden tray icon are set before shutdown, so the app's own
            // handling can tell a real exit apart from hiding to tray.
            Application.Current.Shutdown();
        }

        private void HomePageLink()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current as App).TrayMenu.Hide();
            });
            // A null home URL becomes an empty string rather than a null argument. UseShellExecute
            // lets the OS open the URL with the default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SecureSettings.Options.HomeURL ?? "") { UseShellExecute = true });
        }

        #endregion

    }
}
