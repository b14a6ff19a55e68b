/*
 * Fetches a domain's branding settings by its id, asynchronously.
 */
using Application.Dto;
using System;
using System.Threading.Tasks;

namespace Application.Services.BrandingApi
{
    public interface IBrandingApiService
    {
        Task<BrandingDto> GetBrandingAsync(Guid domainId);
    }
}
