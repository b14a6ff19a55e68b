/*
 * A Newtonsoft.Json converter for int and int? values that the JSON stores as strings. It writes
 * them back out as strings.
 */
using System;
using Newtonsoft.Json;

namespace Common.JsonConverters
{
    /// <summary>
    /// Reads an int? that the JSON holds as a string (or a number) and writes it back as a string.
    /// </summary>
    public class ParseStringConverter : JsonConverter
    {
        /// <summary>
        /// A single shared instance, which works because the converter holds no state.
        /// </summary>
        public static readonly ParseStringConverter Singleton = new ParseStringConverter();

        public override bool CanConvert(Type t) => t == typeof(int) || t == typeof(int?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The token is read as a string, so both "42" and 42 give 42. Text such as "4x" fails
            // TryParse and throws JsonSerializationException.
            var value = serializer.Deserialize<string>(reader);
            if (int.TryParse(value, out var result))
            {
                return result;
            }

            throw new JsonSerializationException($"Cannot convert '{value}' to int");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                writer.WriteNull();
                return;
            }

            // The value is unboxed as an int and written as text, so 7 is written as "7".
            writer.WriteValue(((int)untypedValue).ToString());
        }
    }
}
