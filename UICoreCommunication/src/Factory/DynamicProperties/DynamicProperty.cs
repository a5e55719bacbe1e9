using System;
using System.Globalization;
using Jalterex.WPF.Base;

namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// A changed parameter as the connection manager stores it: its id and its value.
    /// </summary>
    public interface ITrackItem
    {
        int Id { get; }

        object Value { get; }
    }

    /// <summary>
    /// One device parameter of a given type, as a configurator control edits it.
    /// </summary>
    public class DynamicProperty : Model, ITrackItem
    {
        private object _value;

        public DynamicProperty(int id, Type valueType, object value)
        {
            Id = id;
            ValueType = valueType;
            Value = value;
        }

        public int Id { get; }

        public Type ValueType { get; }

        /// <summary>
        /// Stored in ValueType, so that an equal value given in another type raises no change.
        /// </summary>
        public object Value
        {
            get => _value;
            set => SetProperty(ref _value, Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture));
        }

        public dynamic GetModelValue() => Value;
    }
}
