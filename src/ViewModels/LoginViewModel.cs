/*
 * Checks the entered credentials, signs in through the auth client, saves the remember-id and
 * auto-login choices, and reports each outcome to the view as a LoginEvents signal on the Ui
 * event. Login tests the id and then the password, and returns early with its own signal before
 * any network call if either is blank. On success it writes settings, marks the global app state
 * as logged in and raises LoginSucced. Failures are mapped to Unauthorized or Exception signals.
 * The main window's dim overlay is shown for the whole call and removed in finally, whatever the
 * result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Eonevpn.Core.API;
using Eonevpn.Core.Security;
using Eonevpn.Core.UiActions;
using Eonevpn.Core.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ELSAZO.App.ViewModels
{
    public class LoginViewModel : ObservableObject, IDisposable
    {
        // 1. Fields
        #region Fields

        public event EventHandler<UiSignal<LoginEvents, object>>? Ui;
        /// <summary>
        /// Created once in the constructor and disposed in Dispose only if it implements
        /// IDisposable.
        /// </summary>
        private readonly AuthClient _authClient;
        private bool _disposed;
        private bool _isPasswordVisible;

        #endregion
        // 2 .Properties
        #region Properties

        public bool IsPasswordVisible
        {
            get => _isPasswordVisible;
            set => SetProperty(ref _isPasswordVisible, value);
        }
        #endregion

        // 3. Constructor
        #region Constructor

        public LoginViewModel()
        {
            _authClient = new AuthClient();
        }

        #endregion
        // 6. OnEvents handler
        #region OnEvents handler

        public async Task Login(string userId, string password, bool isRememberId, bool isAutoLogin)
        {
            // The id is checked first, so when both fields are blank only IdEmpty is raised;
            // whitespace-only input counts as blank.
            if (string.IsNullOrWhiteSpace(userId))
            {
                Ui?.Invoke(this, new UiSignal<LoginEvents, object>(LoginEvents.IdEmpty, null));
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                Ui?.Invoke(this, new UiSignal<LoginEvents, object>(LoginEvents.PasswordEmpty, null));
                return;

            }

            // The cast gives null when the main window is not a MainWindow, and the
            // null-conditional calls then skip the overlay instead of failing.
            var main = Application.Current.MainWindow as Views.MainWindow;
            try
            {
                main?.ShowDim(true, true);

                await _authClient.Login(userId, password);

                // A stored id is overwritten with empty when its option is off. For example,
                // isRememberId false with isAutoLogin true saves UserId "" but AutoLoginId set to
                // userId.
                SecureSettings.Update(s =>
                {
                    s.UserId = isRememberId ? userId : string.Empty;
                    s.IsRememberId = isRememberId;
                    s.IsAutoLogin = isAutoLogin;
                    s.AutoLoginId = isAutoLogin ? userId : string.Empty;
                });

                // Global CurrentUserId sign
                App.State.IsLogin = true;
                // The global state is set only after the settings write; if Update throws, the
                // generic catch raises Exception and the user is not marked as logged in.
                App.State.CurrentUserId = userId;

                Ui?.Invoke(this, new UiSignal<LoginEvents, object>(LoginEvents.LoginSucced, null));
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only the message is logged here, while the generic branch below logs the whole
                // exception, including its stack trace.
                LogManager.Instance.Log("로그인 실패: " + ex.Message);
                Ui?.Invoke(this, new UiSignal<LoginEvents, object>(LoginEvents.Unauthorized, null));
                return;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"요청 실패: {ex}");
                Ui?.Invoke(this, new UiSignal<LoginEvents, object>(LoginEvents.Exception, null));
                return;
            }
            finally { main?.ShowDim(false, true); }
        }

        #endregion

        // 9. Dispose
        #region Dispose

        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (_disposed) return;
            _disposed = true;
            // Dropping every subscriber means a Login still running after Dispose raises no
            // signal.
            Ui = null;
            (_authClient as IDisposable)?.Dispose();
        }
        #endregion

    }
}
