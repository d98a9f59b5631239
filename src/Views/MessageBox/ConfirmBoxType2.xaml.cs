/*
 * Modal-style yes/no window that shows contents[0] as its title and contents[1] as its message. It
 * centres itself over an optional owner after loading, and callers read Result once it has closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Views.MessageBox
{

    /// <summary>
    /// ConfirmBoxType2.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConfirmBoxType2 : Window
    {
        /// <summary>
        /// Stays false unless Confirm is clicked, so closing the window any other way counts as a
        /// cancel.
        /// </summary>
        public bool Result { get; private set; }

        public ConfirmBoxType2(string[] contents, Window? owner = null)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            if (owner != null)
                Owner = owner;

            Loaded += (_, __) => UpdatePosition();

            // The contents array must have at least two entries, or these lines throw.
            titleBlock.Text = contents[0];
            messageBlock.Text = contents[1];
        }

        private void UpdatePosition()
        {
            if (Owner == null) return;

            UpdateLayout();

            // The window is centred on its owner. With an owner at Left 100 and width 800 and a
            // box 400 wide, Left = 100 + (800 − 400) / 2 = 300.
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
