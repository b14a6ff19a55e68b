using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;

namespace FenleLio.Connector.AzureRelay.Tunnel.Implementation.Default
{
    /// <summary>
    /// A stream over a connected ClientWebSocket: reads return the payload of binary messages, each
    /// write is sent as one binary message; a close from the other end reads as 0 bytes.
    /// </summary>
    internal class WebSocketStream : Stream
    {
        private readonly ClientWebSocket _webSocket;

        public WebSocketStream(ClientWebSocket webSocket)
        {
            _webSocket = webSocket;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var result = _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer, offset, count), CancellationToken.None)
                .GetAwaiter().GetResult();

            return result.MessageType == WebSocketMessageType.Close ? 0 : result.Count;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _webSocket.SendAsync(new ArraySegment<byte>(buffer, offset, count), WebSocketMessageType.Binary, true, CancellationToken.None)
                .GetAwaiter().GetResult();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>
        /// Says goodbye to the other end when the socket is still open, then releases it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.CloseReceived)
                    {
                        _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, new CancellationTokenSource(2500).Token)
                            .GetAwaiter().GetResult();
                    }
                }
                catch (Exception)
                {
                }

                _webSocket.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
