/*
 * Runs a tile selection through the workflow service. StartSelection reuses the active tile
 * selection workflow or starts a new one, then begins selecting tiles with a name validator.
 * FinishSelection ends that workflow. The validator rejects empty names and names already used by
 * another selected tile list.
 */
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    internal class TileSelectorHelper
    {
        private readonly IWorkflowService workflowService;
        /// <summary>
        /// Set again on each StartSelection call; FinishSelection checks the service's current
        /// workflow instead of this field.
        /// </summary>
        private ITileSelectionWorkflow tileSelectionWorkflow;

        public TileSelectorHelper(IWorkflowService workflowService)
        {
            this.workflowService = workflowService;
        }

        public void StartSelection(IAutofunctionDefinition autofunctionDefinition, Maps.Plugins.Interfaces.ITileLayer tileLayer,
            Maps.Plugins.Interfaces.ISelectedTileList tileList, ISemAcquisitionParameters acquisitionParameters, bool requestOpen)
        {
            tileSelectionWorkflow = workflowService.CurrentWorkflow as ITileSelectionWorkflow;

            if (tileSelectionWorkflow == null)
            {
                // A new workflow is started only when none is active, the service allows one and
                // requestOpen is true; otherwise the call does nothing.
                if (!workflowService.CanStartWorkflow)
                    return;
                if (!requestOpen)
                    return;

                tileSelectionWorkflow = workflowService.StartTileSelectionWorkflow();
            }
            tileSelectionWorkflow.StartTileSelection(tileLayer, autofunctionDefinition.Name, tileList,
                (name) => IsTileSelectionNameUnique(name, tileList, acquisitionParameters));
        }

        public void FinishSelection()
        {
            // Other kinds of workflow are left running.
            if (workflowService.CurrentWorkflow is ITileSelectionWorkflow)
            {
                workflowService.EndWorkflow(false);
            }

        }

        private bool IsTileSelectionNameUnique(string value, Maps.Plugins.Interfaces.ISelectedTileList selectedTileList, ISemAcquisitionParameters acquisitionParameters)
        {
            var isNameUnique = true;
            // name must not be null nor empty
            if (string.IsNullOrEmpty(value))
                isNameUnique = false;
            else
            {
                // name needs to be unique
                foreach (Maps.Plugins.Interfaces.ISelectedTileList list in acquisitionParameters.AutofunctionSelectedTilesLists)
                {
                    // The Guid check skips the list being edited, so keeping its own name still
                    // counts as unique. The name match is case-sensitive, so "x" and "X" differ.
                    if (list.Guid != selectedTileList.Guid && list.Name == value)
                    {
                        isNameUnique = false;
                        break;
                    }
                }
            }
            return isNameUnique;
        }
    }
}
