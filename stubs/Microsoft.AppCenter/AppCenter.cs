// Stand-in for App Center analytics and crash reporting: nothing is sent anywhere; what the app
// tells it is kept in the public static lists below (tests may read them).
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static readonly List<(string AppSecret, Type[] Services)> Starts = new List<(string, Type[])>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Starts)
                Starts.Add((appSecret, services));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events =
            new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
                Events.Add((name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void TrackError(Exception exception)
        {
            lock (Errors)
                Errors.Add(exception);
        }
    }
}
