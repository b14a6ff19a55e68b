/*
 * Login API calls: password or Azure AD sign-in, pre-sign-in validation, the MFA setup check, MFA
 * code requests, fetching the user profile and logout. Sign-in results arrive as LoginResultDto
 * and validation as SigninValidationResultDto.
 */
using Application.Dto;
using System;
using System.Threading.Tasks;

namespace Application.Services.LoginApi
{
    public interface ILoginApiService
    {
        Task<LoginResultDto> AuthenticateUserAsync(string userName, string password, string mfaPin);
        Task<LoginResultDto> AzureAdUserAuthenticateAsync(string userName, HybridEncryptedData token);
        Task<bool> CheckIfMfaSetupWithTGAuthenticatorAsync(string userEmail);
        Task<UserInfoDto> GetUserInfoAsync();
        Task<bool> LogoutAsync();
        Task<SigninValidationResultDto> PerformSignInValidationAsync(string userLogin);
        Task RequestMfaCodeAsync(Guid userId);
    }
}
