/*
 * Checks that a string is at least MinLength characters long and offers ValidationMessage for
 * display when it is not; null, empty and whitespace-only values always fail.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
	public class MinLengthValidation : IValidationRule<string>
	{
		private const string ErrorMessage = "Value is too short";

		public string ValidationMessage { get; set; } = ErrorMessage;

		public MinLengthValidation(int length)
		{
			MinLength = length;
		}

		public int MinLength { get; set; }

		/// <summary>
		/// Whitespace-only values fail even when MinLength is zero.
		/// </summary>
		public bool Check(string value)
		{
			// Length includes surrounding spaces: with MinLength 3, "ab" fails but " ab" passes.
			return !string.IsNullOrWhiteSpace(value) && value.Length >= MinLength;
		}
	}
}
