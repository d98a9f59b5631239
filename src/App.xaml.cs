/*
 * Starts the client as one elevated instance. A named mutex detects a running copy, any
 * command-line arguments are saved to a file before the process exits, and a start without admin
 * rights relaunches itself through the runas verb. The surviving instance creates the tray icon
 * and configures the secure settings, the API host list and the VPN connection. It awaits an
 * update check, then shows the window titled "Main" and deletes leftover files. A second launch
 * posts a registered window message to the windows titled "Main" or "Login", and HandleMessage,
 * hooked into dispatcher message preprocessing, restores the window and brings it to the front.
 */
using Eonevpn.Core.API;
using Eonevpn.Core.Services;
using Eonevpn.Core.Utils;
using ELSAZO.App.ViewModels;
using ELSAZO.App.Views;
using PentaVPN.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using static ELSAZO.App.Constants.AppConstants;

namespace ELSAZO.App
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created once, when the App type is first used, and reached process-wide through
        /// App.State.
        /// </summary>
        public static AppState State { get; } = new();

        private static Mutex _mutex;
        private MainWindow _window;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Registered by string, so every copy of the program gets the same message id.
        /// ActivateExistingInstance posts it and HandleMessage matches it.
        /// </summary>
        static readonly int ShowAppMessage = RegisterWindowMessage("show_ELSAZO");
        public System.Windows.Forms.NotifyIcon TrayIcon => _notifyIcon;
        public TrayMenu TrayMenu => _trayMenu;
        private TrayMenu _trayMenu;
        public bool _isExit = false;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int RegisterWindowMessage(string lpString);
        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Any launch with arguments, whether it is the first copy or not, only writes them to
        /// Key\Command.txt and exits without showing UI.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // 인스턴스 확인
            bool createdNew;
            // 관리자 권한으로 실행 중인 인스턴스의 뮤텍스는 열 수 없으므로 이미 실행된 경우로 처리
            try { _mutex = new Mutex(true, "ELSAZO", out createdNew); }
            catch (UnauthorizedAccessException) { createdNew = false; }

            //arg가 있으면 실행파일 폴더의 Key 폴더에 arg를 txt파일로 별도 저장
            if (e != null && e.Args != null && e.Args.Length > 0)
            {
                ProcessArguments(e.Args);  // e.Args는 string[] 형태
                Shutdown();
                return;
            }

            // 이미 실행된 경우
            if (!createdNew)
            {
                // This process only signals the running copy. It then exits without owning the
                // mutex.
                ActivateExistingInstance();
                Shutdown();
                return;
            }

            // 관리자 권한 확인
            if (!IsRunAsAdministrator())
            {
                // The mutex is released and disposed before relaunching so the elevated process
                // can create it as new. Otherwise that process would see createdNew false and
                // exit.
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                // A failed or declined elevation is logged inside RestartAsAdmin. This process
                // shuts down in both outcomes.
                if (!RestartAsAdmin())
                {
                    Shutdown();
                    return;
                }
                Shutdown();
                return;
            }

            // Reached only by the single elevated instance that will show UI.
            base.OnStartup(e);

            // 하드웨어 렌더링 비트맵 미사용
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            //===========================================================================================================
            //트레이 설정
            try
            {
                var basePath = AppDomain.CurrentDomain.BaseDirectory;
                // If the icon file is missing or unreadable, the catch leaves _notifyIcon null.
                // TrayIcon then returns null and OnExit skips disposal.
                _notifyIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon = new System.Drawing.Icon(Path.Combine(basePath, "Assets", "Icon.ico")),
                    Visible = true,
                    Text = BrandInfo.AppName
                };
                // Right-button presses toggle the tray menu, and a double-click restores the main
                // window.
                _notifyIcon.MouseDown += NotifyIcon_MouseDown;
                _notifyIcon.DoubleClick += (s, args) => ShowMainWindow();
            }
            catch
            {
                LogManager.Instance.Log("트레이 생성 오류 발생");
                _notifyIcon = null;
            }
            //============================================================================================================
            //vpn 설정
            Eonevpn.Core.Security.SecureSettings.Initialize(new Eonevpn.Core.Security.SecureOptions
            {
                BrandName = BrandInfo.BrandName,
                HomeURL = "https://www.vpnservice.example",
                AdmURL = "https://adm.vpnservice.example",
                Entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER"),
                Scope = System.Security.Cryptography.DataProtectionScope.LocalMachine,
                DefaultConnectSelected = SettingValue.defaultConnectSelected,
                DefaultDisConnectSelected = SettingValue.defaultDisConnectSelected,
                AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
            });

            // Replaces the whole set with one entry rather than adding to it.
            ApiClientOptions.AllowedHosts = new HashSet<string>
            {
                "https://adm.vpnservice.example",
            };

            VpnConnection.Initialize(BrandInfo.BrandName);

            //============================================================================================================
            //초기 설정
            var setting = new SettingManager(BrandInfo.BrandName);
            // Awaited before StartWindow, so the main window appears only after the update check
            // finishes. OnStartup is async void, so an exception here reaches no caller.
            await setting.CheckForUpdatesAsync(BrandInfo.UpdaterExeName, 1);
            //============================================================================================================
            //화면

            StartWindow();

            // Cleanup runs only after the main window is shown.
            setting.DeleteFiles(InitSettings.DeleteFiles);
            setting.DeleteCurrentDirectoryFilesSafe(InitSettings.DeleteFolderName);
        }


        /// <summary>
        /// The menu is created on the first right-click and reused afterwards. The _isTrayMenuOpen
        /// flag, kept here, decides whether a press hides the menu or shows it.
        /// </summary>
        private void NotifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            // 이미 열려 있으면 닫기
            if (_trayMenu != null && _trayMenu._isTrayMenuOpen)
            {
                _trayMenu.Hide();
                _trayMenu._isTrayMenuOpen = false;
                return;
            }

            //닫혀있으면 생성 후 표시
            if (_trayMenu == null)
            {
                _trayMenu = new TrayMenu();
            }
            ShowTrayMenu();
            _trayMenu._isTrayMenuOpen = true;
        }

        private void ShowTrayMenu()
        {
            System.Drawing.Point cursor;
            ScaleParseHelper.getMouseCursorPosition(out cursor);

            // Places the menu's bottom-right corner at the cursor, shifted 10 down. With the
            // cursor at (1900, 1050) and a 200×300 menu, Left is 1700 and Top is 760.
            _trayMenu.Left = cursor.X - _trayMenu.Width;

            _trayMenu.Top = cursor.Y - _trayMenu.Height + 10;

            _trayMenu.Topmost = true;
            _trayMenu.Show();
            _trayMenu.Activate();
            _trayMenu.Focusable = true;
            _trayMenu.Focus();
        }

        /// <summary>
        /// Does nothing before MainWindow is set. Otherwise it shows a hidden window, restores a
        /// minimized one and activates it.
        /// </summary>
        private void ShowMainWindow()
        {
            if (Current.MainWindow == null) return;

            if (!Current.MainWindow.IsVisible)
                Current.MainWindow.Show();

            if (Current.MainWindow.WindowState == WindowState.Minimized)
                Current.MainWindow.WindowState = WindowState.Normal;

            Current.MainWindow.Activate();
        }


        /// <summary>
        /// Windows are matched by exact title, so the signal arrives only while the running copy
        /// shows a window titled "Main" (set in StartWindow) or "Login". If neither exists, no
        /// message is sent.
        /// </summary>
        private static void ActivateExistingInstance()
        {
            IntPtr hWnd = FindWindow(null, "Main");
            if (hWnd != IntPtr.Zero)
                PostMessage(hWnd, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);

            IntPtr hWndView = FindWindow(null, "Login");
            if (hWndView != IntPtr.Zero)
                PostMessage(hWndView, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
        }

        private bool IsRunAsAdministrator()
        {
            var principal = new System.Security.Principal.WindowsPrincipal(
                System.Security.Principal.WindowsIdentity.GetCurrent());
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts the same executable through the shell with the runas verb, which shows the
        /// elevation prompt. Declining the prompt throws, and the exception is logged and reported
        /// as false. The current arguments are not passed on.
        /// </summary>
        private static bool RestartAsAdmin()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    UseShellExecute = true,
                    Verb = "runas"
                });
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"[Elevate] {ex}");
                return false;
            }
        }

        private void StartWindow()
        {
            // "Main" is the title that ActivateExistingInstance searches for.
            _window = new MainWindow { Title = "Main" };
            _window.WindowStartupLocation = WindowStartupLocation.CenterScreen; // 화면 중앙 배치
            _window.Show();

            // 최상단 강제 (최소화된 상태에서도 push)
            _window.Topmost = true;
            // Setting Topmost on and then off forces the window to the front without leaving it
            // pinned above other windows.
            _window.Activate();
            _window.Topmost = false;

            // 메시지 처리 등록 (다중실행 방지)
            ComponentDispatcher.ThreadPreprocessMessage += HandleMessage;
        }
        /// <summary>
        /// Joins all arguments with single spaces and overwrites Key\Command.txt beside the
        /// executable, creating the folder if it is missing. Failures are logged, not thrown, so
        /// the caller shuts down either way.
        /// </summary>
        private static void ProcessArguments(string[] args)
        {
            try
            {
                string joined = string.Join(" ", args);

                // 실행 파일 폴더의 Key\Command.txt에 저장
                string txtPath = Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "Key",
                    "Command.txt"
                );

                Directory.CreateDirectory(Path.GetDirectoryName(txtPath));

                File.WriteAllText(txtPath, joined);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("[Args][Fail] " + ex.Message);
            }
        }


        /// <summary>
        /// Ignores every message except the registered show message. It restores the first loaded
        /// window, or MainWindow if no window is loaded, and then raises the window created in
        /// StartWindow.
        /// </summary>
        private void HandleMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message != ShowAppMessage) return;

            // 이미 활성화된 창 찾기
            var window = Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.IsLoaded);

            // 없으면 MainWindow로
            if (window == null)
            {
                window = Current.MainWindow;
            }

            if (window == null) return;

            if (window.Visibility != Visibility.Visible)
                window.Visibility = Visibility.Visible;

            if (window.WindowState != WindowState.Normal)
                window.WindowState = WindowState.Normal;

            // The previous Topmost value is restored after activation, so a window that was pinned
            // stays pinned.
            if (_window != null)
            {
                bool originalTopmost = _window.Topmost;
                _window.Topmost = true;
                _window.Activate();
                _window.Topmost = originalTopmost;
            }
            // Marked handled only when a window was found; the early returns leave handled
            // unchanged.
            handled = true;
        }

        /// <summary>
        /// Disposing the tray icon removes it from the notification area as the process ends.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
