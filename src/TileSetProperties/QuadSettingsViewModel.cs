/*
 * Keeps four quad view models in step with the current tile layer's VS acquisition parameters and
 * lets the user choose which enabled quad is the stitching reference. A tile layer or job type
 * change from OnModelChanged disposes and rebuilds the quads, re-reads the edit state and raises
 * notifications; a permissions change only re-reads. When a quad's Enabled changes, channels are
 * refreshed through the parameters synchronizer and AvailableQuadsForStitching is refilled later
 * on the dispatcher. The reference itself lives in ReferenceQuad on the parameters and in
 * ReferenceChannelIndex on the tile layer.
 */
using System.ComponentModel;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Maps.Plugins.Interfaces.Services.LayerProperties;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class QuadSettingsViewModel : SemTilesetBase
    {
        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly ISemParametersSynchronizer semParametersSynchronizer;
        /// <summary>
        /// The constructor lets WPF read this collection from other threads under a lock on the
        /// view model itself. This class changes its contents only inside the dispatched callback
        /// in UpdateAvailableQuadsList.
        /// </summary>
        private ObservableCollection<SemQuadViewModel> availableQuadsForStitching=new ObservableCollection<SemQuadViewModel>();

        public QuadSettingsViewModel(ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ISemMicroscopeManager semMicroscopeManager,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ISemTileLayerManager semTileLayerManager,
            IServiceLocator serviceFactory,
            ILayerLockService layerLockService,
            IDispatcherService dispatcherService,
            ISemParametersSynchronizer synchronizer) :
            base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, semTileLayerManager, semMicroscopeManager, dispatcherService)
        {
            BindingOperations.EnableCollectionSynchronization(availableQuadsForStitching, this);
            this.semMicroscopeManager = semMicroscopeManager;
            semParametersSynchronizer = synchronizer;
            PopulateQuads();
            PropertyChanged += QuadSettingsViewModel_PropertyChanged;
        }

        /// <summary>
        /// Listens to this view model's own notifications. Whenever CanEditAcquisitionParameters is
        /// announced, for example by OnCurrentLayerSet, the quad selection flag is recomputed.
        /// </summary>
        private void QuadSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CanEditAcquisitionParameters"))
            {
                UpdateQuadSelectionIsEnabled();
            }
        }

        private IVsAcquisitionParameters VSAcquisitionParameters
        {
            get
            {
                return SemAcquisitionParameters?.VsAcquisitionParameters;
            }
        }

        private void ReadFromModel()
        {
            UpdateQuadSelectionIsEnabled();
            // Quads are rebuilt here only when VS parameters exist but no quad view models do yet.
            // After PopulateQuads has run in OnModelChanged this check is false, so nothing is
            // built twice.
            if (VSAcquisitionParameters!=null && Quad1ViewModel == null)
            {
                PopulateQuads();
            }

            OnCurrentLayerSet();
        }

        private void UpdateQuadSelectionIsEnabled()
        {
            // True only when editing is allowed, VS parameters exist and the acquisition type is
            // Frame. A null VSAcquisitionParameters can mean SemAcquisitionParameters is null, and
            // the && order stops before it is dereferenced.
            QuadSelectionIsEnabled = CanEditAcquisitionParameters && VSAcquisitionParameters != null && SemAcquisitionParameters.AcquisitionType == AcquisitionType.Frame;
        }

        private void OnCurrentLayerSet()
        {
            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged("Quad1ViewModel");
                OnPropertyChanged("Quad2ViewModel");
                OnPropertyChanged("Quad3ViewModel");
                OnPropertyChanged("Quad4ViewModel");

                
                OnPropertyChanged("CanEditAcquisitionParameters");
            }
            OnPropertyChanged("QuadsVisibility");
        }

        /// <summary>
        /// Each existing quad view model is detached, disposed and cleared before new ones are
        /// made, so stale ones stop raising events into this class. New ones are created only when
        /// VS parameters exist, from Quads[0] to Quads[3], which assumes at least four quads.
        /// Otherwise all four properties stay null and the available list ends up empty.
        /// </summary>
        public void PopulateQuads()
        {
            if (Quad1ViewModel != null)
            {
                Quad1ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                Quad1ViewModel.Dispose();
                Quad1ViewModel = null;
            }
            if (Quad2ViewModel != null)
            {
                Quad2ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                Quad2ViewModel.Dispose();
                Quad2ViewModel = null;
            }
            if (Quad3ViewModel != null)
            {
                Quad3ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                Quad3ViewModel.Dispose();
                Quad3ViewModel = null;
            }
            if (Quad4ViewModel != null)
            {
                Quad4ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                Quad4ViewModel.Dispose();
                Quad4ViewModel = null;
            }

            if (VSAcquisitionParameters != null)
            {
                Quad1ViewModel = new SemQuadViewModel(semMicroscopeManager, VSAcquisitionParameters.Quads[0], SemAcquisitionParameters, dispatcherService);
                Quad1ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
                Quad2ViewModel = new SemQuadViewModel(semMicroscopeManager, VSAcquisitionParameters.Quads[1], SemAcquisitionParameters, dispatcherService);
                Quad2ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
                Quad3ViewModel = new SemQuadViewModel(semMicroscopeManager, VSAcquisitionParameters.Quads[2], SemAcquisitionParameters, dispatcherService);
                Quad3ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
                Quad4ViewModel = new SemQuadViewModel(semMicroscopeManager, VSAcquisitionParameters.Quads[3], SemAcquisitionParameters, dispatcherService);
                Quad4ViewModel.PropertyChanged += QuadViewModel_PropertyChanged;
            }

            OnPropertyChanged("Quad1ViewModel");
            OnPropertyChanged("Quad2ViewModel");
            OnPropertyChanged("Quad3ViewModel");
            OnPropertyChanged("Quad4ViewModel");
            UpdateAvailableQuadsList();
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                // A new tile layer or job type rebuilds the quads before ReadFromModel runs. Only
                // a job type change also refreshes channels through the synchronizer.
                case "TileLayer":
                    OnPropertyChanged("QuadsVisibility");
                    PopulateQuads();
                    ReadFromModel();
                    break;
                case "CurrentJobType":
                    OnPropertyChanged("QuadsVisibility");
                    PopulateQuads();
                    ReadFromModel();
                    RefreshChannels();
                    break;
                // A permissions change goes through UpdateState, which re-reads the model without
                // rebuilding quads that already exist.
                case "Permissions":
                    UpdateState();
                    break;
            }
        }

        protected override void UpdateState()
        {
            base.UpdateState();
            OnPropertyChanged("QuadsVisibility");
            ReadFromModel();
        }

        private void QuadViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Enabled changes matter, because they are the input to RefreshChannels and to
            // the list of available quads.
            if (e.PropertyName.Equals("Enabled"))
            {
                RefreshChannels();
                var quadViewModel = (SemQuadViewModel)sender;
                // AvailableQuadsForStitching is refilled by a dispatched callback, so at this
                // point it can still hold its contents from before RefreshChannels.
                if (QuadForStitching == null && !quadViewModel.Enabled)
                {
                    // With no quad enabled this sets nothing; the fallback in
                    // UpdateAvailableQuadsList re-enables quad 1 in a later dispatch.
                    QuadForStitching = AvailableQuadsForStitching.FirstOrDefault(q => q.Enabled);
                }
            }
        }

        private void RefreshChannels()
        {
            semParametersSynchronizer.RefreshChannels(TileLayer, SemAcquisitionParameters);
            UpdateAvailableQuadsList();
        }

        public SemQuadViewModel Quad1ViewModel { get; private set; }
        public SemQuadViewModel Quad2ViewModel { get; private set; }
        public SemQuadViewModel Quad3ViewModel { get; private set; }
        public SemQuadViewModel Quad4ViewModel { get; private set; }

        public bool QuadSelectionIsEnabled
        {
            get { return Get("QuadSelectionIsEnabled"); }
            set { Set(value, "QuadSelectionIsEnabled"); }
        }

        public bool QuadsVisibility
        {
            // This is a bool despite its name: true only when parameters are loaded and the
            // current job type is Image.
            get { return SemAcquisitionParameters != null && SemAcquisitionParameters.CurrentJobType == JobType.Image; }
        }

        public ObservableCollection<SemQuadViewModel> AvailableQuadsForStitching
        {
            get
            {
                return availableQuadsForStitching;
            }
        }

        private void UpdateAvailableQuadsList()
        {
           

            // The enabled quads are captured now, on the calling thread. The dispatched callback
            // below works from this snapshot, not from the quads' later state.
            List<SemQuadViewModel> quads =
                new List<SemQuadViewModel> { Quad1ViewModel, Quad2ViewModel, Quad3ViewModel, Quad4ViewModel }
                    .Where(q => q != null && q.Enabled).ToList();

            dispatcherService.BeginInvoke(() =>
            {
                if (availableQuadsForStitching.Count > 0)
                {
                    availableQuadsForStitching.Clear();
                }
                foreach (SemQuadViewModel semQuadViewModel in quads)
                {
                    if (!availableQuadsForStitching.Contains(semQuadViewModel))
                    {
                        availableQuadsForStitching.Add(semQuadViewModel);
                    }
                }
                // This is the fallback when every quad is disabled and no reference is chosen:
                // quad 1 is re-enabled and made the reference through SetQuad(0).
                if (quads.Count == 0 && QuadForStitching == null && Quad1ViewModel != null && !Quad1ViewModel.Enabled)
                {
                    Quad1ViewModel.Enabled = true;
                    SetQuad(0);
                }
                
            });

            // This is raised immediately, before the dispatched refill runs, so a binding may read
            // QuadForStitching against the previous list contents.
            OnPropertyChanged("QuadForStitching");
        }

        public SemQuadViewModel QuadForStitching
        {
            get
            {
                if (SemAcquisitionParameters != null)
                {
                    // Picks the enabled available quad whose QuadId equals the reference quad's
                    // QuadIndex. This needs VsAcquisitionParameters and its ReferenceQuad to be
                    // non-null whenever SemAcquisitionParameters is. SingleOrDefault throws if two
                    // quads match.
                    return AvailableQuadsForStitching.SingleOrDefault(q => q.Enabled && q.QuadId == SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex);
                }
                return null;
            }
            set
            {
                if (SemAcquisitionParameters != null)
                {
                    // A null assignment changes nothing but still raises the notification, so a
                    // view that cleared its selection reads the stored reference back.
                    if (value != null)
                    {
                        if (AvailableQuadsForStitching.Contains(value))
                        {
                            SetQuad(value.QuadId-1);
                        }
                        else if(AvailableQuadsForStitching.Count>0)
                        {
                            // A quad that is not in the list is replaced by the first available
                            // one; with an empty list nothing is set.
                            SetQuad(AvailableQuadsForStitching.First().QuadId-1);
                        }
                    }
                    OnPropertyChanged("QuadForStitching");
                }
            }
        }

        private void SetQuad(int quadIndex)
        {
            // quadIndex is zero-based while QuadIndex is one-based. SetQuad(2) sets
            // ReferenceChannelIndex to 2 and looks up the quad whose QuadIndex is 3. If none
            // matches, ReferenceQuad becomes null.
            var newQuad = SemAcquisitionParameters.VsAcquisitionParameters.Quads.SingleOrDefault(q => q.QuadIndex == (quadIndex + 1));
            TileLayer.ReferenceChannelIndex = quadIndex;
            SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad = newQuad;
        }

        private bool MicroscopeConnected
        {
            get { return semMicroscopeManager != null && semMicroscopeManager.IsConnected; }
        }



        protected override void OnDispose(bool disposing)
        {
            // Only on an explicit dispose are the quad handlers removed and the quads disposed,
            // before the base class tears down.
            if (disposing)
            {
                if (Quad1ViewModel != null)
                {
                    Quad1ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                    Quad1ViewModel.Dispose();
                }
                if (Quad2ViewModel != null)
                {
                    Quad2ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                    Quad2ViewModel.Dispose();
                }
                if (Quad3ViewModel != null)
                {
                    Quad3ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                    Quad3ViewModel.Dispose();
                }
                if (Quad4ViewModel != null)
                {
                    Quad4ViewModel.PropertyChanged -= QuadViewModel_PropertyChanged;
                    Quad4ViewModel.Dispose();
                }
            }
            base.OnDispose(disposing);
        }
    }
}
