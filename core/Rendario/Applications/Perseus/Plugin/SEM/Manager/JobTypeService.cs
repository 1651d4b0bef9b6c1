/*
 * Holds the current job type, which starts as SEM, and raises JobTypeChanged only when it is set
 * to a different value.
 */
using System;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class JobTypeService : IJobTypeService
    {
        private JobType jobType = JobType.SEM;

        public JobType JobType
        {
            get => jobType;
            set
            {
                if (jobType != value)
                {
                    jobType = value;
                    JobTypeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler JobTypeChanged;
    }
}
