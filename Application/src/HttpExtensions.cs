/*
 * Helpers that wrap any object as HTTP content: JSON via Json.NET, with UTF-8 unless an encoding
 * is given, or form-urlencoded from the object's property descriptors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Application
{
    public static class HttpExtensions
    {
        public static StringContent ToJsonContent<T>(this T payload) =>
            ToHttpContent(payload, Encoding.UTF8, "application/json");

        public static StringContent ToHttpContent<T>(this T payload, Encoding encoding, string mediaType) =>
            new StringContent(JsonConvert.SerializeObject(payload), encoding, mediaType);

        public static StringContent ToJsonContent<T>(this T payload, Encoding encoding) =>
            ToHttpContent(payload, encoding, "application/json");

        public static FormUrlEncodedContent ToFormUrlEncodedContent<T>(this T content)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(content))
            {
                // Each value goes through `ToString`, so a null property throws
                // `NullReferenceException`, and numbers and dates are formatted with the current
                // culture.
                dictionary.Add(descriptor.Name, descriptor.GetValue(content).ToString());
            }

            return new FormUrlEncodedContent(dictionary);
        }
    }
}
