/*
 * Login response: whether sign-in may go on, an exceeded-attempts flag, error text read from the
 * Errors field, a trusted-device mismatch flag and an error type.
 */
using Common.Enums;
using Newtonsoft.Json;

namespace Application.Dto
{
	public class LoginResultDto
	{
		public bool CanLogin { get; set; }

        public bool WrongInputsCountExceeded { get; set; }

		[JsonProperty("Errors")]
		public string Error { get; set; }

        [JsonProperty("IncorrectTrustedDeviceId")]
        public bool IsIncorrectTrustedDeviceId { get; set; }

        public LoginErrorType LoginErrorType { get; set; }
	}
}
