// Stand-in for Firebase (FirebaseApp, with the push token Firebase Cloud Messaging hands an install).
// No Google services: the token is made up once per install and kept where the app's push registration
// reads it (Xamarin.Essentials preference "firebaseToken", see DeviceTokenRequestsHandler in 004).
using System;
using Android.Content;
using Xamarin.Essentials;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        const string TokenKey = "firebaseToken";
        static FirebaseApp _instance;

        FirebaseApp() { }

        public static FirebaseApp InitializeApp(Context context)
        {
            if (string.IsNullOrEmpty(Preferences.Get(TokenKey, string.Empty)))
                Preferences.Set(TokenKey, "fcm-" + Guid.NewGuid().ToString("N"));
            return _instance ??= new FirebaseApp();
        }
    }
}
