using System;

namespace Workspace
{
    /// <summary>
    /// A workspace (a file server of the controller) as the client knows it.
    /// </summary>
    public interface IWorkspace
    {
        Guid ID { get; }
        string Name { get; }
        string Label { get; }
    }
}
