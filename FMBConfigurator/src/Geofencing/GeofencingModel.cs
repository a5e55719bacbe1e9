using System.Collections.ObjectModel;
using Jalterex.MapControl.Shapes;
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// The zones and one map item per zone, at the zone's Id.
    /// </summary>
    public class GeofencingModel : Model
    {
        private Geozone _selectedZone;
        private StateSwitchControl _outputControl;

        public ObservableCollection<Geozone> Zones { get; } = new ObservableCollection<Geozone>();

        public ObservableCollection<MapGeometryItem> MapShapes { get; } = new ObservableCollection<MapGeometryItem>();

        /// <summary>
        /// Setting it marks that zone alone as selected.
        /// </summary>
        public Geozone SelectedZone
        {
            get => _selectedZone;
            set
            {
                if (SetProperty(ref _selectedZone, value))
                {
                    foreach (var zone in Zones)
                    {
                        zone.IsSelected = zone == value;
                    }
                }
            }
        }

        public StateSwitchControl OutputControl
        {
            get => _outputControl;
            set => SetProperty(ref _outputControl, value);
        }
    }
}
