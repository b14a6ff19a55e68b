using Application.Dto;
using Domain.Shortcut;

namespace Application.Models
{
    public static class SignInResultMap
    {
        /// <summary>
        /// A validation that returned nothing maps to a result whose IsValidUser is false.
        /// </summary>
        public static UserValidationResult MapToSignInResult(this SigninValidationResultDto dto)
        {
            return dto == null
                ? new UserValidationResult()
                : new UserValidationResult(dto.DomainOrigin, true, dto.CanHaveTrustedDevice, dto.TrustedDeviceExpirationDays,
                    dto.IsMfaEnabled, dto.IsMfaPinSetup, dto.UserId);
        }
    }
}
