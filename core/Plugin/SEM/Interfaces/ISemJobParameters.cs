/*
 * A job's guid and display name, with an event for name changes.
 */
using System;

namespace Plugin.SEM.Interfaces
{
    public interface ISemJobParameters
    {
        Guid Guid { get; }

        string DisplayName { get; }

        event EventHandler DisplayNameChanged;
    }
}
