/*
 * How an activity hands a login screen its authorization and environment.
 */
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments.Login
{
    public interface ILoginFragment
    {
        void Setup(IUserAuthorization authorization, IEnvironmentSettings environment);
    }
}
