/*
 * Lets the user view geometry items on a map and draw an ellipse or a rectangle for the selected
 * item. The ellipse and rectangle toggles switch drawing mode on, which turns off map scrolling
 * and selection. A mouse press records a start point, each move redraws a preview into
 * DrawingItems, and release fixes the shape. Save hands that shape to the selected MapGeometryItem
 * and runs ShapeAddedCommand. Every item's PropertyChanged is watched so that its shape is swapped
 * into VisibleItems, selected or zoomed to. Clicking a shape on the map finds its item through the
 * shape's "Id" attribute, marks it selected and runs SelectedGeometry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Map;
using DevExpress.Mvvm.Native;
using Jalterex.MapControl.Shapes;

namespace Jalterex.MapControl.MapControlWpf
{
    /// <summary>
    ///     Interaction logic for MapControlWpf.xaml
    /// </summary>
    public partial class MapControlWpf
    {
        /// <summary>
        /// True while either drawing toggle is checked; the mouse handlers and the selection
        /// handler test it first.
        /// </summary>
        private bool _drawingMode;
        /// <summary>
        /// Start of the current drag; null means no drag is in progress, so move and release do
        /// nothing until the next press.
        /// </summary>
        private GeoPoint _startGeoPoint;
        private GeoPoint _endGeoPoint;
        /// <summary>
        /// Copies of the last finished drag's points, kept after the working points are reset to
        /// null on release.
        /// </summary>
        private GeoPoint _newItemStartGeoPoint;
        private GeoPoint _newItemEndGeoPoint;
        /// <summary>
        /// Ellipse radius in kilometers from the last release, capped at uint.MaxValue.
        /// </summary>
        private double _newItemRadius;

        public MapControlWpf()
        {
            // Both collections are created before the handlers are wired, so no handler can see a
            // null DrawingItems or VisibleItems.
            InitializeComponent();
            DrawingItems = new ObservableCollection<MapShape>();
            VisibleItems = new ObservableCollection<MapShape>();
            // The inner map's DataContext is this control, so bindings inside the map resolve
            // against this control's properties.
            MapControl.DataContext = this;
            EllipseButton.Checked += EllipseButton_Checked;
            RectangleButton.Checked += RectangleButton_Checked;
            EllipseButton.Unchecked += EllipseButton_Unchecked;
            RectangleButton.Unchecked += RectangleButton_Unchecked;
            MapControl.MouseDown += MapControl_MouseDown;
            MapControl.MouseMove += MapControl_MouseMove;
            MapControl.MouseUp += MapControl_MouseUp;
            MapControl.SelectionChanged += MapControl_SelectionChanged;
        }

        /// <summary>
        /// The binding is two-way by default and writes back on every change; the change callback
        /// moves the item subscriptions to the new collection.
        /// </summary>
        public static DependencyProperty MapGeometryShapesProperty = DependencyProperty.Register(
           "MapGeometryShapes", typeof(ObservableCollection<MapGeometryItem>), typeof(MapControlWpf),
           new FrameworkPropertyMetadata(null, OnMapGeometryShapesChanged)
           {
               BindsTwoWayByDefault = true,
               DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
           });

        private void ZoomToAllClicked(object sender, RoutedEventArgs e)
        {
            // Fits the view to VisibleLayer only with a 0.15 padding factor, so a drawing preview
            // does not affect the fit.
            MapControl.ZoomToFitLayerItems(new List<VectorLayerBase>() { VisibleLayer }, 0.15f);
        }

        /// <summary>
        /// Leaving drawing mode restores scrolling and single selection and discards any preview;
        /// Save, Cancel and Delete reach this by unchecking the buttons.
        /// </summary>
        private void RectangleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            _drawingMode = false;
            MapControl.EnableScrolling = true;
            MapControl.SelectionMode = ElementSelectionMode.Single;
            DrawingItems.Clear();
        }

        /// <summary>
        /// Same exit from drawing mode as the rectangle toggle.
        /// </summary>
        private void EllipseButton_Unchecked(object sender, RoutedEventArgs e)
        {
            _drawingMode = false;
            MapControl.EnableScrolling = true;
            MapControl.SelectionMode = ElementSelectionMode.Single;
            DrawingItems.Clear();
        }

        private void MapControl_SelectionChanged(object sender, MapItemSelectionChangedEventArgs e)
        {
            if (_drawingMode)
            {
                return;
            }

            var first = e.Selection.FirstOrDefault();
            if (first == null)
            {
                return;
            }

            var mapShape = first as MapShape;
            if (mapShape == null)
            {
                return;
            }

            // A shape is linked to its item only through an attribute named "Id", matched
            // case-insensitively; shapes without it are ignored.
            var mapItemAttribute = mapShape.Attributes.FirstOrDefault(x => string.Equals(x.Name, "Id", StringComparison.InvariantCultureIgnoreCase));
            if (mapItemAttribute == null)
            {
                return;
            }

            var id = 0;
            // The attribute value goes through ToString and int parsing. For example, a value of 7
            // becomes "7" and then 7, which is matched against item Id 7.
            if (!int.TryParse((mapItemAttribute.Value).ToString(), out id))
            {
                return;
            }


            var geometryItem = MapGeometryShapes.FirstOrDefault(x => x.Id == id);
            // Clicking the item that is already selected returns here, so SelectedGeometry is not
            // run again.
            if (geometryItem == null || geometryItem.IsSelected)
            {
                return;
            }

            // Every other item is cleared before this one is set, so this path leaves exactly one
            // item selected. Each change reaches MapGeometryItem_PropertyChanged.
            MapGeometryShapes.Where(c => c.Id != id)
                .ForEach(x => x.IsSelected = false);

            geometryItem.IsSelected = true;
            SelectedGeometry?.Execute(geometryItem);
        }

        /// <summary>
        /// A null toggle state counts as not drawing.
        /// </summary>
        private bool IsDrawingEllipse => EllipseButton.IsChecked ?? false;

        private bool IsDrawingRectangle => RectangleButton.IsChecked ?? false;

        private void MapControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The ellipse is tested before the rectangle, and each Checked handler unchecks the
            // other button, so normally only one of them applies.
            if (_drawingMode)
            {
                if (_startGeoPoint == null)
                {
                    return;
                }

                // The position is taken relative to DrawingLayer because ScreenToGeoPoint converts
                // in that layer's coordinates.
                _endGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));

                if (IsDrawingEllipse)
                {
                    // The drag distance from the start point becomes the radius, so the pointer
                    // lies roughly on the ellipse's edge.
                    double radius = CalculateRadius(_startGeoPoint, _endGeoPoint);
                    ReDrawMapShape(MapItemsFactory.GetMapEllipse(_startGeoPoint, radius));
                    return;
                }

                if (IsDrawingRectangle)
                {
                    ReDrawMapShape(MapItemsFactory.GetMapRectangle(_startGeoPoint, _endGeoPoint));
                }
            }
        }

        private void MapControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (_drawingMode)
            {
                if (_startGeoPoint == null)
                {
                    return;
                }

                _endGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));

                if (IsDrawingEllipse)
                {

                    double radius = CalculateRadius(_startGeoPoint, _endGeoPoint);

                    // The radius in kilometers is capped at uint.MaxValue before the final ellipse
                    // is built.
                    if (radius > uint.MaxValue)
                    {
                        _newItemRadius = uint.MaxValue;
                    }
                    else
                    {
                        _newItemRadius = radius;
                    }

                    ReDrawMapShape(MapItemsFactory.GetMapEllipse(_startGeoPoint, _newItemRadius));
                }
                else if (IsDrawingRectangle)
                {
                    ReDrawMapShape(MapItemsFactory.GetMapRectangle(_startGeoPoint, _endGeoPoint));
                }

                _newItemStartGeoPoint = _startGeoPoint;
                _newItemEndGeoPoint = _endGeoPoint;

                // Clearing the points makes move and release do nothing until the next press, and
                // the final shape stays in DrawingItems for Save.
                _startGeoPoint = null;
                _endGeoPoint = null;
            }
        }

        private void MapControl_MouseDown(object sender, MouseEventArgs e)
        {
            // A press only records the start; the shape first appears on the next move or on
            // release.
            if (_drawingMode)
            {
                _startGeoPoint = DrawingLayer.ScreenToGeoPoint(e.GetPosition(DrawingLayer));
            }
        }

        /// <summary>
        /// Filled this way, DrawingItems holds one shape, and Save takes its first element.
        /// </summary>
        private void ReDrawMapShape(MapShape mapShape)
        {
            DrawingItems.Clear();
            DrawingItems.Add(mapShape);
        }

        private void ReDrawMapShapes(IEnumerable<MapShape> mapShapes)
        {
            DrawingItems.Clear();
            foreach (var mapShape in mapShapes)
            {
                DrawingItems.Add(mapShape);
            }
        }

        /// <summary>
        /// Converts the latitude and longitude offsets to kilometers at the center through
        /// DrawingLayer, then takes their Euclidean length. Absolute values make the drag direction
        /// irrelevant; offsets of 3 km and 4 km give 5 km.
        /// </summary>
        private double CalculateRadius(GeoPoint center, GeoPoint location)
        {
            var y = center.Latitude - location.Latitude;
            var x = center.Longitude - location.Longitude;
            var geoSize = new Size(Math.Abs(x), Math.Abs(y));
            var size = DrawingLayer.GeoToKilometersSize(center, geoSize);
            var radius = Math.Sqrt((size.Height * size.Height) + (size.Width * size.Width));
            return radius;
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            // With no preview or no selected item, Save only leaves drawing mode.
            var mapShape = DrawingItems.FirstOrDefault();
            if (mapShape != null)
            {
                var item = MapGeometryShapes.FirstOrDefault(x => x.IsSelected);
                if (item != null)
                {
                    // The preview shape object itself is assigned. Clearing DrawingItems
                    // afterwards does not affect the item's reference, and
                    // MapGeometryItem_PropertyChanged then shows the shape in VisibleItems.
                    item.MapShape = mapShape;

                    if (ShapeAddedCommand != null)
                    {
                        ShapeAddedCommand.Execute(item);
                    }
                }
            }
            // Unchecking raises the Unchecked handler, which clears the preview and restores
            // scrolling and selection.
            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Only discards the preview; the selected item's shape is left unchanged.
            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
        }

        private void DeleteClicked(object sender, RoutedEventArgs e)
        {
            // DeleteCommand runs only for a selected item that has a shape, and it gets the item's
            // Id. This control removes nothing itself.
            var item = MapGeometryShapes.FirstOrDefault(x => x.IsSelected);
            if (item == null)
            {
                return;
            }

            if (item.MapShape == null)
            {
                return;
            }

            if (DeleteCommand != null)
            {
                DeleteCommand.Execute(item.Id);
            }

            RectangleButton.IsChecked = false;
            EllipseButton.IsChecked = false;
        }

        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        public ICommand ShapeAddedCommand
        {
            get => (ICommand)GetValue(ShapeAddedCommandProperty);
            set => SetValue(ShapeAddedCommandProperty, value);
        }

        /// <summary>
        /// Run with a null parameter when the inner map finishes loading.
        /// </summary>
        public ICommand Loaded
        {
            get => (ICommand)GetValue(LoadedProperty);
            set => SetValue(LoadedProperty, value);
        }

        /// <summary>
        /// Receives the MapGeometryItem picked on the map.
        /// </summary>
        public ICommand SelectedGeometry
        {
            get => (ICommand)GetValue(SelectedGeometryProperty);
            set => SetValue(SelectedGeometryProperty, value);
        }

        private void EllipseButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checking one tool unchecks the other. Scrolling and selection are turned off so that
            // a drag draws instead of panning or selecting.
            RectangleButton.IsChecked = false;
            _drawingMode = true;
            MapControl.EnableScrolling = false;
            MapControl.SelectionMode = ElementSelectionMode.None;
        }

        private void RectangleButton_Checked(object sender, RoutedEventArgs e)
        {
            EllipseButton.IsChecked = false;
            _drawingMode = true;
            MapControl.EnableScrolling = false;
            MapControl.SelectionMode = ElementSelectionMode.None;
        }

        /// <summary>
        /// Shapes shown for items, kept in step by MapGeometryItem_PropertyChanged; only this
        /// control can replace the collection.
        /// </summary>
        public ObservableCollection<MapShape> VisibleItems { get; private set; }
        public ObservableCollection<MapShape> DrawingItems { get; set; }

        /// <summary>
        /// Unsubscribes from the old collection and its items, then subscribes to the new one.
        /// Items that already have shapes are not added to VisibleItems here; a shape appears only
        /// when its item raises PropertyChanged. A null new value leaves nothing subscribed.
        /// </summary>
        private static void OnMapGeometryShapesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as MapControlWpf;
            if (control == null)
            {
                return;
            }

            var oldCollection = e.OldValue as ObservableCollection<MapGeometryItem>;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= control.MapGeometryShapes_CollectionChanged;
                foreach (var item in oldCollection)
                {
                    item.PropertyChanged -= control.MapGeometryItem_PropertyChanged;
                }
            }

            var collection = e.NewValue as ObservableCollection<MapGeometryItem>;
            if (collection == null)
            {
                return;
            }

            collection.CollectionChanged += control.MapGeometryShapes_CollectionChanged;
            foreach (var item in collection)
            {
                item.PropertyChanged += control.MapGeometryItem_PropertyChanged;
            }
        }

        private void MapGeometryShapes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null OldItems or NewItems is treated as empty, so an add or a remove only touches
            // the side it has.
            foreach (var item in e.OldItems?.OfType<MapGeometryItem>() ?? Enumerable.Empty<MapGeometryItem>())
            {
                item.PropertyChanged -= MapGeometryItem_PropertyChanged;
            }

            foreach (var item in e.NewItems?.OfType<MapGeometryItem>() ?? Enumerable.Empty<MapGeometryItem>())
            {
                item.PropertyChanged += MapGeometryItem_PropertyChanged;
            }
        }

        public ObservableCollection<MapGeometryItem> MapGeometryShapes
        {
            get
            {
                return (ObservableCollection<MapGeometryItem>)GetValue(MapGeometryShapesProperty);
            }
            set
            {
                SetValue(MapGeometryShapesProperty, value);
            }
        }

        /// <summary>
        /// Any property change on an item re-syncs its shape: the shown shape whose Id attribute
        /// string equals the item's Id is replaced by the item's current shape. Setting Zoom to
        /// true zooms to the shape and then resets Zoom to false. That reset re-enters this
        /// handler, which returns at the Zoom check.
        /// </summary>
        private void MapGeometryItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var item = sender as MapGeometryItem;
            if (item == null)
            {
                return;
            }

            if ((e.PropertyName == "Zoom") && (item.Zoom == false))
            {
                return;
            }

            if (item.MapShape != null)
            {
                var attribute = item.MapShape.Attributes
                    .FirstOrDefault(x => string.Equals(x.Name, "Id", StringComparison.InvariantCultureIgnoreCase));

                // An item shape without an Id attribute is not shown, because the lookups here and
                // selection on the map depend on that attribute.
                if (attribute == null) return;

                var mapShape = VisibleItems.FirstOrDefault(x => x.Attributes.FirstOrDefault(y => string.Equals(y.Name, "Id", StringComparison.InvariantCultureIgnoreCase)).Value.ToString() == item.Id.ToString());
                // If no shown shape matches, Remove finds nothing and the new shape is simply
                // added.
                VisibleItems.Remove(mapShape);
                VisibleItems.Add(item.MapShape);

                if (item.Zoom)
                {
                    var list = new List<MapItem>();
                    list.Add(item.MapShape);
                    MapControl.ZoomToFit(list, 0.15f);
                    item.Zoom = false;
                }
            }
            else
            {
                var mapShape = VisibleItems.FirstOrDefault(x => x.Attributes.FirstOrDefault(y => string.Equals(y.Name, "Id", StringComparison.InvariantCultureIgnoreCase)).Value.ToString() == item.Id.ToString());
                // An item whose shape became null has its old shape taken off the map.
                VisibleItems.Remove(mapShape);
            }

            if (item.IsSelected)
            {
                // Makes the selected item's shape the layer's selection so that the map highlights
                // it.
                VisibleLayer.SelectedItem = item.MapShape;
            }
        }

        /// <summary>
        /// Executed with the selected item's int Id.
        /// </summary>
        public static DependencyProperty DeleteCommandProperty = DependencyProperty.Register(
            "DeleteCommand", typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        public static readonly DependencyProperty ShapeAddedCommandProperty = DependencyProperty.Register("ShapeAddedCommand",
            typeof(ICommand),
                typeof(MapControlWpf),
                new PropertyMetadata(null));

        public static readonly DependencyProperty LoadedProperty = DependencyProperty.Register("Loaded",
          typeof(ICommand),
              typeof(MapControlWpf),
              new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedGeometryProperty = DependencyProperty.Register("SelectedGeometry",
            typeof(ICommand), typeof(MapControlWpf), new PropertyMetadata(null));

        private void MapControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Forwards the inner map's load to the Loaded command, if one is bound.
            if (Loaded != null)
            {
                Loaded.Execute(null);
            }
        }
    }
}
