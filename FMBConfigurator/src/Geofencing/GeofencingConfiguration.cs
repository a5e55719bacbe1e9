/*
 * Holds the geofencing section that Json.NET reads from GeofencingConfiguration.json: one
 * description of the zone collection and one output control entry. Each ParameterConfiguration
 * carries a parameter id, the name of a System type, a label and a list source, which the view
 * model turns into parameter controls.
 */
using UI.Core.Config;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// The geofencing part of the configuration file (GeofencingConfiguration.json).
    /// </summary>
    public class GeofencingConfiguration
    {
        public GeozoneCollection GeozoneCollection { get; set; }

        public ParameterConfiguration OutputControl { get; set; }
    }

    /// <summary>
    /// Zone i's parameters start at StartId + i * Offset.
    /// </summary>
    public class GeozoneCollection
    {
        public int Count { get; set; }

        /// <summary>
        /// Gap between the parameter blocks of neighbouring zones. For example, StartId 1000 and
        /// Offset 20 put zone 0 at 1000, zone 1 at 1020 and zone 3 at 1060.
        /// </summary>
        public int Offset { get; set; }

        public int StartId { get; set; }

        /// <summary>
        /// Each entry from here down describes one per-zone parameter; the zone's block start is
        /// combined with the entry to place it.
        /// </summary>
        public ParameterConfiguration Priority { get; set; }

        public ParameterConfiguration GenerateEvent { get; set; }

        public ParameterConfiguration EventualRecords { get; set; }

        public ParameterConfiguration FrameBorder { get; set; }

        public ParameterConfiguration ShapeType { get; set; }

        public ParameterConfiguration Radius { get; set; }

        public ParameterConfiguration LongitudeX1 { get; set; }

        public ParameterConfiguration LatitudeY1 { get; set; }

        public ParameterConfiguration LongitudeX2 { get; set; }

        public ParameterConfiguration LatitudeY2 { get; set; }

        public ParameterConfiguration Overspeeding { get; set; }

        public ParameterConfiguration MaxSpeed { get; set; }

        public ParameterConfiguration SendSmsTo { get; set; }

        public ParameterConfiguration SmsText { get; set; }
    }
}
