using System;
using UI.Core.Config;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// One device parameter as a configurator control edits it: its DynamicProperty and its default.
    /// </summary>
    public abstract class ParameterControl
    {
        internal object Default;

        public DynamicProperty Property { get; internal set; }

        /// <summary>
        /// The value in the entry's ParameterType.
        /// </summary>
        public dynamic GetModelValue() => Property.GetModelValue();

        /// <summary>
        /// Raises a change only when the value changes.
        /// </summary>
        public void UpdateValue(object value)
        {
            Property.Value = value;
        }

        public void Reset()
        {
            UpdateValue(Default);
        }
    }

    public abstract class ParameterControl<TControl> : ParameterControl where TControl : ParameterControl<TControl>, new()
    {
        /// <summary>
        /// The entry's ParameterType names a System type ("Byte", "UInt16", "Double", "String", ...).
        /// </summary>
        public static TControl Create(int parameterId, ParameterConfiguration entry, object defaultValue)
        {
            var valueType = Type.GetType("System." + entry.ParameterType, true);

            return new TControl { Property = new DynamicProperty(parameterId, valueType, defaultValue), Default = defaultValue };
        }
    }

    public class StateSwitchControl : ParameterControl<StateSwitchControl>
    {
    }

    public class IntegerUpDownControl : ParameterControl<IntegerUpDownControl>
    {
    }

    public class DoubleUpDownControl : ParameterControl<DoubleUpDownControl>
    {
    }

    public class ComboBoxControl : ParameterControl<ComboBoxControl>
    {
    }

    public class TextBoxControl : ParameterControl<TextBoxControl>
    {
    }
}
