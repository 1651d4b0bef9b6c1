/*
 * Carries one message about an autofunctions job, fixed when it is made.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    public class AutofunctionsJobResultInfo
    {
        public AutofunctionsJobResultInfo(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
