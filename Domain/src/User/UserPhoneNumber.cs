/*
 * Offers checks that test only the length of phone-related strings; none of them inspects the
 * characters, so letters pass.
 */
namespace Domain.User
{
    public class UserPhoneNumber
    {
        public static bool IsValidNumber(string? number)
        {
            // Accepts 9 to 11 characters inclusive: 10 passes, while 8 or 12 fail, and null or
            // empty input fails.
            return !string.IsNullOrEmpty(number) && number.Length >= 9 && number.Length <= 11;
        }

        public static bool IsValidSmsPin(string? pin)
        {
            return !string.IsNullOrEmpty(pin) && pin.Length == 4;
        }

        public static bool IsValidPhoneEnding(string? digits)
        {
            return !string.IsNullOrEmpty(digits) && digits.Length == 4;
        }

        public static bool IsValidVerificationCode(string? smsCode)
        {
            return !string.IsNullOrEmpty(smsCode) && smsCode.Length == 4;
        }
    }
}
