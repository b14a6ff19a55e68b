/*
 * A Newtonsoft.Json converter that turns a base64 string token into a byte array and writes byte
 * arrays back as base64 text. ReadJson returns null instead of throwing for a non-string token,
 * for the literal "default", or for text that still fails to decode after FixBase64StringIfBroken.
 */
using System;
using Application.Helpers;
using Newtonsoft.Json;

namespace Application.Converters
{
    class Base64Converter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            try
            {
                return !(reader.Value is string value) || string.Equals(value, "default")
                    ? null
                    : Convert.FromBase64String(value.FixBase64StringIfBroken());
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(Convert.ToBase64String((byte[])value));
        }

        /// <summary>
        /// Reports string rather than byte[]; UserInfoDto applies this converter by attribute on
        /// its byte-array properties.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
