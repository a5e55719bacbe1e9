// Stand-in for DevExpress.Xpf.Map (outside code, not served by any registry): the map control, an ItemsControl
// that stacks its layers and keeps a plain view (a centre point and a scale in pixels per kilometre).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/map", "DevExpress.Xpf.Map")]

namespace DevExpress.Xpf.Map
{
    public enum ElementSelectionMode
    {
        None,
        Single
    }

    public class MapItemSelectionChangedEventArgs : EventArgs
    {
        public MapItemSelectionChangedEventArgs(IList<MapItem> selection)
        {
            Selection = selection;
        }

        public IList<MapItem> Selection { get; }
    }

    public class MapControl : ItemsControl
    {
        private GeoPoint _center = new GeoPoint(0, 0);
        private double _pixelsPerKm = 0.02;

        public MapControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            Background = Brushes.Transparent;
            ClipToBounds = true;
        }

        public event EventHandler<MapItemSelectionChangedEventArgs> SelectionChanged;

        public bool EnableScrolling { get; set; }

        public ElementSelectionMode SelectionMode { get; set; } = ElementSelectionMode.Single;

        public void ZoomToFit(IEnumerable<MapItem> items, double padding)
        {
            var shapes = items.OfType<MapShape>().ToList();
            if (shapes.Count == 0)
            {
                return;
            }

            var north = shapes.Max(x => x.Location.Latitude);
            var west = shapes.Min(x => x.Location.Longitude);
            var south = shapes.Min(x => x.GetRightBottom().Latitude);
            var east = shapes.Max(x => x.GetRightBottom().Longitude);
            _center = new GeoPoint((north + south) / 2, (west + east) / 2);

            var widthKm = (east - west) * Geo.KmPerLongitudeDegree(_center.Latitude);
            var heightKm = (north - south) * Geo.KmPerDegree;
            var scale = Math.Min(ActualWidth / widthKm, ActualHeight / heightKm) * (1 - padding);
            if (scale > 0 && !double.IsInfinity(scale))
            {
                _pixelsPerKm = scale;
            }

            Layers.ForEach(x => x.Redraw());
        }

        public void ZoomToFitLayerItems(IEnumerable<VectorLayerBase> layers, double padding)
        {
            ZoomToFit(layers.SelectMany(x => x.Items), padding);
        }

        /// <summary>
        /// This stub places points with a flat scale of kilometres per degree around the centre,
        /// unlike DevExpress maps, which use a spherical Mercator projection by default, so
        /// positions away from the centre differ.
        /// </summary>
        internal Point GeoToScreen(GeoPoint point)
        {
            return new Point(
                ActualWidth / 2 + (point.Longitude - _center.Longitude) * Geo.KmPerLongitudeDegree(_center.Latitude) * _pixelsPerKm,
                ActualHeight / 2 - (point.Latitude - _center.Latitude) * Geo.KmPerDegree * _pixelsPerKm);
        }

        internal GeoPoint ScreenToGeo(Point point)
        {
            return new GeoPoint(
                _center.Latitude - (point.Y - ActualHeight / 2) / _pixelsPerKm / Geo.KmPerDegree,
                _center.Longitude + (point.X - ActualWidth / 2) / _pixelsPerKm / Geo.KmPerLongitudeDegree(_center.Latitude));
        }

        private List<VectorLayerBase> Layers => Items.OfType<VectorLayerBase>().ToList();

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            Layers.ForEach(x => x.Map = this);
        }

        // In Single selection mode a click on a drawn shape selects its item.
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var figure = e.OriginalSource as FrameworkElement;
            var layer = figure?.Parent as VectorLayerBase;
            if (SelectionMode != ElementSelectionMode.Single || layer == null || !(figure.Tag is MapItem item))
            {
                return;
            }

            layer.SelectedItem = item;
            SelectionChanged?.Invoke(this, new MapItemSelectionChangedEventArgs(new List<MapItem> { item }));
        }
    }
}
