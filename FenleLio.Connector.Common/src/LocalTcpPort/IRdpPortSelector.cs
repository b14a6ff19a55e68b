namespace FenleLio.Connector.Common.LocalTcpPort
{
    public interface IRdpPortSelector
    {
        /// <summary>
        /// A free loopback port; the first free one from rangeStart upward when rangeStart is given.
        /// </summary>
        int GetAvailablePort(int? rangeStart);
    }
}
