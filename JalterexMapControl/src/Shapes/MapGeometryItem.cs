/*
 * Holds one bindable geometry entry: an Id matched against a map shape's "Id" attribute, selection
 * and zoom flags, and the shape itself. MapControlWpf listens to its PropertyChanged to show,
 * select and zoom to the shape.
 */
using DevExpress.Xpf.Map;
using Jalterex.WPF.Base;

namespace Jalterex.MapControl.Shapes
{
    public class MapGeometryItem : Model
    {
        private int _id;
        private bool _isSelected;
        private bool _zoom;
        private MapShape _mapShape;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        
        /// <summary>
        /// A one-time request: MapControlWpf zooms to the shape when it sees true, then sets it
        /// back to false.
        /// </summary>
        public bool Zoom
        {
            get => _zoom;
            set => SetProperty(ref _zoom, value);
        }

        public MapShape MapShape
        {
            get => _mapShape;
            set => SetProperty(ref _mapShape, value);
        }
    }

    public enum ShapeType : byte
    {
        Circle = 0,
        Rectangle =1,
        Polygon = 2
    }
}
