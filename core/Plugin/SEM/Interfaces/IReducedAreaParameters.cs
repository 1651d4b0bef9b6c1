using System;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// A tile set of one row or column may acquire only a part of each tile: the reduced area, an annotation layer.
    /// </summary>
    public interface IReducedAreaParameters : INotifyPropertyChanged
    {
        bool IsUsed { get; set; }

        Guid ReducedAreaGuid { get; set; }
    }
}
