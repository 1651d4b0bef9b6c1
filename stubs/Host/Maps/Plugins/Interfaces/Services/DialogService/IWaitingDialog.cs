// Stand-in for the host's dialog SDK: a "please wait" dialog, open until it is disposed.
using System;

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    public interface IWaitingDialog : IDisposable
    {
        bool IsCancelVisible { get; set; }
    }
}
