// Stand-in for the host program: the workflow in progress, if any; the caller starts a workflow as the user would.
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Host
{
    public class WorkflowService : IWorkflowService
    {
        public bool WorkflowInProgress => CurrentWorkflow != null;

        public IWorkflow CurrentWorkflow { get; private set; }

        public event System.EventHandler CurrentWorkflowChanged;

        public void StartWorkflow(IWorkflow workflow)
        {
            CurrentWorkflow = workflow;
            CurrentWorkflowChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public bool CanStartWorkflow => CurrentWorkflow == null;

        public ITileSelectionWorkflow StartTileSelectionWorkflow()
        {
            var workflow = new TileSelectionWorkflow();
            StartWorkflow(workflow);
            return workflow;
        }

        public void EndWorkflow(bool shutDown)
        {
            CurrentWorkflow = null;
            CurrentWorkflowChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
