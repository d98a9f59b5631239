/*
 * Holds app-wide session state (login flag, current user id, current and previous page) as
 * observable properties. View models subscribe to its PropertyChanged to react when a value
 * changes.
 */
using System.Windows.Controls;

namespace ELSAZO.App.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;

    public class AppState : ObservableObject
    {
        private bool _isLogin;
        private string _currentUserId;
        private UserControl _currentPage;
        private UserControl _beforePage;

        public bool IsLogin
        {
            get => _isLogin;
            set => SetProperty(ref _isLogin, value);
        }

        public string CurrentUserId
        {
            get => _currentUserId;
            set => SetProperty(ref _currentUserId, value);
        }
        public UserControl CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }
        public UserControl BeforePage
        {
            get => _beforePage;
            set => SetProperty(ref _beforePage, value);
        }
        /// <summary>
        /// 모든 상태를 리셋
        /// </summary>
        public void Dispose()
        {
            // Each assignment goes through its setter, so subscribers are notified. BeforePage is
            // left as it was.
            IsLogin = false;
            CurrentUserId = string.Empty;
            CurrentPage = null;
        }
    }
}
