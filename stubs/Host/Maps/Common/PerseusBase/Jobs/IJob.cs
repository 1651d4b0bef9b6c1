// Stand-in for the host's common library: a job as the host runs it; its runner sets its state, raising PropertyChanged.
using System.ComponentModel;
using Plugin.SEM.Interfaces;

namespace Maps.Common.PerseusBase.Jobs
{
    public interface IJob : INotifyPropertyChanged
    {
        JobState JobState { get; set; }
    }
}
