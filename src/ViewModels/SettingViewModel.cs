/*
 * Backs the settings page. The constructor copies auto-login, auto-start and the two shortcut keys
 * from stored settings into bindable properties, and takes the user id from app state. SaveCommand
 * checks the shortcuts, registers or removes auto start, writes all values back in one update and
 * confirms with an alert. BackCommand rebuilds the page recorded before settings and navigates to
 * it through the main window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.Security;
using Eonevpn.Core.Utils;
using ELSAZO.App.Navigation;
using ELSAZO.App.Services.Implements;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class SettingViewModel : ObservableObject, IDisposable
    {
        private readonly IDialogService _dialogService;

        private bool _disposed;

        private string _subId;
        public string SubId
        {
            get => _subId;
            set => SetProperty(ref _subId, value);
        }

        public SettingViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;

            var savedSetting = SecureSettings.Load();

            IsAutoLogin = savedSetting.IsAutoLogin;
            IsAutoStart = savedSetting.IsAutoStart;
            // A null or empty stored key is shown as the "not used" choice, so the selector starts
            // with a value it can display.
            ConnectKey = string.IsNullOrEmpty(savedSetting.ConnectKey) ? SettingValue.defaultConnectSelected : savedSetting.ConnectKey;
            DisconnectKey = string.IsNullOrEmpty(savedSetting.DisconnectKey) ? SettingValue.defaultDisConnectSelected : savedSetting.DisconnectKey;
            SubId = App.State.CurrentUserId;

            SaveCommand = new RelayCommand(_ => SaveSettings(), null);
            BackCommand = new RelayCommand(async _ => await Back(), null);
        }

        private bool _isAutoLogin;

        public bool IsAutoLogin
        {
            get => _isAutoLogin;
            set => SetProperty(ref _isAutoLogin, value);
        }

        private bool _isAutoStart;

        public bool IsAutoStart
        {
            get => _isAutoStart;
            set => SetProperty(ref _isAutoStart, value);
        }

        private string _connectKey;

        public string ConnectKey
        {
            get => _connectKey;
            set => SetProperty(ref _connectKey, value);
        }

        private string _disconnectKey;

        public string DisconnectKey
        {
            get => _disconnectKey;
            set => SetProperty(ref _disconnectKey, value);
        }

        public ICommand SaveCommand { get; }
        public ICommand BackCommand { get; }

        /// <summary>
        /// 설정값을 저장합니다.
        /// </summary>
        private void SaveSettings()
        {
            // Example: setting both keys to the same shortcut shows the DuplicateKey alert and
            // saves nothing, not even auto start. Leaving both at "not used" passes this check.
            if (ConnectKey == DisconnectKey && ConnectKey != SettingValue.defaultConnectSelected)
            {
                _dialogService.ShowAlert(PopupMessages.DuplicateKey);
                return;
            }

            if (IsAutoStart)
            {
                AutoStartManager.RegisterAutoStart(BrandInfo.BrandName);
            }
            else
            {
                AutoStartManager.UnregisterAutoStart(BrandInfo.BrandName);
            }

            // Auto-login stores the current user id only when it is enabled; otherwise the stored
            // id is cleared to an empty string.
            SecureSettings.Update(s =>
            {
                s.IsAutoLogin = IsAutoLogin;
                s.AutoLoginId = IsAutoLogin ? App.State.CurrentUserId : string.Empty;
                s.IsAutoStart = IsAutoStart;
                s.ConnectKey = ConnectKey;
                s.DisconnectKey = DisconnectKey;
            });

            _dialogService.ShowAlert(PopupMessages.SettingSaved);
        }

        /// <summary>
        /// 이전 페이지로 이동합니다.
        /// </summary>
        private async Task Back()
        {
            if (Application.Current.MainWindow is MainWindow mw)
            {
                // ResetPage returns null when no previous page was recorded, and that null is
                // passed on to NavigateToPage as it is.
                await mw.NavigateToPage(PageFactory.ResetPage(App.State.BeforePage), true);
            }
        }

        public void Dispose()
        {
            // Repeat calls return early. The first call disposes the dialog service passed in when
            // it implements IDisposable, so a service shared elsewhere is disposed here too.
            if (_disposed) return;
            _disposed = true;

            (_dialogService as IDisposable)?.Dispose();
        }
    }
}
