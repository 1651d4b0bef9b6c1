/*
 * Tracks one numbered plane through acquisition and processing. The two processing flags are read
 * from Status, and a change of Status raises both.
 */
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemPlaneInfo : BindableBase, ISemPlaneInfo
    {
        public SemPlaneInfo(int planeIndex)
        {
            PlaneIndex = planeIndex;
            // A new plane starts as Acquired and bound to the next plane.
            IsBoundToNext = true;
            Status = PlaneStatus.Acquired;
        }

        public int PlaneIndex { get; }

        public bool IsBoundToNext { get => Get<bool>(); set => Set(value); }

        public PlaneStatus Status
        {
            get => Get<PlaneStatus>();
            set
            {
                if (Set(value))
                {
                    OnPropertyChanged(nameof(IsBeingProcessed));
                    OnPropertyChanged(nameof(IsProcessed));
                }
            }
        }

        public bool IsBeingProcessed
        {
            get => Status == PlaneStatus.Processing;
            // True gives Processing. False resets only Processing to Acquired. For example, a
            // Processed plane set to false stays Processed.
            set => Status = value ? PlaneStatus.Processing : IsBeingProcessed ? PlaneStatus.Acquired : Status;
        }

        public bool IsProcessed => Status == PlaneStatus.Processed;

        public bool IsDeleted { get => Get<bool>(); set => Set(value); }
    }
}
