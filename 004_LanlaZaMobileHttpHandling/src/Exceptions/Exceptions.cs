/*
 * Maps exceptions from server calls to localized user messages and defines the custom exception
 * types those mappings recognize. LocalizedMessage tests its arms in order, so the first match
 * wins. The arms cover null, cancellation, timeout, unwrapping an AggregateException, credential
 * and token failures, lost connectivity and failed requests. Anything else is sent to App Center
 * crash tracking unless it is a WebException. Its message is then shown after Parse pulls a
 * "Message" string out of JSON text when there is one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace LanlaZa.Mobile.HttpHandling.Exceptions
{
    /// <summary>
    /// Extension to easily parse exception "json like" string to an object.
    /// </summary>
    public static class ExceptionExtensions
    {
        public static string Parse(this string message)
        {
            // Currently we wan't to display just the message to the user.
            try
            {
                // Invalid JSON, a missing Message key or a null result all land in the catch. A
                // Message value that is not a string gives null, and the original text is
                // returned.
                var messageObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(message);
                var normalMessage = messageObject["Message"] as string;

                return normalMessage ?? message;
            }
            catch
            {
                // parsing is not so important so we return original when we fail
                return message;
            }
        }

        // Check if exception is a cancellation type exception.
        public static bool IsCancelationType(this Exception e)
        {
            // The text checks match any exception type by its message, so a wrapper whose message
            // says a task was canceled also counts.
            return
            (
                e is TaskCanceledException ||
                e is OperationCanceledException ||
                e is CanceledTaskException ||
                e.Message.Contains("A task was canceled") ||
                (e is WebException && e.Message.Contains("Software caused connection abort"))
            );
        }
        /// <summary>
        /// Other statuses count as no connection only when the message contains "Missing data".
        /// </summary>
        private static bool NoInternet(WebException e) => e.Status switch {
            WebExceptionStatus.ConnectFailure => true,
            WebExceptionStatus.NameResolutionFailure => true,
            WebExceptionStatus.ReceiveFailure => true,
            _ => e.Message.Contains("Missing data")
        };

        private static bool IsNoInternetType(this Exception e) => e switch {
            NoInternetException _ => true,
            WebException we when NoInternet(we) => true,
            System.Net.Sockets.SocketException _ => true,
            _ => false,
        };

        /// <summary>
        /// Null is checked first because later arms read e.Message, and the AggregateException arm
        /// recurses with InnerException, which may be null. Example: an AggregateException around a
        /// SocketException matches no earlier arm, recurses, and yields NoInternetLocalizedString.
        /// An HttpRequestException is checked for a no-internet inner exception only after the
        /// outer exception has failed the no-internet test.
        /// </summary>
        public static string LocalizedMessage(this Exception e, ILocalizedHttpErrorStrings localizationStrings) => e switch {
            _ when e == null => $"Exception was null",
            _ when IsCancelationType(e) => localizationStrings.CanceledLocalizedString,
            WebException we when we.Status == WebExceptionStatus.Timeout => localizationStrings.ServerRequestTimeoutLocalizedString,
            AggregateException agg => LocalizedMessage(agg.InnerException, localizationStrings),
            AuthenticationException _ => localizationStrings.IncorrectUsernameOrPasswordString,
            TokenException _ => localizationStrings.AuthenticationFailedString,
            _ when IsNoInternetType(e) => localizationStrings.NoInternetLocalizedString,
            HttpRequestException _ when e.InnerException is Exception ie && ie.IsNoInternetType() => localizationStrings.NoInternetLocalizedString,
            RequestFailedException _ => localizationStrings.RequestFailedLocalizedString,
            _ => IgnoreReturn(TrackError(e), e.Message.Parse())
        };

        /// <summary>
        /// This is an elegant way to ignore the return value when it is not cared about in fluent style code.
        /// </summary>
        /// <returns>The return.</returns>
        /// <param name="x">ignored</param>
        /// <param name="temp">Temp.</param>
        /// <typeparam name="TIgnored">ignored</typeparam>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        private static T IgnoreReturn<TIgnored, T>(TIgnored x, T temp) => temp;

        /// <summary>
        /// Reports the exception to app center if it's not of type WebException.
        /// </summary>
        private static Exception TrackError(Exception e)
        {
            if (!(e is WebException))
            {
                Crashes.TrackError(e);
            }
            return e;
        }
    }

    /// <summary>
    /// Shown as AuthenticationFailedString, unlike AuthenticationException, which maps to the
    /// incorrect username or password text.
    /// </summary>
    public class TokenException : Exception
    {
        public TokenException(string message) : base(message)
        {

        }
    }
    public class NoModelsException : Exception
    {
        public NoModelsException() : base("No models found on the server")
        {
        }
    }

    public class ModelIsCorruptedException : Exception
    {
        public ModelIsCorruptedException() : base("One or more models are corrupted")
        {

        }
    }

    /// <summary>
    /// Has no arm of its own in LocalizedMessage, so it takes the default path: it is reported to
    /// crash tracking and shown via Parse.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, HttpStatusCode httpStatusCode) : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; private set; }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    public class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message)
        {
        }
    }

    public class UserNotFound : Exception
    {
        public UserNotFound() : base("User not found.") { }
    }

    /// <summary>
    /// Counted as a cancellation by IsCancelationType.
    /// </summary>
    public class CanceledTaskException : Exception
    {
        public CanceledTaskException() : base("User cancelled request.") { }
    }

    public class RequestFailedException : Exception
    {
        public RequestFailedException() : base("Request failed.") { }
    }

    /// <summary>
    /// Recognized by IsNoInternetType without needing a message.
    /// </summary>
    public class NoInternetException : Exception { }

}
