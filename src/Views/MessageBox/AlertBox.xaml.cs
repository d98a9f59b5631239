/*
 * Modal alert window with a title, a message and one confirm button. It can be created empty or
 * filled from a two-element array. When it has an owner, it centres itself over the owner once
 * loaded. Confirm sets DialogResult to true, which closes the dialog.
 */
using ELSAZO.App.Services.Interface;
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Views.MessageBox
{
    // <summary>
    /// AlertBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlertBox : Window
    {
        public AlertBox(Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;

            if (owner != null)
            {
                Owner = owner;
            }
            Loaded += (_, __) => UpdatePosition();

            
        }
        /// <summary>
        /// contents must hold at least two items: index 0 is the title and index 1 is the message.
        /// </summary>
        public AlertBox(string[] contents, Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;

            if(owner != null)   
            {
                Owner = owner;   
            }
            Loaded += (_, __) => UpdatePosition();
            titleBlock.Text = contents[0];
            messageBlock.Text = contents[1];
        }

        /// <summary>
        /// Centring uses sizes measured after the forced layout pass. Example: owner Left 100 and
        /// width 800 with a 400-wide box gives Left = 100 + (800 − 400) / 2 = 300.
        /// </summary>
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

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the box was opened with ShowDialog.
            DialogResult = true;
            Close();
        }
    
    }
}
