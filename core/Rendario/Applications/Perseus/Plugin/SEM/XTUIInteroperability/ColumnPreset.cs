namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    /// <summary>
    /// A column setting stored under a name in the microscope's user interface: beam, voltage, spot size, optics and
    /// detector.
    /// </summary>
    public class ColumnPreset
    {
        public string Name { get; set; }

        /// <summary>The beam mode's name.</summary>
        public string UseCaseName { get; set; }

        public string BeamType { get; set; }

        /// <summary>In volts.</summary>
        public double HighVoltage { get; set; }

        public double Spotsize { get; set; }

        /// <summary>The working distance less the reference one, in meters.</summary>
        public double WorkingDistanceOffset { get; set; }

        /// <summary>In percent.</summary>
        public double? Contrast { get; set; }

        public double? Brightness { get; set; }

        public FakeDetectorSettings DetectorSettings { get; set; }
    }
}
