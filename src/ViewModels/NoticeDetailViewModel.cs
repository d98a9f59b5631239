/*
 * Shows one notice: it fetches the notice's detail by id and renders its HTML content into a
 * RichTextBox supplied by the view. The constructor only stores the id and builds the commands.
 * Loading happens when LoadNotice is called, directly or through RefreshCommand. The back command
 * navigates to a reset copy of App.State.BeforePage. Dispose drops the control reference and the
 * notice, and disposes the client.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.Utils;
using ELSAZO.App.Navigation;
using ELSAZO.App.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ELSAZO.App.ViewModels
{
    public class NoticeDetailViewModel : ObservableObject, IDisposable
    {
        private bool _disposed;
        public ICommand RefreshCommand { get; }
        public ICommand BackCommand { get; }
        private NoticeClient? _noticeClient;
        private int _noticeId;
        private NoticeDetail? _notice;
        private RichTextBox _richTextBox;
        public NoticeDetail Notice{get => _notice;set => SetProperty(ref _notice, value); }
        public RichTextBox RichTextBox { get => _richTextBox; set => SetProperty(ref _richTextBox, value); }

        public NoticeDetailViewModel(int noticeId) {
            _noticeClient = new NoticeClient();
            _noticeId = noticeId;

            RefreshCommand = new RelayCommand(async _ => await LoadNotice());
            BackCommand = new RelayCommand(async _ => await OnBackAsync());
        }
        public async Task LoadNotice()
        {
            try
            {
                var note = await _noticeClient.FetchNoticeDetail(_noticeId);
                // A null Data keeps the previously loaded notice, and rendering below uses that
                // notice.
                if (note.Data != null)
                {
                    Notice = note.Data;
                }
                // Rendering happens only once the view has assigned its RichTextBox. The short
                // delay lets layout settle so ActualWidth has a usable value.
                if (RichTextBox != null)
                {
                    await Task.Delay(10);
                    // The document is built with the application's FontFamily resource and the
                    // box's current font size and width, so it matches the control's look and
                    // wraps at its present width.
                    RichTextBox.Document = HtmlToFlowDocument.ParseHtml(
                        Notice.Content,
                        (System.Windows.Media.FontFamily)Application.Current.Resources["FontFamily"],
                        RichTextBox.FontSize,
                        RichTextBox.ActualWidth
                    );
                    RichTextBox.Document.PagePadding = new Thickness(0);
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("Error loading services: " + ex.Message);
            }
        }
        private async Task OnBackAsync()
        {
            // Goes back to whatever page App.State.BeforePage holds, passed through
            // PageFactory.ResetPage before navigating.
            if (Application.Current.MainWindow is MainWindow window)
                await window.NavigateToPage(PageFactory.ResetPage(App.State.BeforePage),true);
        }
        /// <summary>
        /// The flag makes repeated calls do nothing. Clearing Notice raises PropertyChanged, so
        /// bindings see null.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            if (_richTextBox != null)
            {
                _richTextBox = null;
            }

            Notice = null;

            (_noticeClient as IDisposable)?.Dispose();
            _noticeClient = null;
        }
    }
}
