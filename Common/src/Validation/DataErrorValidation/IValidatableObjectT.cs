/*
 * Extends IValidatableObject with a typed Value that can be read and set.
 */
namespace Common.Validation.DataErrorValidation
{
    public interface IValidatableObject<T> : IValidatableObject
    {
        T Value { get; set; }
    }
}
