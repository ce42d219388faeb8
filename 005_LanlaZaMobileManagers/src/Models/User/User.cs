/*
 * Holds the signed-in user's flags, credentials, token and region as a value type. Equals compares
 * every property, and Token is compared through object.Equals. IsActiveToken is true only while
 * the token's Expiration is later than the current UTC time. A default Token has Expiration set to
 * DateTime.MinValue, so a User with no token always reports an inactive token.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.User
{
    [Serializable]
    public struct User : IEquatable<User>
    {
        public bool IsAuthenticating { get; set; }
        
        public bool IsAuthenticated { get; set; }

        public bool IsDemoUser { get; set; }

        public Token Token { get; set; }

        public Guid RegionId { get; set; }

        public string Username { get; set; }
        
        public string Password { get; set; }
        
        public string AccountID { get; set; }

        public UserType UserType { get; set; }

        public string FullName { get; set; }
 
        public bool Equals(User other)
        {
            return 
                Equals(IsAuthenticating, other.IsAuthenticating)
                && Equals(IsAuthenticated, other.IsAuthenticated)
                && Equals(IsDemoUser, other.IsDemoUser)
                && Equals(Token, other.Token)
                && Equals(RegionId, other.RegionId)
                && Equals(Username, other.Username)
                && Equals(Password, other.Password)
                && Equals(AccountID, other.AccountID)
                && Equals(UserType, other.UserType)
                && Equals(FullName, other.FullName);
        }

        public bool IsActiveToken => Token.Expiration > DateTime.UtcNow;
    }
}
