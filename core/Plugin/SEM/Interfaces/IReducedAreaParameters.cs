using System;
using System.ComponentModel;
using AutoFunctionLibrarySem.Interfaces.Structures;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// A tile set of one row or column may acquire only a part of each tile: the reduced area, an annotation layer.
    /// </summary>
    public interface IReducedAreaParameters : INotifyPropertyChanged
    {
        bool IsUsed { get; set; }

        Guid ReducedAreaGuid { get; set; }

        /// <summary>The part of each tile's frame that is acquired.</summary>
        IReducedAreaLocation Location { get; set; }
    }
}
