/*
 * Converts between `string` and `SecureString`. `ToSecureString` copies each character and seals
 * the result read-only. `ToInsecureString` copies the value out through a BSTR, which is zeroed
 * and freed in `finally` even when the copy fails.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace FenleLio.WindowsConnector.Application
{
    public static class StringEncryptionExtensions
    {
        public static SecureString ToSecureString(this string input)
        {
            var secure = new SecureString();
            // A null input throws `NullReferenceException` here.
            foreach (var c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(this SecureString input)
        {
            var returnValue = string.Empty;
            var ptr = Marshal.SecureStringToBSTR(input);

            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }

            return returnValue;
        }
    }
}
