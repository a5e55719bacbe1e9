// Stand-in for DevExpress.Map (outside code, not served by any registry): the X (longitude) and Y (latitude)
// of a geographic point.
using DevExpress.Xpf.Map;

namespace DevExpress.Map
{
    public static class GeoPointExtensions
    {
        public static double GetX(this GeoPoint point)
        {
            return point.Longitude;
        }

        public static double GetY(this GeoPoint point)
        {
            return point.Latitude;
        }
    }
}
