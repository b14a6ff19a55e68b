/*
 * Loads the country dial-code list from the MFA setup API and maps it to PhoneCode objects. The
 * constructor adds its map to the configuration expression it is given and builds a mapper from it
 * at once, so maps added to that expression afterwards are not part of this mapper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.User.Phone.Mapping;
using Application.User.Phone.Models;
using Application.Services.LoginApi;
using AutoMapper;
using AutoMapper.Configuration;
using Application.Dto;

namespace Application.User.Phone.Services
{
    public sealed class PhoneCodeLoader
    {
        private readonly ISetupMfaApiService _setupMfaService;
        private readonly IMapper _mapper;

        public PhoneCodeLoader(ISetupMfaApiService setupMfaService,
            MapperConfigurationExpression mapperConfigurationExpression)
        {
            _setupMfaService = setupMfaService;

            // The after-map action runs once AutoMapper's own member mapping is done, and it sets
            // the three PhoneCode properties explicitly.
            mapperConfigurationExpression.CreateMap<CountryDto, PhoneCode>()
                .AfterMap<PhoneCodeMappingAction>();

            var config = new MapperConfiguration(mapperConfigurationExpression);
            _mapper = config.CreateMapper();
        }

        public async Task<IEnumerable<PhoneCode>> Load()
        {
            var countries = await _setupMfaService.GetCountriesListAsync();
            // Only the dictionary's values are mapped; its keys are dropped.
            return _mapper.Map<IEnumerable<PhoneCode>>(countries.Values);
        }
    }
}
