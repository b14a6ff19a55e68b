/*
 * A string rule that fails on null, empty or whitespace-only text and on text longer than
 * MaxLength; a length equal to MaxLength passes.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
	public class MaxLengthValidation : IValidationRule<string>
	{
		private const string ErrorMessage = "Value is too long";

		public string ValidationMessage { get; set; } = ErrorMessage;

		public MaxLengthValidation(int length)
		{
			MaxLength = length;
		}

		public int MaxLength { get; set; }

		public bool Check(string value)
		{
			return !string.IsNullOrWhiteSpace(value) && value.Length <= MaxLength;
		}
	}
}
