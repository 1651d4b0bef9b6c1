/*
 * Shows the four quadrant images from the microscope UI as thumbnails so the user can pick one.
 * ReloadImages copies each quad through the imaging manager, saves it as a TIFF in the temp folder
 * and reads it back scaled down. The temp paths and QuadImage objects are kept in parallel lists
 * until CleanupImages unsubscribes the images and deletes the files. Picking a QuadImage fires its
 * Selected event, which records SelectedQuadNumber and raises Closing once. The NavCam subclass
 * grabs from the NavCam beam and adds a command that acquires a new NavCam image into the chosen
 * quad, or into a default one.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using Rendario.Imaging.IO;
    using Maps.LoggingService;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services.DialogService;
    using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Rendario.Applications.Perseus.Plugin.SEM.Manager;
    using Rendario.Applications.Perseus.Base.Interfaces;

    public class SelectQuadImageViewModel : BindableBase, IClosing, IViewModel
    {
        protected ISemMicroscopeManager semMicroscopeManager;
        protected IDialogService dialogService;
        protected Rendario.Common.Metadata.BeamType? grabBeamType;

        private List<string> quadImagePaths;
        private List<QuadImage> quadImages;

        public SelectQuadImageViewModel(ISemMicroscopeManager semMicroscopeManager, IDialogService dialogService, Rendario.Common.Metadata.BeamType? grabBeamType = null)
        {
            // The cast keeps only SemMicroscopeManager instances; any other implementation leaves
            // the field null.
            this.semMicroscopeManager = semMicroscopeManager as SemMicroscopeManager;
            this.dialogService = dialogService;
            this.grabBeamType = grabBeamType;
            // Capacity 4 matches the four quads that ReloadImages loads.
            this.quadImagePaths = new List<string>(4);
            this.quadImages = new List<QuadImage>(4);
            this.ReloadImages();
        }

        public void ReloadImages()
        {
            // Clears the previous load first: its handlers are removed, its temp files deleted and
            // the selection reset to 0.
            this.CleanupImages();
            try
            {
                // Copy quad images from xTUI
                for (int i = 0; i < 4; i++)
                {
                    // Quads are numbered 1 to 4 while i runs 0 to 3. grabBeamType, when given,
                    // overrides the manager's current beam, and the copied source is disposed once
                    // it has been saved.
                    using (var sourceImage = this.semMicroscopeManager.Imaging.CopyImageFromXTUI(this.grabBeamType ?? this.semMicroscopeManager.CurrentBeamType, i + 1))
                    {
                        BitmapSource bitmapImage = null;
                        string destinationFileName = null;
                        // A null copy leaves both image and path null. The quad is still added,
                        // disabled, with text such as "Display 2 N/A", so a load that completes
                        // always holds four entries.
                        if (sourceImage != null)
                        {
                            var destinationPath = System.IO.Path.GetTempPath();
                            destinationFileName = Path.Combine(destinationPath, Path.GetRandomFileName() + ".tif");

                            AdornedImageIO.Save(destinationFileName, sourceImage);

                            //  read back copied image to show in UI
                            bitmapImage = this.ReadImage(destinationFileName);
                        }
                        var quadImage = new QuadImage(i + 1, bitmapImage, $"Display {i + 1}{(bitmapImage == null ? " N/A" : string.Empty)}", bitmapImage != null);
                        // Null paths are added too, which keeps this list aligned index for index
                        // with quadImages; CleanupImages skips the nulls.
                        this.quadImagePaths.Add(destinationFileName);
                        quadImage.Selected += this.quadImage_Selected;
                        this.quadImages.Add(quadImage);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so quads added before it stay listed and later ones
                // are missing.
                Log.Error(this, "Exception thrown while copying images from XTUI", ex);
                this.dialogService.ShowMessage("Error", "Cannot read images from XTUI", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
            }
        }

        public void CleanupImages()
        {
            // 0 means no quad is chosen; AcquireNavCam treats 0 that way.
            this.SelectedQuadNumber = 0;
            foreach (var quadImage in this.quadImages)
            {
                quadImage.Selected -= this.quadImage_Selected;
            }
            this.quadImages.Clear();
            foreach (var quadImagePath in quadImagePaths)
            {
                if (quadImagePath != null)
                {
                    try
                    {
                        // A failed delete is logged and does not stop the remaining deletions.
                        File.Delete(quadImagePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this, $"Cannot delete file {quadImagePath}", ex);
                    }
                }
            }
            this.quadImagePaths.Clear();
        }

        private void quadImage_Selected(object sender, EventArgs e)
        {
            // The number is set before Close, so it is already in place when Closing is raised.
            this.SelectedQuadNumber = (sender as QuadImage).QuadNumber;
            this.Close();
        }

        private BitmapSource ReadImage(string fullPath)
        {
            // OnLoad reads the whole image while decoding, so the bitmap does not depend on the
            // temp file afterwards.
            var decoder = new TiffBitmapDecoder(new Uri(fullPath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

            // Scales the thumbnail to 200 pixels wide with the aspect ratio kept; a
            // 1000-pixel-wide frame gives a scale of 0.2 in both directions.
            var scale = 200.0 / decoder.Frames[0].PixelWidth;

            var transformedBitmap = new TransformedBitmap();
            transformedBitmap.BeginInit();
            transformedBitmap.Source = decoder.Frames[0];
            transformedBitmap.Transform = new ScaleTransform(scale, scale);
            transformedBitmap.EndInit();

            return transformedBitmap;
        }

        public IList<QuadImage> QuadImages => this.quadImages;

        public int SelectedQuadNumber
        {
            get => this.Get(nameof(this.SelectedQuadNumber));
            set => this.Set(value);
        }

        public bool IsClosing
        {
            get => this.Get(nameof(this.IsClosing));
            private set => this.Set(value);
        }

        public event EventHandler Closing;

        protected void Close()
        {
            // The IsClosing guard stops Closing from being raised twice, for example by a second
            // selection before the view calls SetClosed.
            if (!this.IsClosing)
            {
                this.IsClosing = true;
                this.Closing?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetClosed()
        {
            // Resets the guard so that a later Close raises Closing again.
            this.IsClosing = false;
        }
    }

    public class QuadImage
    {
        public QuadImage(int quadNumber, ImageSource image, string text, bool enabled)
        {
            // The command ignores its parameter and raises Selected; Enabled is only stored and is
            // not consulted by the command.
            this.SelectCommand = new Maps.Plugins.ViewModels.MapsCommand(o => this.Select());

            this.QuadNumber = quadNumber;
            this.Image = image;
            this.Text = text;
            this.Enabled = enabled;
        }

        public int QuadNumber { get; private set; }
        public ImageSource Image { get; private set; }
        public string Text { get; private set; }
        public bool Enabled { get; private set; }
        public IMapsCommand SelectCommand { get; }

        private void Select()
        {
            this.Selected?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Selected;
    }

    public class SelectQuadNavCamImageViewModel : SelectQuadImageViewModel, IViewModel
    {
        private readonly Manager.SemNavCamManager navCamManager;
        private readonly global::Plugin.SEM.Interfaces.ISemSettingsService semAppSettingsService;

        /// <summary>
        /// The base call fixes the grab beam to NavCam, so ReloadImages copies NavCam quads
        /// whatever the current beam is.
        /// </summary>
        public SelectQuadNavCamImageViewModel(Manager.SemNavCamManager navCamManager, ISemMicroscopeManager semMicroscopeManager, global::Plugin.SEM.Interfaces.ISemSettingsService appSettingsService,
            IDialogService dialogService)
            : base(semMicroscopeManager, dialogService, grabBeamType: Rendario.Common.Metadata.BeamType.NavCam)
        {
            this.navCamManager = navCamManager;
            this.semAppSettingsService = appSettingsService;
            this.AcquireNavCamCommand = new Maps.Plugins.ViewModels.MapsCommand(o => this.AcquireNavCam());
        }

        public IMapsCommand AcquireNavCamCommand { get; }
        public void AcquireNavCam()
        {
            try
            {
                if (this.semMicroscopeManager.Imaging.ProperStateForNavCam())
                {
                    // With no selection (0), the image goes to quad 3; otherwise it goes to the
                    // selected quad, so SelectedQuadNumber 2 targets quad 2.
                    var quadIndex = this.SelectedQuadNumber > 0 ? this.SelectedQuadNumber : 3;
                    // The grab is started and not awaited, so the finally block closes the dialog
                    // without waiting for it.
                    this.navCamManager.GrabNavCamImageAsync(quadIndex);
                }
                else if (((global::Plugin.SEM.Interfaces.ISemAppSettingsNoExtDep)this.semAppSettingsService.Settings).Instrument.NavCamIsExternal.Value == true)
                {
                    this.dialogService.ShowMessage("Nav-Cam", "It is not possible to acquire Nav-Cam image now. Please vent the chamber first.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Warning);
                }
                else
                {
                    this.dialogService.ShowMessage("Nav-Cam", "System is not ready to acquire Nav-Cam image.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Warning);
                }
            }
            catch (Exception e)
            {
                Log.Error(this, $"Exception thrown during navcam image acquisition", e);
                this.dialogService.ShowMessage("Error", "Cannot acquire navcam image.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
            }
            finally
            {
                // Closes the dialog in every outcome, including after a warning or error dialog.
                this.Close();
            }
        }
    }
}
