/*
 * Describes a token provider that is initialized either asynchronously from a code or directly
 * from a cached Token. Both setups receive a callback to run when a new authorization flow is
 * needed. It then hands out tokens asynchronously and reports to an attached listener.
 */
using System;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers
{
    public interface IAuthenticator
    {
        string AuthorizationFlowEndpoint { get; }
        string LogoutFlowEndpoint { get; }

        Task SetupAsync(string code, Action authorizationFlowNeededAction);
        void SetupCached(Token token, Action authorizationFlowNeededAction);
        Task<string> GetToken();

        IAuthenticatorListener AuthenticatorListener {get; set;}
        bool IsInitialized { get; }
    }
}
