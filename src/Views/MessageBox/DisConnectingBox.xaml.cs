/*
 * Progress window shown while the VPN disconnects and centred over its owner once loaded. Its
 * confirm button starts a disconnect on the thread pool, and other code closes the window through
 * Close_Box.
 */
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Eonevpn.Core.Services;

namespace ELSAZO.App.Views.MessageBox
{
    /// <summary>
    /// DisConnectingBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DisConnectingBox : Window
    {
        public DisConnectingBox(Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            // A null owner leaves the window unowned, and UpdatePosition then skips centring.
            Owner = owner;
            Loaded += (_, __) => UpdatePosition();

        }

        private void UpdatePosition()
        {
            if (Owner == null) return;

            UpdateLayout();

            Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
            Top = Owner.Top + (Owner.ActualHeight - ActualHeight) / 2;
        }
        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The result of DisconnectAsync is discarded, and the box stays open after the call
            // returns.
            _ = await Task.Run(async () =>
               {
                   return await VpnConnection.Instance.DisconnectAsync();
               });
        }

        /// <summary>
        /// Public so other code can close the box, since the box never closes itself.
        /// </summary>
        public void Close_Box()
        {
            Close();
        }

    }
}
