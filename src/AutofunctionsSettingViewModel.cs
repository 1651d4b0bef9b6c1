/*
 * Holds the list of autofunction detail settings and, when one becomes current, selects the layer
 * of its reduced area through the selection service. The reduced area is looked up from the
 * definition's ReducedAreaGuid via a LayerToReducedAreaLink, falling back to the tile layer when
 * there is no guid. While that selection runs, a flag blocks further CurrentItem changes, and the
 * caller's callback is told true before and false after.
 */
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Infrastructure.Shared;
using System;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{    
    public class AutofunctionsSettingViewModel : BindableBase, IViewModel
    {
        private readonly ITileLayer tileLayer;
        private readonly ISelectionService selectionService;
        private readonly LayerToReducedAreaLink layerLink;
        private readonly Action<bool> isSelectingReducedArea;
        private bool isSelection;

        public AutofunctionsSettingViewModel(ITileLayer tileLayer, ISelectionService selectionService, Action<bool> isSelectingReducedArea)
        {
            this.layerLink = new LayerToReducedAreaLink();
            this.tileLayer = tileLayer;
            this.selectionService = selectionService;
            this.isSelectingReducedArea = isSelectingReducedArea;
            DetailedSettingsVisible = true;
        }

        public List<AutofunctionDetailedSettingViewModel> Autofunctions { get; set; }

        public AutofunctionDetailedSettingViewModel CurrentItem
        {
            get => Get();
            set
            {
                // While a selection is in progress any assignment is ignored, so a CurrentItem set
                // triggered from inside SelectLayer cannot re-enter and start a second selection.
                if (!isSelection)
                {
                    // Selection runs only when Set reports a changed value; assigning the same
                    // item or null selects nothing.
                    if (Set(value))
                    {
                        if (value != null)
                        {
                            isSelection = true;
                            isSelectingReducedArea(isSelection);
                            selectionService.SelectLayer(GetReducedAreaForAF(value?.AfVM.AutofunctionDefinition.ReducedAreaGuid));
                            isSelection = false;
                            isSelectingReducedArea(isSelection);
                        }
                    }
                }
            }
        }

        public bool DetailedSettingsVisible
        {
            get => Get();
            set => Set(value);
        }

        private ILayer GetReducedAreaForAF(Guid? reducedAreaGuid)
        {
            // Example: a definition whose ReducedAreaGuid is null selects the whole tile layer.
            if (reducedAreaGuid != null)
                return layerLink.GetReducedArea(tileLayer, reducedAreaGuid);

            return tileLayer; 
        }
    }
}
