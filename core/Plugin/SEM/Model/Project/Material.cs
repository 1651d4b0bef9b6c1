using System;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The sample's material: how deep the beam reaches at a landing energy, by the Kanaya-Okayama range
    /// R = 0.0276 A E^1.67 / (Z^0.889 rho) µm with E in keV, and the slices that may be taken in it. Depths are in nm,
    /// energies in volts.
    /// </summary>
    public class Material
    {
        private const double RangeExponent = 1.67;

        /// <summary>Epoxy resin, in which blocks are embedded.</summary>
        public static Material Resin { get; } = new Material(12, 6, 1.2, 20, 200, 30);

        public Material(double atomicWeight, double atomicNumber, double density, double minimumSliceDepth, double maximumSliceDepth, double minimumSliceThickness)
        {
            NanometersAtOneKiloVolt = 0.0276 * atomicWeight / (Math.Pow(atomicNumber, 0.889) * density) * 1000;
            MinimumSliceDepth = minimumSliceDepth;
            MaximumSliceDepth = maximumSliceDepth;
            MinimumSliceThickness = minimumSliceThickness;
        }

        public double NanometersAtOneKiloVolt { get; }

        public double MinimumSliceDepth { get; }

        public double MaximumSliceDepth { get; }

        public double MinimumSliceThickness { get; }

        public double GetDepth(double landingEnergy)
        {
            return NanometersAtOneKiloVolt * Math.Pow(landingEnergy / 1000, RangeExponent);
        }

        public double GetLandingEnergy(double depth)
        {
            return 1000 * Math.Pow(depth / NanometersAtOneKiloVolt, 1 / RangeExponent);
        }
    }
}
