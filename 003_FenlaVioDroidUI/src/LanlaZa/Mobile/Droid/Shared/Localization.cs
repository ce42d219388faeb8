/*
 * Turns an exception into the user-facing message. It passes the LocalizedMessage extension an
 * adapter that reads each error text from the app's Android string resources.
 */
using System;
using Android.Content;
using Android.Content.Res;
using LanlaZa.Mobile.HttpHandling.Exceptions;

namespace LanlaZa.Mobile.Droid.Shared
{
    public static class Localization
    {
        /// <summary>The message to show the user for a failure (aggregates unwrapped).</summary>
        public static string Parse(this Exception e, Context context) => e.LocalizedMessage(new ErrorStrings(context.Resources));

        /// <summary>
        /// Each property looks the string up on every access instead of caching it.
        /// </summary>
        private class ErrorStrings : ILocalizedHttpErrorStrings
        {
            /// <summary>
            /// These are the resources of the context given to Parse, so the texts come in that
            /// context's configuration.
            /// </summary>
            private readonly Resources _resources;

            public ErrorStrings(Resources resources) => _resources = resources;

            public string NoInternetLocalizedString => _resources.GetString(Resource.String.error_no_internet);
            public string AuthenticationFailedString => _resources.GetString(Resource.String.error_authentication_failed);
            public string IncorrectUsernameOrPasswordString => _resources.GetString(Resource.String.error_incorrect_credentials);
            public string ServerRequestTimeoutLocalizedString => _resources.GetString(Resource.String.error_timeout);
            public string CanceledLocalizedString => _resources.GetString(Resource.String.error_canceled);
            public string RequestFailedLocalizedString => _resources.GetString(Resource.String.error_request_failed);
        }
    }
}
