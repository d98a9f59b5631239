/*
 * Loads a paged notice list into an observable collection that the view binds to. LoadNotices,
 * which RefreshCommand also calls with the configured first page and size, clears the list and
 * loads one page. LoadNoticesMore appends the next page while TotalPages allows it. Both go
 * through LoadNoticesApi, which maps each notice, records the total page count and moves
 * CurrentPage only after a successful fetch. Errors are only logged. IsLoading and IsMoreLoading
 * tell the view which kind of load is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.Services;
using Eonevpn.Core.UiActions;
using Eonevpn.Core.Utils;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App.ViewModels
{
    public class NoticeViewModel : ObservableObject, IDisposable
    {
        // 1. Fields
        #region Fields

        private bool _disposed;
        private readonly NoticeClient _noticeClient;
        private bool _isLoading;
        private bool _isMoreLoading;
        /// <summary>
        /// The page last loaded; LoadNoticesMore asks for this value plus one.
        /// </summary>
        private int _currentPage;
        private int _pageSize;
        /// <summary>
        /// Taken from each response's pagination, or 0 when the response is null.
        /// </summary>
        private int _totalPages;

        #endregion

        // 2 .Properties

        #region Properties
        // EVENT HANDLER
        public event EventHandler<UiSignal<ServiceEvents, object>>? Ui;
        // NOTICE LIST
        public ObservableCollection<NoticeItemModel> Notices { get; } = new();

        public ICommand RefreshCommand { get; }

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

        // 3. Constructor
        #region Constructor
        public NoticeViewModel()
        {
            _noticeClient = new NoticeClient();
            // A refresh always reloads the configured first page and size, which drops any pages
            // appended before it.
            RefreshCommand = new RelayCommand(async _ => await LoadNotices(ViewPaging.NoticePage, ViewPaging.NoticePageSize));
        }
        #endregion

        // 4. Public Methods
        #region Public Methods

        private static NoticeItemModel Map(Notice n) => new()
        {
            No = n.No,
            IsNew = DateUtils.IsNewContent(n.RegDate, 7),
            Title = n.Title,
            RegDate = DateUtils.ToFormat(n.RegDate, "yyyy.MM.dd")
        };
        #endregion

        // 5. Private Methods
        #region Private Methods
        public async Task LoadNotices(int page, int size)
        {
            IsLoading = true;

            // Set before the fetch, so page and size are recorded even if the fetch fails; on
            // success LoadNoticesApi sets the same page again.
            CurrentPage = page;
            PageSize = size;

            // The list is cleared before the fetch, so a reload replaces the items instead of
            // adding to them.
            Notices.Clear();
            await LoadNoticesApi(page, size);
            IsLoading = false;
        }
        /// <summary>
        /// Stops when the next page would be past TotalPages. With TotalPages 3 and CurrentPage 3,
        /// 3 &lt; 4 returns; with CurrentPage 2 it loads page 3. Before any successful load both
        /// values are 0, so nothing loads.
        /// </summary>
        public async Task LoadNoticesMore()
        {
            // Not have id not loading
            if (TotalPages < CurrentPage + 1) { return; }

            IsMoreLoading = true;

            // Reuses the page size from the last LoadNotices call.
            await LoadNoticesApi(CurrentPage + 1, PageSize);

            IsMoreLoading = false;
        }

        private async Task LoadNoticesApi(int page, int size)
        {
            try
            {
                var res = await _noticeClient.FetchNotices(page, size);

                // Becomes 0 when the response is null, which stops further paging.
                TotalPages = res?.Pagination.TotalPages ?? 0;
                foreach (var n in res?.Data)
                {
                    Notices.Add(Map(n));
                }
                // 불러온 페이지만 현재 페이지로 기록
                CurrentPage = page;
                return;
            }
            catch (Exception ex)
            {
                // Items added before a failure stay in the list, and CurrentPage is not advanced.
                LogManager.Instance.Log("Error loading services: " + ex.Message);
            }
        }

        #endregion

        // 9. Dispose

        #region Dispose

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Empties the bound collection so the view no longer shows the items.
            Notices.Clear();
            (_noticeClient as IDisposable)?.Dispose();
        }
        #endregion
    }
}
