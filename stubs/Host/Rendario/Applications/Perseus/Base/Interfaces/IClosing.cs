// Replacement for the maker's base library: a view model that can ask its dialog to close.
using System;

namespace Rendario.Applications.Perseus.Base.Interfaces
{
    public interface IClosing
    {
        bool IsClosing { get; }

        event EventHandler Closing;

        void SetClosed();
    }
}
