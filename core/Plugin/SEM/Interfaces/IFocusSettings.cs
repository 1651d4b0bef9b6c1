using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How a tile set focuses; its changes are raised by name.
    /// </summary>
    public interface IFocusSettings : INotifyPropertyChanged
    {
    }
}
