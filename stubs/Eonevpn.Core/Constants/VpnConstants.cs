/*
 * Stand-in for the core library's constants (Eonevpn.Core.Constants): the VPN protocols, the
 * service types and the connection states that the program switches on.
 */
namespace Eonevpn.Core.Constants
{
    public enum VPNProtocol
    {
        EMPTY,
        OpenVPN,
        PPTP,
        L2TP,
        IKEV2
    }

    /// <summary>
    /// The service types by the names that the API sends in a service's SrvType.
    /// </summary>
    public enum SrvTypeCode
    {
        StaticIp,
        Common
    }

    public enum VpnConnectionStatus
    {
        Connecting,
        ReConnecting,
        Connected,
        Disconnecting,
        Disconnected,
        NetworkError,
        Failed,
        Canceling,
        Canceled,
        ForceDisconnected,
        ServiceExpired
    }
}
