using System;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Whether the project acquires plain images or runs serial block-face jobs.
    /// </summary>
    public interface IJobTypeService
    {
        JobType JobType { get; set; }

        event EventHandler JobTypeChanged;
    }
}
