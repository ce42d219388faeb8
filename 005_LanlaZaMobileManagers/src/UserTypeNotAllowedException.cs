using System;

namespace LanlaZa.Mobile.Managers
{
    /// <summary>
    /// The signed-in user's type is not one this app is for.
    /// </summary>
    public class UserTypeNotAllowedException : Exception
    {
        public UserTypeNotAllowedException() : base("This user type is not allowed to use this app")
        {
        }
    }
}
