namespace Application.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns URL-safe characters back into standard Base64, drops whitespace and restores the
        /// '=' padding, so Convert.FromBase64String accepts the text.
        /// </summary>
        public static string FixBase64StringIfBroken(this string value)
        {
            var fixedValue = value.Trim().Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(' ', '+')
                .Replace('-', '+').Replace('_', '/').TrimEnd('=');
            return fixedValue.PadRight(fixedValue.Length + (4 - fixedValue.Length % 4) % 4, '=');
        }
    }
}
