/*
 * Wraps one workflow step for display, with DisplayName taken from the step.
 */
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class WorkflowItemViewModel : ViewModelBase
    {
        private IWorkflow workflow;
        private IWorkflowService workflowService;
        private IWorkflowStep step;

        public WorkflowItemViewModel(IWorkflow workflow, IWorkflowService workflowService, IWorkflowStep step)
        {
            this.workflow = workflow;
            this.workflowService = workflowService;
            this.step = step;
        }

        /// <summary>
        /// The name is read from the step on every access rather than copied at construction.
        /// </summary>
        public string DisplayName { get { return step.Name; } }
    }
}
