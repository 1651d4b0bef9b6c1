// Stand-in for the host's plug-in SDK: one step of a guided workflow.
namespace Maps.Plugins.Interfaces.Workflow
{
    public interface IWorkflowStep
    {
        string Name { get; }
    }
}
