// Stand-in for the host program: a "please wait" dialog; it knows whether it is still open.
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Maps.Host
{
    public class WaitingDialog : IWaitingDialog
    {
        public bool IsCancelVisible { get; set; } = true;

        public bool IsOpen { get; private set; } = true;

        public void Dispose()
        {
            IsOpen = false;
        }
    }
}
