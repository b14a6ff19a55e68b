/*
 * Phone country entry that keeps the dial code text alongside its integer value and builds a flag
 * image URL from the country abbreviation.
 */
using System;

namespace Application.User.Phone.Models
{
    public sealed class PhoneCode
    {
        private string dialCode;
        public string CountryAbbreviation { get; set; }
        public string CountryName { get; set; }

        public string DialCode
        {
            get { return dialCode; }
            set
            {
                // Values that do not parse, including null, are ignored and leave both fields as
                // they were. With the default integer style, "+44" is kept as text and gives
                // NumericDialCode 44.
                if (int.TryParse(value, out int numericCode))
                {
                    dialCode = value;
                    NumericDialCode = numericCode;
                }
            }
        }

        /// <summary>
        /// A new Uri is built on each read, so CountryAbbreviation must be set before this property
        /// is read.
        /// </summary>
        public Uri FlagIconUrl => new Uri("https://assets.example/images/country-flags/png250px/" + CountryAbbreviation.ToLower() + ".png");
        public int NumericDialCode { get; private set; }

        public override string ToString()
        {
            return DialCode ?? "unknown";
        }
    }
}
