/*
 * Hosts the app's pages in ContentArea, starting with the login page, and creates the
 * MainViewModel only once the window has loaded. Page changes go through NavigateToPage, which
 * clears the content, shows the PageLoading animation for half a second, records the old and new
 * page in App.State and then hides the animation. ShowDim keeps a counter, so nested show and hide
 * calls hide DimLayer only once every show has been matched. Alt key presses are caught app-wide
 * before routing and offered to the view model as hotkeys. Closing only hides the window unless
 * the app's exit flag is set, and unloading disposes the page's view model and the window's view
 * model.
 */
using ELSAZO.App.Services;
using ELSAZO.App.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfAnimatedGif;

namespace ELSAZO.App.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays null until Loaded runs; until then OnPreProcessInput finds no MainViewModel in
        /// DataContext and ignores every key.
        /// </summary>
        private MainViewModel? _viewModel;

        /// <summary>
        /// Counts ShowDim(true) calls not yet matched by a hide; it is clamped at zero, so extra
        /// hide calls never make it negative.
        /// </summary>
        private int _dimCount = 0;

        public MainWindow()
        {
            InitializeComponent();
            ContentArea.Content = new LoginView();
            Loaded += MainWindow_Loaded;
            Unloaded += MainWindow_Unloaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = new MainViewModel(new DialogService());
            DataContext = _viewModel;

        }
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached to the static InputManager in OnSourceInitialized, so it
            // must be detached here or the global event keeps this window reachable and its
            // handler still runs.
            InputManager.Current.PreProcessInput -= OnPreProcessInput;

            // 1️⃣ ContentArea 정리 (🔥 중요)
            if (ContentArea.Content is FrameworkElement fe)
            {
                if (fe.DataContext is IDisposable vmDisposable)
                    vmDisposable.Dispose();
            }

            ContentArea.Content = null;

            // 2️⃣ ViewModel 정리
            _viewModel?.Dispose();
            _viewModel = null;

            // 3️⃣ 이벤트 구독 해제 (메모리 누수 방지)
            Loaded -= MainWindow_Loaded;
            Unloaded -= MainWindow_Unloaded;

            // 4️⃣ DataContext 끊기 (바인딩 메모리 누수 방지)
            DataContext = null;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            InputManager.Current.PreProcessInput += OnPreProcessInput;
        }
        private void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // Only keyboard input staged as a PreviewKeyDown is considered; key-up and all other
            // input pass through untouched.
            if (e.StagingItem.Input is not KeyEventArgs key) return;

            if (key.RoutedEvent != Keyboard.PreviewKeyDownEvent)
                return;

            // Alt만 감지
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                return;

            if (!this.IsActive)
                return;

            var vm = this.DataContext as MainViewModel;
            if (vm == null) return;

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example, Alt+S arrives as Key.System with SystemKey S.
            var keyToHandle = key.Key == Key.System ? key.SystemKey : key.Key;

            if (vm.TryHandleHotKey(keyToHandle))
            {
                key.Handled = true; // 앱 내부 단축키면 메뉴로 안 빠짐
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public async Task NavigateToPage(UserControl page, bool isBackward = false)
        {
            // Empties ContentArea and shows the animation; the 500 ms delay keeps it visible
            // before the new page is swapped in.
            MoveMenuEvent(true, PageLoading);

            await Task.Delay(500);

            App.State.BeforePage = App.State.CurrentPage;
            App.State.CurrentPage = page;
            ContentArea.Content = App.State.CurrentPage;
            // Releases one dim level; when the counter is already zero, this leaves it at zero.
            ShowDim(false);

            MoveMenuEvent(false, PageLoading);
        }

        private void MoveMenuEvent(bool isMove, Image loadingGif)
        {
            if (isMove)
            {
                ContentArea.Content = null;


                loadingGif.Visibility = Visibility.Visible;
            }
            else
            {
                // Reloads the gif before collapsing it, so the next time it is shown it starts
                // from a fresh source.
                RestartLoginLoading(loadingGif);

                loadingGif.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowDim(bool show, bool isLogin = false)
        {
            if (show)
            {
                _dimCount++;
            }
            else
            {
                _dimCount = Math.Max(0, _dimCount - 1);
            }

            // For example, the sequence show, show, hide leaves the count at 1, so the layer stays
            // visible until a second hide.
            DimLayer.Visibility = (_dimCount > 0) ? Visibility.Visible : Visibility.Collapsed;

            RestartLoginLoading(LoginLoading);

            // 로그인 전용
            LoginLoading.Visibility = (isLogin && _dimCount > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RestartLoginLoading(Image loadingGif)
        {
            // Setting null detaches the current animation before the newly loaded bitmap is
            // attached.
            ImageBehavior.SetAnimatedSource(loadingGif, null);

            var bmp = new System.Windows.Media.Imaging.BitmapImage();

            bmp.BeginInit();
            bmp.UriSource = new Uri("pack://application:,,,/Image/loading.gif", UriKind.Absolute);
            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmp.EndInit();

            ImageBehavior.SetAnimatedSource(loadingGif, bmp);
        }

        private void FocusOut(object sender, MouseButtonEventArgs e)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Unless App's _isExit flag is set, closing is cancelled and the window is only
            // hidden, so this instance and its view model stay alive.
            if (!((App)Application.Current)._isExit)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
