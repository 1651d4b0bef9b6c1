/*
 * Adds reduced-area handling to a tile set view model: the reduced-area layers linked to the tile
 * layer are kept in place and shown or hidden as the model changes. A scan-resolution change moves
 * them at once. Changes to origin, rotation or grid size restart a 100 ms timer, so a burst of
 * changes causes a single move, which runs on the dispatcher. A grid with more than one row and
 * more than one column hides the reduced area. After each state update, the checked, usable and
 * selectable flags are re-announced.
 */
using System;
using System.Timers;
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using static System.FormattableString;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
   public class TileSetReducedAreaViewModel : TilesetBase
   {
      #region data

      private readonly ISelectionService selectionService;
      private readonly ILayerToReducedAreaLink layerToReducedAreaLink;
      private readonly ILayersManagerService layersManagerService;

      private readonly ReducedAreaManager semReducedAreaManager;
      /// <summary>
      /// Used as a restartable delay timer, never as a repeating one.
      /// </summary>
      private Timer updateReducedAreaTimer;
      private readonly object lockObject = new object();
      #endregion

      #region constructor

      public TileSetReducedAreaViewModel(ISelectionService selectionService,
         ILayersManagerService layersManagerService,
         ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
         ILayerToReducedAreaLink layerToReducedAreaLink,
         ReducedAreaManager raManager,
         ILayerLockService layerLockService,
         IServiceLocator serviceFactory,
         ITileLayerManager tileLayerManager,
         ISemMicroscopeManager microscopeManager,
         IDispatcherService dispatcherService)
         : base(
            selectionService,
            layersManagerService, 
            tileLayerDataCache,
            layerLockService,
            serviceFactory,
            tileLayerManager,
            microscopeManager,
            dispatcherService)
      {
         this.selectionService = selectionService;
         this.layerToReducedAreaLink = layerToReducedAreaLink;
         this.layersManagerService = layersManagerService;

         this.semReducedAreaManager = raManager;
         // The command can always execute. It first turns the reduced area on, then selects its
         // layer for editing.
         this.EnableReducedAreaModificationModeCommand = new MapsCommand(
            _ =>
            {
               this.SelectReducedAreaLayerForEditing(true);
            },
            () =>
            {
               return true;
            },
            "EnableReducedAreaModificationModeCommand",
            false
            );
         // The name passed here also appears as a case in OnModelChanged, which hides the layer
         // and updates state.
         this.RegisterForEventsFrom<IReducedAreaParameters>("ReducedAreaParameters");

         // The interval is 100 ms, and System.Timers.Timer repeats by default, which is why
         // MoveReducedAreas stops it again.
         updateReducedAreaTimer = new Timer(100);
         // Elapsed is raised on a thread-pool thread, not the UI thread, so MoveReducedAreas is
         // handed to the dispatcher.
         updateReducedAreaTimer.Elapsed += (sender, args) =>
         {
            dispatcherService.BeginInvoke(() => MoveReducedAreas());
         };
      }

      /// <summary>
      /// Stop followed by Start restarts the countdown. For example, three changes 40 ms apart
      /// produce one move, 100 ms after the last change.
      /// </summary>
      private void QueueMoveReducedAreas()
      {
         if (updateReducedAreaTimer != null)
         {
            updateReducedAreaTimer.Stop();
            updateReducedAreaTimer.Start();
         }
      }

      private void MoveReducedAreas()
      {
         if (updateReducedAreaTimer != null)
         {
            // Without this Stop, the repeating timer would move the areas again every 100 ms.
            updateReducedAreaTimer.Stop();
         }

         layerToReducedAreaLink.MoveAllReducedAreas(TileLayer, SemAcquisitionParameters);
      }

      #endregion

      #region functions
      protected override void OnModelChanged(string propertyName)
      {
         base.OnModelChanged(propertyName);

         switch (propertyName)
         {
            case "ScanResolution":
               // Resolution changes bypass the timer and move the reduced areas synchronously.
               layerToReducedAreaLink.MoveAllReducedAreas(TileLayer, SemAcquisitionParameters);
               break;
            case "Origin":
            case "ScanRotation":
               QueueMoveReducedAreas();	
               break;
            case "TileLayer":
            case "Columns":
            case "Rows":
               QueueMoveReducedAreas();
               // Grids with a single row or a single column leave visibility as it is; only a grid
               // of at least 2 by 2 hides the reduced area.
               if (TileLayer != null &&
                   TileLayer.Rows > 1 &&
                   TileLayer.Columns > 1)
               {
                  ShowOrHideReducedAreaLayer(false);
               }

               UpdateState();
               break;
            case "Permissions":
            case "ReducedAreaParameters":
               if (TileLayer != null &&
                   TileLayer.Rows > 1 &&
                   TileLayer.Columns > 1)
               {
                  ShowOrHideReducedAreaLayer(false);
               }

               UpdateState();
               break;
         }
      }

      protected override void UpdateState()
      {
         base.UpdateState();
         this.EvaluateReducedAreaSettings();
      }

      public bool ReducedAreaChecked
      {
         get
         {
            return SemAcquisitionParameters != null &&
                SemAcquisitionParameters.ReducedAreaParameters.IsUsed &&
                SemAcquisitionParameters.ReducedAreaParameters.IsUsed;
         }
         set
         {
            if (SemAcquisitionParameters != null &&
                SemAcquisitionParameters.ReducedAreaParameters.IsUsed != value)
            {
               SemAcquisitionParameters.ReducedAreaParameters.IsUsed = value;
               this.ShowOrHideReducedAreaLayer(value);
               OnPropertyChanged();
            }
         }
      }

      public bool CanUseReducedArea
      {
         get
         {
            // True when one dimension is 1 and the other is at least 1. For example, 1×5 and 3×1
            // qualify, while 2×2, 0×1 and 1×0 do not.
            return CanEditAcquisitionParameters &&
                    ((TileLayer.Rows == 1 && TileLayer.Columns >= 1) || (TileLayer.Rows >= 1 && TileLayer.Columns == 1));
         }
      }


      public bool CanSelectReducedArea
      {
         get
         {
            return CanEditAcquisitionParameters &&
                    ReducedAreaChecked;
         }
      }

      public ICommand EnableReducedAreaModificationModeCommand { get; private set; }

      /// <summary>
      /// Looks up the reduced area by the GUID stored in the parameters; if no area is found,
      /// nothing changes.
      /// </summary>
      private void ShowOrHideReducedAreaLayer(bool visibility)
      {
         var reducedArea = this.layerToReducedAreaLink.GetReducedArea(TileLayer, this.SemAcquisitionParameters.ReducedAreaParameters.ReducedAreaGuid);
         if (reducedArea != null)
         {
            reducedArea.Visible = visibility;
         }
      }

      /// <summary>
      /// Only editMode true has an effect: it turns the reduced area on, which also shows it
      /// through the ReducedAreaChecked setter, then selects the area's layer.
      /// </summary>
      private void SelectReducedAreaLayerForEditing(bool editMode)
      {
         var reducedArea = layerToReducedAreaLink.GetReducedArea(TileLayer, SemAcquisitionParameters.ReducedAreaParameters.ReducedAreaGuid);
         if (editMode)
         {
            this.ReducedAreaChecked = true;
            this.selectionService.SelectLayer(reducedArea);
         }
      }

      /// <summary>
      /// Called after every base UpdateState, so the view re-reads these three flags whenever
      /// permissions, parameters or grid size change.
      /// </summary>
      private void EvaluateReducedAreaSettings()
      {
         this.OnPropertyChanged(nameof(this.CanSelectReducedArea));
         this.OnPropertyChanged(nameof(this.ReducedAreaChecked));
         this.OnPropertyChanged(nameof(this.CanUseReducedArea));
      }

      #endregion

   }
}
