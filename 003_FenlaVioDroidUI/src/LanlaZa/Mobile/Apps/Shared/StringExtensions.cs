using System.Linq;
using System.Text.RegularExpressions;

namespace LanlaZa.Mobile.Apps.Shared
{
    public static class StringExtensions
    {
        private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]{2,}$");

        public static bool IsValidEmail(this string text) => text != null && Email.IsMatch(text.Trim());

        /// <summary>At least 8 characters with an upper-case letter, a lower-case letter and a digit.</summary>
        public static bool IsPasswordStrong(this string text) =>
            text != null && text.Length >= 8 && text.Any(char.IsUpper) && text.Any(char.IsLower) && text.Any(char.IsDigit);

        /// <summary>Letter-spaces a title with hair spaces.</summary>
        public static string AddSpacing(this string text) => string.Join("\u200A", text.ToCharArray());
    }
}
