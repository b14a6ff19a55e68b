using System;
using System.IO;

namespace FenleLio.Connector.Common.Relay
{
    /// <summary>
    /// One direction of a tunnel: what is read from SourceStream into Buffer goes to DestinationStream.
    /// </summary>
    public class SocketState<T> : IDisposable
    {
        private const int BUFFER_SIZE = 65536;

        public Stream SourceStream { get; }

        public T DestinationStream { get; }

        public byte[] Buffer { get; } = new byte[BUFFER_SIZE];

        public SocketState(Stream source, T destination)
        {
            SourceStream = source;
            DestinationStream = destination;
        }

        /// <summary>
        /// Closes both ends, so the pump of the other direction ends too.
        /// </summary>
        public void Dispose()
        {
            SourceStream.Dispose();
            (DestinationStream as IDisposable)?.Dispose();
        }
    }
}
