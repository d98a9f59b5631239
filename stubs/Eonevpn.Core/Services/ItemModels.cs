/*
 * Stand-in for the core library's list items (Eonevpn.Core.Services): a service and a notice as the
 * pages show them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Eonevpn.Core.Services
{
    public class ServiceItemModel : ObservableObject
    {
        private bool _isConnected;

        public string? SubId { get; set; }
        public bool IsUsed { get; set; }
        public string? SrvType { get; set; }
        public string? PayType { get; set; }
        public string? PubIp { get; set; }
        public string? RemainTimes { get; set; }
        public string? EndDate { get; set; }

        /// <summary>
        /// Changes while the service is shown, so it tells its bindings.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
    }

    public class NoticeItemModel
    {
        public int? No { get; set; }
        public bool IsNew { get; set; }
        public string? Title { get; set; }
        public string? RegDate { get; set; }
    }
}
