/*
 * Request payload for resetting MFA, built only through Create. Create rejects a null or empty
 * email, hash or SMS code with ArgumentNullException, for empty strings too. Email is serialized
 * as userName and SmsCode as mfaPin, while MfaHash keeps its own name.
 */
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class ResetMfaDto
    {
        /// <summary>
        /// The private constructor and private setters keep other code from building or changing an
        /// instance outside Create.
        /// </summary>
        private ResetMfaDto() { }

        [JsonProperty("userName")]
        public string Email { get; private set; }
        public string MfaHash { get; private set; }
        [JsonProperty("mfaPin")]
        public string SmsCode { get; private set; }

        public static ResetMfaDto Create(string email, string mfaHash, string smsCode)
        {
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (string.IsNullOrEmpty(mfaHash))
            {
                throw new ArgumentNullException(nameof(mfaHash));
            }

            if (string.IsNullOrEmpty(smsCode))
            {
                throw new ArgumentNullException(nameof(smsCode));
            }

            return new ResetMfaDto
            {
                Email = email,
                MfaHash = mfaHash,
                SmsCode = smsCode
            };
        }
    }
}
