/*
 * Holds the masked email and phone and a PIN hash for MFA code checks.
 */
namespace Application.Dto
{
	public sealed class MfaVerificationCodeDto
	{
		public string EmailMask { get; set; }

        public string PhoneMask { get; set; }

		public string PinHash { get; set; }
	}
}
