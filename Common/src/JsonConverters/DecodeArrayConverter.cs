/*
 * Newtonsoft converter for int?[] that hands each array element to ParseStringConverter for
 * reading and writing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.JsonConverters
{
    public class DecodeArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(int?[]);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // Assumes the reader sits on StartArray; this step moves to the first element, or
            // straight to EndArray for an empty array, which gives an empty result.
            reader.Read();
            var value = new List<int?>();
            while (reader.TokenType != JsonToken.EndArray)
            {
                var converter = ParseStringConverter.Singleton;
                // Each element is read at the current token.
                var arrayItem = (int?)converter.ReadJson(reader, typeof(int?), null, serializer);
                value.Add(arrayItem);
                // Moves past the element just read, so the loop sees the next element or the
                // closing EndArray.
                reader.Read();
            }
            return value.ToArray();
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            var value = (int?[])untypedValue;
            // The array brackets are written here, and each element in between is written by the
            // shared converter.
            writer.WriteStartArray();
            foreach (var arrayItem in value)
            {
                var converter = ParseStringConverter.Singleton;
                converter.WriteJson(writer, arrayItem, serializer);
            }
            writer.WriteEndArray();
        }
    }
}
