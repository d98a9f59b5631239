/*
 * Hosts the settings page. It builds a SettingViewModel with a DialogService as its DataContext,
 * shows the assembly version, and makes the connect and disconnect key drop-downs open scrolled to
 * their selected entry. On Unloaded it detaches its handlers and disposes the view model.
 */
using ELSAZO.App.Services;
using ELSAZO.App.ViewModels;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ELSAZO.App.Views
{
    /// <summary>
    /// SettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingView : UserControl
    {
        private readonly SettingViewModel _vm;
        public SettingView()
        {
            InitializeComponent();
            _vm = new SettingViewModel(new DialogService());
            DataContext = _vm;

            // 버전 표시
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ApplicationVersion.Content = $"ver. {version}";

            ConnectKey.DropDownOpened += ComboBox_DropDownOpened;
            DisConnectKey.DropDownOpened += ComboBox_DropDownOpened;

            this.Unloaded += SettingView_Unloaded;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is not ComboBox comboBox)
                return;

            // Deferred to Loaded priority so the popup's template parts exist when the lookup
            // runs. A missing popup, grid or ScrollViewer, or no selection, ends it silently.
            comboBox.Dispatcher.BeginInvoke(
                DispatcherPriority.Loaded,
                new Action(() =>
                {
                    var popup = comboBox.Template.FindName("PART_Popup", comboBox)
                                as Popup;
                    if (popup == null)
                        return;

                    var grid = popup.Child as Grid;
                    if (grid == null)
                        return;

                    var scrollViewer = grid.Children
                        .OfType<ScrollViewer>()
                        .FirstOrDefault();

                    if (scrollViewer == null)
                        return;

                    int selectedIndex = comboBox.SelectedIndex;
                    if (selectedIndex < 0)
                        return;

                    // TextBlock 기준
                    double itemHeight = 38;

                    // Centers the selected item, assuming every item is 38 high. With index 10 and
                    // a 190-high viewport, 380 − 95 + 19 = 304. With index 1 the result is −38,
                    // which the Math.Max below clamps to 0.
                    double offset =
                        selectedIndex * itemHeight
                        - scrollViewer.ViewportHeight / 2
                        + itemHeight / 2;

                    scrollViewer.ScrollToVerticalOffset(
                        Math.Max(0, offset)
                    );
                })
            );
        }

        private void SettingView_Unloaded(object sender, RoutedEventArgs e)
        {
            // 이벤트 해제
            this.Unloaded -= SettingView_Unloaded;

            // Both combo boxes share the one handler, so each subscription is removed separately.
            ConnectKey.DropDownOpened -= ComboBox_DropDownOpened;
            DisConnectKey.DropDownOpened -= ComboBox_DropDownOpened;

            // VM 정리
            _vm?.Dispose();

            // Clearing DataContext detaches the disposed view model from the bindings.
            DataContext = null;
        }
    }
}
