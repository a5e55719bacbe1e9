/*
 * Turns a configuration's geozone description into editable zone parameter controls and keeps each
 * zone in step with one map shape. AssignParameters builds the zones. Adding each one to
 * Model.Zones fires Zones_CollectionChanged, which creates a matching MapGeometryItem and
 * subscribes to the zone's changes. From then on, edits flow both ways: parameter changes reach
 * Zone_PropertyChanged, which rebuilds the shape through ShapeConstructor, and shapes drawn on the
 * map reach OnShapeAddedCommand, which writes their coordinates back into the zone. Zones and
 * MapShapes are both indexed by zone Id, so each Id must equal the item's position in both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Jalterex.Functional;
using Jalterex.MapControl;
using Jalterex.MapControl.MapControlWpf;
using Jalterex.MapControl.Shapes;
using Jalterex.WPF.Base;
using UI.Core.Config;
using UI.Core.Helpers;
using UI.Core.Interfaces;
using DevExpress.Xpf.Map;
using DevExpress.Map;
using UI.Core.Factory.Controls;
using UI.Core.Communication.Events;
using System.Windows;
using System.Windows.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// Geofencing page state: Model holds the zones and their map items, and the relay commands let
    /// the view delete, zoom to, draw on, load and select zones.
    /// </summary>
    public class GeofencingViewModel : ViewModelAbstract<GeofencingConfiguration, GeofencingModel>
    {
        #region Fields
        private GeofencingModel _model;
        /// <summary>
        /// Builds a map shape from a zone's stored values; it has no fields, so one instance serves
        /// every zone.
        /// </summary>
        private readonly ShapeConstructor _shapeConstructor = new ShapeConstructor();
        #endregion
        #region Constructor

        public GeofencingViewModel()
        {
            Model = new GeofencingModel();
            // Subscribed before any zone exists, so every zone added later, including those from
            // AssignParameters, gets its map item and change handler.
            Model.Zones.CollectionChanged += Zones_CollectionChanged;
            DeleteZoneCommand = new RelayCommand<int>(OnDeleteZone);
            ZoomToItem = new RelayCommand(OnZoomToItem);
            ShapeAddedCommand = new RelayCommand<MapGeometryItem>(OnShapeAddedCommand);
            LoadedCommand = new RelayCommand(OnLoaded);
            SelectedGeometryCommand = new RelayCommand<MapGeometryItem>(OnSelectedGeometryCommand);
        }
        #endregion
        #region Commands
        /// <summary>
        /// Needs SelectedZone to be set and to have a map item with the same Id, because First
        /// throws when nothing matches.
        /// </summary>
        private void OnZoomToItem()
        {
            Model.MapShapes.First(x => x.Id == Model.SelectedZone.Id).Zoom = true;
        }
        /// <summary>
        /// Resets a zone after a yes/no prompt; an unknown Id does nothing. The zone is not removed
        /// from Zones, so its map item stays.
        /// </summary>
        private void OnDeleteZone(int zoneId)
        {
            var zone = Model.Zones.FirstOrDefault(x => x.Id == zoneId);

            if (zone == null)
            {
                return;
            }

            // The yes action calls Reset on the zone found above; the no action is empty.
            Notify(this, NotificationEventArgs.YesNo("Do you realy want to delete this geozone", "Delete geozone", s => { zone.Reset(); }, () => { }));
        }
        #endregion
        #region Properties

        public sealed override GeofencingModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }
        public RelayCommand ZoomToItem { get; private set; }
        public RelayCommand<int> DeleteZoneCommand { get; private set; }
        public RelayCommand<MapGeometryItem> ShapeAddedCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand<MapGeometryItem> SelectedGeometryCommand { get; private set; }
        #endregion
        #region Methods

        /// <summary>
        /// Builds one Geozone per count in GeozoneCollection, then sets the optional output control
        /// and selects the first zone. Each zone's controls take parameter Ids from a block that
        /// starts at StartId and is spaced by Offset. A field description that is null in the
        /// configuration leaves that control unset. Returns Ok whenever it completes.
        /// </summary>
        public override Result AssignParameters(GeofencingConfiguration configuration)
        {
            for (int i = 0; i < configuration.GeozoneCollection.Count; i++)
            {
                // Base Id of zone i's block. For example, with StartId 30 and Offset 20, zone 2
                // starts at 70 and its fields take 70 to 81 through the +0 to +11 offsets below.
                int parameterId = i * configuration.GeozoneCollection.Offset + configuration.GeozoneCollection.StartId;
                // SMS recipient and SMS text Ids do not follow the block. They run from fixed
                // bases, consecutive for the first five zones and shifted by 41 after that: zone 4
                // gets 7029 and 8029, and zone 5 gets 7071 and 8071.
                int comboBoxParameterId = 7025;
                int textBoxParameterId = 8025;

                if (i < 5)
                {
                    comboBoxParameterId += i;
                    textBoxParameterId += i;
                }
                else
                {
                    comboBoxParameterId += i + 41;
                    textBoxParameterId += i + 41;
                }

                // The loop index goes to the constructor; the Id lookups elsewhere expect each Id
                // to match this position.
                Geozone geozone = new Geozone((ushort)i);

                if (configuration.GeozoneCollection.Priority != null)
                {
                    // Missing parameter types are written into the shared configuration object, so
                    // only the first zone fills them in and later zones reuse them. Every field
                    // below follows the same pattern with its own default type.
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Priority.ParameterType))
                    {
                        configuration.GeozoneCollection.Priority.ParameterType = "Byte";
                    }

                    // Priority at +0 decides whether the zone has a shape. While its value is 0,
                    // ShapeConstructor returns no shape, and OnShapeAddedCommand raises it to 1
                    // when a shape is drawn on the selected zone.
                    geozone.Priority = StateSwitchControl.Create(parameterId, configuration.GeozoneCollection.Priority, 0);
                }

                if (configuration.GeozoneCollection.GenerateEvent != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.GenerateEvent.ParameterType))
                    {
                        configuration.GeozoneCollection.GenerateEvent.ParameterType = "Byte";
                    }

                    geozone.EventType = StateSwitchControl.Create(parameterId + 1, configuration.GeozoneCollection.GenerateEvent, 0);
                }

                if (configuration.GeozoneCollection.EventualRecords != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.EventualRecords.ParameterType))
                    {
                        configuration.GeozoneCollection.EventualRecords.ParameterType = "Byte";
                    }

                    geozone.EventOnly = StateSwitchControl.Create(parameterId + 2, configuration.GeozoneCollection.EventualRecords, 0);
                }

                if (configuration.GeozoneCollection.ShapeType != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.ShapeType.ParameterType))
                    {
                        configuration.GeozoneCollection.ShapeType.ParameterType = "Byte";
                    }

                    // Shape type sits at +4 and frame border at +3, so the offsets do not follow
                    // the order of the fields in this method.
                    geozone.ShapeType = StateSwitchControl.Create(parameterId + 4, configuration.GeozoneCollection.ShapeType, (byte)ShapeType.Rectangle);
                }

                if (configuration.GeozoneCollection.FrameBorder != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.FrameBorder.ParameterType))
                    {
                        configuration.GeozoneCollection.FrameBorder.ParameterType = "UInt16";
                    }

                    geozone.FrameBorder = IntegerUpDownControl.Create(parameterId + 3, configuration.GeozoneCollection.FrameBorder, 1);
                }

                if (configuration.GeozoneCollection.Radius != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Radius.ParameterType))
                    {
                        configuration.GeozoneCollection.Radius.ParameterType = "UInt16";
                    }

                    // Radius is kept as an integer. ShapeConstructor divides it by 1000 to get the
                    // map radius, and OnShapeAddedCommand multiplies by 1000 on the way back.
                    geozone.Radius = IntegerUpDownControl.Create(parameterId + 5, configuration.GeozoneCollection.Radius, 5);
                }

                if (configuration.GeozoneCollection.LongitudeX1 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX1.ParameterType))
                    {
                        configuration.GeozoneCollection.LongitudeX1.ParameterType = "Double";
                    }

                    // X is longitude and Y is latitude. In circle form, X1/Y1 hold the centre and
                    // X2/Y2 are 0; in rectangle form they hold two opposite corners.
                    geozone.X1 = DoubleUpDownControl.Create(parameterId + 6, configuration.GeozoneCollection.LongitudeX1, 0);
                }

                if (configuration.GeozoneCollection.LatitudeY1 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY1.ParameterType))
                    {
                        configuration.GeozoneCollection.LatitudeY1.ParameterType = "Double";
                    }

                    geozone.Y1 = DoubleUpDownControl.Create(parameterId + 7, configuration.GeozoneCollection.LatitudeY1, 0);
                }

                if (configuration.GeozoneCollection.LongitudeX2 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX2.ParameterType))
                    {
                        configuration.GeozoneCollection.LongitudeX2.ParameterType = "Double";
                    }

                    geozone.X2 = DoubleUpDownControl.Create(parameterId + 8, configuration.GeozoneCollection.LongitudeX2, 0);
                }

                if (configuration.GeozoneCollection.LatitudeY2 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY2.ParameterType))
                    {
                        configuration.GeozoneCollection.LatitudeY2.ParameterType = "Double";
                    }

                    geozone.Y2 = DoubleUpDownControl.Create(parameterId + 9, configuration.GeozoneCollection.LatitudeY2, 0);
                }

                if (configuration.GeozoneCollection.Overspeeding != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Overspeeding.ParameterType))
                    {
                        configuration.GeozoneCollection.Overspeeding.ParameterType = "Byte";
                    }

                    geozone.Overspeeding = StateSwitchControl.Create(parameterId + 10, configuration.GeozoneCollection.Overspeeding, 0);
                }

                if (configuration.GeozoneCollection.MaxSpeed != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.MaxSpeed.ParameterType))
                    {
                        configuration.GeozoneCollection.MaxSpeed.ParameterType = "Byte";
                    }

                    geozone.MaxAllowedSpeed = IntegerUpDownControl.Create(parameterId + 11, configuration.GeozoneCollection.MaxSpeed, 90);
                }

                if (configuration.GeozoneCollection.SendSmsTo != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.ParameterType))
                    {
                        configuration.GeozoneCollection.SendSmsTo.ParameterType = "Byte";
                    }

                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.SourceBindToList))
                    {
                        configuration.GeozoneCollection.SendSmsTo.SourceBindToList = "SMS Events Numbers";
                    }

                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.Label))
                    {
                        configuration.GeozoneCollection.SendSmsTo.Label = "Send SMS to";
                    }

                    geozone.SendSmsTo = ComboBoxControl.Create(comboBoxParameterId, configuration.GeozoneCollection.SendSmsTo, 0);
                }

                if (configuration.GeozoneCollection.SmsText != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SmsText.ParameterType))
                    {
                        configuration.GeozoneCollection.SmsText.ParameterType = "String";
                    }

                    // The default SMS text numbers zones from 1, so index 0 gets "Geozone Zone 1".
                    geozone.SmsText = TextBoxControl.Create(textBoxParameterId, configuration.GeozoneCollection.SmsText, $"Geozone Zone {i + 1}");
                }


                // Adding the zone raises Zones_CollectionChanged, which appends its map item, so
                // MapShapes grows in the same order as Zones.
                Model.Zones.Add(geozone);
            }

            if (configuration.OutputControl != null)
            {
                // The output control uses its own ParameterId from the configuration, not a zone
                // block.
                Model.OutputControl = StateSwitchControl.Create(configuration.OutputControl.ParameterId, configuration.OutputControl, 0);
            }

            // Null when the configuration has no zones.
            Model.SelectedZone = Model.Zones.FirstOrDefault();

            return Result.Ok();
        }

        public override void OnChangedInit()
        {

        }

        /// <summary>
        /// Clears only the map items; Zones keep their entries and subscriptions.
        /// </summary>
        public override void OnChangeCleanup()
        {
            Model.MapShapes.Clear();
        }
        #endregion
        #region Privates

        /// <summary>
        /// Keeps MapShapes parallel to Zones. An add appends a map item carrying the zone's Id and
        /// selection and subscribes to the zone; a remove unsubscribes and drops the item at the
        /// zone's Id. Other actions are ignored.
        /// </summary>
        private void Zones_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var removed = e.OldItems.Cast<Geozone>().ToList();

                foreach (var geozone in removed)
                {
                    geozone.PropertyChanged -= Zone_PropertyChanged;
                    Model.MapShapes.RemoveAt(geozone.Id);
                }

            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var added = e.NewItems.Cast<Geozone>().ToList();

                foreach (var geozone in added)
                {
                    geozone.PropertyChanged += Zone_PropertyChanged;

                    // The item starts with no shape; OnLoaded or the next zone change fills in
                    // MapShape.
                    var mapGeometryItem = new MapGeometryItem
                    {
                        Id = geozone.Id,
                        IsSelected = geozone.IsSelected
                    };

                    Model.MapShapes.Add(mapGeometryItem);
                }
            }
        }

        /// <summary>
        /// Gives every map item the shape of the zone with the same Id. Zones with priority 0 or an
        /// unknown shape type get null, and First throws if a map item has no matching zone.
        /// </summary>
        private void OnLoaded()
        {
            foreach (var mapGeometry in Model.MapShapes)
            {
                mapGeometry.MapShape = _shapeConstructor.CreateMapGeometry(Model.Zones.First(x => x.Id == mapGeometry.Id));
            }
        }

        /// <summary>
        /// Takes a shape drawn or edited on the map and writes its geometry into the zone with the
        /// item's Id. It then replaces the map item's shape with one rebuilt from the stored
        /// values.
        /// </summary>
        private void OnShapeAddedCommand(MapGeometryItem mapGeometry)
        {
            // Direct indexing relies on the Id being the zone's position.
            var geozone = Model.Zones[mapGeometry.Id];
            geozone.IsSelected = mapGeometry.IsSelected;
            // The handler is detached only after IsSelected is copied, so the selection still
            // reaches the map item. Any change notices raised by the coordinate writes below do
            // not each rebuild the shape. The finally block reattaches the handler even if a write
            // throws.
            geozone.PropertyChanged -= Zone_PropertyChanged;

            var switchValueObject = geozone.Priority.Property.GetModelValue();

            // A zone with priority 0 has no shape, so drawing on the selected zone switches
            // priority to 1; without this, CreateMapGeometry below would return null.
            if (switchValueObject.ToString() == "0" && mapGeometry.MapShape != null && geozone.IsSelected)
            {
                geozone.Priority.UpdateValue(1);
            }

            try
            {
                // In circle form the centre goes to X1/Y1 and X2/Y2 are set to 0. ShapeConstructor
                // uses that zero pair to tell circle data from rectangle data.
                if (mapGeometry.MapShape is MapEllipse)
                {
                    var ellipse = mapGeometry.MapShape as MapEllipse;

                    geozone.X1.UpdateValue(ellipse.GetCenter().GetX());
                    geozone.Y1.UpdateValue(ellipse.GetCenter().GetY());
                    geozone.X2.UpdateValue(0);
                    geozone.Y2.UpdateValue(0);
                    geozone.ShapeType.UpdateValue((byte)ShapeType.Circle);
                    // The stored radius is half the ellipse width times 1000, capped at
                    // UInt32.MaxValue. For example, width 0.4 gives 200, and CreateEllipse divides
                    // 200 by 1000 to get back radius 0.2.
                    uint radius = ((ellipse.Width * 1000) / 2) < UInt32.MaxValue ? (uint)((ellipse.Width * 1000) / 2) : UInt32.MaxValue;
                    geozone.Radius.UpdateValue(radius);

                    Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
                }
                else if (mapGeometry.MapShape is MapRectangle)
                {
                    var rectangle = mapGeometry.MapShape as MapRectangle;
                    var rectangleCenter = rectangle.GetCenter();

                    // Location is one corner, and the centre lies half a width and half a height
                    // away, so doubling the halves reaches the opposite corner. For example,
                    // Location (10, 50) and centre (10.5, 49.8) give halves 0.5 and -0.2, so X1 is
                    // 10, Y1 is 49.6, X2 is 11 and Y2 is 50.
                    var widthHalf = rectangleCenter.GetX() - rectangle.Location.GetX();
                    var heightHalf = rectangleCenter.GetY() - rectangle.Location.GetY();

                    geozone.X1.UpdateValue(rectangle.Location.GetX());
                    geozone.Y1.UpdateValue(rectangle.Location.GetY() + heightHalf * 2);
                    geozone.X2.UpdateValue(rectangle.Location.GetX() + widthHalf * 2);
                    geozone.Y2.UpdateValue(rectangle.Location.GetY());
                    geozone.ShapeType.UpdateValue((byte)ShapeType.Rectangle);

                    // Radius is not used for rectangles and is reset to 0.
                    geozone.Radius.UpdateValue(0);

                    // Replaces the drawn shape on the zone's map item with the rebuilt one, which
                    // carries the Id attribute.
                    Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
                }
            }
            finally
            {
                geozone.PropertyChanged += Zone_PropertyChanged;
            }

        }

        /// <summary>
        /// Makes the clicked shape's zone the only selected one; a null item is ignored. Each
        /// IsSelected change reaches Zone_PropertyChanged, which mirrors it onto the map item.
        /// </summary>
        private void OnSelectedGeometryCommand(MapGeometryItem mapGeometry)
        {
            if (mapGeometry == null)
            {
                return;
            }

            foreach (var geozone in Model.Zones.Where(x => x.Id != mapGeometry.Id))
            {
                geozone.IsSelected = false;
            }

            Model.Zones.FirstOrDefault(x => x.Id == mapGeometry.Id).IsSelected = true;
        }

        /// <summary>
        /// Updates a zone's map item after the zone changes. IsSelected is mirrored, a ShapeType
        /// change converts the stored coordinates to the new form, Priority 0 hides the shape, and
        /// any other property rebuilds it. Senders that are not a Geozone are ignored.
        /// </summary>
        private void Zone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var zone = sender as Geozone;

            if (zone == null)
            {
                return;
            }

            if (e.PropertyName == "IsSelected")
            {
                var mapItem = Model.MapShapes[zone.Id];
                mapItem.IsSelected = zone.IsSelected;

                return;
            }

            // First the shape is built from the old coordinates under the new type, for example a
            // rectangle from circle data via CreateRectangleFromEllipse. UpdateGeozone then
            // rewrites the coordinates in the new type's form, and the shape is rebuilt from them.
            if (e.PropertyName == "ShapeType")
            {
                var value = _shapeConstructor.CreateMapGeometry(zone);
                UpdateGeozone(zone, value);
                Model.MapShapes[zone.Id].MapShape = _shapeConstructor.CreateMapGeometry(zone);
                return;
            }

            // Priority is compared as text, so any value whose string form is "0" hides the shape.
            if (e.PropertyName == "Priority")
            {
                var switchValueObject = zone.Priority.Property.GetModelValue();

                if (switchValueObject.ToString() == "0")
                {
                    Model.MapShapes[zone.Id].MapShape = null;
                }
                else
                {
                    Model.MapShapes[zone.Id].MapShape = _shapeConstructor.CreateMapGeometry(zone);
                }

                return;
            }

            // Any other property, such as a coordinate or the radius, rebuilds the shape from the
            // zone's current values.
            Model.MapShapes[zone.Id].MapShape = _shapeConstructor.CreateMapGeometry(zone);
        }

        /// <summary>
        /// Writes a shape's geometry back into the zone using the same rules as
        /// OnShapeAddedCommand; a null shape or another shape type leaves the zone unchanged.
        /// </summary>
        private void UpdateGeozone(Geozone geozone, MapShape mapShape)
        {
            if (mapShape is MapEllipse)
            {
                var ellipse = mapShape as MapEllipse;

                geozone.X1.UpdateValue(ellipse.GetCenter().GetX());
                geozone.Y1.UpdateValue(ellipse.GetCenter().GetY());
                geozone.X2.UpdateValue(0);
                geozone.Y2.UpdateValue(0);
                geozone.ShapeType.UpdateValue((byte)ShapeType.Circle);
                uint radius = ((ellipse.Width * 1000) / 2) < UInt32.MaxValue ? (uint)((ellipse.Width * 1000) / 2) : UInt32.MaxValue;
                geozone.Radius.UpdateValue(radius);
            }
            else if (mapShape is MapRectangle)
            {
                var rectangle = mapShape as MapRectangle;
                var rectangleCenter = rectangle.GetCenter();

                var widthHalf = rectangleCenter.GetX() - rectangle.Location.GetX();
                var heightHalf = rectangleCenter.GetY() - rectangle.Location.GetY();

                geozone.X1.UpdateValue(rectangle.Location.GetX());
                geozone.Y1.UpdateValue(rectangle.Location.GetY() + heightHalf * 2);
                geozone.X2.UpdateValue(rectangle.Location.GetX() + widthHalf * 2);
                geozone.Y2.UpdateValue(rectangle.Location.GetY());
                geozone.ShapeType.UpdateValue((byte)ShapeType.Rectangle);

                geozone.Radius.UpdateValue(0);
            }
        }
        #endregion
    }

    /// <summary>
    /// Builds map shapes from a zone's stored values. ShapeType picks the builder, and each builder
    /// also checks X2/Y2 to tell circle form (both 0) from rectangle form, converting when the data
    /// and the type disagree. Each shape gets an Id attribute holding the zone Id.
    /// </summary>
    class ShapeConstructor
    {
        /// <summary>
        /// Returns null when priority is 0 or the shape type is neither circle nor rectangle.
        /// </summary>
        public MapShape CreateMapGeometry(Geozone geozone)
        {
            var switchValueObject = geozone.Priority.Property.GetModelValue();

            if (switchValueObject.ToString() == "0")
            {
                return null;
            }

            var selectedType = (ShapeType)geozone.ShapeType.GetModelValue();

            switch (selectedType)
            {
                case ShapeType.Circle:
                    return CreateEllipse(geozone);
                case ShapeType.Rectangle:
                    return CreateRectangle(geozone);
            }
            return null;
        }

        /// <summary>
        /// Builds the rectangle from its two corners, passing latitude before longitude to the
        /// factory.
        /// </summary>
        private MapRectangle CreateRectangle(Geozone geozone)
        {
            var x1 = (double)geozone.X1.GetModelValue();
            var y1 = (double)geozone.Y1.GetModelValue();
            var x2 = (double)geozone.X2.GetModelValue();
            var y2 = (double)geozone.Y2.GetModelValue();

            // Both second-corner values at 0 means the coordinates are still in circle form.
            if (x2 == 0 && y2 == 0)
            {
                return CreateRectangleFromEllipse(geozone);
            }

            var mapRectangle = MapItemsFactory.GetMapRectangle(y1, x1, y2, x2);

            mapRectangle.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });

            return mapRectangle;
        }

        private MapRectangle CreateRectangleFromEllipse(Geozone geozone)
        {
            var x1 = (double)geozone.X1.GetModelValue();
            var y1 = (double)geozone.Y1.GetModelValue();
            var radius = (double)geozone.Radius.GetModelValue() / 1000;
            // This is the square inside the stored circle, with side r times the square root of 2.
            // For example, a stored radius of 1000 gives r = 1 and a side of about 1.414.
            var wh = Math.Sqrt(radius * radius * 2);

            var mapRectangle = MapItemsFactory.GetMapRectangle(y1, x1, wh);

            mapRectangle.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });

            return mapRectangle;
        }

        /// <summary>
        /// Builds the circle from centre X1/Y1 and the radius divided by 1000. If either
        /// second-corner value is non-zero, the data is in rectangle form and is converted instead.
        /// </summary>
        private MapEllipse CreateEllipse(Geozone geozone)
        {
            var x1 = (double)geozone.X1.GetModelValue();
            var y1 = (double)geozone.Y1.GetModelValue();
            var x2 = (double)geozone.X2.GetModelValue();
            var y2 = (double)geozone.Y2.GetModelValue();
            var radius = (double)geozone.Radius.GetModelValue() / 1000;

            if (x2 != 0 || y2 != 0)
            {
                return CreateEllipseFromRectangle(geozone);
            }

            var mapEllipse = MapItemsFactory.GetMapEllipse(y1, x1, radius);

            mapEllipse.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });

            return mapEllipse;
        }

        private MapEllipse CreateEllipseFromRectangle(Geozone geozone)
        {
            var x1 = (double)geozone.X1.GetModelValue();
            var y1 = (double)geozone.Y1.GetModelValue();
            var x2 = (double)geozone.X2.GetModelValue();
            var y2 = (double)geozone.Y2.GetModelValue();

            // The centre is the midpoint of the corners: X from 10 to 11 and Y from 49.6 to 50
            // give (10.5, 49.8).
            var x = x1 + (x2 - x1) / 2;
            var y = y1 + (y2 - y1) / 2;

            var mapRectangle = MapItemsFactory.GetMapRectangle(y1, x1, y2, x2);
            // The rectangle is built only to measure it. Half its diagonal is the radius of the
            // circle through all four corners, so width 3 and height 4 give 2.5.
            var radius = Math.Sqrt(mapRectangle.Width * mapRectangle.Width + mapRectangle.Height * mapRectangle.Height) / 2;

            var mapEllipse = MapItemsFactory.GetMapEllipse(y, x, radius);

            mapEllipse.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });

            return mapEllipse;
        }
    }
}
