/*
 * Holds the strings from a token response, together with an absolute expiration time in UTC. The
 * constructor turns expiresIn, a number of seconds, into a time measured from the moment of
 * construction. For example, 3600 gives the current UTC time plus one hour. Equals compares all
 * six properties, including Expiration, so two tokens built from the same response at different
 * moments compare unequal.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.User
{
    [Serializable]
    public struct Token : IEquatable<Token>
    {
        public Token(string accessToken, string identityToken, string tokenType, string refreshToken, int expiresIn, string tokenAddress)
        {
            AccessToken = accessToken;

            IdentityToken = identityToken;

            TokenType = tokenType;

            RefreshToken = refreshToken;

            Expiration = DateTime.UtcNow.AddSeconds(expiresIn);

            TokenAddress = tokenAddress;
        }

        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string TokenType { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expiration { get; set; }
        public string TokenAddress { get; set; }

        public bool Equals(Token other)
        {
            return Equals(AccessToken, other.AccessToken)
                && Equals(IdentityToken, other.IdentityToken)
                && Equals(TokenType, other.TokenType)
                && Equals(RefreshToken, other.RefreshToken)
                && Equals(Expiration, other.Expiration)
                && Equals(TokenAddress, other.TokenAddress);
        }
    }
}
