/*
 * Backs a paged list of the user's VPN services. LoadServices clears the list and fetches one
 * page, and LoadServicesMore appends the next page while TotalPages allows. Both go through
 * LoadServicesApi, which maps each API record, updates the paging counters and re-sorts the whole
 * collection. Mapping reads the shared VpnConnection singleton to flag the connected service and
 * show its session IP.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using ELSAZO.App.Utils;
using Service = Eonevpn.Core.API.ApiModels.Service;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class ServiceViewModel : ObservableObject, IDisposable
    {
        public ObservableCollection<ServiceItemModel> Services { get; } = new();
        private readonly ServiceClient _serviceClient;
        public ICommand RefreshCommand { get; }
        private bool _disposed;

        public ServiceViewModel()
        {
            _serviceClient = new ServiceClient();
            // Refresh always reloads from the configured first page and page size, discarding
            // pages that were appended.
            RefreshCommand = new RelayCommand(async _ => { await LoadServices(ViewPaging.ServicePage, ViewPaging.ServicePageSize);});
        }
        #region Property

        private bool _isLoading;
        private bool _isMoreLoading;
        private int _totalElements;
        private int _currentPage;
        private int _pageSize;
        private int _totalPages;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsMoreLoading
        {
            get => _isMoreLoading;
            set => SetProperty(ref _isMoreLoading, value);
        }

        public int TotalElements
        {
            get => _totalElements;
            set => SetProperty(ref _totalElements, value);
        }

        public int CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }

        public int PageSize
        {
            get => _pageSize;
            set => SetProperty(ref _pageSize, value);
        }

        public int TotalPages
        {
            get => _totalPages;
            set => SetProperty(ref _totalPages, value);
        }

        #endregion

        /// <summary>
        /// Expired services become unused items with "-" placeholders. For live services, the
        /// connection flag and IP follow the current VPN session.
        /// </summary>
        private static ServiceItemModel Map(Service s)
        {
            var isExpire = DateUtils.IsExpired(s.EndDate);
            var model = new ServiceItemModel
            {
                IsConnected = ConvertUtils.IsConnection(s.ConnectType),
                SubId = s.SubId
            };
            if (isExpire)
            {
                model.IsUsed = false;
                model.SrvType = ConvertUtils.ToServiceType("");
                model.PubIp = "-";
                model.RemainTimes = "-";
                model.EndDate = "-";
            }
            else
            {
                model.IsUsed = s.SrvType != null;
                model.SrvType = ConvertUtils.ToServiceType(s.SrvType);
                model.PayType = ConvertUtils.ToPayType(s.PayType);
                model.PubIp = s.PubIp ?? "-";
                model.RemainTimes = model.PayType.Equals(DisplayTexts.PayTypeNormal) ? DateUtils.GetRemainTime(s.EndDate, false) : DisplayTexts.PayTypeBilling;
                // The list uses dash-separated dates, unlike the detail page's dotted format.
                model.EndDate = DateUtils.ToFormat(s.EndDate, "yyyy-MM-dd");
                //VPN 연결 중 인 서비스
                if (VpnConnection.Instance.IsConnected)
                {
                    // The connected service shows its session public IP. Other dynamic services
                    // show "-", while static ones keep their assigned IP.
                    if (s.SubId.Equals(VpnConnection.Instance.Session?.SubId))
                    {
                        model.IsConnected = true;
                        model.PubIp = VpnConnection.Instance.Session?.AccessInfo?.Pip ?? "-";
                    }
                    else
                    {
                        model.IsConnected = false;
                        if (model.SrvType.Equals(DisplayTexts.ServiceTypeDynamic)) 
                            model.PubIp = "-";
                    }
                }
                else
                {
                    model.IsConnected = false;
                    if (model.SrvType.Equals(DisplayTexts.ServiceTypeDynamic)) 
                        model.PubIp = "-";
                }
            }

            return model;
        }

        public async Task LoadServices(int page, int size)
        {
            IsLoading = true;
            CurrentPage = page;
            PageSize = size;
            // Clearing first makes a refresh replace the list instead of appending to it.
            Services.Clear();
            await LoadServicesApi(page, size);
            IsLoading = false;
        }

        public async Task LoadServicesMore()
        {
            // Stops once the next page would pass the total: with TotalPages 3 and CurrentPage 3,
            // nothing is fetched.
            if (TotalPages < CurrentPage + 1) return;
            IsMoreLoading = true;
            await LoadServicesApi(CurrentPage + 1, PageSize);
            IsMoreLoading = false;
        }

        private async Task LoadServicesApi(int page, int size)
        {
            try
            {
                var resp = await _serviceClient.FetchServices(page, size);
                // A missing response leaves both counters at zero.
                TotalElements = resp?.Pagination.TotalElements ?? 0;
                TotalPages = resp?.Pagination.TotalPages ?? 0;
                foreach (var s in resp?.Data!)
                {
                    Services.Add(Map(s));
                }
                // 불러온 페이지만 현재 페이지로 기록
                CurrentPage = page;
               
                // The whole collection is re-sorted after each page, so appended items merge into
                // the priority order.
                SortServicesByPriority();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"Error loading services: {e.Message}");
            }
        }

        public void SortServicesByPriority()
        {
            // Used services come first, then connected ones. OrderBy sorting in LINQ is stable, so
            // items otherwise keep their arrival order.
            var sorted = Services.OrderByDescending(s => s.IsUsed)
                .ThenByDescending(s => s.IsConnected).ToList();

            // Rebuilding the ObservableCollection raises change notifications so bound views
            // refresh in the new order.
            Services.Clear();
            foreach (var s in sorted)
            {
                Services.Add(s);
            }
        }
        
        public void Dispose()
        {
            if (_disposed) return; 
            _disposed = true;

            Services.Clear();
            (_serviceClient as IDisposable)?.Dispose();
        }
    }
}
