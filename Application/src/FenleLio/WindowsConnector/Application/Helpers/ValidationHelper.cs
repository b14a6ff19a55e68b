/*
 * Accepts an email only when it is not blank and has a local part, an at sign, a host, and
 * dot-separated suffixes.
 */
using System.Text.RegularExpressions;

namespace FenleLio.WindowsConnector.Application.Helpers
{
    public static class ValidationHelper
    {
        public static bool IsEmailValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            const string MatchEmailPattern =
                @"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$";

            var regex = new Regex(MatchEmailPattern);
            return regex.Match(email).Success;
        }
    }
}
