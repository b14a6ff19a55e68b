/*
 * Pairs a value with an Error; success depends only on Error being null, whatever Value holds.
 */
namespace Domain.Common;

public record Result<T>
{
    public virtual bool IsSuccess => Error == null;

    public T Value { get; set; }
    
    public Error Error { get; set; }
    
}
