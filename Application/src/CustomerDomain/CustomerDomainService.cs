/*
 * Loads one page of customer domains from the machines API and maps each DTO into the domain
 * model, keeping the server's pagination info as it is. The AutoMapper configuration is built once
 * per service instance in the constructor, and HasSentries is set from whether the DTO lists any
 * sentries. An ApiResponseException from the API is replaced by a plain Exception with a fixed
 * message, without the original as inner exception. Other exceptions and cancellation pass through
 * unchanged.
 */
using Application.Dto;
using Application.Services.MachinesApi;
using AutoMapper;
using Common.Exceptions;
using Domain;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CustomerDomain
{
    public class CustomerDomainService : ICustomerDomainService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IMapper _mapper;
        private readonly IMachinesApiService _machinesApiService;

        public CustomerDomainService(IMachinesApiService machinesApiService)
        {
            _machinesApiService = machinesApiService;

            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Domain.CustomerDomain.CustomerDomain, CustomerDomainDto>();
                cfg.CreateMap<CustomerDomainDto, Domain.CustomerDomain.CustomerDomain>()
                    .ForMember(model => model.HasSentries, options => options.MapFrom(dto => dto.Sentries.Any()));
            });

            _mapper = config.CreateMapper();
        }

        public async Task<PaginationResult<Domain.CustomerDomain.CustomerDomain>> LoadCustomerDomains(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var domains = await _machinesApiService.LoadCustomerDomainsAsync(searchAttributes, cancellationToken);

                // The whole Result list is mapped in one call; Pagination is handed over
                // untouched.
                return new PaginationResult<Domain.CustomerDomain.CustomerDomain>(_mapper.Map<List<Domain.CustomerDomain.CustomerDomain>>(domains.Result), domains.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load customer domains");
            }
        }
    }
}
