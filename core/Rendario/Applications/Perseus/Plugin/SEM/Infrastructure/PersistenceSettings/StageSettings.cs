namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class StageSettings
    {
        /// <summary>
        /// The wait after a stage move, before the beam is set.
        /// </summary>
        public int SettlingTime_ms { get; set; }
    }
}
