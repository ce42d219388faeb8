/*
 * Defines the three outcomes of an authentication attempt and an interface that starts login,
 * re-login, expiration and logout flows from a URI and supplies the authenticator.
 */
namespace LanlaZa.Mobile.Managers
{
    public enum AuthResponse { Success, Canceled, Failed }

    public interface IAuthFlow
    {
        bool UnlockSupported { get; }

        IAuthenticator GetAuthenticator();
        void StartLoginFlow(string uri);
        void StartReLoginFlow(string uri);
        void StartExpirationFlow(string uri);
        void StartLogoutFlow(string uri);
    }
}
