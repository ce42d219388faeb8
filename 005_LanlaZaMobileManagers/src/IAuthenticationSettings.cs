/*
 * Exposes the data scheme and the redirect URIs used after authentication and after logout.
 */
namespace LanlaZa.Mobile.Managers
{
    public interface IAuthenticationSettings
    {
        string DataScheme { get; }

        string AuthenticationRedirectUri { get; }

        string LogoutRedirectUri { get; }
    }
}
