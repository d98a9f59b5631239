/*
 * Shows the service identified by subId. The constructor creates the view model and hooks Loaded
 * and Unloaded, and it logs rather than rethrows any exception raised during that setup. On load
 * the view model first subscribes its events and then loads the service. On unload it
 * unsubscribes, is disposed and is detached from the view.
 */
using Eonevpn.Core.Utils;
using ELSAZO.App.Services;
using ELSAZO.App.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Views
{
    /// <summary>
    /// 상세서비스 창입니다.
    /// </summary>
    public partial class ServiceDetailView : UserControl
    {
        private ServiceDetailViewModel? _vm;

        public string SubId { get; }

        public ServiceDetailView(string subId)
        {
            SubId = subId;
            try
            {
                InitializeComponent();

                _vm = new ServiceDetailViewModel(subId, new DialogService());
                DataContext = _vm;
                Loaded += ServiceDetailView_Loaded;
                Unloaded += ServiceDetailView_Unloaded;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"Exception:::: {ex.Message}");
            }
        }


        private async void ServiceDetailView_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.SubscribeEvents();
            await _vm.LoadService();
        }
        private void ServiceDetailView_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ServiceDetailView_Loaded;
            Unloaded -= ServiceDetailView_Unloaded;

            _vm?.UnSubscribeEvents();
            _vm?.Dispose();

            DataContext = null;
            _vm = null;
        }
    }
}
