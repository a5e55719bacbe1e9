/*
 * Static helpers that build DevExpress map shapes in geographic coordinates, either from GeoPoints
 * or from latitude and longitude values. Ellipses are built from a center and a radius in
 * kilometers, and rectangles from two corners or from a center and one side. MapControlWpf uses
 * the GeoPoint overloads while drawing.
 */
using DevExpress.Xpf.Map;
using System;
using System.Linq;
using System.Windows;
using Jalterex.MapControl.Shapes;

namespace Jalterex.MapControl.MapControlWpf
{
    public class MapItemsFactory
    {
        public static MapEllipse GetMapEllipse(GeoPoint center, double radius)
        {
            return GetMapEllipse(center.Latitude, center.Longitude, radius);
        }

        public static MapEllipse GetMapEllipse(double centerLat, double centerLng, double radius)
        {
            var center = new GeoPoint(centerLat, centerLng);
            // A negative radius is made positive. Width and height are twice the radius, so a
            // radius of 5 gives a 10 by 10 ellipse.
            var kilometers = Math.Abs(radius);
            var size = new Size(kilometers, kilometers);
            var mapEllipse = MapEllipse.CreateByCenter(
                new GeoMapCoordinateSystem(),
                center,
                size.Height * 2,
                size.Width * 2);
            return mapEllipse;
        }

        public static MapRectangle GetMapRectangle(GeoPoint geoPoint1, GeoPoint geoPoint2)
        {
            return GetMapRectangle(geoPoint1.Latitude, geoPoint1.Longitude, geoPoint2.Latitude, geoPoint2.Longitude);
        }

        public static MapRectangle GetMapRectangle(double lat1, double lng1, double lat2, double lng2)
        {
            // Orders any two opposite corners into top-left (largest latitude, smallest longitude)
            // and bottom-right. For example, (5,30) and (10,20) give top-left (10,20) and
            // bottom-right (5,30), the same as when they are given the other way round.
            var geoPoint1 = new GeoPoint(Math.Max(lat1, lat2), Math.Min(lng1, lng2));
            var geoPoint2 = new GeoPoint(Math.Min(lat1, lat2), Math.Max(lng1, lng2));
            var mapRectangle =
                MapRectangle.FromLeftTopRightBottom(
                new GeoMapCoordinateSystem(),
                geoPoint1,
                geoPoint2);

            return mapRectangle;
        }

        public static MapRectangle GetMapRectangle(double centerLat, double centerLng, double side)
        {
            var center = new GeoPoint(centerLat, centerLng);
            // The side is passed as both width and height, giving a square centered on the point.
            var mapRectangle =
                MapRectangle.CreateByCenter(
                    new GeoMapCoordinateSystem(),
                    center,
                    side,
                    side);
            return mapRectangle;
        }

    }
}
