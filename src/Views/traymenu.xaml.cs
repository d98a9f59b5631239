/*
 * Borderless, topmost popup window bound to a TrayMenuModel and kept off the taskbar; it hides
 * itself, rather than closing, when it loses activation or gets an unhandled mouse press,
 * resetting _isTrayMenuOpen each time.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ELSAZO.App.Views
{
    public partial class TrayMenu : Window
    {
        private readonly ViewModels.TrayMenuModel _vm;

        /// <summary>
        /// Public flag reset to false whenever the window hides itself.
        /// </summary>
        public bool _isTrayMenuOpen = false;

        public TrayMenu()
        {
            InitializeComponent();

            _vm = new ViewModels.TrayMenuModel();

            DataContext = _vm;

            // 창 설정
            WindowStartupLocation = WindowStartupLocation.Manual;

            // 타일바 창이동, 최소화 창 닫는 타일바 비활성화
            WindowStyle = WindowStyle.None;

            ShowInTaskbar = false;

            Topmost = true;

            // 이벤트 구독: 창이 비활성화될 때 숨기기
            Deactivated += TrayMenu_Deactivated;

            MouseDown += TrayMenu_MouseDown;
        }

        private void TrayMenu_Deactivated(object sender, EventArgs e)
        {
            Hide();
            _isTrayMenuOpen = false;
        }

        private void TrayMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press that an inner control has already marked handled leaves the menu open.
            if (!e.Handled)
            {
                Hide();
                _isTrayMenuOpen = false;
            }
        }
    }
}
