/*
 * Declares login, re-login, logout and reset calls, with events before and after login, after
 * logout, and on login errors. The two login starters return a bool.
 */
using System;

namespace LanlaZa.Mobile.Managers
{
    public interface IUserAuthorization
    {
        bool IsAuthenticated { get; }

        bool StartLogin(bool asDemoUser);

        bool StartReLogin();

        void StartLogout();

        void Reset();

        event EventHandler<bool> PreLogin;
        event EventHandler<bool> PostLogin;
        event EventHandler PostLogout;
        event EventHandler<Exception> LoginError;
    }
}
