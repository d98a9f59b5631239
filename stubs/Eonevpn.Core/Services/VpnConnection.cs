/*
 * Stand-in for the core library's VPN connection (Eonevpn.Core.Services). It stands for the VPN
 * device and opens no tunnel: a connection looks the service up through the API and takes its
 * public IP, and every step is reported through OnStatusChanged as the real connection would.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.Constants;
using Eonevpn.Core.Models;
using Eonevpn.Core.Utils;
using System;
using System.Threading.Tasks;

namespace Eonevpn.Core.Services
{
    public class VpnConnection
    {
        private readonly object _lock = new();
        private readonly string _brandName;
        private bool _isConnecting;
        private bool _isCanceled;

        private VpnConnection(string brandName)
        {
            _brandName = brandName;
        }

        public static VpnConnection Instance { get; private set; } = null!;

        public static void Initialize(string brandName)
        {
            Instance = new VpnConnection(brandName);
        }

        public bool IsConnected { get; private set; }
        public VpnConnectionStatus ConnectProgress { get; private set; } = VpnConnectionStatus.Disconnected;
        /// <summary>
        /// The current or last session; empty until a connection starts.
        /// </summary>
        public VpnSessionContext Session { get; private set; } = new();
        public DateTime? LastConnectTime { get; private set; }

        public event EventHandler<(VpnConnectionStatus, VpnSessionContext)>? OnStatusChanged;

        private void Raise(VpnConnectionStatus status)
        {
            ConnectProgress = status;
            OnStatusChanged?.Invoke(this, (status, Session));
        }

        /// <summary>
        /// Ends a running connection first. Returns false when the service can't be found, has
        /// ended or is past its end date, or when the attempt is cancelled.
        /// </summary>
        public async Task<bool> ConnectAsync(VPNProtocol protocol, string subId, SrvTypeCode srvType)
        {
            if (IsConnected || _isConnecting) await DisconnectAsync();

            lock (_lock)
            {
                _isConnecting = true;
                _isCanceled = false;
                Session = new VpnSessionContext { SubId = subId, Protocol = protocol };
            }
            Raise(VpnConnectionStatus.Connecting);

            Eonevpn.Core.API.ApiModels.Service? service = null;
            try
            {
                using var client = new ServiceClient();
                service = (await client.GetServiceDetail(subId))?.Data;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"[{_brandName}] {subId} {srvType} 접속 오류: {ex.Message}");
            }

            bool connected;
            lock (_lock)
            {
                if (_isCanceled) return false;
                _isConnecting = false;
                connected = service != null && !"Y".Equals(service.ServiceEndedYn, StringComparison.OrdinalIgnoreCase) &&
                            !DateUtils.IsExpired(service.EndDate);
                if (connected)
                {
                    Session.AccessInfo.Pip = service!.PubIp;
                    LastConnectTime = DateTime.Now;
                    IsConnected = true;
                }
            }
            Raise(connected ? VpnConnectionStatus.Connected : VpnConnectionStatus.Failed);
            return connected;
        }

        /// <summary>
        /// Cancels an attempt or ends the connection; false when there was nothing to end.
        /// </summary>
        public Task<bool> DisconnectAsync()
        {
            bool wasConnecting;
            lock (_lock)
            {
                wasConnecting = _isConnecting;
                if (!wasConnecting && !IsConnected) return Task.FromResult(false);
                _isCanceled = wasConnecting;
                _isConnecting = false;
                IsConnected = false;
            }

            Raise(wasConnecting ? VpnConnectionStatus.Canceling : VpnConnectionStatus.Disconnecting);
            Raise(wasConnecting ? VpnConnectionStatus.Canceled : VpnConnectionStatus.Disconnected);
            return Task.FromResult(true);
        }
    }
}
