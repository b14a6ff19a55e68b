/*
 * Exception that holds a message, an optional inner exception, and four settable properties giving
 * context.
 */
namespace FenleLio.Connector.Common.Exceptions
{
    public class RelayException : System.Exception
    {
        public System.Guid MachineId { get; set; }

        public System.Guid UserId { get; set; }

        public System.Guid HybridConnectionId { get; set; }

        public string WebsiteHost { get; set; }

        /// <summary>
        /// Neither constructor sets the four properties, so the Guids stay Guid.Empty and
        /// WebsiteHost stays null unless assigned after construction.
        /// </summary>
        public RelayException(string message) : base(message) { }

        public RelayException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
