namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    /// <summary>
    /// The range of the microtome's slice thickness.
    /// </summary>
    public class SlicerSettings
    {
        public double MinSliceThickness_nm { get; set; } = 10;

        public double MaxSliceThickness_nm { get; set; } = 500;
    }
}
