// Stand-in for DevExpress.Xpf.Map (outside code, not served by any registry): a vector layer that draws the
// shapes of its data source as plain WPF ellipses and rectangles, and the list data adapter that feeds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DevExpress.Xpf.Map
{
    public abstract class VectorLayerBase : Canvas
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof(ListSourceDataAdapter), typeof(VectorLayerBase), new PropertyMetadata(null, OnDataChanged));

        private MapControl _map;
        private MapItem _selectedItem;

        public ListSourceDataAdapter Data
        {
            get => (ListSourceDataAdapter)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public MapItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                Redraw();
            }
        }

        public GeoPoint ScreenToGeoPoint(Point point)
        {
            return _map?.ScreenToGeo(point);
        }

        public Size GeoToKilometersSize(GeoPoint anchorPoint, Size size)
        {
            return new Size(size.Width * Geo.KmPerLongitudeDegree(anchorPoint.Latitude), size.Height * Geo.KmPerDegree);
        }

        internal MapControl Map
        {
            set
            {
                _map = value;
                Redraw();
            }
        }

        internal IEnumerable<MapItem> Items => Data?.DataSource?.OfType<MapItem>() ?? Enumerable.Empty<MapItem>();

        internal void Redraw()
        {
            Children.Clear();
            if (_map == null)
            {
                return;
            }

            foreach (var shape in Items.OfType<MapShape>())
            {
                var leftTop = _map.GeoToScreen(shape.Location);
                var rightBottom = _map.GeoToScreen(shape.GetRightBottom());
                // Every shape gets the same fixed blue stroke and translucent blue fill, and only
                // the stroke thickness marks the selected item. DevExpress instead takes these
                // from the layer's and shape's fill and stroke settings, which this stub does not
                // have.
                Shape figure = shape is MapEllipse ? new Ellipse() : new Rectangle();
                figure.Width = Math.Max(rightBottom.X - leftTop.X, 1);
                figure.Height = Math.Max(rightBottom.Y - leftTop.Y, 1);
                figure.Stroke = Brushes.Blue;
                figure.StrokeThickness = shape == _selectedItem ? 3 : 1;
                figure.Fill = new SolidColorBrush(Color.FromArgb(64, 0, 0, 255));
                figure.Tag = shape;
                SetLeft(figure, leftTop.X);
                SetTop(figure, leftTop.Y);
                Children.Add(figure);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Redraw();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var layer = (VectorLayerBase)d;
            if (e.OldValue is ListSourceDataAdapter oldData)
            {
                oldData.ItemsChanged -= layer.OnItemsChanged;
            }

            if (e.NewValue is ListSourceDataAdapter newData)
            {
                newData.ItemsChanged += layer.OnItemsChanged;
            }

            layer.Redraw();
        }

        private void OnItemsChanged(object sender, EventArgs e)
        {
            Redraw();
        }
    }

    public class VectorLayer : VectorLayerBase
    {
    }

    // A Freezable, so that a binding on DataSource finds the layer's DataContext.
    public class ListSourceDataAdapter : Freezable
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(ListSourceDataAdapter), new PropertyMetadata(null, OnDataSourceChanged));

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        internal event EventHandler ItemsChanged;

        protected override Freezable CreateInstanceCore()
        {
            return new ListSourceDataAdapter();
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adapter = (ListSourceDataAdapter)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= adapter.OnItemsChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += adapter.OnItemsChanged;
            }

            adapter.OnItemsChanged(adapter, EventArgs.Empty);
        }

        private void OnItemsChanged(object sender, EventArgs e)
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
