using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The VolumeScope part of a tile set's parameters. A quad that changes raises Quads.
    /// </summary>
    public class VsAcquisitionParameters : BindableBase, IVsAcquisitionParameters
    {
        public VsAcquisitionParameters()
        {
            Quads = Enumerable.Range(1, 4).Select(index => (IQuadDefinition)new QuadDefinition(index) { Enabled = index == 1 }).ToList();
            foreach (var quad in Quads)
            {
                quad.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(Quads));
            }
        }

        public IList<IQuadDefinition> Quads { get; }
    }
}
