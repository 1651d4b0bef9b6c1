namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class InstrumentSettings
    {
        public bool CanChangeBeamMode { get; set; }

        /// <summary>
        /// Whether the nav-cam is mounted on the chamber door; null until the user has said.
        /// </summary>
        public bool? NavCamIsExternal { get; set; }

        /// <summary>
        /// How long the electron beam must have slept before it is woken.
        /// </summary>
        public int ElectronBeamWakeUpTime_s { get; set; } = 10;
    }
}
