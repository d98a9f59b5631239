/*
 * Progress window shown while a VPN connection is being made. It centres on its owner once loaded.
 * Its confirm button asks the shared VPN connection to disconnect on a background thread, and the
 * caller closes the box through Close_Box.
 */
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.API;
using Eonevpn.Core.Constants;
using ELSAZO.App.Services;
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views.MessageBox;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ELSAZO.App.Views.MessageBox
{
    /// <summary>
    /// ConnectingBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConnectingBox : Window
    {
        public ConnectingBox(Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            // Assigned even when null; UpdatePosition then skips centring.
            Owner = owner;
            Loaded += (_, __) => UpdatePosition();
        }
        private void UpdatePosition()
        {
            if (Owner == null)
            {
                return;
            }
            // 강제 레이아웃 갱신 → ActualWidth/Height 재계산
            UpdateLayout();

            Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
            Top = Owner.Top + (Owner.ActualHeight - ActualHeight) / 2;
        }

        /// <summary>
        /// Runs DisconnectAsync on the thread pool and discards its result. The box stays open; it
        /// is closed from outside with Close_Box.
        /// </summary>
        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            await Task.Run(async () =>
            {
                return await Eonevpn.Core.Services.VpnConnection.Instance.DisconnectAsync();
            });
        }
    
        
        /// <summary>
        /// Public close used by code that owns the connection attempt, for example once it
        /// finishes.
        /// </summary>
        public void Close_Box()
        {
            this.Close();

        }
    }
}
