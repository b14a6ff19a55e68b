/*
 * Holds a value with a list of rules and reports the result through change and error
 * notifications. Validate runs the rules in order and takes the message of the first rule whose
 * Check fails, so a rule can set its message during Check. Setting Value runs Validate when that
 * option is on. WithError forces an error from outside, and Clear resets the value and the error
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Validation.DataErrorValidation.Rules;

namespace Common.Validation.DataErrorValidation
{
	public class ValidatableObject<T> : IValidatableObject<T>
	{
		private readonly bool _shouldValidateOnValueChanged;
		private string _error;
		private T _value;
		private bool _hasErrors;

		public string Error
		{
			get => _error;
			private set => SetProperty(ref _error, value);
		}

		public T Value
		{
			get => _value;
			// Validation runs only when the stored value actually changes, after PropertyChanged
			// for Value has been raised.
			set => SetProperty(ref _value, value, _shouldValidateOnValueChanged ? () => Validate() : (System.Action) null);
		}

		public bool HasErrors
		{
			get => _hasErrors;
			// IsValid and Error notifications are raised on every set, even when HasErrors itself
			// did not change.
			private set
			{
				SetProperty(ref _hasErrors, value);
				RaisePropertyChanged(nameof(IsValid));
				RaisePropertyChanged(nameof(Error));
			}
		}

		public bool IsValid => !HasErrors;
		public IReadOnlyCollection<IValidationRule<T>> ValidationRules { get; }

		public ValidatableObject(T value, IEnumerable<IValidationRule<T>> validationRules)
			: this(value, false, validationRules)
		{
		}

		public ValidatableObject(T value, bool shouldValidateOnValueChanged, IEnumerable<IValidationRule<T>> validationRules)
		{
			if (validationRules == null)
			{
				throw new ArgumentNullException(nameof(validationRules));
			}

			_value = value;
			_shouldValidateOnValueChanged = shouldValidateOnValueChanged;
			// The rules are copied to an array, so later changes to the passed sequence do not
			// affect validation.
			ValidationRules = new ReadOnlyCollection<IValidationRule<T>>(validationRules.ToArray());
		}

		/// <summary>
		/// The message may be null; HasErrors is still set to true.
		/// </summary>
		public void WithError(string errorMessage = null)
		{
			Error = errorMessage;
			HasErrors = true;
			RaiseErrorsChanged(nameof(Value));
		}

		public bool Validate()
		{
			// Rules after the first failure are not checked.
			string errorMessage = ValidationRules.FirstOrDefault(validationRule => !validationRule.Check(Value))?.ValidationMessage;

			Error = errorMessage;
			HasErrors = !string.IsNullOrEmpty(errorMessage);
			RaiseErrorsChanged(nameof(Value));

			return IsValid;
		}

		public void Clear()
		{
			// With validate-on-change, resetting the value may run the rules, but Error and
			// HasErrors are then cleared.
			Value = default(T);
			Error = null;
			HasErrors = false;
			RaiseErrorsChanged(nameof(Value));
		}

		public override string ToString() => Value?.ToString();

		/// <summary>
		/// A null wrapper converts to default(T) rather than throwing.
		/// </summary>
		public static implicit operator T(ValidatableObject<T> obj)
		{
			return obj != null ? obj.Value : default(T);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private bool SetProperty<TProperty>(ref TProperty storage, TProperty value, System.Action onChanged = null, [CallerMemberName] string propertyName = null)
		{
			// Equal values are ignored, so no notification or callback fires.
			if (EqualityComparer<TProperty>.Default.Equals(storage, value))
			{
				return false;
			}

			storage = value;
			RaisePropertyChanged(propertyName);
			onChanged?.Invoke();
			return true;
		}

		private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Yields one item, the current error, for any property name; that item may be null.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			yield return _error;
		}

		private void RaiseErrorsChanged([CallerMemberName] string propertyName = null)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}
	}
}
