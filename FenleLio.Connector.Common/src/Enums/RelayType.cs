/*
 * The two kinds of relay a connection can go through.
 */
namespace FenleLio.Connector.Common.Enums
{
    public enum RelayType
    {
        AzureRelay,
        FenleLioRelay
    }
}
