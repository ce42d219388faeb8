/*
 * Describes one person on a case: an account id, name, e-mail and a role set that Case's role
 * checks search. A null or empty e-mail is stored as an empty string, and the roles set is stored
 * by reference, so later changes to the caller's set show here.
 */
using System;
using System.Collections.Generic;

namespace LanlaZa.Mobile.Managers.Models.Case
{
    [Serializable]
	public struct CaseActor : IEquatable<CaseActor>
    {
        public CaseActor(string accountId, string name, string email, HashSet<ActorRole> roles)
	    {
            AccountID = accountId;
            Name = name;
            Email = string.IsNullOrEmpty(email) ? string.Empty : email;
            Roles = roles;
	    }

	    public HashSet<ActorRole> Roles;
	    public readonly string AccountID;
        public readonly string Name;
        public readonly string Email;

        /// <summary>
        /// Roles are left out of the hash; equal actors also match on the three strings, so they
        /// still hash alike.
        /// </summary>
        public override int GetHashCode() => ((unchecked(13 * 7) + AccountID.GetHashCode()) * 7 +
                                                    StringComparer.OrdinalIgnoreCase.GetHashCode(Name)) * 7 +
                                                    StringComparer.OrdinalIgnoreCase.GetHashCode(Email);
        public bool Equals(CaseActor other)
        {
            // Two actors that both have no roles pass the role check; the id, name and e-mail
            // must match all the same.
            return (Roles.Count == 0 && other.Roles.Count == 0 || 
                       Roles.SetEquals(other.Roles))
                        && AccountID == other.AccountID
                        && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase);
        }
    }
}
