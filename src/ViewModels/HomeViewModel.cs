/*
 * Loads the user's service subscriptions and recent notices for the home page into two bindable
 * collections. The constructor starts the loading, fetching services (page 1, four items) and then
 * notices (page 1, nine items). Each API record is mapped into a display model. Expired services
 * show placeholders, and a service is marked connected when it matches the live VPN session's
 * SubId. After loading, the services are reordered so that used ones come first, then connected
 * ones. Dispose empties both collections and disposes the API clients if they implement
 * IDisposable.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.API.ApiModels;
using ELSAZO.App.Utils;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class HomeViewModel : ObservableObject, IDisposable
    {
        

        public ObservableCollection<ServiceItemModel> Services { get; } = new();
        public ObservableCollection<NoticeItemModel> Notices { get; } = new();

        private readonly ServiceClient _serviceClient;
        private readonly NoticeClient _noticeClient;

        private bool _disposed;
        public HomeViewModel()
        {
            _serviceClient = new ServiceClient();
            _noticeClient = new NoticeClient();
            LoadSetting();
        }
        /// <summary>
        /// async void started from the constructor: construction returns before data arrives. Items
        /// appear in the collections as each fetch completes, and notices load only after services
        /// finish.
        /// </summary>
        private async void LoadSetting()
        {
            await LoadServicesApi(1, 4);
            await LoadNoticesApi(1, 9);
        }

        /// <summary>
        /// Builds a display item from an API service. Expired entries get "-" for IP, remaining
        /// time and end date, and an empty service type.
        /// </summary>
        private static ServiceItemModel Map(Service s)
        {
            var isExpired = DateUtils.IsExpired(s.EndDate);
            var item = new ServiceItemModel
            {
                IsConnected = ConvertUtils.IsConnection(s.ConnectType),
                SubId = s.SubId
            };
    
            if (isExpired)
            {
                item.IsUsed = false;
                item.SrvType = ConvertUtils.ToServiceType("");
                item.PubIp = "-";
                item.RemainTimes = "-";
                item.EndDate = "-";
            }
            else
            {
                // A service counts as used only if the server gave it a type.
                item.IsUsed = s.SrvType != null;
                item.SrvType = ConvertUtils.ToServiceType(s.SrvType);
                item.PayType = ConvertUtils.ToPayType(s.PayType);
                item.PubIp = s.PubIp ?? "-";
                // Remaining time is computed only for the normal pay type; other pay types show
                // the billing label instead.
                item.RemainTimes = item.PayType.Equals(DisplayTexts.PayTypeNormal)
                    ? DateUtils.GetRemainTime(s.EndDate,false)
                    : DisplayTexts.PayTypeBilling;
                item.EndDate = DateUtils.ToFormat(s.EndDate, "yyyy-MM-dd");
    
                // A live VPN session with the same SubId overrides the IP with the session's
                // assigned address. Otherwise the item is shown disconnected, and dynamic-type
                // services hide their IP, since it is only known while connected.
                if (VpnConnection.Instance.IsConnected && s.SubId.Equals(VpnConnection.Instance.Session?.SubId))
                {
                    item.IsConnected = VpnConnection.Instance.IsConnected;
                    item.PubIp = VpnConnection.Instance.Session?.AccessInfo?.Pip ?? "-";
                } else
                {
                    item.IsConnected = false;
                    if(item.SrvType.Equals(DisplayTexts.ServiceTypeDynamic))
                    {
                        item.PubIp = "-";
                    }
                }
            }
            return item;
        }

        private static NoticeItemModel Map(Notice n) => new NoticeItemModel
        {
            No = n.No,
            IsNew = DateUtils.IsNewContent(n.RegDate),
            Title = n.Title,
            RegDate = DateUtils.ToFormat(n.RegDate, "yyyy-MM-dd")
        };


        private async Task LoadServicesApi(int page, int size)
        {
            try
            {
                var list = await _serviceClient.FetchServices(page, size);
                

                // If the response or its Data is null, iterating throws. The catch below logs this
                // and the collection stays as it was.
                foreach (var s in list?.Data)
                {
                    Services.Add(Map(s));
                }
                SortServicesByPriority();

            }
            catch (Exception ex)
            {
                LogManager.Instance?.Log("Error loading services: " + ex.Message);
            }

        }
        private async Task LoadNoticesApi(int page, int size)
        {
            try
            {
                var list = await _noticeClient.FetchNotices(page, size);
               
                foreach (var n in list?.Data)
                {
                    Notices.Add(Map(n));
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("Error loading services: " + ex.Message);
            }

        }
        /// <summary>
        /// OrderBy and ThenBy are stable, so ties keep their fetch order. Example:
        /// [used/disconnected, unused, used/connected] becomes [used/connected, used/disconnected,
        /// unused].
        /// </summary>
        public void SortServicesByPriority()
        {
            // 정렬된 새로운 리스트 생성
            var sorted = Services
                .OrderByDescending(s => s.IsUsed)     // true(사용) 먼저
                .ThenByDescending(s => s.IsConnected) // connectedType 기준
                .ToList();

            // 원본 컬렉션 초기화 후 정렬된 항목 다시 채우기
            Services.Clear();

            // The collection is cleared and refilled rather than replaced because Services is
            // get-only and views are bound to this instance.
            foreach (var item in sorted)
                Services.Add(item);

        }
        /// <summary>
        /// The _disposed flag makes repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // 바인딩 정지 + 큰 컬렉션 해제
            Services.Clear();
            Notices.Clear();


            // 내부 디스포저블들
            (_serviceClient as IDisposable)?.Dispose();
            (_noticeClient as IDisposable)?.Dispose();
        }
    }
}
