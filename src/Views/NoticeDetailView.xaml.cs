/*
 * Shows one notice, chosen by the id passed to the constructor, in a RichTextBox. The view model
 * is created at once, but the notice loads only when the view loads, after the view model is given
 * the RichTextBox to fill. Load errors are logged and not rethrown. On unload the handlers are
 * detached, the document is replaced with an empty one, and the view model is disposed and
 * dropped.
 */
using Eonevpn.Core.Utils;
using ELSAZO.App.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ELSAZO.App.Views
{
    /// <summary>
    /// NoticeDetailView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NoticeDetailView : UserControl
    {
        private NoticeDetailViewModel? _vm;

        public int NoticeId { get; }

        public NoticeDetailView(int noticeId)
        {
            NoticeId = noticeId;
            InitializeComponent();

            _vm = new NoticeDetailViewModel(noticeId);
            DataContext = _vm;

            Loaded += NoticeDetailView_Loaded;
            Unloaded += NoticeDetailView_Unloaded;
        }

        private async void NoticeDetailView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.RichTextBox = RichText;
                await _vm.LoadNotice();
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Log("NoticeDetailView_Loaded error: " + ex.Message);
            }
        }

        private void NoticeDetailView_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= NoticeDetailView_Loaded;
            Unloaded -= NoticeDetailView_Unloaded;

            RichText.Document = new System.Windows.Documents.FlowDocument();

            _vm?.Dispose();
            DataContext = null;
            _vm = null;
        }
    }
}
