// Stand-in for the host's plug-in SDK: marks a view model that the host can show in a dialog.
namespace Maps.Plugins.Interfaces
{
    public interface IViewModel
    {
    }
}
