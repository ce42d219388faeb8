// Stand-in for Android itself, for a person or a test: it starts the app as Android does (MyApplication, then the
// launcher activity) on the device stand-in (stubs/Mono.Android) and turns a user's actions into touches, text and
// intents. It also plays the browser for the pages the app opens. It does the host's part and nothing of the app's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Android.Testing;
using Xamarin.Essentials;

namespace FenlaVio.Host
{
    public class Host
    {
        readonly TextWriter _out;
        readonly HttpClient _browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        string _lastBrowserUrl;
        Android.Content.Intent _lastBrowserIntent;

        public Host(TextWriter output)
        {
            _out = output;
        }

        /// <summary>Starts the app with its data in <paramref name="dataFolder"/>, which a later start finds again.</summary>
        public void Start(string dataFolder)
        {
            FileSystem.AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName;
            FileSystem.CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
            Device.Start(typeof(FenlaVio.Droid.MyApplication));
            Settle();
            ReportErrors(0);
        }

        /// <summary>Carries out one action line, e.g. "tap login_action_button" or "type email_text a@b.c".</summary>
        public void Do(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return;
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument: " + line);
            var errors = Device.Errors.Count;
            try
            {
                switch (parts[0])
                {
                    case "tap": Device.Tap(Arg(1)); break;
                    case "longtap": Device.LongTap(Arg(1)); break;
                    case "doubletap": Device.DoubleTap(Arg(1)); break;
                    case "pinch": Device.Pinch(Arg(1), float.Parse(Arg(2), System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "slide": Device.Slide(Arg(1), int.Parse(Arg(2))); break;
                    case "pull": Device.Pull(Arg(1)); break;
                    case "type": Device.Type(Arg(1), parts.Length > 2 ? parts[2] : ""); break;
                    case "back": Device.Back(); break;
                    case "link": Device.DeliverLink(Arg(1)); break;
                    case "notify": Notify(Arg(1)); break;
                    case "browser-login": BrowserLogin(Arg(1), Arg(2)); break;
                    case "background": Device.Background(); break;
                    case "foreground": Device.Foreground(); break;
                    case "rotate": Device.Rotate(); break;
                    case "wait": Wait(parts.Length > 1 ? line.Trim().Substring(5) : null); break;
                    case "screen": _out.Write(Device.Screen()); break;
                    case "shared": _out.WriteLine(Shared()); break;
                    default: throw new ArgumentException("unknown action: " + parts[0]);
                }
                Settle();
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException)
            {
                _out.WriteLine("! " + e.Message);
            }
            ReportErrors(errors);
        }

        void ReportErrors(int from)
        {
            foreach (var error in Device.Errors.Skip(from))
                _out.WriteLine("! app error: " + error.GetBaseException().Message);
        }

        /// <summary>Waits until the screen has been still for two seconds, or until it shows <paramref name="text"/>.</summary>
        void Wait(string text)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            var last = Device.Screen();
            var stillSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                Device.WaitIdle(200, 5000);
                var screen = Device.Screen();
                if (text != null ? screen.Contains(text) : screen == last && DateTime.UtcNow - stillSince > TimeSpan.FromSeconds(2))
                    return;
                if (screen != last)
                    (last, stillSince) = (screen, DateTime.UtcNow);
                Thread.Sleep(100);
            }
            _out.WriteLine("! wait timed out" + (text == null ? "" : ": no \"" + text + "\" on screen"));
        }

        /// <summary>Pumps the UI queue, then lets the browser open a page the app asked for.</summary>
        void Settle()
        {
            Device.WaitIdle(100);
            var url = Device.LastBrowserUrl;
            if (url == null || Device.LastIntent == _lastBrowserIntent || Device.LastIntent?.DataString != url)
                return;
            (_lastBrowserUrl, _lastBrowserIntent) = (url, Device.LastIntent);
            _out.WriteLine("browser: " + url);
            Follow(_browser.GetAsync(url).Result);
        }

        /// <summary>A redirect to a link that is not a web page's goes back to the app, as the browser hands it on.</summary>
        void Follow(HttpResponseMessage response)
        {
            var location = response.Headers.Location;
            if ((int)response.StatusCode / 100 != 3 || location == null)
                return;
            var target = location.IsAbsoluteUri ? location : new Uri(response.RequestMessage.RequestUri, location);
            if (target.Host == response.RequestMessage.RequestUri.Host)
            {
                Follow(_browser.GetAsync(target).Result);
                return;
            }
            _out.WriteLine("browser: back to the app with " + target);
            Device.DeliverLink(target.ToString());
            Device.WaitIdle(100);
        }

        /// <summary>Fills in the sign-in form of the page the app opened in the browser and sends it.</summary>
        void BrowserLogin(string email, string password)
        {
            if (_lastBrowserUrl == null)
                throw new InvalidOperationException("the browser shows no page");
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["password"] = password });
            var response = _browser.PostAsync(_lastBrowserUrl, form).Result;
            if ((int)response.StatusCode / 100 != 3)
                _out.WriteLine("browser: the sign-in page is shown again");
            Follow(response);
        }

        /// <summary>A notification tap: the launcher intent with the case id (top cleared, as a push message opens it), then the app comes to the front.</summary>
        void Notify(string caseId)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher)
                .AddFlags(Android.Content.ActivityFlags.ClearTop).PutExtra(FenlaVio.Droid.ApplicationSettings.UpdateForCaseId, caseId);
            Device.Run(() => Device.Application.StartActivity(intent));
            Device.Foreground();
        }

        string Shared()
        {
            var intent = Device.LastSharedIntent;
            if (intent == null)
                return "nothing shared";
            var share = intent.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent ?? intent;
            var stream = share.GetParcelableExtra(Android.Content.Intent.ExtraStream) as Android.Net.Uri;
            var file = stream == null ? null : Device.FileFor(stream);
            return $"shared {share.Type}: text \"{share.GetStringExtra(Android.Content.Intent.ExtraText)}\", stream {stream} " +
                (file == null ? "(no file)" : File.Exists(file) ? $"({new FileInfo(file).Length} bytes)" : "(file deleted)");
        }
    }
}
