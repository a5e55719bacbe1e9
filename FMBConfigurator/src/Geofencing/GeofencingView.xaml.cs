using System.Windows.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// Interaction logic for GeofencingView.xaml
    /// </summary>
    public partial class GeofencingView : UserControl
    {
        public GeofencingView()
        {
            InitializeComponent();
        }
    }
}
