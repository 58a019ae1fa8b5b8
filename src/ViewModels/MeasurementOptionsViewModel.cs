using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Manager.Operations;
using Manager.Properties;

namespace Manager.ViewModels
{
    /// <summary>
    /// The units and visible series of the measurements plot, kept in the settings. <br/>
    /// Saving them publishes "RedrawPlot", so the plot converts its points and is drawn again.
    /// </summary>
    public class MeasurementOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// The velocity units the plot converts between.
        /// </summary>
        public ObservableCollection<string> VelocityUnits { get; } = new ObservableCollection<string> { "mm/s", "cm/s", "m/s", "in/s", "ft/s", "ft/m" };

        /// <summary>
        /// The temperature units the plot converts between.
        /// </summary>
        public ObservableCollection<string> TemperatureUnits { get; } = new ObservableCollection<string> { "Celsius", "Fahrenheit" };

        /// <summary>
        /// The velocity unit plotted
        /// </summary>
        public string SelectedVelocityUnit { get; set; } = Settings.Default.velocityUnits;

        /// <summary>
        /// The temperature unit plotted
        /// </summary>
        public string SelectedTemperatureUnit { get; set; } = Settings.Default.temperatureUnits;

        /// <summary>
        /// Whether each series is plotted
        /// </summary>
        public bool VoltageVisible { get; set; } = Settings.Default.voltageVisible;
        public bool TemperatureVisible { get; set; } = Settings.Default.temperatureVisible;
        public bool QualityVisible { get; set; } = Settings.Default.qualityVisible;
        public bool VelocityVisible { get; set; } = Settings.Default.velocityVisible;

        /// <summary>
        /// Command that saves the options and redraws the plot
        /// </summary>
        public ICommand Button_Save { get; set; }

        /// <summary>
        /// The options as the settings hold them
        /// </summary>
        public MeasurementOptionsViewModel()
        {
            Button_Save = new RelayCommand(Save, ButtonIsEnabled);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        private void Save()
        {
            Settings.Default.velocityUnits = SelectedVelocityUnit;
            Settings.Default.temperatureUnits = SelectedTemperatureUnit;
            Settings.Default.voltageVisible = VoltageVisible;
            Settings.Default.temperatureVisible = TemperatureVisible;
            Settings.Default.qualityVisible = QualityVisible;
            Settings.Default.velocityVisible = VelocityVisible;
            Settings.Default.Save();

            Mediator.Publish("RedrawPlot", null);
        }
    }
}
