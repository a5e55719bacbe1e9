using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using FMB.Configurator.Geofencing;
using FMB.Configurator.Help;
using UI.Core.Communication.Events;

namespace FMB.Configurator
{
    /// <summary>
    /// The start: reads the geofencing configuration beside the program, fills the view model and opens one window
    /// with the geofencing and help views.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            var file = Path.Combine(AppContext.BaseDirectory, "GeofencingConfiguration.json");
            var configuration = JsonConvert.DeserializeObject<GeofencingConfiguration>(File.ReadAllText(file));
            var viewModel = new GeofencingViewModel();
            viewModel.Notification += OnNotification;

            // Before the view is bound: the map control follows only the map items present when it gets them.
            viewModel.AssignParameters(configuration);

            var tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = "Geofencing", Content = new GeofencingView { DataContext = viewModel } });
            tabs.Items.Add(new TabItem { Header = "Help", Content = new HelpView() });

            app.Run(new Window { Title = "Tracker configurator", Width = 1100, Height = 750, Content = tabs });
        }

        private static void OnNotification(object sender, NotificationEventArgs e)
        {
            if (e.NotificationType != NotificationType.YesNo)
            {
                return;
            }

            if (MessageBox.Show(e.Message, e.Header, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                e.PositiveCallback?.Invoke(null);
            }
            else
            {
                e.NegativeCallback?.Invoke();
            }
        }
    }
}
