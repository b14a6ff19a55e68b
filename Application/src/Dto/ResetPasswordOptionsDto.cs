/*
 * Tells whether password reset by MFA is offered, with the masked email and phone.
 */
namespace Application.Dto
{
    public class ResetPasswordOptionsDto
    {
        public bool IsResetByMfaAvailable { get; set; }
        public string EmailMask { get; set; }
        public string PhoneMask { get; set; }
    }
}
