namespace Maps.Plugin.SEM.API
{
    /// <summary>
    /// What other plug-ins may add to this one: checks of a tile set's parameters, time and disk estimates and
    /// images that they acquire with it. None is registered unless another plug-in adds one.
    /// </summary>
    public class SemApi
    {
        public static SemApi Current { get; } = new SemApi();

        public ExternalTileSetValidationService ExternalTileSetValidationService { get; } = new ExternalTileSetValidationService();

        public ExternalTimeEstimationService ExternalTimeEstimationService { get; } = new ExternalTimeEstimationService();

        public ExternalDiskSpaceEstimationService ExternalDiskSpaceEstimationService { get; } = new ExternalDiskSpaceEstimationService();

        public ExternalAcquisitionInfoService ExternalAcquisitionInfoService { get; } = new ExternalAcquisitionInfoService();
    }
}
