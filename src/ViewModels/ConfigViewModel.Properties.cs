/*
 * Holds the bindable state of a configuration view model: serial and measurement option lists with
 * their chosen values, device and production record fields, the shared probe, and the command
 * slots for the load, save, program and verify buttons. Most scalar setters store the value and
 * then call NotifyPropertyChanged with the property's own name so that bound controls refresh. The
 * option collections and auto-properties raise no notice when the whole instance is replaced.
 * IsEnabled and ProductionMode are computed from Probe on every read, so Probe must be assigned
 * before a view reads them. Choosing a mainstream UI entry looks up a row in ProductionDB and
 * fills four production fields from it, so ProductionDB must also be set first.
 */
using Manager.Models;

using System.Collections.ObjectModel;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        #region Configuration Tab Variables
        
        /// <summary>
        /// The setter is protected, so only this class or a derived one can change the title; no
        /// change notice is raised, so a change made after binding is not picked up by that route.
        /// </summary>
        public string TabTitle { get; protected set; }
        /// <summary>
        /// Computed on each read rather than stored: true only when Probe.Status equals CONNECTED,
        /// false for every other state. Reading it while Probe is null throws a
        /// NullReferenceException. No setter in this file raises a notice named IsEnabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (Probe.Status == MainProbe.State.CONNECTED)
                {
                    return true;
                }
                return false;
            }
        }

        private string _device_name;
        /// <summary>
        /// The string passed to NotifyPropertyChanged is the property's own name; bindings match
        /// notices by name, so a mismatch would stop the control from updating without any error.
        /// </summary>
        public string DeviceName
        {
            get { return _device_name; }
            set
            {
                _device_name = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        private string _app_name;
        public string AppName
        {
            get { return _app_name; }
            set
            {
                _app_name = value;
                NotifyPropertyChanged("AppName");
            }
        }

        private ObservableCollection<string> _baud_rates;
        /// <summary>
        /// The setter swaps the collection without a notice, so a binding made earlier keeps
        /// showing the old instance. Fill the existing collection, whose own CollectionChanged
        /// events do reach the view, or assign it before the view binds. The same holds for the
        /// other option lists below.
        /// </summary>
        public ObservableCollection<string> BaudRates
        {
            get { return _baud_rates; }
            set { _baud_rates = value; }
        }

        private ObservableCollection<string> _stop_bits;
        public ObservableCollection<string> StopBits
        {
            get { return _stop_bits; }
            set { _stop_bits = value; }
        }

        private ObservableCollection<string> _parity;
        public ObservableCollection<string> Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        private ObservableCollection<string> _data_bits;
        public ObservableCollection<string> DataBits
        {
            get { return _data_bits; }
            set { _data_bits = value; }
        }

        private ObservableCollection<string> _modbus_address;
        public ObservableCollection<string> ModbusAddress
        {
            get { return _modbus_address; }
            set { _modbus_address = value; }
        }

        private string _selected_baud_rates;
        /// <summary>
        /// The selection is kept as the displayed string, exactly as it appears in BaudRates;
        /// nothing here parses or validates it against the list.
        /// </summary>
        public string SelectedBaudRate
        {
            get { return _selected_baud_rates; }
            set
            {
                _selected_baud_rates = value;
                NotifyPropertyChanged("SelectedBaudRate");
            }
        }

        private string _selected_stop_bits;
        public string SelectedStopBit
        {
            get { return _selected_stop_bits; }
            set
            {
                _selected_stop_bits = value;
                NotifyPropertyChanged("SelectedStopBit");
            }
        }

        private string _selected_parity;
        public string SelectedParity
        {
            get { return _selected_parity; }
            set
            {
                _selected_parity = value;
                NotifyPropertyChanged("SelectedParity");
            }
        }

        private string _selected_data_bits;
        public string SelectedDataBits
        {
            get { return _selected_data_bits; }
            set
            {
                _selected_data_bits = value;
                NotifyPropertyChanged("SelectedDataBits");
            }
        }

        private string _selected_modbus_address;
        public string SelectedModbusAddress
        {
            get { return _selected_modbus_address; }
            set
            {
                _selected_modbus_address = value;
                NotifyPropertyChanged("SelectedModbusAddress");
            }
        }

        private ObservableCollection<string> _measurement_intervals;
        /// <summary>
        /// Measurement option lists follow the same pattern as the serial lists above: plain
        /// setters with no notice, each paired with a notifying Selected property further down.
        /// </summary>
        public ObservableCollection<string> MeasurementIntervals
        {
            get { return _measurement_intervals; }
            set { _measurement_intervals = value; }
        }

        private ObservableCollection<string> _measurement_times;
        public ObservableCollection<string> MeasurementTimes
        {
            get { return _measurement_times; }
            set { _measurement_times = value; }
        }

        private ObservableCollection<string> _measurement_limits;
        public ObservableCollection<string> MeasurementLimit
        {
            get { return _measurement_limits; }
            set { _measurement_limits = value; }
        }

        private ObservableCollection<string> _mams_cycle_count;
        public ObservableCollection<string> MAMSCycleCount
        {
            get { return _mams_cycle_count; }
            set { _mams_cycle_count = value; }
        }

        private ObservableCollection<string> _noise_suppression;
        public ObservableCollection<string> NoiseSuppression
        {
            get { return _noise_suppression; }
            set { _noise_suppression = value; }
        }

        private ObservableCollection<string> _transmit_power;
        public ObservableCollection<string> TransmitPower
        {
            get { return _transmit_power; }
            set { _transmit_power = value; }
        }

        private string _selected_measurement_intervals;
        /// <summary>
        /// As with the serial selections, the chosen measurement value is stored as the raw list
        /// string and is not checked against MeasurementIntervals.
        /// </summary>
        public string SelectedMeasurementIntervals
        {
            get { return _selected_measurement_intervals; }
            set
            {
                _selected_measurement_intervals = value;
                NotifyPropertyChanged("SelectedMeasurementIntervals");
            }
        }
        private string _selected_measurement_times;
        public string SelectedMeasurementTimes
        {
            get { return _selected_measurement_times; }
            set
            {
                _selected_measurement_times = value;
                NotifyPropertyChanged("SelectedMeasurementTimes");
            }
        }

        private string _selected_measurement_limits;
        public string SelectedMeasurementLimit
        {
            get { return _selected_measurement_limits; }
            set
            {
                _selected_measurement_limits = value;
                NotifyPropertyChanged("SelectedMeasurementLimit");
            }
        }

        private string _selected_mams_cycle_count;
        public string SelectedMAMSCycleCount
        {
            get { return _selected_mams_cycle_count; }
            set
            {
                _selected_mams_cycle_count = value;
                NotifyPropertyChanged("SelectedMAMSCycleCount");
            }
        }

        private string _selected_noise_suppression;
        public string SelectedNoiseSuppression
        {
            get { return _selected_noise_suppression; }
            set
            {
                _selected_noise_suppression = value;
                NotifyPropertyChanged("SelectedNoiseSuppression");
            }
        }

        private string _selected_transmit_power;
        public string SelectedTransmitPower
        {
            get { return _selected_transmit_power; }
            set
            {
                _selected_transmit_power = value;
                NotifyPropertyChanged("SelectedTransmitPower");
            }
        }

        private bool _direction_reversal;
        /// <summary>
        /// The three flags below are plain notifying booleans; nothing in this file derives them
        /// from Probe or from each other.
        /// </summary>
        public bool DirectionReversal
        {
            get { return _direction_reversal; }
            set
            {
                _direction_reversal = value;
                NotifyPropertyChanged("DirectionReversal");
            }
        }

        private bool _bidirection_velocity;
        public bool BidirectionVelocity
        {
            get { return _bidirection_velocity; }
            set
            {
                _bidirection_velocity = value;
                NotifyPropertyChanged("BidirectionVelocity");
            }
        }

        private bool _histogram_averaging;
        public bool HistogramAveraging
        {
            get { return _histogram_averaging; }
            set
            {
                _histogram_averaging = value;
                NotifyPropertyChanged("HistogramAveraging");
            }
        }

        /// <summary>
        /// Visible only when Probe.Access equals PRODUCTION, Hidden for any other level. Hidden
        /// keeps the control's layout space, unlike Collapsed. Like IsEnabled, it is computed on
        /// read and throws if Probe is null.
        /// </summary>
        public System.Windows.Visibility ProductionMode
        {
            get {
                if (Probe.Access == AccessLevels.PRODUCTION)
                {
                    return System.Windows.Visibility.Visible;
                } else {
                    return System.Windows.Visibility.Hidden;
                }
            }
        }

        #endregion
        #region Production Tab Variables
        /// <summary>
        /// Each entry must parse as an int, because SelectedMainstreamUI feeds the chosen string to
        /// int.Parse and uses the result to index ProductionDB.product_db.
        /// </summary>
        public ObservableCollection<string> AvailableMUIs { get; set; }

        private string _selected_mainstream_ui;
        /// <summary>
        /// Reading returns the stored string. Setting it also fills the production fields from the
        /// matching database row, and no notice is raised for SelectedMainstreamUI itself.
        /// </summary>
        public string SelectedMainstreamUI { get {
                return _selected_mainstream_ui;
            } set {
                _selected_mainstream_ui = value;
                // Each lookup parses the selection again and indexes product_db with it: column 3
                // is formatted as dd/MM/yyyy, column 4 gives PCBVersion and column 2 gives
                // MfrSerialNumber. A non-numeric string throws FormatException and null throws
                // ArgumentNullException. Because the four assignments run in order, a failure on a
                // later one leaves the earlier fields already updated.
                MfrDate = ProductionDB.product_db[int.Parse(_selected_mainstream_ui)][3].ToString("dd/MM/yyyy");
                PCBVersion = ProductionDB.product_db[int.Parse(_selected_mainstream_ui)][4].ToString();
                MfrSerialNumber = ProductionDB.product_db[int.Parse(_selected_mainstream_ui)][2].ToString();
                // Only the first 8 characters of column 10 are kept. For example, a 12-character
                // value yields its first 8 characters, while a value shorter than 8 makes
                // Substring throw ArgumentOutOfRangeException after the other three fields have
                // been set.
                EncryptionKey = ProductionDB.product_db[int.Parse(_selected_mainstream_ui)][10].ToString().Substring(0,8);
            } }

        /// <summary>
        /// Locale and SelectedLocale are plain auto-properties with no change notice, so a value
        /// set in code after binding does not reach the view by that route.
        /// </summary>
        public ObservableCollection<string> Locale { get; set; }
        public string SelectedLocale { get; set; }

        private string _mfr_date;
        public string MfrDate
        {
            get { return _mfr_date; }
            set
            {
                _mfr_date = value;
                NotifyPropertyChanged("MfrDate");
            }
        }

        private string _pcb_version;
        public string PCBVersion
        {
            get { return _pcb_version; }
            set
            {
                _pcb_version = value;
                NotifyPropertyChanged("PCBVersion");
            }
        }

        private string _mfr_serial_number;
        public string MfrSerialNumber
        {
            get { return _mfr_serial_number; }
            set
            {
                _mfr_serial_number = value;
                NotifyPropertyChanged("MfrSerialNumber");
            }
        }

        private string _encryption_key;
        /// <summary>
        /// When filled through SelectedMainstreamUI, this holds only the 8-character prefix taken
        /// from the database row, never the full stored value.
        /// </summary>
        public string EncryptionKey
        {
            get { return _encryption_key; }
            set
            {
                _encryption_key = value;
                NotifyPropertyChanged("EncryptionKey");
            }
        }

        private string _build_date;
        /// <summary>
        /// SelectedMainstreamUI does not set this field or the three that follow it; each is a
        /// plain notifying string.
        /// </summary>
        public string BuildDate
        {
            get { return _build_date; }
            set
            {
                _build_date = value;
                NotifyPropertyChanged("BuildDate");
            }
        }

        private string _fw_version;
        public string FWVersion
        {
            get { return _fw_version; }
            set
            {
                _fw_version = value;
                NotifyPropertyChanged("FWVersion");
            }
        }

        private string _device_serial_number;
        public string DeviceSerialNumber
        {
            get { return _device_serial_number; }
            set
            {
                _device_serial_number = value;
                NotifyPropertyChanged("DeviceSerialNumber");
            }
        }

        private string _device_locale;
        public string DeviceLocale
        {
            get { return _device_locale; }
            set
            {
                _device_locale = value;
                NotifyPropertyChanged("DeviceLocale");
            }
        }

        /// <summary>
        /// It must be assigned before SelectedMainstreamUI is set, since that setter indexes
        /// ProductionDB.product_db; a null ProductionDB there throws a NullReferenceException.
        /// Replacing it raises no notice.
        /// </summary>
        public Database ProductionDB { get; set; }
        #endregion
        #region Shared Variables
        private MainProbe _probe;
        /// <summary>
        /// Setting Probe raises a notice only for "Probe". IsEnabled and ProductionMode read it on
        /// every get, but this setter raises no notice under their names.
        /// </summary>
        public MainProbe Probe
        {
            get { return _probe; }
            set
            {
                _probe = value;
                NotifyPropertyChanged("Probe");
            }
        }
        #endregion
        #region Buttons
        /// <summary>
        /// The command slots are plain auto-properties with no change notice, so they need to be
        /// assigned before the view binds for the buttons to pick them up.
        /// </summary>
        public System.Windows.Input.ICommand Button_LoadGeneral { get; set; }
        public System.Windows.Input.ICommand Button_SaveGeneral { get; set; }
        public System.Windows.Input.ICommand Button_LoadModbus { get; set; }
        public System.Windows.Input.ICommand Button_SaveModbus { get; set; }
        public System.Windows.Input.ICommand Button_LoadVelocity { get; set; }
        public System.Windows.Input.ICommand Button_SaveVelocity { get; set; }
        public System.Windows.Input.ICommand Button_ProgramDevice { get; set; }
        public System.Windows.Input.ICommand Button_VerifyDevice { get; set; }
        #endregion
    }
}
