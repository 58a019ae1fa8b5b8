using System.Collections.Generic;
using System.Windows;
using Manager.Models;
using Manager.Operations;
using Manager.ViewModels;

namespace Manager.Views
{
    /// <summary>
    /// The main window: the comms toolbar over the tabs. <br/>
    /// It creates the program's one <see cref="MainProbe"/> and hands it to every view model.
    /// </summary>
    public partial class MainWindow : Window
    {
        private WindowSettings _window_settings = new WindowSettings();

        /// <summary>
        /// Creates the probe, the view models and their views.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The window itself binds to error reporting, while the toolbar and tabs get their own
            // contexts below.
            DataContext = new ErrorViewModel();

            // One probe is shared by every view model, so all tabs and the toolbar see the same
            // connection and files.
            MainProbe probe = new MainProbe();
            ToolBarComms.DataContext = new CommsViewModel(probe);
            TabControlMain.ItemsSource = new List<ViewModelBase>
            {
                new HomeViewModel(probe),
                new ConfigViewModel(probe),
                new ModbusViewModel(probe),
                new MeasurementsViewModel(probe),
                new FirmwareUpdateViewModel(probe)
            };
            // Opens on the first tab, Home.
            TabControlMain.SelectedIndex = 0;
        }

        private void MenuSettings_Click(object a_sender, RoutedEventArgs a_args)
        {
            _window_settings.CreateWindow();
        }
    }
}
