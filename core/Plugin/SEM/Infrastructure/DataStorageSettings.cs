using System;
using System.IO;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Datastructures.Enums;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Where a tile set keeps its data: a folder named after the tile layer's guid in the project's folder.
    /// </summary>
    public class DataStorageSettings
    {
        private readonly IApplicationService applicationService;

        public DataStorageSettings(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        public string GetTilesetSubDirPath(ITileLayer tileLayer, TilesetSubDirs subDir, VsVersion version)
        {
            var tileset = Path.Combine(applicationService.CurrentProject.FolderPath, tileLayer.Guid.ToString("N"));
            return version == VsVersion.Current ? Path.Combine(tileset, subDir.ToString()) : Path.Combine(tileset, "v2", subDir.ToString());
        }

        /// <summary>Where a snapshot's image is kept: in the project's Snapshots folder, which this makes.</summary>
        public string GetSnapshotImagePath(Guid snapshotGuid)
        {
            var folder = Directory.CreateDirectory(Path.Combine(applicationService.CurrentProject.FolderPath, "Snapshots")).FullName;
            return Path.Combine(folder, snapshotGuid.ToString("N") + ".tif");
        }

        /// <summary>The name of the image that aligning took last at the landing energy, in volts.</summary>
        public static string GetAligningFinalImageFilename(int energy, string extension)
        {
            return $"AligningFinal_{energy}V{extension}";
        }

        /// <summary>Deletes what aligning the tile set's energies left.</summary>
        public void RemoveAlignmentPluginData(ITileLayer tileLayer)
        {
            foreach (var version in new[] { VsVersion.Current, VsVersion.Ver2 })
            {
                foreach (var subDir in new[] { TilesetSubDirs.Aligning, TilesetSubDirs.MonteCarlo_Aligning, TilesetSubDirs.AligningTestsAfterAligning })
                {
                    var path = GetTilesetSubDirPath(tileLayer, subDir, version);
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
            }
        }
    }
}
