/*
 * EnvironmentConfigurations holds one EndpointConfiguration each for production, staging and
 * testing, plus a showcase user type. UserSettings holds the client credentials and endpoints
 * currently in use, along with sync markers and onboarding flags. Update copies an
 * EndpointConfiguration's values into UserSettings. A UserSettings built from just a client id and
 * secret starts with the same endpoint addresses as a new EndpointConfiguration.
 */
using System;
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers.Models
{
	public class EnvironmentConfigurations : IEnvironmentSettings
	{
		public ShowcaseUserType ShowcaseUserType {
			get;
			set;
		}
		
		public EndpointConfiguration ProductionConfiguration {
			get;
			set;
		}

		public EndpointConfiguration StagingConfiguration {
			get;
			set;
		}

		public EndpointConfiguration TestingConfiguration {
			get;
			set;
		}
	}

	[Serializable]
	public class UserSettings
	{
		public string ClientApplicationId { get; set; } = "<not set>";

		public string ClientApplicationSecret { get; set; } = "<not set>";

		public string UserApiEndPoint { get; set; } = "https://users.caseportal.example";

		public string MetaDataApiEndPoint { get; set; } = "https://ammetadata.caseportal.example";

		public string IdentityApiEndPoint { get; set; } = "https://identity.caseauth.example";

		public string IntegrationApiEndPoint { get; set; } = "https://integrations.caseportal.example/api/push/notify"; //Mobile Apps integration api

		public string PushNotificationSubscriptionApiEndPoint { get; set; } = "https://auth.caseportal.example";

		public string ResetPasswordWebUrl { get; set; } = "https://identity.caseauth.example/account/forgotpassword";

		public List<DataService> CaseApiEndPoints { get; set; } = new List<DataService>();

		public CutOffDate Cutoff { get; set; } = CutOffDate.TwoWeeks;

		public bool NewInstall { get; set; } = true;

		public bool ShowWelcomeGuide { get; set; } = true;

		/// <summary>
		/// Sets only the client id and secret. The endpoints keep their initializer defaults,
		/// CaseApiEndPoints starts empty, and CaseApiServerChoice keeps its enum default.
		/// </summary>
		public UserSettings(string clientApplicationId, string clientApplicationSecret)
		{
			ClientApplicationId = clientApplicationId;
			ClientApplicationSecret = clientApplicationSecret;
		}

		public UserSettings(EndpointConfiguration conf)
		{
			Update(conf);
		}

		/// <summary>
		/// CaseApiEndPoints is cleared and refilled rather than replaced, so the settings never
		/// share the configuration's list. The DataService objects themselves are still shared. A
		/// default EndpointConfiguration has a null endpoint list, which makes the loop throw.
		/// ResetPasswordWebUrl, Cutoff, the sync markers and the flags are left unchanged.
		/// </summary>
		public void Update(EndpointConfiguration conf)
		{
			ClientApplicationId = conf.ClientApplicationId;
			ClientApplicationSecret = conf.ClientApplicationSecret;
			CaseApiServerChoice = conf.CaseApiServerChoice;
			CaseApiEndPoints.Clear();
			foreach (var endpoint in conf.CaseApiEndPoints)
			{
				CaseApiEndPoints.Add(endpoint);
			}

			UserApiEndPoint = conf.UserApiEndPoint;
			MetaDataApiEndPoint = conf.MetaDataApiEndPoint;
			IdentityApiEndPoint = conf.IdentityApiEndPoint;
			IntegrationApiEndPoint = conf.IntegrationApiEndPoint;
			PushNotificationSubscriptionApiEndPoint = conf.PushNotificationSubscriptionApiEndPoint;
		}

		public long LatestModifiedCaseDate { get; set; }

		public long LatestCaseListSyncDate { get; set; }

		public long LastInteractionTime { get; set; }

		public ServerChoice CaseApiServerChoice { get; set; }
		
		public string FirebaseId { get; set; }

		public bool IsFirebaseRegistered { get; set; } = false;
	}

	/// <summary>
	/// The two-argument constructor selects ServerChoice.Production, sets the default endpoint
	/// addresses and creates an empty case endpoint list. A default value of this struct leaves all
	/// of these null or zero. Copying the struct copies a reference to the same CaseApiEndPoints
	/// list.
	/// </summary>
	public struct EndpointConfiguration
	{
		public EndpointConfiguration(string clientApplicationId, string clientApplicationSecret)
		{
			ClientApplicationId = clientApplicationId;
			ClientApplicationSecret = clientApplicationSecret;
			CaseApiServerChoice = ServerChoice.Production;
			CaseApiEndPoints = new List<DataService>();
			UserApiEndPoint = "https://users.caseportal.example";
			MetaDataApiEndPoint = "https://ammetadata.caseportal.example";
			IdentityApiEndPoint = "https://identity.caseauth.example";
			IntegrationApiEndPoint = "https://integrations.caseportal.example/api/push/notify";
			PushNotificationSubscriptionApiEndPoint = "https://auth.caseportal.example";
		}

		public string ClientApplicationId { get; set; }

		public string ClientApplicationSecret { get; set; }

		public ServerChoice CaseApiServerChoice { get; set; }

		public List<DataService> CaseApiEndPoints { get; set; }

		public string UserApiEndPoint { get; set; }

		public string MetaDataApiEndPoint { get; set; }

		public string IdentityApiEndPoint { get; set; }

		public string IntegrationApiEndPoint { get; set; }

		public string PushNotificationSubscriptionApiEndPoint { get; set; }

	}
}
