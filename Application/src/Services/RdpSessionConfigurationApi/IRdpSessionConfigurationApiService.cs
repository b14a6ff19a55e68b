using System;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.RdpSessionConfigurationApi
{
    /// <summary>
    /// Supplies the server-side data needed to start RDP sessions: launch parameters for Kerberized
    /// applications and signatures for RDP file content.
    /// </summary>
    public interface IRdpSessionConfigurationApiService
    {
        /// <summary>
        /// Gets parameters for the specified Kerberized application.
        /// </summary>
        /// <param name="baseUrl">
        /// A base URL which should be used for constructing connector URLs.
        /// </param>
        /// <param name="machineId">
        /// A Kerberized machine id.
        /// </param>
        /// <param name="applicationName">
        /// A Kerberized application name.
        /// </param>
        /// <returns>
        /// The <see cref="RdpApplicationParametersDto"/> object.
        /// </returns>
        Task<RdpApplicationParametersDto> GetApplicationParametersAsync(
            string baseUrl, Guid machineId, string applicationName);

        /// <summary>
        /// Signs the RDP file content.
        /// </summary>
        /// <param name="rdpContent">
        /// The content of the RDP file to sign.
        /// </param>
        /// <param name="signingKey">
        /// The key to use for signing the RDP file.
        /// </param>
        /// <returns>
        /// The RDP file content signature.
        /// </returns>
        Task<string> SignRdpFileContent(string rdpContent, string signingKey);
    }
}
