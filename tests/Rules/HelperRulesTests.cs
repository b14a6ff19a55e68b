/*
 * Checks small helper rules by feeding fixed inputs and comparing the results: phone dial codes
 * and the country list that fills them, the reset-MFA request body, length checks on phone numbers
 * and codes, email validation, reading enum attributes, and the task exception handler. API
 * services are replaced by fakes whose callback returns the same answer whatever method or
 * arguments arrive. None of the tests share state, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Application.Dto;
using Application.Services.LoginApi;
using Application.User.Phone.Models;
using Application.User.Phone.Services;
using AutoMapper;
using Common;
using Common.Extensions;
using Domain.User;
using FenleLio.WindowsConnector.Application.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Rules
{
    public class HelperRulesTests
    {
        /// <summary>
        /// First carries both attributes and Second carries neither, so a combined First | Second
        /// value matches no single member.
        /// </summary>
        [Flags]
        public enum Sample
        {
            [Description("First one"), Value("v1")] First = 1,
            Second = 2
        }

        [Fact]
        public void PhoneCodeKeepsOnlyNumericDialCodes()
        {
            var code = new PhoneCode();
            // A code with no dial code prints as "unknown".
            Assert.Equal("unknown", code.ToString());

            code.DialCode = "44";
            // The non-numeric "+x" is refused, so "44" stays and the numeric form is 44.
            code.DialCode = "+x";

            Assert.Equal(("44", 44, "44"), (code.DialCode, code.NumericDialCode, code.ToString()));
        }

        [Fact]
        public async Task PhoneCodeLoaderMapsEveryCountry()
        {
            // Two countries come back, one with the non-numeric dial code "n/a", to show how a bad
            // code is mapped.
            var service = Fake<ISetupMfaApiService>.Create((method, args) => Task.FromResult(new Dictionary<string, CountryDto>
            {
                ["GB"] = new CountryDto { Code = "GB", Name = "United Kingdom", DialCode = "44" },
                ["XX"] = new CountryDto { Code = "XX", Name = "Nowhere", DialCode = "n/a" }
            }));

            var codes = (await new PhoneCodeLoader(service, new MapperConfigurationExpression()).Load()).ToArray();

            // "n/a" becomes a null dial code with numeric value 0, while "44" maps to 44.
            Assert.Equal(new[] { ("GB", "United Kingdom", "44", 44), ("XX", "Nowhere", (string)null, 0) },
                codes.Select(c => (c.CountryAbbreviation, c.CountryName, c.DialCode, c.NumericDialCode)));
            // The flag icon URL is built from the lower-case country code, so "GB" gives a path
            // ending in "gb.png".
            Assert.EndsWith("/gb.png", codes[0].FlagIconUrl.ToString());
        }

        [Theory]
        [InlineData(null, "h", "1", "email")]
        [InlineData("e", "", "1", "mfaHash")]
        [InlineData("e", "h", null, "smsCode")]
        public void ResetMfaNeedsEveryField(string email, string hash, string code, string missing)
        {
            // Each row leaves out one field, and the empty hash counts as missing just like null.
            // ParamName must name that field.
            Assert.Equal(missing, Assert.Throws<ArgumentNullException>(() => ResetMfaDto.Create(email, hash, code)).ParamName);
        }

        [Fact]
        public void ResetMfaGoesOutUnderItsWireNames()
        {
            // The properties go out under mixed wire names: the email as userName, the hash as
            // MfaHash and the code as mfaPin.
            Assert.Equal("{\"userName\":\"a@b.example\",\"MfaHash\":\"h\",\"mfaPin\":\"1234\"}",
                JsonConvert.SerializeObject(ResetMfaDto.Create("a@b.example", "h", "1234")));
        }

        [Theory]
        [InlineData("12345678", false, false)]
        [InlineData("123456789", true, false)]
        [InlineData("12345678901", true, false)]
        [InlineData("123456789012", false, false)]
        [InlineData("1234", false, true)]
        [InlineData("123", false, false)]
        [InlineData(null, false, false)]
        public void PhoneNumbersAndCodesAreCheckedByLength(string text, bool number, bool fourCharacters)
        {
            // A number is valid only at 9 to 11 characters, so 8 and 12 fail. The pin, the phone
            // ending and the verification code all accept exactly 4 characters. Null fails every
            // check.
            Assert.Equal((number, fourCharacters, fourCharacters, fourCharacters), (UserPhoneNumber.IsValidNumber(text),
                UserPhoneNumber.IsValidSmsPin(text), UserPhoneNumber.IsValidPhoneEnding(text), UserPhoneNumber.IsValidVerificationCode(text)));
        }

        [Theory]
        [InlineData("user.name-1@mail.co.uk", true)]
        [InlineData("a+b@mail.example.com", true)]
        [InlineData("a@b.co", true)]
        [InlineData("a@b.c", false)]
        [InlineData("a@b.info", true)]
        [InlineData("a b@c.com", false)]
        [InlineData(" ", false)]
        public void EmailsNeedUserDomainAndSuffix(string email, bool valid)
        {
            Assert.Equal(valid, ValidationHelper.IsEmailValid(email));
        }

        [Theory]
        [InlineData(Sample.First, "First one", "v1")]
        [InlineData(Sample.Second, null, null)]
        [InlineData(Sample.First | Sample.Second, null, null)]
        public void EnumAttributesAreReadFromSingleMembers(Sample value, string description, string attributeValue)
        {
            // Attributes are read only from a single named member. Second has none, and the
            // combined flags match no member, so both give null.
            Assert.Equal((description, attributeValue), (value.GetDescription(), value.GetValue()));
        }

        [Fact]
        public async Task HandleExceptionActsOnceOnTheFirstMatchingExceptionOfAFaultedTask()
        {
            var handled = new List<Exception>();
            // WhenAll faults with all three exceptions in the order given, so the first
            // InvalidOperationException is "first".
            var faulted = Task.WhenAll(Task.FromException(new ArgumentException()),
                Task.FromException(new InvalidOperationException("first")), Task.FromException(new InvalidOperationException("second")));
            // WhenAny waits for the faulted task without rethrowing its exception.
            await Task.WhenAny(faulted);
            var direct = Task.FromException(new InvalidOperationException("direct"));

            // Only "first" is handled: the ArgumentException before it is skipped and "second"
            // after it is ignored.
            faulted.HandleException<InvalidOperationException>(handled.Add);
            direct.HandleException<InvalidOperationException>(handled.Add);
            // A filter that matches nothing leads to no call. Neither does a completed task or a
            // null task.
            direct.HandleException<FormatException>(handled.Add);
            Task.CompletedTask.HandleException<Exception>(handled.Add);
            ((Task)null).HandleException<Exception>(handled.Add);

            Assert.Equal(new[] { "first", "direct" }, handled.Select(e => e.Message));
        }
    }
}
