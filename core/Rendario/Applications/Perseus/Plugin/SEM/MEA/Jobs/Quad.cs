namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    /// <summary>
    /// The display (1 to 4) of the microscope's user interface that a job images in, over its whole frame.
    /// </summary>
    public class Quad
    {
        public Quad(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
