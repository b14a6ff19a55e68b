namespace FenleLio.Connector.Common.Exceptions
{
    /// <summary>
    /// Raised when no relay connection could be made; holds the errors of the attempts.
    /// </summary>
    public class RelayConnectionException : System.AggregateException
    {
        public RelayConnectionException(string message, System.Collections.Generic.IEnumerable<System.Exception> innerExceptions) : base(message, innerExceptions) { }
    }
}
