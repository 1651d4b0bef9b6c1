// Stand-in for the host's plug-in SDK: a guided sequence of steps.
namespace Maps.Plugins.Interfaces.Workflow
{
    public interface IWorkflow
    {
    }
}
