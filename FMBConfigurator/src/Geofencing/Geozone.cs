/*
 * Keeps one ParameterControl per zone setting and turns a value change in any of them into
 * PropertyChanged on the zone, named after the zone property that holds the control, so bindings
 * on the zone follow edits. Every setter passes its control through Watch, which records it for
 * Reset and subscribes to its DynamicProperty. Reset walks the recorded controls and has each put
 * back the default it was created with. IsSelected is driven from GeofencingModel.SelectedZone,
 * which sets it on one zone and clears it on the others.
 */
using System.Collections.Generic;
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// One geozone's parameters. A change of a field's value raises PropertyChanged with the field's name.
    /// </summary>
    public class Geozone : Model
    {
        /// <summary>
        /// Controls in the order they were assigned. A second assignment to the same property adds
        /// the new control and keeps the old one here and subscribed, so Reset resets both and both
        /// raise changes.
        /// </summary>
        private readonly List<ParameterControl> _fields = new List<ParameterControl>();
        private bool _isSelected;
        private StateSwitchControl _priority;
        private StateSwitchControl _eventType;
        private StateSwitchControl _eventOnly;
        private StateSwitchControl _shapeType;
        private IntegerUpDownControl _frameBorder;
        private IntegerUpDownControl _radius;
        private DoubleUpDownControl _x1;
        private DoubleUpDownControl _y1;
        private DoubleUpDownControl _x2;
        private DoubleUpDownControl _y2;
        private StateSwitchControl _overspeeding;
        private IntegerUpDownControl _maxAllowedSpeed;
        private ComboBoxControl _sendSmsTo;
        private TextBoxControl _smsText;

        /// <summary>
        /// The ushort id is widened to int in Id, so it ranges from 0 to 65535.
        /// </summary>
        public Geozone(ushort id)
        {
            Id = id;
        }

        public int Id { get; }

        /// <summary>
        /// Raised through SetProperty, not Watch, so it is neither reset by Reset nor tied to a
        /// control.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Each setter stores the very control it was given after Watch has registered it.
        /// </summary>
        public StateSwitchControl Priority { get => _priority; set => _priority = Watch(value, nameof(Priority)); }

        public StateSwitchControl EventType { get => _eventType; set => _eventType = Watch(value, nameof(EventType)); }

        public StateSwitchControl EventOnly { get => _eventOnly; set => _eventOnly = Watch(value, nameof(EventOnly)); }

        public StateSwitchControl ShapeType { get => _shapeType; set => _shapeType = Watch(value, nameof(ShapeType)); }

        public IntegerUpDownControl FrameBorder { get => _frameBorder; set => _frameBorder = Watch(value, nameof(FrameBorder)); }

        public IntegerUpDownControl Radius { get => _radius; set => _radius = Watch(value, nameof(Radius)); }

        public DoubleUpDownControl X1 { get => _x1; set => _x1 = Watch(value, nameof(X1)); }

        public DoubleUpDownControl Y1 { get => _y1; set => _y1 = Watch(value, nameof(Y1)); }

        public DoubleUpDownControl X2 { get => _x2; set => _x2 = Watch(value, nameof(X2)); }

        public DoubleUpDownControl Y2 { get => _y2; set => _y2 = Watch(value, nameof(Y2)); }

        public StateSwitchControl Overspeeding { get => _overspeeding; set => _overspeeding = Watch(value, nameof(Overspeeding)); }

        public IntegerUpDownControl MaxAllowedSpeed { get => _maxAllowedSpeed; set => _maxAllowedSpeed = Watch(value, nameof(MaxAllowedSpeed)); }

        public ComboBoxControl SendSmsTo { get => _sendSmsTo; set => _sendSmsTo = Watch(value, nameof(SendSmsTo)); }

        public TextBoxControl SmsText { get => _smsText; set => _smsText = Watch(value, nameof(SmsText)); }

        /// <summary>
        /// Puts every field back to its default.
        /// </summary>
        public void Reset()
        {
            // Each control assigns its stored Default to its DynamicProperty. The Watch handlers
            // then report every zone property whose value changed.
            foreach (var field in _fields)
            {
                field.Reset();
            }
        }

        /// <summary>
        /// Each field is set once, when the zone is built from the configuration.
        /// </summary>
        private T Watch<T>(T field, string name) where T : ParameterControl
        {
            // A null control is added here and then throws NullReferenceException at
            // field.Property.
            _fields.Add(field);
            // Any change on the DynamicProperty is reported under this one zone property name,
            // whatever property of it changed. The lambda captures name, so each control maps to
            // exactly one zone property. The handler is never removed, so the control keeps a
            // reference to the zone.
            field.Property.PropertyChanged += (s, e) => OnPropertyChanged(name);

            return field;
        }
    }
}
