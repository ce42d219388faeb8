/*
 * Lazily created singleton that drives login, re-login after idle timeout, token expiry and
 * logout. The persisted User record in a UserRepository holds the demo, authenticating and
 * authenticated flags. SetupRepository must run before any member is used, and a factory for the
 * needed demo flag must be registered through AddAuthFlow before Flow is first built. Flows are
 * started here through an IAuthFlow and completed when FinishLogin or FinishReLogin receives the
 * response. A reactive timer, armed after each successful login, triggers re-login on the main
 * thread after 15 idle minutes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Authentication;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.Managers.Repositories;
using LanlaZa.Mobile.DataStructures;
using Xamarin.Essentials;

namespace LanlaZa.Mobile.Managers
{
    public class UserManager : IUserAuthorization, IAuthenticatorListener
    {
        #region Events
        public event EventHandler PreStartReLogin;
        /// <summary>
        /// The bool argument is true for a fresh login from FinishLogin and false for a re-login
        /// from FinishReLogin.
        /// </summary>
        public event EventHandler<bool> PreLogin;
        public event EventHandler<bool> PostLogin;
        public event EventHandler PreLogout;
        public event EventHandler PostLogout;
        public event EventHandler<Exception> LoginError;
        #endregion

        #region Fields
        /// <summary>
        /// Preferences key for the UTC time of the last recorded interaction. IdleTimeout is in
        /// minutes, and so is IdleTimeoutCheckFrame, the period between timer checks.
        /// </summary>
        private const string LastInteractionTime = "LastInteractionTime";
        private const int IdleTimeout = 15;
        private const int IdleTimeoutCheckFrame = 1;

        private readonly Dictionary<bool, Func<IAuthFlow>> _authFlowFactory = new Dictionary<bool, Func<IAuthFlow>>();
        private UserRepository _repository;
        private IDisposable _timerSubscription;
        private IAuthFlow _flow;

        /// <summary>
        /// Built lazily from the stored IsDemoUser flag on first use and cleared by FinishLogout,
        /// so the next access rebuilds it. A flag with no registered factory makes the dictionary
        /// lookup throw.
        /// </summary>
        private IAuthFlow Flow => _flow ?? (_flow = ConstructAuthFlow(IsDemoUser));
        private IAuthenticator Authenticator => Flow.GetAuthenticator();

        private static readonly Lazy<UserManager> _lazyUserManger = new Lazy<UserManager>(() => new UserManager());
        public static UserManager Instance => _lazyUserManger.Value;
        #endregion

        #region IUserAuthentication
        public User User => _repository.Data;
        public bool IsDemoUser => _repository.Data.IsDemoUser;
        public bool IsAuthenticating => _repository.Data.IsAuthenticating;
        public bool IsAuthenticated => _repository.Data.IsAuthenticated;
        /// <summary>
        /// Parsed as (IsAuthenticated &amp;&amp; Authenticator.IsInitialized) ? User.IsActiveToken
        /// : false. The &amp;&amp; short-circuits, so an unauthenticated user never causes the flow
        /// to be built here.
        /// </summary>
        public bool IsAuthorized => IsAuthenticated && Authenticator.IsInitialized? User.IsActiveToken : false;
        public bool InBackground
        {
            set
            {
                if (value)
                {
                    ResetSessionTimer();
                }
                else
                {
                    StartSessionTimer();
                }
            }
        }
        public Task<string> Token => Authenticator.GetToken();

        public bool UnlockSupported => Flow.UnlockSupported;

        private DateTime ExpirationDate
        {
            get
            {
                // With no stored interaction the base is DateTime.MinValue, so the session counts
                // as already expired. Otherwise, a last interaction at 10:00 UTC expires at 10:15.
                return Preferences.Get(LastInteractionTime, DateTime.MinValue).AddMinutes(IdleTimeout);
            }
        }

        private bool IsSessionExpired => DateTime.UtcNow.Ticks > ExpirationDate.Ticks;

        private UserManager() { }

        public void SetupRepository(UserRepository repository)
        {
            _repository = repository;
        }

        public void AddAuthFlow(bool isDemoUser, Func<IAuthFlow> authFlow)
        {
            if (_authFlowFactory.ContainsKey(isDemoUser))
            {
                return;
            };
            _authFlowFactory.Add(isDemoUser, authFlow);
        }

        private IAuthFlow ConstructAuthFlow(bool isDemoUser)
        {
            var flow = _authFlowFactory[isDemoUser]();
            flow.GetAuthenticator().AuthenticatorListener = this;
            return flow;
        }

        public bool StartLogin(bool asDemoUser)
        {
            if (IsAuthenticated)
            {
                return StartReLogin();
            }
            else
            {
                StartLoginFlow(asDemoUser);
                return true;
            }
        }

        private void StartLoginFlow(bool asDemoUser)
        {
            // _flow is replaced before Flow and Authenticator are read, so the flow for the
            // requested mode is used rather than one built from the stored flag. The
            // authenticating flag is persisted before the flow starts, and FinishLogin's guard
            // requires that flag.
            _flow = ConstructAuthFlow(asDemoUser);
            UserAuthenticating();
            Flow.StartLoginFlow(Authenticator.AuthorizationFlowEndpoint);
        }

        public async Task FinishLogin(AuthResponse response, String code)
        {
            // This delegate will only be called on Android where login web view is persistent.
            // Login cancel message will be triggered on navigation events to web pages 
            // other than authentication web pages.
            if (!IsAuthenticating) return;

            // Any response other than Canceled or Failed takes the Success path.
            switch (response)
            {
                case AuthResponse.Success:
                default:
                    {
                        try
                        {
                            PreLogin?.Invoke(this, true);
                            // SetupAsync receives the code, with StartExpirationFlow as its
                            // callback. If this or a later step throws, the error is reported and
                            // the logout flow runs.
                            await Authenticator.SetupAsync(code, StartExpirationFlow);
                            UpdateUserInteraction();
                            StartSessionTimer();
                            PostLogin?.Invoke(this, true);
                        }
                        catch (Exception e)
                        {
                            LoginError?.Invoke(this, e);
                            StartLogoutFlow();
                        }

                        break;
                    }
                case AuthResponse.Canceled:
                    {
                        // User Cancelled Login 
                        break;
                    }
                case AuthResponse.Failed:
                    {
                        LoginError?.Invoke(this, new Exception("Unknown exception on login."));
                        break;
                    }
            }
        }

        public bool StartReLogin()
        {
            if (Flow.UnlockSupported)
            {
                return StartReLoginFlow();
            }
            else
            {
                // Seen on Android when login web view was killed by the OS and then
                // recreated on app resume. Don't try to re-login, just start fresh login.
                StartLogoutFlow();
                return false;
            }
        }

        private bool StartReLoginFlow()
        {
            if (!IsAuthenticated) return false;

            PreStartReLogin?.Invoke(this, new EventArgs());

            Flow.StartReLoginFlow(Authenticator.AuthorizationFlowEndpoint);

            return true;
        }

        /// <summary>
        /// Unlike FinishLogin, there is no IsAuthenticating guard, and success reuses the stored
        /// token through SetupCached instead of a code. A thrown exception is only reported without
        /// logging out, and cancellation logs the user out.
        /// </summary>
        public async Task FinishReLogin(AuthResponse response)
        {
            switch (response)
            {
                case AuthResponse.Success:
                default:
                    {
                        try
                        {
                            PreLogin?.Invoke(this, false);
                            Authenticator.SetupCached(User.Token, StartExpirationFlow);
                            UpdateUserInteraction();
                            StartSessionTimer();
                            PostLogin?.Invoke(this, false);
                        }
                        catch (Exception e)
                        {
                            LoginError?.Invoke(this, e);
                        }
                        break;
                    }
                case AuthResponse.Canceled:
                    {
                        // User Cancelled Login.
                        StartLogout();
                        break;
                    }
                case AuthResponse.Failed:
                    {
                        LoginError?.Invoke(this, new InvalidCredentialException());
                        break;
                    }
            }
        }

        /// <summary>
        /// Callback handed to the authenticator by SetupAsync and SetupCached. It marks the user as
        /// authenticating, which FinishLogin's guard requires, and then starts the expiration flow.
        /// </summary>
        private void StartExpirationFlow()
        {
            UserAuthenticating();
            Flow.StartExpirationFlow(Authenticator.AuthorizationFlowEndpoint);
        }

        public void StartLogout()
        {
            StartLogoutFlow();
        }

        private void StartLogoutFlow()
        {
            // Four cases. Authenticated with an active token: stop the timer, re-arm the
            // authenticator with the cached token and open the logout endpoint. Authenticated
            // without one: stop the timer and finish locally. Unauthenticated with an active
            // token: finish locally. Unauthenticated without one: do nothing.
            if (IsAuthenticated)
            {
                ResetSessionTimer();
                if (User.IsActiveToken)
                {
                    Authenticator.SetupCached(User.Token, StartExpirationFlow);
                    Flow.StartLogoutFlow(Authenticator.LogoutFlowEndpoint);
                }
                else
                {
                    FinishLogout();
                }
            }
            else
            {
                if (User.IsActiveToken)
                {
                    FinishLogout();
                }
            }
        }

        /// <summary>
        /// Clears the demo, authenticating and authenticated flags and replaces the token in one
        /// persisted transaction. It then drops _flow, so the next Flow access builds the flow
        /// registered for a non-demo user.
        /// </summary>
        public void FinishLogout()
        {
            PreLogout?.Invoke(this, new EventArgs());

            _repository.WriteTransaction((ref User u) =>
            {
                u.IsDemoUser = false;
                u.IsAuthenticating = false;
                u.IsAuthenticated = false;
                u.Token = new Token();
            });

            _flow = null;

            PostLogout?.Invoke(this, new EventArgs());
        }

        #endregion

        #region Methods
        public void Reset()
        {
            _repository.Clear();
        }

        public void UpdateUserInteraction()
        {
            if (IsAuthorized)
            {
                Preferences.Set(LastInteractionTime, DateTime.UtcNow);
            }
        }

        private void StartSessionTimer()
        {
            ResetSessionTimer();
            // The first check fires 5 seconds after the expected expiry, or after 5 seconds if
            // expiry has already passed, then repeats every IdleTimeoutCheckFrame minutes. For
            // example, a last interaction at 10:00 and now at 10:05 gives a first check at
            // 10:15:05.
            var nextExpirationCheckTime =
                ((ExpirationDate - DateTime.UtcNow).Ticks > 0)
                    ? (ExpirationDate - DateTime.UtcNow).Add(System.TimeSpan.FromSeconds(5))
                    : System.TimeSpan.FromSeconds(5);
            _timerSubscription = System.Reactive.Linq.Observable
                                    .Timer(nextExpirationCheckTime, System.TimeSpan.FromMinutes(IdleTimeoutCheckFrame))
                                    .Subscribe(x =>
                                    {
                                        if (IsAuthenticated && IsSessionExpired)
                                        {
                                            MainThread.BeginInvokeOnMainThread(() =>
                                            {
                                                StartReLoginFlow();
                                            });
                                        }
                                    });
        }

        private void ResetSessionTimer()
        {
            if (_timerSubscription != null)
            {
                _timerSubscription.Dispose();
                _timerSubscription = null;
            }
        }

        public void TokenWasRefreshed(Token token)
        {
            _repository.WriteTransaction((ref User u) =>
            {
                u.Token = token;
            });
        }

        public void UserDataUpdated(User user)
        {
            // Copies identity and token fields from the incoming user but not IsAuthenticating or
            // IsAuthenticated, so the local login state survives the update.
            _repository.WriteTransaction((ref User u) =>
            {
                 u.AccountID = user.AccountID;
                 u.RegionId = user.RegionId;
                 u.FullName = user.FullName;
                 u.Username = user.Username;
                 u.UserType = user.UserType;
                 u.Password = user.Password;
                 u.IsDemoUser = user.IsDemoUser;
                 u.Token = user.Token;
            });
        }

        public void UserAuthenticating()
        {
            _repository.WriteTransaction((ref User u) =>
            {
                u.IsAuthenticating = true;
            });
        }

        /// <summary>
        /// The only place in this class that sets IsAuthenticated to true, which IsAuthorized and
        /// the idle timer's expiry check depend on.
        /// </summary>
        public void UserAuthenticated()
        {
            _repository.WriteTransaction((ref User u) =>
            {
                u.IsAuthenticating = false;
                u.IsAuthenticated = true;
            });
        }
        #endregion
    }
}
