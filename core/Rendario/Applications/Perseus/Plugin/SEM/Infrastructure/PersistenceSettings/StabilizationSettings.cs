namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class StabilizationSettings
    {
        public bool StopAfterFailedRegistration { get; set; }

        /// <summary>
        /// Whether drift is corrected from the acquired images rather than from the stage's interferometer.
        /// </summary>
        public bool StabilizeToSem { get; set; }

        /// <summary>Whether unlocking a tile set's position warns that stabilization starts again from there.</summary>
        public bool ShowPositionResetWarning { get; set; } = true;
    }
}
