/*
 * NotFinished stays a job's result until its Process sets another.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    public enum JobResultsEnum
    {
        NotFinished,
        Success,
        Failed,
        Aborted,
    }
}
