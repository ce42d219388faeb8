/*
 * Callback type receiving the new Token after a refresh; Authenticator sets one that forwards it
 * to its listener.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Flurl;
using LanlaZa.Mobile.Managers.Models.User;
using IdentityModel.Client;
using Newtonsoft.Json;

namespace LanlaZa.Mobile.Users.Handlers
{
    public delegate void TokenWasRefreshedDelegate(Token token);
}
