// Stand-in for DevExpress.Xpf.Map (outside code, not served by any registry): the map items, kept as plain
// geographic bounds (Location is the top-left point, Width and Height are in kilometres).
using System;
using System.Collections.Generic;

namespace DevExpress.Xpf.Map
{
    public abstract class MapItem
    {
    }

    public abstract class MapShape : MapItem
    {
        public List<MapItemAttribute> Attributes { get; } = new List<MapItemAttribute>();

        public GeoPoint Location { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public GeoPoint GetCenter()
        {
            var latitude = Location.Latitude - Height / Geo.KmPerDegree / 2;
            return new GeoPoint(latitude, Location.Longitude + Width / Geo.KmPerLongitudeDegree(latitude) / 2);
        }

        internal GeoPoint GetRightBottom()
        {
            var center = GetCenter();
            return new GeoPoint(2 * center.Latitude - Location.Latitude, 2 * center.Longitude - Location.Longitude);
        }

        protected static T Create<T>(GeoPoint center, double width, double height) where T : MapShape, new()
        {
            var latitude = center.Latitude + height / Geo.KmPerDegree / 2;
            var longitude = center.Longitude - width / Geo.KmPerLongitudeDegree(center.Latitude) / 2;
            return new T { Location = new GeoPoint(latitude, longitude), Width = width, Height = height };
        }
    }

    public class MapEllipse : MapShape
    {
        /// <summary>
        /// In this stub the coordinate system argument is ignored and width and height are always
        /// converted with Geo's kilometre-per-degree factors, whereas DevExpress uses the given
        /// coordinate system to place and size the shape.
        /// </summary>
        public static MapEllipse CreateByCenter(GeoMapCoordinateSystem coordinateSystem, GeoPoint center, double width, double height)
        {
            return Create<MapEllipse>(center, width, height);
        }
    }

    public class MapRectangle : MapShape
    {
        public static MapRectangle CreateByCenter(GeoMapCoordinateSystem coordinateSystem, GeoPoint center, double width, double height)
        {
            return Create<MapRectangle>(center, width, height);
        }

        /// <summary>
        /// As in CreateByCenter, this stub ignores the coordinate system argument.
        /// </summary>
        public static MapRectangle FromLeftTopRightBottom(GeoMapCoordinateSystem coordinateSystem, GeoPoint leftTop, GeoPoint rightBottom)
        {
            var center = new GeoPoint((leftTop.Latitude + rightBottom.Latitude) / 2, (leftTop.Longitude + rightBottom.Longitude) / 2);
            var width = (rightBottom.Longitude - leftTop.Longitude) * Geo.KmPerLongitudeDegree(center.Latitude);
            var height = (leftTop.Latitude - rightBottom.Latitude) * Geo.KmPerDegree;
            return Create<MapRectangle>(center, width, height);
        }
    }

    public class MapItemAttribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public object Value { get; set; }
    }
}
