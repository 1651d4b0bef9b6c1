// Stand-in for the host's plug-in SDK: an item of a list whose log lines name it.
namespace Maps.Plugins.Interfaces.Logging
{
    public interface ICollectionItem
    {
        string GetUserFriendlyName();
    }
}
