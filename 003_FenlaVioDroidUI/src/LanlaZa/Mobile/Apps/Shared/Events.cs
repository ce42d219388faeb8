/*
 * Sends an App Center analytics event named "User type" whose properties are the user type's name
 * and the demo flag, both as strings.
 */
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Models.User;
using Microsoft.AppCenter.Analytics;

namespace LanlaZa.Mobile.Apps.Shared
{
    public static class Events
    {
        public static void TrackUserType(UserType userType, bool isDemoUser) =>
            Analytics.TrackEvent("User type", new Dictionary<string, string>
            {
                { "UserType", userType.ToString() },
                { "IsDemoUser", isDemoUser.ToString() }
            });
    }
}
