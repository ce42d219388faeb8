/*
 * Callbacks for a refreshed token, updated user data, and completed user authentication.
 */
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers
{
    public interface IAuthenticatorListener
    {
        void TokenWasRefreshed(Token token);

        void UserDataUpdated(User user);

        void UserAuthenticated();
    }
}
