/*
 * Drives the detail page for one VPN subscription, identified by the sub id passed in. It fetches
 * that service through ServiceClient, maps it into a ServiceItemModel and mirrors the live state
 * of the shared VpnConnection singleton in bindable properties. Connect and disconnect commands
 * run on background tasks. Status events from VpnConnection are moved onto the UI dispatcher and
 * routed through HandleVpnState, which updates status text, public IP, the connecting and
 * disconnecting dialogs and a one-second elapsed-time timer. SubscribeEvents must be called before
 * live status updates arrive, and Dispose stops the timer, unsubscribes and closes any open
 * dialogs.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.Constants;
using Eonevpn.Core.Models;
using Eonevpn.Core.Security;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using ELSAZO.App.Constants;
using ELSAZO.App.Navigation;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Utils;
using ELSAZO.App.Views;
using ELSAZO.App.Views.MessageBox;
using Service = Eonevpn.Core.API.ApiModels.Service;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class ServiceDetailViewModel : ObservableObject, IDisposable
    {
        private bool _disposed;
        private readonly ServiceClient _serviceClient;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Kept so a later status event or a failed connect attempt can close the dialog opened in
        /// OnConnect.
        /// </summary>
        private ConnectingBox? _connectingBox;
        private DisConnectingBox? _disconnectingBox;
        /// <summary>
        /// Blocks a second connect while one attempt is in flight; it is cleared in the background
        /// task's finally block or when the user declines the duplicate-connect prompt.
        /// </summary>
        private bool _isConnectTry;
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Copied from VpnConnection.LastConnectTime on Connected; TimerTick measures the elapsed
        /// time from it.
        /// </summary>
        private DateTime? _startTime;

        public ICommand RefreshCommand { get; }
        public ICommand ConnectCommand { get; }
        public ICommand DisconnectCommand { get; }
        public ICommand CommonConnectCommand { get; }
        public ICommand SelectProtocolCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand IpChangeCommand { get; }
        public ICommand ServiceExtendCommand { get; }
        public ICommand ServiceApplyCommand { get; }

        public ServiceDetailViewModel(string subId, IDialogService dialogService)
        {
            _subId = subId;
            _serviceClient = new ServiceClient();
            _dialogService = dialogService;
            // Also executed internally when the connection reports ServiceExpired, so the page
            // reloads into its expired layout.
            RefreshCommand = new RelayCommand(async _ => await LoadService());
            ConnectCommand = new RelayCommand(_ => OnConnect());
            DisconnectCommand = new RelayCommand(_ => OnDisconnect());
            CommonConnectCommand = new RelayCommand(_ => OnCommonConnect());
            // Parameters that are not strings are ignored, leaving the protocol unchanged.
            SelectProtocolCommand = new RelayCommand(param =>
            {
                if (param is string protocolName)
                    OnProtocolSelected(protocolName);
            });

            BackCommand = new RelayCommand(async _ => await OnBackAsync());
            IpChangeCommand = new RelayCommand(_ => OnIpChange());
            ServiceExtendCommand = new RelayCommand(_ => OnServiceExtend());
            ServiceApplyCommand = new RelayCommand(_ => OnServiceApply());
            // A DispatcherTimer raises Tick on the dispatcher thread that created it, so TimerTick
            // can set bound properties directly.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += TimerTick;
            ConnectStatus = DisplayTexts.DisConnected;
            ConnectedTime = "00:00:00";

            var s = SecureSettings.Load();
            // The back button is hidden only when the stored member type is exactly "sub".
            BackButtonVisibility = s.MemberType != "sub" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Besides building the model, this sets IsExpired, which also refreshes ConnectVisibility
        /// and ApplyVisibility. For an expired service it clears SelectedProtocol to EMPTY and
        /// fills the display fields with "-" placeholders.
        /// </summary>
        private ServiceItemModel Map(Service s)
        {
            IsExpired = DateUtils.IsExpired(s.EndDate);
            var model = new ServiceItemModel
            {
                IsConnected = ConvertUtils.IsConnection(s.ConnectType),
                SubId = s.SubId
            };
            if (IsExpired)
            {
                model.IsUsed = false;
                model.SrvType = ConvertUtils.ToServiceType("");
                model.PayType = ConvertUtils.ToPayType("");
                model.PubIp = "-";
                model.RemainTimes = "-";
                model.EndDate = "-";
                SelectedProtocol = VPNProtocol.EMPTY;
            }
            else
            {
                // A service counts as used whenever the server returned any service type for it.
                model.IsUsed = s.SrvType != null;
                model.SrvType = ConvertUtils.ToServiceType(s.SrvType);
                model.PayType = ConvertUtils.ToPayType(s.PayType);
                model.PubIp = s.PubIp ?? "-";
                // Only normal pay type shows a remaining time; billing services show the billing
                // label instead.
                model.RemainTimes = model.PayType.Equals(DisplayTexts.PayTypeNormal) ? DateUtils.GetRemainTime(s.EndDate) : DisplayTexts.PayTypeBilling;
                model.EndDate = DateUtils.ToFormat(s.EndDate, "yyyy.MM.dd");
            }

            // In both branches an empty service-type label is shown as "-".
            model.SrvType = model.SrvType.Equals(DisplayTexts.ServiceTypeEmpty) ? "-" : model.SrvType;
            return model;
        }

        public void SubscribeEvents()
        {
            VpnConnection.Instance.OnStatusChanged += OnVpnStatusChanged;
        }

        public void UnSubscribeEvents()
        {
            VpnConnection.Instance.OnStatusChanged -= OnVpnStatusChanged;
        }


        public async Task LoadService()
        {
            try
            {
                IpChangeVisibility = Visibility.Collapsed;
                ServiceExtendVisibility = Visibility.Collapsed;
                var resp = await _serviceClient.GetServiceDetail(_subId);
                // When the response has no data, Service keeps its previous value.
                if (resp?.Data != null) Service = Map(resp.Data);

                // 현재 접속한 VPN 서비스 SubId
                if (VpnConnection.Instance?.Session?.SubId == Service.SubId)
                {
                    // If the live session belongs to this service, the selector adopts the
                    // session's protocol and the page shows the service IP.
                    OnProtocolSelected(VpnConnection.Instance.Session.Protocol.ToString());
                    PubIp = Service.PubIp;
                }
                else
                {
                    // Only static services have a fixed IP worth showing while not connected;
                    // other types show "-".
                    PubIp = Service.SrvType.Equals(DisplayTexts.ServiceTypeStatic) ? Service.PubIp : "-";
                }

                // Replays the singleton's current status through the normal handler, so a
                // connection started before the page opened is shown at once. The handler drops
                // the call if the session belongs to another sub id.
                OnVpnStatusChanged(
                    this,
                    (VpnConnection.Instance.ConnectProgress,
                        VpnConnection.Instance?.Session));
                if (!Service.IsUsed) ConnectStatus = "-";
                // Example: billing with static shows only IP change, normal with static shows both
                // IP change and extend, and billing with dynamic shows neither.
                if (Service.PayType.Equals(DisplayTexts.PayTypeBilling) && Service.SrvType.Equals(DisplayTexts.ServiceTypeStatic))
                    IpChangeVisibility = Visibility.Visible;
                if (Service.PayType.Equals(DisplayTexts.PayTypeNormal))
                {
                    ServiceExtendVisibility = Visibility.Visible;
                    if (Service.SrvType.Equals(DisplayTexts.ServiceTypeStatic))
                        IpChangeVisibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                // Load failures are only logged; the page keeps whatever it last displayed.
                LogManager.Instance.Log($"Error loading services: {e.Message}");
            }
        }


        private void OnConnect()
        {
            // Ignores the request when there is no usable service, when an attempt is already
            // pending, or while the connection is reconnecting.
            if (Service == null || !Service.IsUsed ||
                _isConnectTry ||
                VpnConnectionStatus.ReConnecting.Equals(VpnConnection.Instance.ConnectProgress))
                return;

            _isConnectTry = true;
            // When another session is already up, the user must confirm a duplicate connect;
            // declining resets the guard so a later press works.
            if (VpnConnection.Instance.IsConnected &&
                !_dialogService.ShowConfirm(VpnConnection.Instance.Session.SubId,
                    AppConstants.PopupMessages.DuplicateConnect))
            {
                _isConnectTry = false;
                return;
            }

            // The API type code is derived from the display label: the static label maps to
            // StaticIp, and anything else maps to Common.
            var srvType = DisplayTexts.ServiceTypeStatic.Equals(Service.SrvType) ? SrvTypeCode.StaticIp : SrvTypeCode.Common;
            // Opened before the background start. It is closed by the catch below on failure, or
            // by HandleVpnState once a status other than Connecting or Disconnecting arrives.
            _connectingBox = _dialogService.ConnectingBox();
            Task.Run(async () =>
            {
                try
                {
                    // A false result is turned into an exception, so both failure forms take the
                    // same dialog-closing path.
                    if (!await VpnConnection.Instance.ConnectAsync(SelectedProtocol, Service.SubId, srvType))
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    // The task runs on a thread pool thread, so the dialog must be closed through
                    // the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() => { _connectingBox?.Close_Box(); _connectingBox = null; });
                }
                finally
                {
                    _isConnectTry = false;
                }
            });
        }


        private void OnDisconnect()
        {
            // Not awaited; the page learns the outcome only through the status events.
            _ = Task.Run(async () => { await VpnConnection.Instance.DisconnectAsync(); });
        }


        private void OnProtocolSelected(string protocolName)
        {
            // Matching ignores case: "openvpn" selects OpenVPN, while an unknown name such as
            // "SSTP" keeps the current protocol.
            SelectedProtocol = protocolName switch
            {
                var p when p.Equals("OpenVPN", StringComparison.OrdinalIgnoreCase) => VPNProtocol.OpenVPN,
                var p when p.Equals("PPTP", StringComparison.OrdinalIgnoreCase) => VPNProtocol.PPTP,
                var p when p.Equals("L2TP", StringComparison.OrdinalIgnoreCase) => VPNProtocol.L2TP,
                var p when p.Equals("IKEV2", StringComparison.OrdinalIgnoreCase) => VPNProtocol.IKEV2,
                _ => this.SelectedProtocol
            };
        }

        private void OnVpnStatusChanged(object? sender,
            (VpnConnectionStatus status, VpnSessionContext context) state)
        {
            // Events for sessions of other sub ids are dropped, so several detail pages can share
            // the singleton's event.
            if (Service == null || state.context?.SubId != Service.SubId) return;
            
            // Events may be raised from background threads, so the handler is invoked
            // synchronously on the UI dispatcher.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => HandleVpnState(state.status, state.context));
                return;
            }

            HandleVpnState(state.status, state.context);
        }

        private void HandleVpnState(VpnConnectionStatus status, VpnSessionContext context)
        {
            // The connecting dialog stays open only through Connecting and Disconnecting; every
            // other status, ReConnecting included, closes it.
            if (!VpnConnectionStatus.Connecting.Equals(status) &&
                !VpnConnectionStatus.Disconnecting.Equals(status))
            {
                _connectingBox?.Close_Box(); _connectingBox = null;
            }
            switch (status)
            {
                case VpnConnectionStatus.Connecting:
                    SetStatusConnecting();
                    break;

                case VpnConnectionStatus.ReConnecting:
                    SetStatusConnecting(true);
                    break;

                case VpnConnectionStatus.Connected:
                    SetStatusConnected(context);
                    break;

                case VpnConnectionStatus.Disconnecting:
                    // The disconnecting dialog is closed only when Disconnected arrives.
                    _disconnectingBox = _dialogService.DisConnectingBox();
                    break;

                case VpnConnectionStatus.Disconnected:
                    SetStatusDisconnected();
                    _disconnectingBox?.Close_Box();
                    break;
                    

                case VpnConnectionStatus.NetworkError:
                    SetStatusDisconnected();
                    _dialogService.ShowAlert(AppConstants.PopupMessages.NetworkError);
                    break;

                // Failed and Canceled both reset the page, but only Failed shows an alert.
                case VpnConnectionStatus.Failed:
                case VpnConnectionStatus.Canceled:
                    SetStatusDisconnected();
                    if (VpnConnectionStatus.Failed.Equals(status))
                        _dialogService.ShowAlert(AppConstants.PopupMessages.ConnectFailed);
                    break;

                case VpnConnectionStatus.ForceDisconnected:
                    SetStatusDisconnected();
                    _dialogService.ShowAlert(AppConstants.PopupMessages.ForceDisConnected);
                    break;

                case VpnConnectionStatus.ServiceExpired:
                    SetStatusDisconnected();
                    // Reloading remaps the service, which switches the page to its expired
                    // placeholders and the apply button.
                    RefreshCommand.Execute(null);
                    break;
                // Canceling leaves the display as it is until the final Canceled status.
                case VpnConnectionStatus.Canceling:
                    break;
            }
        }

        private void SetStatusConnecting(bool retry = false)
        {
            ConnectStatus = DisplayTexts.Connecting;
            IsConnected = false;
            IsDisConnected = false;
            // A reconnect keeps the timer and elapsed time running; a fresh connect zeroes them.
            if (!retry)
            {
                _timer.Stop();
                ConnectedTime = "00:00:00";
            }

            PubIp = Service.SrvType.Equals(DisplayTexts.ServiceTypeStatic) ? Service!.PubIp : "-";
        }

        private void SetStatusConnected(VpnSessionContext context)
        {
            ConnectStatus = DisplayTexts.Connected;
            IsConnected = true;
            IsDisConnected = false;
            // The start time comes from the singleton, so the elapsed time stays correct when the
            // page opens after the connection was made.
            _startTime = VpnConnection.Instance.LastConnectTime;
            _timer.Start();
            // While connected, the IP shown is the session's public IP rather than the service's
            // stored IP.
            PubIp = context.AccessInfo.Pip ?? "-";
            Service.IsConnected = true;
        }

        private void SetStatusDisconnected()
        {
            ConnectStatus = DisplayTexts.DisConnected;
            IsConnected = false;
            IsDisConnected = true;
            _timer.Stop();
            ConnectedTime = "00:00:00";
            PubIp = Service.SrvType.Equals(DisplayTexts.ServiceTypeStatic) ? Service.PubIp : "-";
            Service.IsConnected = false;
        }


        private void TimerTick(object? sender, EventArgs e)
        {
            if (!_startTime.HasValue)
            {
                ConnectedTime = "00:00:00";
                return;
            }

            var duration = DateTime.Now - _startTime.Value;
            // Hours come from TotalHours, so the count goes past a day: 26 h 5 min 9 s displays as
            // "26:05:09".
            ConnectedTime = $"{(int)duration.TotalHours:D2}:{duration.Minutes:D2}:{duration.Seconds:D2}";
        }

        private async Task OnBackAsync()
        {
            // Returns to the page recorded in App.State.BeforePage, rebuilt through PageFactory.
            if (Application.Current.MainWindow is MainWindow m)
                await m.NavigateToPage(PageFactory.ResetPage(App.State.BeforePage));
        }

        private void OnIpChange()
        {
            // UseShellExecute lets the operating system open the URL in the default browser.
            Process.Start(new ProcessStartInfo(BrandInfo.IpChangeUrl){UseShellExecute = true});
        }

        private void OnServiceExtend()
        {
            // The URL is picked by pay type and service type, with dynamic normal as the default.
            // For example, billing with static gives StaticBillingServiceExtendUrl, and normal
            // with dynamic keeps the default.
            var url = BrandInfo.DynamicNormalServiceExtendUrl;
            if (DisplayTexts.PayTypeBilling.Equals(Service.PayType))
            {
                if (DisplayTexts.ServiceTypeStatic.Equals(Service.SrvType))
                    url = BrandInfo.StaticBillingServiceExtendUrl;
                else
                    url = BrandInfo.DynamicBillingServiceExtendUrl; 
            }
            else
            {
                if (DisplayTexts.ServiceTypeStatic.Equals(Service.SrvType))
                    url = BrandInfo.StaticNormalServiceExtendUrl; 
            }
            
            Process.Start(new ProcessStartInfo(url){UseShellExecute = true});
        }

        private void OnServiceApply()
        {
            Process.Start(new ProcessStartInfo(BrandInfo.HomeURL){UseShellExecute = true});
        }

        private void OnCommonConnect()
        {
            // A single toggle button: _isDisConnected starts true, so the first press connects.
            if (IsDisConnected)
            {
                OnConnect();
            }
            else
            {
                OnDisconnect();
            }
        }
        
        #region Property

        private ServiceItemModel _service;
        private bool _isConnected;
        private bool _isDisConnected = true;
        private string _connectStatus;
        private string _pubIp;
        private string _connectedTime;
        private Visibility _backButtonVisibility;
        private bool _isExpired;
        /// <summary>
        /// IKEV2 is used until a loaded session or a user choice overrides it.
        /// </summary>
        private VPNProtocol _selectedProtocol = VPNProtocol.IKEV2;
        private Visibility _ipChangeVisibility = Visibility.Collapsed;
        private Visibility _serviceExtendVisibility = Visibility.Collapsed;
        private string _subId;

        public ServiceItemModel Service
        {
            get => _service;
            set => SetProperty(ref _service, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public bool IsDisConnected
        {
            get => _isDisConnected;
            set => SetProperty(ref _isDisConnected, value);
        }

        public VPNProtocol SelectedProtocol
        {
            get => _selectedProtocol;
            set => SetProperty(ref _selectedProtocol, value);
        }

        public string ConnectStatus
        {
            get => _connectStatus;
            set => SetProperty(ref _connectStatus, value);
        }

        public string PubIp
        {
            get => _pubIp;
            set => SetProperty(ref _pubIp, value);
        }

        public string ConnectedTime
        {
            get => _connectedTime;
            set => SetProperty(ref _connectedTime, value);
        }

        public Visibility BackButtonVisibility
        {
            get => _backButtonVisibility;
            set => SetProperty(ref _backButtonVisibility, value);
        }
        public bool IsExpired
        {
            get => _isExpired;
            set
            {
                // The computed visibilities are raised only when the value actually changed.
                if (SetProperty(ref _isExpired, value))
                {
                    OnPropertyChanged(nameof(ConnectVisibility));
                    OnPropertyChanged(nameof(ApplyVisibility));
                }
            }
        }
        public Visibility IpChangeVisibility
        {
            get => _ipChangeVisibility;
            set => SetProperty(ref _ipChangeVisibility, value);
        }

        public Visibility ServiceExtendVisibility
        {
            get => _serviceExtendVisibility;
            set => SetProperty(ref _serviceExtendVisibility, value);
        }

        public Visibility ConnectVisibility => !IsExpired ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ApplyVisibility => IsExpired ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_disposed) return; 
            _disposed = true;

            _timer.Stop();
            _timer.Tick -= TimerTick;

            UnSubscribeEvents();

            (_serviceClient as IDisposable)?.Dispose();

            // Dialogs still open at teardown are closed so they do not outlive the page.
            _connectingBox?.Close_Box();
            _connectingBox = null;

            _disconnectingBox?.Close_Box();
            _disconnectingBox = null;
        }
    }
}
