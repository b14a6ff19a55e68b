using System.ComponentModel;

namespace Common.Validation.DataErrorValidation
{
    /// <summary>
    /// Errors are surfaced through INotifyDataErrorInfo, so bound views refresh when ErrorsChanged
    /// is raised.
    /// </summary>
    public interface IValidatableObject : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Gets whether this instance is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets overall error message.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Launches validation logic chain with current values.
        /// </summary>
        /// <returns>True means that validation processes without a single validation error, otherwise false.</returns>
        bool Validate();

        /// <summary>
        /// Use externally to set value as invalid.
        /// </summary>
        /// <param name="errorMessage">Error that will represent Error property.</param>
        void WithError(string errorMessage = null);

        /// <summary>
        /// Clear any errors and sets instance state as Valid.
        /// </summary>
        void Clear();
    }
}
