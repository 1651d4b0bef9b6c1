/*
 * Shows one acquisition job together with a list of TileLayerJobViewModel items, one for each
 * parameters object in the tile layer service's SbfiModeTilesetsParameters. The list is rebuilt
 * whenever the service raises ListOfTilelayersChanged. Each rebuild disposes the old items and
 * restores the selection by matching job parameters. The job's DisplayNameChanged is subscribed
 * directly and the service event through WeakEventManager, and OnDispose undoes both and disposes
 * the items. As a drop target it lets items be reordered by dragging, and hands each move to the
 * dragged item's SendToPositionCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Maps.Common.PerseusBase;
using GongSolutions.Wpf.DragDrop;
using System.Windows;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SemTileSetAcquistionDetailsViewModel : DisposableBinadbleBase, IDropTarget
    {
        private readonly ISemJobParameters acquisitionJob;
        private readonly ISemTileLayerListService tileLayerListService;
        private readonly ISemProjectHelper semProjectHelper;
        private TileLayerJobViewModel selectedQueueItem;
        /// <summary>
        /// Kept apart from selectedQueueItem because every refill replaces the item objects. The
        /// parameters objects carry over and identify the selection across rebuilds.
        /// </summary>
        private ISemTilelayerAcquisitionJobParameters selectedJobParameters;

        public SemTileSetAcquistionDetailsViewModel(ISemJobParameters job, ISemTileLayerListService tileLayerListService, ISemProjectHelper semProjectHelper)
        {
            acquisitionJob = job;
            this.tileLayerListService = tileLayerListService; 
            this.semProjectHelper = semProjectHelper;
            // Registration happens before the first fill.
            RegisterEventAboutTilelayers();
            Fill_ListOfTilelayersJobViewModels();
        }

        private void Job_DisplayNameChanged(object sender , EventArgs e)
        {
            OnPropertyChanged(nameof(DisplayName));
        }

        public string DisplayName
        {
            get { return acquisitionJob.DisplayName; }
        }

        /// <summary>
        /// Read from the job on every call.
        /// </summary>
        public Guid JobGuid { get { return acquisitionJob.Guid;  } }
        
        /// <summary>
        /// gets the Observable collection with TileLayers ViewModels
        /// </summary>
        public ObservableCollection<TileLayerJobViewModel> TileLayerJobs { get; private set; }

        /// <summary>
        /// Plans TileSets acquisition
        /// </summary>
        public void SetSubJobsAcquisition(bool value)
        {
            // Only the items currently in the list are changed. A later refill creates new items
            // from the service's parameters.
            foreach(var job in TileLayerJobs)
            {
                job.IsPlannedForAcquisition = value;
            }
        }

        private void RegisterEventAboutTilelayers()
        {
            acquisitionJob.DisplayNameChanged += Job_DisplayNameChanged;
            // With the weak event manager, the service does not keep this view model alive through
            // its event.
            WeakEventManager<ISemTileLayerListService, EventArgs>.AddHandler(tileLayerListService, nameof(ISemTileLayerListService.ListOfTilelayersChanged) , 
                TileLayerJobParList_ListOfTilelayersChanged);
        }

        private void UnregisterEventAboutTilelayers()
        {
            acquisitionJob.DisplayNameChanged -= Job_DisplayNameChanged;
            WeakEventManager<ISemTileLayerListService, EventArgs>.RemoveHandler(tileLayerListService, nameof(ISemTileLayerListService.ListOfTilelayersChanged),
                TileLayerJobParList_ListOfTilelayersChanged);
        }


        private void TileLayerJobParList_ListOfTilelayersChanged(object sender , EventArgs e)
        {
            // The setter of TileLayerJobs is private and raises nothing, so the refill announces
            // the change by hand.
            Fill_ListOfTilelayersJobViewModels();
        }

        /// <summary>
        /// Creates the observable collection of Tilelayer Job ViewModels from the collection of Job Parameters
        /// </summary>
        private void Fill_ListOfTilelayersJobViewModels()
        {

            // Dispose old viewsmodels
            DisposeViewModels(TileLayerJobs);


            // A new collection is built rather than the old one being edited, so bindings switch
            // to it as a whole.
            ObservableCollection<TileLayerJobViewModel> viewModels = new ObservableCollection<TileLayerJobViewModel>();
            // Each item receives its own parameters, the tile layer service and the helper's job
            // selection service.
            foreach (ISemTilelayerAcquisitionJobParameters parameters in tileLayerListService.SbfiModeTilesetsParameters)
            {
                viewModels.Add(new TileLayerJobViewModel(parameters, tileLayerListService, semProjectHelper.JobAcquisitionSelectionService));
            }
            // Parameters are matched by reference. If the previously selected parameters are gone,
            // or nothing was selected, the result is null and the selection is cleared.
            var selectedViewModel = viewModels.FirstOrDefault(vm => vm.JobParameters == selectedJobParameters); // Find selected viewmodel

            // The collection is assigned and announced before the selection so that the selected
            // item is already in it when SelectedQueueItem is raised.
            TileLayerJobs = viewModels;
            OnPropertyChanged(nameof(TileLayerJobs));
            // A new item is never the same reference as the old one, so the setter always notifies
            // unless both are null.
            SelectedQueueItem = selectedViewModel;
        }

        private void DisposeViewModels(ObservableCollection<TileLayerJobViewModel> viewModels)
        {
            // Null on the first fill, because TileLayerJobs has not been assigned yet.
            if(viewModels == null)
            {
                return;
            }
            foreach(var vm in viewModels)
            {
                vm.Dispose();
            }
        }

        public TileLayerJobViewModel SelectedQueueItem
        {
            get => selectedQueueItem;
            set
            {
                if(selectedQueueItem != value)
                {
                    selectedQueueItem = value;
                    // Clearing the selection also clears the remembered parameters, so the next
                    // refill selects nothing.
                    selectedJobParameters = selectedQueueItem?.JobParameters;
                    OnPropertyChanged(nameof(SelectedQueueItem));
                }
            }
        }


        /// <summary>
        /// The items and both event subscriptions are released only on an explicit dispose.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                DisposeViewModels(TileLayerJobs);
                UnregisterEventAboutTilelayers();
            }
            base.OnDispose(disposing);
        }

        #region Drag&Drop
        public void DragOver(IDropInfo dropInfo)
        {
            // Insert and Move are set only when both the dragged data and the target are tile
            // layer items. Otherwise the drop info keeps its defaults.
            if (dropInfo.Data is TileLayerJobViewModel
                && dropInfo.TargetItem is TileLayerJobViewModel)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Worked example with five items: an item at index 1 dropped into the gap at
            // InsertIndex 4 gives 4 > 1, so it is sent to position 3. An item at index 3 dropped
            // at InsertIndex 1 gives 1 > 3 false, so it is sent to position 1.
            var viewmodel = dropInfo.Data as TileLayerJobViewModel;
            // InsertIndex is the gap between items; below the dragged item that gap is one index
            // past the item's final index. The move is handed to the dragged item's own command.
            viewmodel.SendToPositionCommand.Execute(dropInfo.InsertIndex - (dropInfo.InsertIndex > TileLayerJobs.IndexOf(viewmodel) ? 1 : 0));
        }
        #endregion
    }
}
