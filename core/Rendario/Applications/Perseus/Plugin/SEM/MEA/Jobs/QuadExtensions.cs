using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    public static class QuadExtensions
    {
        /// <summary>The quad that a job images in, from the tile set's quad.</summary>
        public static Quad ToQuad(this IQuadDefinition quad)
        {
            return new Quad(quad.QuadIndex);
        }
    }
}
