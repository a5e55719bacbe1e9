// Stand-in for DevExpress.Xpf.Map (outside code, not served by any registry): the geographic point and
// coordinate system that the map items use, with plain spherical conversion between degrees and kilometres.
using System;

namespace DevExpress.Xpf.Map
{
    public class GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class GeoMapCoordinateSystem
    {
    }

    internal static class Geo
    {
        // Kilometres in one degree of latitude; a degree of longitude is this times cos(latitude).
        public const double KmPerDegree = 111.32;

        public static double KmPerLongitudeDegree(double latitude)
        {
            return KmPerDegree * Math.Cos(latitude * Math.PI / 180);
        }
    }
}
