/*
 * A string rule for a screen width or height that writes its own failure message on every Check.
 * The text must parse as an Int32, be at least 480 for a height or 640 for a width, and be at most
 * 8192; a pass leaves the message empty.
 */
using System;

namespace Common.Validation.DataErrorValidation.Rules
{
	public class ScreenResolutionValidation : IValidationRule<string>
	{
		private ScreenResolution _screenResolution;

		public string ValidationMessage { get; set; }

		public ScreenResolutionValidation(ScreenResolution screenResolution)
		{
			_screenResolution = screenResolution;
		}

		public bool Check(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				ValidationMessage = String.Format("{0} cannot be empty", _screenResolution);
				return false;
			}

			if (!Int32.TryParse(value, out int outValue))
			{
				ValidationMessage = string.Format("{0} should be number", _screenResolution);
				return false;
			}

			// Example: "500" fails as a width but passes as a height, and "9000" fails either way
			// at the upper bound.
			if (Convert.ToInt32(value) < 480 && _screenResolution == ScreenResolution.Height)
			{
				ValidationMessage = string.Format("{0} cannot be less than 480", _screenResolution);
				return false;
			}

			if (Convert.ToInt32(value) < 640 && _screenResolution == ScreenResolution.Width)
			{
				ValidationMessage = string.Format("{0} cannot be less than 640", _screenResolution);
				return false;
			}

			if (Convert.ToInt32(value) > 8192)
			{
				ValidationMessage = string.Format("{0} cannot be greater than 8192", _screenResolution);
				return false;
			}

			ValidationMessage = String.Empty;
			return true;
		}
	}
}
