/*
 * Something that can be told to terminate, through its single method.
 */
namespace FenleLio.Connector.Common.Interfaces
{
    public interface IRelayTerminatable
    {
        void Terminate();
    }
}
