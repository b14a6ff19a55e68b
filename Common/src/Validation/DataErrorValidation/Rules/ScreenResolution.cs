/*
 * Names the two screen dimensions, height and width, as enum values.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
	public enum ScreenResolution
	{
		Height,
		Width
	}
}
