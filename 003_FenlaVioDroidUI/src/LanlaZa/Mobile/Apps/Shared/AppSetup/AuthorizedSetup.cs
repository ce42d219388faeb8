using System;
using System.Threading.Tasks;
using LanlaZa.Mobile.HttpHandling.Metadata;
using LanlaZa.Mobile.HttpHandling.PushNotifications;
using LanlaZa.Mobile.Managers;

namespace LanlaZa.Mobile.Apps.Shared.AppSetup
{
    public static class AuthorizedSetup
    {
        /// <summary>
        /// Runs after every login. The region endpoints are fetched before returning, because the
        /// main screen asks for cases right after; the push token registers in the background.
        /// </summary>
        public static void Setup(UserManager userManager, UserSettingsManager settings, CaseManager caseManager,
            bool newLogin, Action<Exception> onException)
        {
            try
            {
                var userApi = new Uri(settings.UserApiEndPoint, UriKind.Absolute);
                settings.CaseApiEndPoints = Task.Run(async () => Services.CaseApiEndpoints(await userManager.Token, userApi))
                    .GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                onException?.Invoke(e);
            }
            _ = DeviceTokenRequestsHandler.RegisterToken(null, onException);
        }
    }
}
