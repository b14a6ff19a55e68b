using System;

namespace Domain
{
    /// <summary>
    /// Something the user can open a remote session to: a machine or a published app.
    /// </summary>
    public interface IRemoteResource
    {
        string Name { get; }
        Guid Id { get; }
        bool IsApplication { get; }
    }
}
