namespace Plugin.SEM.Interfaces.DataStructures
{
    /// <summary>
    /// Where on the stage an image is taken, in meters, and at which scan rotation, in degrees.
    /// </summary>
    public class AcquisitionPosition
    {
        public AcquisitionPosition(double x, double y, double rotation)
        {
            X = x;
            Y = y;
            Rotation = rotation;
        }

        public double X { get; }

        public double Y { get; }

        public double Rotation { get; }
    }
}
