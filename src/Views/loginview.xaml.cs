/*
 * Code-behind for a login control. It wires input, key and link handlers to named controls, loads
 * saved settings once the UI is idle, and passes credentials to a LoginViewModel. It turns that
 * view model's Ui signals into navigation, error borders, focus changes and messages. The view
 * model is created per instance, and its subscription and every control handler are removed on
 * Unloaded, when the view model is also disposed. A masked PasswordBox and a plain PasswordTextBox
 * are kept in sync by Input_TextChanged, and whichever has nonzero Opacity is treated as the
 * visible one.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ELSAZO.App.Constants;
using ELSAZO.App.ViewModels;
using Eonevpn.Core.Security;
using Eonevpn.Core.UiActions;

namespace ELSAZO.App.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Created in the constructor and used as DataContext; detached and disposed in
        /// LoginView_Unloaded.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;

        /// <summary>
        /// Re-entrancy guard for Input_TextChanged: writing one password control raises the other's
        /// change event, which would otherwise copy the value straight back.
        /// </summary>
        private bool _isUpdating = false;

        public LoginView()
        {
            InitializeComponent();

            _loginViewModel = new LoginViewModel();

            this.DataContext = _loginViewModel;

            _loginViewModel.Ui += UiHandler;


            UserIdBox.TextChanged += Input_TextChanged;
            PasswordBox.PasswordChanged += Input_TextChanged;
            PasswordTextBox.TextChanged += Input_TextChanged;

            LoginButton.Click += LoginButton_Click;

            SignupLink.Click += SignupLink_Click;
            FindAccountLink.MouseLeftButtonDown += FindAccountLink_MouseLeftButtonDown;


            UserIdBox.KeyDown += LoginView_KeyDown;
            PasswordBox.KeyDown += LoginView_KeyDown;
            PasswordTextBox.KeyDown += LoginView_KeyDown;

            this.Loaded += LoginView_Loaded;
            this.Unloaded += LoginView_Unloaded;
        }

        private void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to ApplicationIdle so stored settings are applied, and any auto-login
            // navigation starts, only after the view has finished loading and rendering.
            this.Dispatcher.BeginInvoke(new Action(LoadSettings), DispatcherPriority.ApplicationIdle);
        }

        private void LoginView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches every handler attached in the constructor, then disposes the view model and
            // drops it as DataContext.
            _loginViewModel.Ui -= UiHandler;

            UserIdBox.TextChanged -= Input_TextChanged;
            PasswordBox.PasswordChanged -= Input_TextChanged;
            PasswordTextBox.TextChanged -= Input_TextChanged;

            LoginButton.Click -= LoginButton_Click;

            SignupLink.Click -= SignupLink_Click;
            FindAccountLink.MouseLeftButtonDown -= FindAccountLink_MouseLeftButtonDown;


            UserIdBox.KeyDown -= LoginView_KeyDown;
            PasswordBox.KeyDown -= LoginView_KeyDown;
            PasswordTextBox.KeyDown -= LoginView_KeyDown;


            this.Loaded -= LoginView_Loaded;
            this.Unloaded -= LoginView_Unloaded;

            _loginViewModel?.Dispose();

            this.DataContext = null;
        }

        // 로그인 설정 데이터 불러오기
        private async void LoadSettings()
        {
            // The saved id and auto-login flag are shown in the form even when no auto-login
            // follows.
            SecureStorage storage = SecureSettings.Load();

            UserIdBox.Text = storage.UserId;
            AutoLoginCheck.IsChecked = storage.IsAutoLogin;

            ApplicationVersion.Content =
                "ver. " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // 자동 로그인이 저장되어 있을 때, 즉시 홈 화면으로 이동
            if(storage.IsAutoLogin && !string.IsNullOrWhiteSpace(storage.AutoLoginId))
            {
                // Auto-login needs both the stored flag and a non-blank AutoLoginId; App.State is
                // marked logged in with the stored id before navigation starts, and without a
                // MainWindow the form simply stays.
                var main = Application.Current.MainWindow as MainWindow;

                if (main != null)
                {
                    AutoLoginCheck.IsChecked = storage.IsAutoLogin;

                    App.State.IsLogin = true;
                    App.State.CurrentUserId = storage.AutoLoginId;

                    await main.NavigateToPage(new HomeView(), false);
                }
            }

            // 창이 닫힌 후 다시 열릴 때 포커스 지정 초기화
            this.Focus();
        }

        private void UiHandler(object sender, UiSignal<LoginEvents, object> s)
        {
            // Invoke runs the switch on the view's UI thread, so signals raised from any thread
            // can safely reach the controls here.
            this.Dispatcher.Invoke(async () =>
            {
                switch (s.Event)
                {
                    case LoginEvents.LoginSucced:

                        var main = Application.Current.MainWindow as MainWindow;

                        if (main != null)
                        {
                            await main.NavigateToPage(new HomeView(), false);
                        }

                        break;
                    // Both empty-field signals share one path. The id field is checked after the
                    // password field, so when both are empty focus ends on the id box. Each empty
                    // field's border gets Tag Error, which Input_TextChanged clears on the next
                    // edit.
                    case LoginEvents.IdEmpty:
                    case LoginEvents.PasswordEmpty:
                        if (PasswordBox.Password.Length == 0 || PasswordTextBox.Text.Length == 0)
                        {
                            // 비밀번호에 Erro 값 지정 Border Tag
                            PasswordBorder.Tag = "Error";

                            // 비밀번호 칸에 포커스
                            if (PasswordBox.Opacity > 0)
                            {
                                // Focus goes to whichever password control is visible, judged by
                                // Opacity.
                                PasswordBox.Focus();
                            }
                            else if (PasswordTextBox.Opacity > 0)
                            {
                                PasswordTextBox.Focus();
                            }
                        }

                        if (UserIdBox.Text.Length == 0)
                        {
                            // 아이디에 Erro 값 지정 Border Tag
                            UserIdBorder.Tag = "Error";

                            // 아이디 칸 포커스
                            UserIdBox.Focus();
                        }

                        ErrorMessageBlock.Text = Messages.Login.LoginFailed;
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;
                    case LoginEvents.Unauthorized:

                        // Clearing the passwords raises their change events, whose handler hides
                        // the error message, so the message is set only after clearing or it would
                        // vanish at once.
                        PasswordBox.Password = string.Empty;
                        PasswordTextBox.Text = string.Empty;

                        if (PasswordBox.Opacity > 0)
                        {
                            PasswordBox.Focus();
                        }
                        else if (PasswordTextBox.Opacity > 0)
                        {
                            PasswordTextBox.Focus();
                        }

                        ErrorMessageBlock.Text = Messages.Login.LoginFailed;
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;
                    // A server error shows its own message and keeps the entered fields untouched.
                    case LoginEvents.Exception:
                        ErrorMessageBlock.Text = Messages.Login.ServerError;
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;
                }
            });
        }

        /// <summary>
        /// Any edit in the three inputs first clears error borders and the message, even during a
        /// re-entrant call, and only then mirrors the password between the two controls.
        /// </summary>
        private void Input_TextChanged(object sender, RoutedEventArgs e)
        {
            // 값 변경 시 Border Tag 지우기
            if (object.Equals(UserIdBorder.Tag, "Error"))
            {
                UserIdBorder.ClearValue(FrameworkElement.TagProperty);
            }

            if (object.Equals(PasswordBorder.Tag, "Error"))
            {
                PasswordBorder.ClearValue(FrameworkElement.TagProperty);
            }

            if (!string.IsNullOrWhiteSpace(ErrorMessageBlock.Text))
            {
                ErrorMessageBlock.Text = string.Empty;
                ErrorMessageBlock.Visibility = Visibility.Collapsed;
            }

            if (_isUpdating)
                return;

            _isUpdating = true;

            // A TextBox sender, the id box included, copies the plain password text into
            // PasswordBox; a PasswordBox sender copies the masked value into the plain box.
            if (sender is TextBox)
            {
                PasswordBox.Password = PasswordTextBox.Text;
            }
            else if (sender is PasswordBox)
            {
                PasswordTextBox.Text = PasswordBox.Password;
            }

            _isUpdating = false;
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Both values are trimmed, so surrounding spaces in a password are not sent; an unset
            // checkbox (null) counts as no auto-login.
            string userId = UserIdBox.Text.Trim() ?? string.Empty;
            string password = PasswordBox.Password.Trim() ?? string.Empty;

            bool isAutoLogin = AutoLoginCheck.IsChecked ?? false;

            await _loginViewModel?.Login(userId, password, false, isAutoLogin);
        }

        private void LoginView_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter 키가 눌렸을 때
            if (e.Key == Key.Return)
            {
                // Raising Click runs LoginButton_Click just as a mouse click would; marking the
                // key handled stops further processing of Enter.
                LoginButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                e.Handled = true;
            }
        }

        private void SignupLink_Click(object sender, RoutedEventArgs e)
        {
            const string url = "https://member-portal.example/signup";

            // UseShellExecute lets the operating system open the address in the default browser
            // instead of treating it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void FindAccountLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            const string url = "https://member-portal.example/user/find-id-pw";

            // Same shell launch as SignupLink_Click, for the account recovery page.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
