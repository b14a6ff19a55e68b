/*
 * A string rule that fails only on null or empty text; whitespace-only text passes.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
	public class ValueRequiredValidation : IValidationRule<string>
	{
		private const string ErrorMessage = "This field is required.";

		public string ValidationMessage { get; set; } = ErrorMessage;

		public bool Check(string value)
		{
			return !string.IsNullOrEmpty(value);
		}
	}
}
