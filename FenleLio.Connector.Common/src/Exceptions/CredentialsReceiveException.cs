/*
 * Exception that holds only a message and, optionally, the inner exception it wraps; it adds no
 * fields of its own.
 */
namespace FenleLio.Connector.Common.Exceptions
{
    public class CredentialsReceiveException : System.Exception
    {

        public CredentialsReceiveException(string message) : base(message) { }

        public CredentialsReceiveException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
