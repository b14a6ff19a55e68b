/*
 * Read-only Newtonsoft converter that turns a JSON array of Flags enum names into one enum value
 * by ORing the parsed members.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.JsonConverters
{
    public class FlagsConverter<TEnum> : JsonConverter where TEnum : struct, IComparable, IConvertible, IFormattable
    {
        public override bool CanConvert(Type objectType)
            => objectType.IsEnum && objectType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (typeof(TEnum) != objectType)
                throw new Exception($"Types are different: Generic - {typeof(TEnum)}, Used - {objectType}");

            // Each entry is parsed on its own, ignoring case, so an entry may also be a group name
            // or a numeric string.
            var names = JArray.Load(reader).Values<string>();

            // Starts at 0, so an empty array gives the enum's zero value, e.g. Roles.none.
            var convertedValue = 0;
            // Values are ORed, so a repeated name or overlapping combined members count once:
            // ["A","A"] with A=1 gives 1.
            foreach (var name in names)
            {
                // An unknown name makes Enum.Parse throw ArgumentException. For
                // ["SpUser","CustomerRoles"], the values are 8 and 384.
                var flagValue = Convert.ToInt32(Enum.Parse(objectType, name, true));

                convertedValue |= flagValue;
            }

            // 8|384 gives 392, boxed as the enum type.
            return Enum.ToObject(objectType, convertedValue);
        }

        /// <summary>
        /// Serializing with this converter always throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => throw new NotSupportedException();
    }
}
