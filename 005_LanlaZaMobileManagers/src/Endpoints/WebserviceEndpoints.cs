/*
 * Holds the service base addresses as compile-time constants: one production and one staging value
 * each for metadata, users, identity, integrations and push-notification subscription, plus the
 * reset-password pages and one testing address. Callers pick the production or development member
 * themselves. Because these are const, their values are copied into each assembly that reads them
 * when that assembly is compiled, so changing a value here takes effect only after dependents are
 * rebuilt.
 */
namespace LanlaZa.Mobile.Managers.Endpoints
{

    public static class WebserviceEndpoints
    {
        #region Release

        /// <summary>
        /// The identity address uses a different host from the other four, and the integrations
        /// address already includes its full request path rather than being a bare host.
        /// </summary>
        public const string ProductionMetadataServiceEndPoint = "https://ammetadata.casehub.example";
        public const string ProductionUserServiceEndPoint = "https://users.casehub.example";
        public const string ProductionIdentityServiceEndPoint = "https://identity.dentalco.example";
        public const string ProductionIntegrationsServiceEndPoint = "https://integrations.casehub.example/api/push/notify";
        public const string ProductionPushNotificationSubscriptionServiceEndPoint = "https://auth.casehub.example";

        #endregion

        #region Staging

        /// <summary>
        /// Each staging constant mirrors the production constant of the same service, so code that
        /// chooses by environment only swaps the prefix of the member name.
        /// </summary>
        public const string DevelopmentMetadataServiceEndPoint = "https://staging-eumetadata.casehub.example";
        public const string DevelopmentUserServiceEndPoint = "https://staging-users.casehub.example";
        public const string DevelopmentIdentityServiceEndPoint = "https://staging-identity.dentalco.example";
        public const string DevelopmentIntegrationsServiceEndPoint = "https://staging-integrations.casehub.example/api/push/notify";
        public const string DevelopmentPushNotificationSubscriptionServiceEndPoint = "https://staging-auth.casehub.example";

        #endregion

        #region Common

        /// <summary>
        /// These are full web pages on the identity hosts, not service roots, so they are opened
        /// as-is rather than combined with further paths.
        /// </summary>
        public const string ProductionResetPasswordWebUrl = "https://identity.dentalco.example/account/forgotpassword";
        public const string DevelopmentResetPasswordWebUrl = "https://staging-identity.dentalco.example/account/forgotpassword";

        #endregion

        #region Testing

        /// <summary>
        /// Only a production value exists for this address, so there is no staging counterpart to
        /// switch to.
        /// </summary>
        public const string ProductionMobileAppWebserviceEndPoint = "https://auth.showcase.mobile.dentalco.example";

        #endregion
    }
}
