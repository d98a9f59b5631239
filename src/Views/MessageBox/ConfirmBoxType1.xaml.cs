/*
 * Confirmation window showing an id, a title and a message. The outcome is exposed through Result
 * rather than DialogResult. It centres on its owner after loading, the same way the alert box
 * does. Each button sets Result and then closes the window.
 */
using ELSAZO.App.Services.Interface;
using ELSAZO.App.Views.MessageBox;
using System.Windows;

namespace ELSAZO.App.Views.MessageBox
{
    /// <summary>
    /// ConfirmBoxType1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConfirmBoxType1 : Window
    {
        /// <summary>
        /// Starts as false, so closing the window any other way reads as a cancel.
        /// </summary>
        public bool Result { get; private set; } = false;

        /// <summary>
        /// contents[0] is the title and contents[1] the message, so the array needs at least two
        /// items.
        /// </summary>
        public ConfirmBoxType1(string id, string[] contents, Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            
            if (owner != null) {
                Owner = owner;
            }
            
            Loaded += (_, __) => UpdatePosition();

            subId.Text = id;
            titleBlock.Text = contents[0];
            messageBlock.Text = contents[1];
        }

        private void UpdatePosition()
        {
            if (Owner == null)
            {
                return;
            }
            // 강제 레이아웃 갱신 → ActualWidth/Height 재계산
            UpdateLayout();

            // Example: owner Top 50 and height 600 with a 200-high box gives Top = 50 + (600 −
            // 200) / 2 = 250.
            Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
            Top = Owner.Top + (Owner.ActualHeight - ActualHeight) / 2;
        }
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
