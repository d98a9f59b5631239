/*
 * Stand-in for the core library's models (Eonevpn.Core.Models): the context of a VPN session and a
 * command received from another program.
 */
using Eonevpn.Core.Constants;

namespace Eonevpn.Core.Models
{
    public class VpnSessionContext
    {
        public string? SubId { get; set; }
        public VPNProtocol Protocol { get; set; }
        public AccessInfo AccessInfo { get; set; } = new();
    }

    public class AccessInfo
    {
        /// <summary>
        /// The public IP that the session goes out through.
        /// </summary>
        public string? Pip { get; set; }
    }

    /// <summary>
    /// One command line, "&lt;command&gt; [subId] [protocol]".
    /// </summary>
    public class CommandModel
    {
        public string Cmd { get; set; } = string.Empty;
        public string? SubId { get; set; }
        public VPNProtocol Protocol { get; set; }
    }
}
