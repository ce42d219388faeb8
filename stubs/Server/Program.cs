// Stand-in for the app's back-end services in one program on localhost: identity server (OIDC discovery,
// key set, sign-in page, token endpoint, end session), showcase token proxy, user service and metadata
// service, in the URL layout of LanlaZa.Communicate.Routes. It starts from seed/ and keeps what clients post.
// Usage: Server [PORT] [--seed DIR] [--token-lifetime SECONDS]   (PORT 5080 by default; 0 = a free port)
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LanlaZa.Communicate;
using LanlaZa.Communicate.UserService.Dto;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenlaVio.Server
{
    public static class Program
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<int, State> Kept = new();
        static readonly JsonSerializerSettings Json = new() { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Builds the server; tests start it with "0" and read the address from Urls.</summary>
        public static WebApplication Build(params string[] args)
        {
            int port = 5080, lifetime = 3600;
            var seed = System.IO.Path.Combine(AppContext.BaseDirectory, "seed");
            for (var i = 0; i < args.Length; i++)
                if (args[i] == "--seed") seed = args[++i];
                else if (args[i] == "--token-lifetime") lifetime = int.Parse(args[++i]);
                else port = int.Parse(args[i]);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(port == 0 ? "http://127.0.0.1:0" : $"http://localhost:{port}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // Started again on a port it served before in this process, the back-end comes back with what it kept.
            var state = port != 0 && Kept.TryGetValue(port, out var kept) ? kept : State.Load(seed, lifetime);
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() => Kept[new Uri(app.Urls.First()).Port] = state);
            MapIdentity(app, state);
            MapUsers(app, state);
            Metadata.Map(app, state);
            return app;
        }

        internal static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}/";

        internal static IResult Ok(object value, int status = 200) =>
            Results.Text(JsonConvert.SerializeObject(value, Json), "application/json", Encoding.UTF8, status);

        internal static IResult Error(int status, string message) =>
            Results.Text(JsonConvert.SerializeObject(new { Message = message }), "application/json", Encoding.UTF8, status);

        static IResult OAuthError(int status, string error) =>
            Results.Text(JsonConvert.SerializeObject(new { error }), "application/json", Encoding.UTF8, status);

        internal static T Body<T>(string json) => JsonConvert.DeserializeObject<T>(json, Json);

        /// <summary>Route group whose endpoints need a valid bearer token; the user is in Items["user"].</summary>
        internal static RouteGroupBuilder Authorized(WebApplication app, State state, string prefix) =>
            app.MapGroup(prefix).AddEndpointFilter(async (context, next) =>
            {
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                UserRec user;
                lock (state)
                    user = header.StartsWith("Bearer ") && state.Find("access", header.Substring(7)) is { } g ? state.User(g.UserId) : null;
                if (user == null)
                    return Error(401, "The access token is missing, unknown or expired.");
                context.HttpContext.Items["user"] = user;
                return await next(context);
            });

        internal static UserRec UserOf(HttpContext c) => (UserRec)c.Items["user"];

        static void MapIdentity(WebApplication app, State state)
        {
            // The key set publishes the public half of a new 2048-bit RSA key made each time Build
            // runs, but nothing here is signed with it; a real OpenID Connect provider signs its
            // ID tokens with a key it lists.
            var rsa = RSA.Create(2048).ExportParameters(false);
            string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string Issuer(HttpRequest r) => Base(r) + Routes.Identity;
            var id = "/" + Routes.Identity + "/";

            app.MapGet(id + Routes.Discovery, (HttpRequest r) => Ok(new
            {
                issuer = Issuer(r),
                jwks_uri = $"{Issuer(r)}/{Routes.Keys}",
                authorization_endpoint = $"{Issuer(r)}/{Routes.Authorize}",
                token_endpoint = $"{Issuer(r)}/{Routes.Token}",
                end_session_endpoint = $"{Issuer(r)}/{Routes.EndSession}",
                response_types_supported = new[] { "code" },
                grant_types_supported = new[] { "authorization_code", "refresh_token" },
                subject_types_supported = new[] { "public" },
                id_token_signing_alg_values_supported = new[] { "RS256" },
                token_endpoint_auth_methods_supported = new[] { "client_secret_basic", "client_secret_post" }
            }));
            app.MapGet(id + Routes.Keys, () => Ok(new
            {
                keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = "stand-in", n = B64(rsa.Modulus), e = B64(rsa.Exponent) } }
            }));

            ClientApp ClientFor(IQueryCollection q) => state.Clients.FirstOrDefault(c =>
                c.Id == q["client_id"] && c.RedirectUris.Contains((string)q["redirect_uri"]) && q["response_type"] == "code");
            app.MapGet(id + Routes.Authorize, (HttpRequest r) =>
                ClientFor(r.Query) == null ? Results.BadRequest("invalid_request") : SignInPage(null));
            app.MapPost(id + Routes.Authorize, async (HttpRequest r) =>
            {
                var client = ClientFor(r.Query);
                if (client == null)
                    return Results.BadRequest("invalid_request");
                var form = await r.ReadFormAsync();
                string code;
                lock (state)
                {
                    var user = state.Users.FirstOrDefault(u => string.Equals(u.Email, form["email"], StringComparison.OrdinalIgnoreCase)
                                                               && u.Password == form["password"]);
                    if (user == null)
                        return SignInPage("Invalid e-mail or password.");
                    code = state.NewGrant("code", user.Id, client.Id, null, 300, r.Query["redirect_uri"]);
                }
                var redirect = (string)r.Query["redirect_uri"];
                redirect += (redirect.Contains('?') ? "&" : "?") + "code=" + code;
                if (!string.IsNullOrEmpty(r.Query["state"]))
                    redirect += "&state=" + Uri.EscapeDataString(r.Query["state"]);
                return Results.Redirect(redirect);
            });

            app.MapPost(id + Routes.Token, async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                string clientId = form["client_id"], secret = form["client_secret"];
                var auth = r.Headers.Authorization.ToString();
                if (auth.StartsWith("Basic "))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':', 2);
                    clientId = WebUtility.UrlDecode(pair[0]);
                    secret = WebUtility.UrlDecode(pair[1]);
                }
                lock (state)
                {
                    var client = state.Clients.FirstOrDefault(c => c.Id == clientId && c.Secret == secret);
                    // A client that fails authentication gets 400 invalid_client even when it sent
                    // the Basic header; OAuth 2.0 calls for 401 with a WWW-Authenticate header in
                    // that case.
                    if (client == null)
                        return OAuthError(400, "invalid_client");
                    Grant grant;
                    string session;
                    switch ((string)form["grant_type"])
                    {
                        case "authorization_code":
                            grant = state.Find("code", form["code"]);
                            if (grant == null || grant.ClientId != client.Id || grant.RedirectUri != form["redirect_uri"])
                                return OAuthError(400, "invalid_grant");
                            state.Grants.Remove(form["code"]);
                            session = state.NewGrant("id", grant.UserId, client.Id, null, 0);
                            break;
                        case "refresh_token":
                            grant = state.Find("refresh", form["refresh_token"]);
                            if (grant == null || grant.ClientId != client.Id)
                                return OAuthError(400, "invalid_grant");
                            state.Grants.Remove(form["refresh_token"]);
                            session = grant.Session;
                            break;
                        default:
                            return OAuthError(400, "unsupported_grant_type");
                    }
                    // The id_token is the session grant's random value, an opaque string, whereas
                    // OpenID Connect requires a JWT signed with an advertised algorithm (RS256 in
                    // the discovery document above), so a client that validates ID tokens would
                    // reject it.
                    return Ok(new
                    {
                        access_token = state.NewGrant("access", grant.UserId, client.Id, session, state.TokenLifetime),
                        token_type = "Bearer",
                        expires_in = state.TokenLifetime,
                        refresh_token = state.NewGrant("refresh", grant.UserId, client.Id, session, 0),
                        id_token = session
                    });
                }
            });

            app.MapGet(id + Routes.EndSession, (HttpRequest r) =>
            {
                string hint = r.Query["id_token_hint"], back = r.Query["post_logout_redirect_uri"];
                lock (state)
                    foreach (var key in state.Grants.Where(g => hint != null && (g.Key == hint || g.Value.Session == hint)).Select(g => g.Key).ToList())
                        state.Grants.Remove(key);
                // The redirect goes to post_logout_redirect_uri without the state query value,
                // which OpenID Connect RP-initiated logout passes back when the client sends one.
                return state.Clients.Any(c => c.PostLogoutRedirectUris.Contains(back))
                    ? Results.Redirect(back)
                    : Results.Content("<html><body><p>You are signed out.</p></body></html>", "text/html");
            });

            app.MapGet("/" + Routes.Showcase, (HttpRequest r) =>
            {
                if (r.Query["code"] != state.ShowcaseSecret)
                    return Error(403, "The showcase secret is wrong.");
                lock (state)
                {
                    var user = state.Users.FirstOrDefault(u => u.Showcase != null && u.Showcase == r.Query["showcaseUser"]);
                    if (user == null)
                        return Error(404, "Unknown showcase user.");
                    var token = state.NewGrant("access", user.Id, null, null, state.TokenLifetime);
                    return Ok(new { access_token = token, expires_in = state.TokenLifetime, token_type = "Bearer" });
                }
            });
        }

        static IResult SignInPage(string error) => Results.Content(
            "<!DOCTYPE html><html><body><h1>Sign in</h1>" +
            (error == null ? "" : $"<p class=\"error\">{WebUtility.HtmlEncode(error)}</p>") +
            "<form method=\"post\"><input name=\"email\" type=\"email\"><input name=\"password\" type=\"password\">" +
            "<button type=\"submit\">Sign in</button></form></body></html>", "text/html");

        record Registration(string Email, string Password, string Pin);
        record Subscription(string RecipientEndpoint, string UserId);
        record Pairing(string ThirdPartyToken, string ThirdPartyId);

        static void MapUsers(WebApplication app, State state)
        {
            var users = Authorized(app, state, "/" + Routes.Users);
            users.MapGet(Routes.Me, (HttpContext c) =>
            {
                var u = UserOf(c);
                lock (state)
                    return Ok(new User { Id = u.Id, Name = u.Name, Email = u.Email, Region = new Region { Id = state.RegionId(u.Region) }, Roles = u.Roles });
            });
            users.MapGet(Routes.DataServices, (HttpContext c) => Ok(state.Regions
                .Select(r => new DataService { RegionId = r.Id.ToString(), Uri = Base(c.Request) + Routes.Fill(Routes.Region, r.Name) }).ToList()));

            app.MapPost($"/{Routes.Users}/{Routes.Register}", async (HttpRequest r) =>
            {
                var reg = Body<Registration>(await new System.IO.StreamReader(r.Body).ReadToEndAsync());
                lock (state)
                {
                    if (string.IsNullOrWhiteSpace(reg?.Email) || string.IsNullOrEmpty(reg.Password))
                        return Error(400, "E-mail and password are required.");
                    if (reg.Pin == null || !state.Pins.Remove(reg.Pin))
                        return Error(400, "The PIN is not valid or has already been used.");
                    if (state.Users.Any(u => string.Equals(u.Email, reg.Email, StringComparison.OrdinalIgnoreCase)))
                    {
                        state.Pins.Add(reg.Pin);
                        return Error(409, "A user with this e-mail already exists.");
                    }
                    var user = new UserRec
                    {
                        Id = Guid.NewGuid(), Name = reg.Email.Split('@')[0], Email = reg.Email, Password = reg.Password,
                        Region = state.Regions[0].Name, Roles = new() { "patient" }
                    };
                    state.Users.Add(user);
                    return Ok(new { id = user.Id }, 201);
                }
            });

            var push = Authorized(app, state, "/" + Routes.Push);
            push.MapPost(Routes.Subscriptions, async (HttpContext c) =>
            {
                var s = Body<Subscription>(await new System.IO.StreamReader(c.Request.Body).ReadToEndAsync());
                lock (state)
                    state.Subscriptions.Add((UserOf(c).Id, s.RecipientEndpoint, s.UserId));
                return Results.Ok();
            });
            push.MapPost(Routes.Pairings, async (HttpContext c) =>
            {
                var p = Body<Pairing>(await new System.IO.StreamReader(c.Request.Body).ReadToEndAsync());
                lock (state)
                    state.Pairings.Add((UserOf(c).Id, p.ThirdPartyToken, p.ThirdPartyId));
                return Results.Ok();
            });
        }
    }
}
