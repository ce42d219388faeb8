/*
 * Registers the device's Firebase push token with the backend for the signed-in user. A token
 * passed in is saved to preferences; otherwise the saved one is used. The IsFirebaseRegistered
 * setting is cleared first and set again only after both the subscription call and the third-party
 * pairing call succeed on a background thread. An empty token or an unauthorized user ends the
 * call with the flag left false.
 */
using System;
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Managers;
using Xamarin.Essentials;

namespace LanlaZa.Mobile.HttpHandling.PushNotifications
{
	public static class DeviceTokenRequestsHandler
	{
		private static UserManager UserManager => UserManager.Instance;
		private static UserSettingsManager UserSettingsManager => UserSettingsManager.Instance;

		private static bool IsFirebaseRegistered
		{
			get => UserSettingsManager.IsFirebaseRegistered;
			set => UserSettingsManager.IsFirebaseRegistered = value;
		}

		public static async Task RegisterToken(string firebaseToken = null, Action<Exception> onRegisterFailed = null)
		{
			IsFirebaseRegistered = false;
			string fcmToken = UpdateToken(firebaseToken);
            if (string.IsNullOrEmpty(fcmToken))
			{
				Analytics.TrackEvent("Firebase not registered as token empty");
                return;
            }
            if (!UserManager.IsAuthorized)
				return;

			string recipientEndpoint = UserSettingsManager.IntegrationApiEndPoint;
			string thirdPartyId = "Firebase";
			ApiServerClient apiServerClient = new ApiServerClient(new Uri(UserSettingsManager.PushNotificationSubscriptionApiEndPoint, UriKind.Absolute));
			UserApiClient userApiClient = new UserApiClient(apiServerClient);

			// Errors inside the background work go to Analytics and onRegisterFailed rather than
			// to the awaiting caller.
			await Task.Run(async () =>
			               {
				               try
				               {
					               string accessToken = await UserManager.Token;
					               string userId = UserManager.User.AccountID;
					               userApiClient.UserSubscription(accessToken, recipientEndpoint, userId);
					               userApiClient.ThirdPartyPairing(accessToken, fcmToken, thirdPartyId);
						           Analytics.TrackEvent("Firebase registered on backend");
						           IsFirebaseRegistered = true;
				               }
				               catch (Exception e)
				               {
					               Analytics.TrackEvent("Firebase failed to register on backend");
					               onRegisterFailed?.Invoke(e);
				               }
			               });
		}
		
		private static string UpdateToken(string firebaseToken)
		{
			if (string.IsNullOrEmpty(firebaseToken))
			{
				// An empty argument falls back to the stored token, which is empty if none was
				// ever saved.
				firebaseToken = Preferences.Get("firebaseToken", string.Empty);
			}
			else
			{
				Preferences.Set("firebaseToken", firebaseToken);
			}

			return firebaseToken;
		}
	}
}
