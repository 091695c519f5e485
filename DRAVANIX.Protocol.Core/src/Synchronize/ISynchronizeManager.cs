using System;

namespace DRAVANIX.Protocol.Core.Synchronize
{
    /// <summary>
    /// Marshals event callbacks onto the thread that owns the UI.
    /// </summary>
    public interface ISynchronizeManager
    {
        bool InvokeRequired { get; }

        object Invoke(Delegate method, object[] args);
    }
}
