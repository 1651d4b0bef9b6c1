/*
 * Exposes a command that asks the z-stack browser service to open a z-stack. The command is
 * enabled only while the selected layer is a tile layer, and each selection change re-checks that
 * on the dispatcher.
 */
#region Imports

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure.Shared;
using System;

#endregion

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	public class DataVisualizationWorkflowItemViewModel : BindableBase
	{
		private readonly IDispatcherService dispatcher;

		public IMapsCommand OpenZStackCommand { get; private set; }

		public DataVisualizationWorkflowItemViewModel(ISelectionService selectionService, IZStackBrowserService zStackService, IDispatcherService dispatcher)
		{
			this.dispatcher = dispatcher;
			OpenZStackCommand = new MapsCommand(_ => zStackService.RequestOpenZStack(), () => (selectionService.CurrentLayer is ITileLayer), nameof(OpenZStackCommand), false);

			selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
		}

		private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
		{
			// Queued on the dispatcher so the state notification is raised from the dispatcher's
			// thread, after which the command re-checks whether CurrentLayer is a tile layer.
			dispatcher.BeginInvoke(new Action(() => { OpenZStackCommand.RaiseCanExecuteChanged(); }));
		}
	}
}
