/*
 * Carries data, key and IV as strings; ILoginApiService.AzureAdUserAuthenticateAsync takes it as
 * the token.
 */
namespace Application.Dto
{
    public class HybridEncryptedData
    {
        public string Data { get; set; }
        public string Key { get; set; }
        public string Iv { get; set; }
    }
}
