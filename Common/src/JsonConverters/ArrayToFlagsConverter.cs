/*
 * Newtonsoft converter between a Flags enum and a JSON array of member names. Reading joins the
 * names and parses them as one combined value. Writing splits the value into single bits, each
 * named on its own.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.JsonConverters
{
    public class ArrayToFlagsConverter<TEnum> : JsonConverter where TEnum : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// Accepts any Flags enum, but ReadJson throws unless the type is exactly TEnum.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => objectType.IsEnum && objectType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (typeof(TEnum) != objectType)
                throw new Exception($"Types are different: Generic - {typeof(TEnum)}, Used - {objectType}");

            var array = JArray.Load(reader);

            // An empty array gives the zero value of TEnum.
            if (!array.HasValues)
                return default(TEnum);

            // Joined as "SpUser,customeruser", which Enum.Parse, ignoring case, ORs to 8|256 =
            // 264; an unknown name makes Parse throw.
            var aggregate = array.Values<string>().Aggregate((v1, v2) => v1 + "," + v2);

            return Enum.Parse(objectType, aggregate, true);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Base-2 text of the value, e.g. 264 gives "100001000"; 0 gives "0", so nothing is
            // written but an empty array.
            var bits = Convert.ToString((int)Convert.ChangeType((TEnum)value, typeof(int)), 2);

            // Reversed so index i is bit i; each 1 becomes 2^i and is named separately. For 264,
            // bits 3 and 8 give ["SpUser","CustomerUser"]. Named groups such as Hybrid are written
            // as their single bits, and a bit with no member is written as its number.
            var rawValues = bits.Reverse()
                .Select((c, i) => new { C = c, I = i })
                .Where(v => v.C != '0')
                .Select(v => "1" + new string('0', v.I))
                .Select(v => Enum.Parse(typeof(TEnum), Convert.ToInt32(v, 2).ToString()))
                .Select(v => v.ToString())
                .ToArray();

            serializer.Serialize(writer, rawValues);
        }
    }
}
