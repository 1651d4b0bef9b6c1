// Stand-in for the host's plug-in SDK: the outcome of applying a settings page; plug-ins name success three ways.
namespace Maps.Plugins.ViewModels.Interfaces
{
    public enum ApplySettingsResult
    {
        Ok,
        Succeed = Ok,
        Success = Ok,
        Failed,
    }
}
