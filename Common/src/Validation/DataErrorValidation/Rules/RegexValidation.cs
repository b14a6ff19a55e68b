/*
 * A string rule that passes only when the text is non-empty and the Pattern regex matches
 * somewhere in it, since IsMatch is not anchored unless the pattern itself is.
 */
using System.Text.RegularExpressions;

namespace Common.Validation.DataErrorValidation.Rules
{
	public class RegexValidation : IValidationRule<string>
	{
		private const string ErrorMessage = "Value doen't match the pattern";

		public string ValidationMessage { get; set; } = ErrorMessage;

		public RegexValidation(string pattern)
		{
			Pattern = pattern;
		}

		public string Pattern { get; set; }

		public bool Check(string value)
		{
			var re = new Regex(Pattern);
			return !string.IsNullOrEmpty(value) && re.IsMatch(value);
		}
	}
}
