/*
 * Backs the main window's control panel with three commands: minimize, hide-to-tray and logout. It
 * mirrors the login flag and user id from App.State into bindable properties through a
 * PropertyChanged subscription made in the constructor. Logout runs in a fixed order: confirm with
 * the user, clear the stored tokens and auto-login settings, reset App.State, disconnect the VPN,
 * then show the login view. Each action catches and logs its own exceptions, so a failing command
 * never reaches the UI.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using ELSAZO.App.Constants;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELSAZO.App.ViewModels
{
    public class ControlPanelModel : ObservableObject
    {
        private readonly IDialogService _dialogService;

        private Visibility _loginVisibility = Visibility.Collapsed;
        public ICommand MinimizeWindowCommand { get; }
        public ICommand CloseWindowCommand { get; }

       
        public Visibility LoginVisibility {get => _loginVisibility;set => SetProperty(ref _loginVisibility, value); }

        public ICommand LogoutCommand { get; }

        private string _loginId;
        public string LoginId { get => _loginId;set => SetProperty(ref _loginId, value); }
        public ControlPanelModel(IDialogService dialogService)
        {
            _dialogService = dialogService;

            MinimizeWindowCommand = new RelayCommand(_ => MinimizeWindow());
            CloseWindowCommand = new RelayCommand(_ => CloseWindow());
            LogoutCommand = new RelayCommand(async _ => await Logout());

            // The subscription starts only when this model is built, so values set on App.State
            // before construction are not reflected until they change again. Login true shows the
            // panel and false collapses it.
            App.State.PropertyChanged += (_, e) => { 
                if (e.PropertyName == nameof(AppState.IsLogin))
                    LoginVisibility = App.State.IsLogin ? Visibility.Visible : Visibility.Collapsed;

                if (e.PropertyName == nameof(AppState.CurrentUserId))
                    LoginId = App.State?.CurrentUserId;
            };
        }

        #region 창 제어
        private void MinimizeWindow()
        {
            try
            {
                // With no main window the command does nothing.
                if (Application.Current.MainWindow != null)
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ExecuteMinimize 오류: " + ex.Message);
            }
        }

        private void CloseWindow()
        {
            try
            {
                // The window is hidden rather than closed, so the application keeps running.
                Application.Current.MainWindow?.Hide();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ExecuteClose 오류: " + ex.Message);
            }
        }



        /// <summary>
        /// Cancelling the confirmation returns before anything is touched. Logout only proceeds
        /// when the main window is a MainWindow, because navigation needs it.
        /// </summary>
        private async Task Logout()
        {
            try
            {

                if (!_dialogService.ShowConfirm(AppConstants.PopupMessages.LogoutConfirm))
                    return;
                
                if (Application.Current.MainWindow is MainWindow window)
                {
                    // Clearing the tokens and disabling auto-login before navigating means the
                    // login view will not sign the user in again automatically.
                    SecureSettings.Update(s =>
                    {
                        s.AccessToken = string.Empty;
                        s.RefreshToken = string.Empty;
                        s.IsAutoLogin = false;
                        s.AutoLoginId = string.Empty;
                        s.MemberType = string.Empty;
                    });
                    // Resetting App.State sets IsLogin to false, and through the subscription
                    // above this collapses LoginVisibility.
                    App.State.Dispose();
                    if (VpnConnection.Instance != null)
                        await VpnConnection.Instance.DisconnectAsync();

                    // Navigation is marshalled onto the UI dispatcher because the awaits above may
                    // resume off the UI thread.
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await window.NavigateToPage(new LoginView());
                    });
                }
                    
            }catch (Exception ex)
            {
                LogManager.Instance.Log("Logout Error "+ex.Message);
            }
        }
        #endregion
    }
}
