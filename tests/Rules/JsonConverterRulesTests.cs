/*
 * Checks the JSON converters through Newtonsoft. Flags enums are written as arrays of member names
 * and read back. FlagsConverter ORs the named values together and refuses to write.
 * DecodeArrayConverter reads mixed strings and numbers into nullable ints. A base64 photo field
 * decodes to bytes or turns into null.
 */
using System;
using Application.Dto;
using Common.Enums;
using Common.JsonConverters;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Rules
{
    public class JsonConverterRulesTests
    {
        [Theory]
        [InlineData(Roles.mspadmin | Roles.CustomerUser, "[\"mspadmin\",\"CustomerUser\"]")]
        [InlineData(Roles.FreePersonalUser, "[\"FreePersonalUser\"]")]
        [InlineData(Roles.none, "[]")]
        public void FlagsWriteAsNameArraysAndReadBack(Roles roles, string json)
        {
            // Roles on this DTO are written as an array of member names, and none gives an empty
            // array.
            var written = JsonConvert.SerializeObject(new SigninValidationResultDto { Roles = roles });

            Assert.Contains("\"Roles\":" + json, written);
            Assert.Equal(roles, JsonConvert.DeserializeObject<SigninValidationResultDto>(written).Roles);
            // A converter built for Roles cannot read into DomainOrigin, so each converter is tied
            // to its own enum type.
            Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<DomainOrigin>(json, new ArrayToFlagsConverter<Roles>()));
        }

        [Theory]
        [InlineData("[\"onpremise\",\"Azure\"]", DomainOrigin.Hybrid)]
        [InlineData("[\"OnPremise\",\"Hybrid\"]", DomainOrigin.Hybrid)]
        [InlineData("[]", DomainOrigin.None)]
        public void FlagsConverterOrsTheNamedValues(string json, DomainOrigin expected)
        {
            var converter = new FlagsConverter<DomainOrigin>();

            Assert.Equal(expected, JsonConvert.DeserializeObject<DomainOrigin>(json, converter));
            Assert.Throws<NotSupportedException>(() => JsonConvert.SerializeObject(expected, converter));
        }

        [Fact]
        public void DecodeArrayReadsStringsNumbersAndNullsAndWritesStrings()
        {
            var converter = new DecodeArrayConverter();

            // Quoted and bare numbers both read as ints and null stays null, so
            // "[\"1\",2,null,\"30\"]" gives 1, 2, null, 30.
            Assert.Equal(new int?[] { 1, 2, null, 30 }, JsonConvert.DeserializeObject<int?[]>("[\"1\",2,null,\"30\"]", converter));
            Assert.Empty(JsonConvert.DeserializeObject<int?[]>("[]", converter));
            // Writing turns each number back into a string and keeps null.
            Assert.Equal("[\"1\",null]", JsonConvert.SerializeObject(new int?[] { 1, null }, converter));
        }

        [Theory]
        [InlineData("\"AQID\"", new byte[] { 1, 2, 3 })]
        [InlineData("\"AQI\"", new byte[] { 1, 2 })]
        [InlineData("\"-_8\"", new byte[] { 251, 255 })]
        [InlineData("\"default\"", null)]
        [InlineData("\"!!!\"", null)]
        [InlineData("5", null)]
        public void Base64FieldsDecodeOrBecomeNull(string photo, byte[] expected)
        {
            // The word "default", text that does not decode and a bare number all leave Photo null
            // instead of throwing.
            Assert.Equal(expected, JsonConvert.DeserializeObject<UserInfoDto>("{\"photo\":" + photo + "}").Photo);
        }
    }
}
