/*
 * Builds the app's endpoint configurations from fixed production or development addresses, passing
 * each one through At. At swaps in the server setting plus a service route when that setting is
 * non-empty. The setting is read once, when the type is initialized, so changing the environment
 * variable later has no effect. TestingConfiguration starts from the defaults of a fresh
 * EndpointConfiguration and still routes them through At, so the server setting overrides those
 * defaults too.
 */
using System;
using LanlaZa.Communicate;
using LanlaZa.Mobile.Managers.Endpoints;
using LanlaZa.Mobile.Managers.Models;

namespace FenlaVio.Droid
{
    /// <summary>
    /// The app's endpoint configurations, redirect links and intent keys. When FENLAVIO_SERVER is set
    /// (e.g. http://localhost:5080), every service is reached below that address instead of production.
    /// </summary>
    public static class ApplicationSettings
    {
        public const string UpdateForCaseId = "UpdateForCaseId";

        // The links of FenlaVioAuthActivity's intent filters.
        public const string AuthenticationRedirectUri = "https://mobileapps.example/android/fenlavio/auth";
        public const string LogoutRedirectUri = "https://mobileapps.example/android/fenlavio/logout";

        private const string ClientApplicationId = "fenlavio.android";
        private const string ClientApplicationSecret = "fenlavio-local-secret";
        public const string ShowcaseClientSecret = "showcase-local-secret";

        /// <summary>The only place the server setting is read.</summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("FENLAVIO_SERVER")?.TrimEnd('/');

        /// <summary>
        /// TrimEnd has removed every trailing slash from the setting, so the joined address has
        /// exactly one slash before the route; a null or empty setting returns the production
        /// address unchanged.
        /// </summary>
        private static string At(string production, string service) =>
            string.IsNullOrEmpty(Server) ? production : Server + "/" + service;

        public static string ShowcaseProxyEndPoint =>
            At(WebserviceEndpoints.ProductionMobileAppWebserviceEndPoint, Routes.Showcase);

        /// <summary>
        /// Each read builds a new EndpointConfiguration, so changes made to a returned instance do
        /// not carry over to the next read.
        /// </summary>
        public static EndpointConfiguration ProductionConfiguration => Configuration(ServerChoice.Production,
            WebserviceEndpoints.ProductionUserServiceEndPoint, WebserviceEndpoints.ProductionMetadataServiceEndPoint,
            WebserviceEndpoints.ProductionIdentityServiceEndPoint, WebserviceEndpoints.ProductionIntegrationsServiceEndPoint,
            WebserviceEndpoints.ProductionPushNotificationSubscriptionServiceEndPoint);

        /// <summary>
        /// Staging is marked with the Development server choice and uses the development addresses.
        /// </summary>
        public static EndpointConfiguration StagingConfiguration => Configuration(ServerChoice.Development,
            WebserviceEndpoints.DevelopmentUserServiceEndPoint, WebserviceEndpoints.DevelopmentMetadataServiceEndPoint,
            WebserviceEndpoints.DevelopmentIdentityServiceEndPoint, WebserviceEndpoints.DevelopmentIntegrationsServiceEndPoint,
            WebserviceEndpoints.DevelopmentPushNotificationSubscriptionServiceEndPoint);

        public static EndpointConfiguration TestingConfiguration
        {
            get
            {
                // Only the default endpoint values of this instance are used; Configuration builds
                // the configuration that is actually returned.
                var defaults = new EndpointConfiguration(ClientApplicationId, ClientApplicationSecret);
                return Configuration(ServerChoice.Custom, defaults.UserApiEndPoint, defaults.MetaDataApiEndPoint,
                    defaults.IdentityApiEndPoint, defaults.IntegrationApiEndPoint, defaults.PushNotificationSubscriptionApiEndPoint);
            }
        }

        /// <summary>
        /// Every configuration gets the same client id and secret; only the server choice and the
        /// five base addresses differ, and each address is routed through At.
        /// </summary>
        private static EndpointConfiguration Configuration(ServerChoice choice, string users, string metadata,
            string identity, string integrations, string push) =>
            new EndpointConfiguration(ClientApplicationId, ClientApplicationSecret)
            {
                CaseApiServerChoice = choice,
                UserApiEndPoint = At(users, Routes.Users),
                MetaDataApiEndPoint = At(metadata, Routes.Metadata),
                IdentityApiEndPoint = At(identity, Routes.Identity),
                IntegrationApiEndPoint = At(integrations, Routes.Integrations),
                PushNotificationSubscriptionApiEndPoint = At(push, Routes.Push)
            };
    }
}
