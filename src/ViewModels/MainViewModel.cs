/*
 * Drives window-wide behaviour: connect and disconnect hotkeys, connect and disconnect commands
 * that arrive over a named pipe, and forced logout. The constructor loads the hotkey strings from
 * secure settings, starts the pipe server, and subscribes to settings changes, pipe commands and
 * the logout event; Dispose removes those same three subscriptions. The handlers do their UI work
 * through the WPF dispatcher, look at which view the main window's content area is showing, and
 * run that view model's commands. When no matching detail view is open, a pipe connect command
 * instead looks up the service and calls VpnConnection directly on a background task.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.Constants;
using Eonevpn.Core.Models;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.UiActions;
using Eonevpn.Core.Utils;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views;
using ELSAZO.App.Views.MessageBox;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class MainViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
    {
        // 1. Fields
        #region Fields
        private ServiceClient? _serviceClient;
        /// <summary>
        /// Supplied by the caller; used here only to show the disconnecting status box.
        /// </summary>
        private readonly IDialogService? _dialogService;
        /// <summary>
        /// The lambda is kept in a field so that Dispose can remove the exact same delegate
        /// instance from AuthEvents.
        /// </summary>
        private Action? _logoutHandler;
        private CommandPipeServer? _commandServer;
        private bool _disposed;
        private bool _isRightDrawerOpen;
        #endregion

        // 2. Properties
        #region Properties
        public string? ConnectKey { get; set; }
        public string? DisconnectKey { get; set; }
        public bool IsRightDrawerOpen
        {
            get => _isRightDrawerOpen;
            set => SetProperty(ref _isRightDrawerOpen, value);
        }
        #endregion

        // 3. Constructor
        #region Constructor

        public MainViewModel(IDialogService dialogService)
        {
            // Used only by the pipe connect fallback, to fetch service lists or service details.
            _serviceClient = new ServiceClient();
            _dialogService = dialogService;

            // These are the starting hotkeys; later edits arrive through OnSettingsChangedHandler.
            var setting = SecureSettings.Load();
            ConnectKey = setting.ConnectKey;
            DisconnectKey = setting.DisconnectKey;

            _commandServer = new CommandPipeServer();
            _commandServer.Start(
                BrandInfo.PipeName,
                BrandInfo.AppName,
                BrandInfo.BrandName,
                BrandInfo.ConnectCommand,
                BrandInfo.DisConnectCommand
            );
            _commandServer.TxtCommandReceive();

            SecureSettings.OnSettingsChanged += OnSettingsChangedHandler;
            _commandServer.ReceiveCommand += OnReceiveCommand;

            // The handler moves onto the UI dispatcher before it touches windows and navigation,
            // because WPF allows those only on the UI thread.
            _logoutHandler = async () =>
            {
                await Application.Current.Dispatcher.InvokeAsync(async () => await OnLogoutRequired());
            };
            AuthEvents.OnLogoutRequired += _logoutHandler;
        }

        /// <summary>
        /// Clears the stored tokens and auto-login data, disconnects the VPN, navigates to the
        /// login view and then resets App.State. All of this is skipped while the login view is
        /// already shown, so repeated logout events there do nothing. Errors are only logged.
        /// </summary>
        private async Task OnLogoutRequired()
        {
            try
            {
                if (Application.Current.MainWindow is MainWindow window)
                {
                    if (window.ContentArea.Content is not LoginView)
                    {
                        SecureSettings.Update(s =>
                        {
                            s.AccessToken = string.Empty;
                            s.RefreshToken = string.Empty;
                            s.IsAutoLogin = false;
                            s.AutoLoginId = string.Empty;
                            s.MemberType = string.Empty;
                        });

                        if (VpnConnection.Instance != null) { await VpnConnection.Instance.DisconnectAsync(); }
                        await window.NavigateToPage(new LoginView(), false);

                        // 1. 로그인 데이터 리셋
                        App.State.Dispose();
                    }
                }
            }
            catch (Exception ex) { LogManager.Instance.Log("Logout Error " + ex.Message); }
        }


        /// <summary>
        /// The connect key is checked first, so if both settings match the same key, only connect
        /// runs. Returns whether the key matched either binding.
        /// </summary>
        public bool TryHandleHotKey(Key key)
        {
            if (StringUtils.IsMatchKey(ConnectKey, key)) { OnConnectKeyPressed(this, EventArgs.Empty); return true; }
            if (StringUtils.IsMatchKey(DisconnectKey, key)) { OnDisconnectKeyPressed(this, EventArgs.Empty); return true; }
            return false;
        }

        /// <summary>
        /// Keeps the cached hotkey strings in step with SecureSettings' change event, so
        /// TryHandleHotKey uses new bindings at once.
        /// </summary>
        private void OnSettingsChangedHandler(SecureStorage s)
        {
            ConnectKey = s.ConnectKey;
            DisconnectKey = s.DisconnectKey;
        }
        /// <summary>
        /// Acts only while a service detail view is shown; on any other page the key is ignored.
        /// Dispatcher.Invoke runs the work synchronously on the UI thread.
        /// </summary>
        private void OnConnectKeyPressed(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
               var mainWindow = Application.Current.MainWindow as MainWindow;
               if (mainWindow != null)
               {
                    if (mainWindow.ContentArea.Content is ServiceDetailView detailView)
                    {
                        if (detailView.DataContext is ServiceDetailViewModel vm)
                        {
                            // 연결 버튼 품 Command 실행
                            vm.ConnectCommand.Execute(null);
                        }
                    }
               }
            });
        }

        /// <summary>
        /// If the detail view for the active session's service is shown, its own command
        /// disconnects. Otherwise, if any VPN connection is up, it disconnects directly behind a
        /// status box and then refreshes the service list if that list was showing.
        /// </summary>
        private void OnDisconnectKeyPressed(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow == null) return;

                // The content is read once, so every check below tests the same view even if
                // navigation happens during the await.
                var content = mainWindow.ContentArea.Content;

                // 서비스 상세 페이지
                if (content is ServiceDetailView detailView && detailView.DataContext is ServiceDetailViewModel vm && vm.Service?.SubId.Equals(VpnConnection.Instance?.Session?.SubId) == true)
                {
                    // Reached only when the shown service's SubId equals the session's SubId. A
                    // null Service or a null session makes the == true test false, and control
                    // falls to the branch below.
                    vm.DisconnectCommand.Execute(null);
                }
                else if (VpnConnection.Instance != null && VpnConnection.Instance.IsConnected)
                {
                    ServiceViewModel? serviceVm = null;
                    // The list view model is captured before the await, so the refresh goes to the
                    // list that was visible when the key was pressed.
                    if (content is ServiceView serviceView && serviceView.DataContext is ServiceViewModel sView)
                    {
                        serviceVm = sView;
                    }

                    // 연결 해지 상태창 오픈
                    var disConnectBox = _dialogService.DisConnectingBox();

                    // 연결 해지
                    bool isDisconnect = await Task.Run(async () => await VpnConnection.Instance.DisconnectAsync());

                    // 목록 새고 침
                    if (serviceVm != null && isDisconnect)
                    {
                        // The list is refreshed only when DisconnectAsync reports success.
                        serviceVm.RefreshCommand.Execute(null);
                    }

                    // 연결 해지 상태창 닫기
                    disConnectBox?.Close_Box();
                }

            });
        }

        /// <summary>
        /// Handles commands from the pipe. Connect is first offered to an open detail view;
        /// otherwise it falls back to a background lookup and connect. Disconnect goes straight to
        /// VpnConnection, whatever view is shown.
        /// </summary>
        private void OnReceiveCommand(object? sender, CommandModel cmd)
        {
            try
            {
                switch (cmd.Cmd)
                {
                    case BrandInfo.ConnectCommand:
                        // Set inside the synchronous Dispatcher.Invoke and read after it returns,
                        // so it shows whether the UI path took the command.
                        bool isProcessed = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var mainWindow = Application.Current.MainWindow as MainWindow;
                            if (mainWindow != null)
                            {
                                if (mainWindow.ContentArea.Content is ServiceDetailView detailView)
                                {
                                    // A blank SubId in the command targets whichever detail view
                                    // is open; otherwise the SubIds must be equal.
                                    if (detailView.DataContext is ServiceDetailViewModel vm)
                                    {
                                        // Based on unique identification number
                                        if (vm.Service.SubId.Equals(cmd.SubId) || string.IsNullOrWhiteSpace(cmd.SubId))
                                        {
                                            // protocol selection
                                            if (!VPNProtocol.EMPTY.Equals(cmd.Protocol)) {
                                                // The protocol is selected before connecting so the
                                                // connect uses it; an EMPTY protocol leaves the
                                                // view's current choice unchanged.
                                                vm.SelectProtocolCommand.Execute(cmd.Protocol.ToString());
                                            }
                                            
                                            // connect command execution
                                            vm.ConnectCommand.Execute(null);

                                            // process control flag
                                            isProcessed = true;
                                        }
                                    }
                                }
                            }
                        });

                        // service information retrieval and connection attempt
                        if (!isProcessed && !string.IsNullOrEmpty(cmd.SubId)) 
                        {
                            // The fallback needs both a SubId and a protocol that is not EMPTY;
                            // without them nothing happens when no matching detail view is open.
                            if (!VPNProtocol.EMPTY.Equals(cmd.Protocol)) {
                                // Not awaited, so the pipe handler returns at once; faults are
                                // logged by the OnlyOnFaulted continuation.
                                Task.Run(async () =>
                                {
                                    SrvTypeCode srvType;
                                    Service service = null;

                                    // For member type "main", the SubId is searched in the first
                                    // page of up to 100 services, so a service past the first 100
                                    // is not found. Other members can connect only when the SubId
                                    // equals their current user id, and the detail is then fetched
                                    // directly.
                                    if (SecureSettings.Load().MemberType.Equals("main"))
                                    {
                                        var response = await _serviceClient.FetchServices(1, 100, "");
                                        service = response?.Data?.FirstOrDefault(x => x.SubId == cmd.SubId);
                                    }
                                    else if (App.State.CurrentUserId.Equals(cmd.SubId))
                                    {
                                        var response = await _serviceClient.GetServiceDetail(cmd.SubId);
                                        service = response?.Data;
                                    }

                                    if (service != null)
                                    {
                                        // Connects only when ServiceEndedYn is "N", compared
                                        // case-insensitively; an ended service is dropped without
                                        // logging.
                                        if (service.ServiceEndedYn.Equals("N", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Codetype parsing, default value Static
                                            if (!Enum.TryParse(service.SrvType, true, out srvType))
                                            {
                                                // TryParse ignores case, so "staticip" also parses;
                                                // any value that cannot be parsed falls back to
                                                // StaticIp.
                                                srvType = SrvTypeCode.StaticIp;
                                            }

                                            // connect request
                                            await Task.Run(async () => await VpnConnection.Instance.ConnectAsync(cmd.Protocol, service.SubId, srvType));
                                        }
                                    }

                                }).ContinueWith(t => LogManager.Instance.Log($"OnReceiveCommand Error: {t.Exception?.GetBaseException().Message}"),
                                    TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                        break;
                    case BrandInfo.DisConnectCommand:
                        // Disconnect runs on a background task, and this handler does not wait for
                        // it.
                        if (VpnConnection.Instance != null)
                            Task.Run(async () => await VpnConnection.Instance.DisconnectAsync());
                        break;
                }
            }
            catch(Exception ex)
            {
                // Catches only errors raised synchronously in the switch, including those from the
                // Dispatcher.Invoke call; background task errors are handled by the continuation.
                LogManager.Instance.Log($"OnReceiveCommand Error: {ex.Message}");
            }
        }
        #endregion

        // 9. Dispose

        #region Dispose

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Unsubscribes with the same delegate instance that was stored when subscribing.
            AuthEvents.OnLogoutRequired -= _logoutHandler;
            SecureSettings.OnSettingsChanged -= OnSettingsChangedHandler;

            if (_commandServer != null)
            {
                // Detached before the server is disposed so no further commands reach this view
                // model.
                _commandServer.ReceiveCommand -= OnReceiveCommand;

                (_commandServer as IDisposable)?.Dispose();
                _commandServer = null;
            }

            (_serviceClient as IDisposable)?.Dispose();
            _serviceClient = null;
        }
        #endregion
    }
}
