/*
 * Data for checking a phone by SMS: user name, country code, number, the entered MFA PIN and its
 * hash.
 */
using Newtonsoft.Json;

namespace Application.Dto
{
    public class SmsVerificationDto
    {
        public string Username { get; set; }

        public int PhoneCountryCode { get; set; }

        public string Phone { get; set; }

        public string MfaPin { get; set; }

        public string MfaHash { get; set; }
    }
}
