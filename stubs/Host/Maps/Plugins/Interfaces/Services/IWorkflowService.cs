// Stand-in for the host's plug-in SDK: runs the guided workflows.
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IWorkflowService
    {
        bool WorkflowInProgress { get; }

        IWorkflow CurrentWorkflow { get; }

        /// <summary>Raised when a workflow starts or ends.</summary>
        event System.EventHandler CurrentWorkflowChanged;

        void EndWorkflow(bool shutDown);

        bool CanStartWorkflow { get; }

        ITileSelectionWorkflow StartTileSelectionWorkflow();
    }
}
