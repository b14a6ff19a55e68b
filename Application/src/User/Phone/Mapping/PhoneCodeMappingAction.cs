/*
 * AutoMapper after-map action that copies a country's code, name and dial code onto a PhoneCode.
 * DialCode goes through its setter, so a non-numeric dial code is dropped.
 */
using Application.User.Phone.Models;
using AutoMapper;
using Application.Dto;

namespace Application.User.Phone.Mapping
{
    public sealed class PhoneCodeMappingAction : IMappingAction<CountryDto, PhoneCode>
    {
        public void Process(CountryDto source, PhoneCode destination, ResolutionContext context)
        {
            destination.CountryAbbreviation = source.Code;
            destination.CountryName = source.Name;
            destination.DialCode = source.DialCode;
        }
    }
}
