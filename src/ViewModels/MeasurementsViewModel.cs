using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Manager.Operations;
using Manager.Models;
using Manager.Resources.Languages;
using System.Windows.Threading;

namespace Manager.ViewModels
{
    /// <summary>
    /// MeasurementsViewModel.cs
    /// 
    /// The is the ViewModel to display all the data communicated back from the device
    /// </summary>
    public class MeasurementsViewModel : ViewModelBase
    {
        /// <summary>
        /// The tab name and title of the ViewModel
        /// </summary>
        public string TabTitle { get; protected set; }
        
        /// <summary>
        /// The probe whose measurements are displayed
        /// </summary>
        private MainProbe _probe;

        /// <summary>
        /// A model for the OxyPlot PlotCtontroller and Plot Model
        /// </summary>
        private OxyPlot.PlotModel _plot_model;

        /// <summary>
        /// Returns the <see cref="PlotModel"/> created by <see cref="CreatePlotModel"/>
        /// </summary>
        public OxyPlot.PlotModel PlotModel
        {
            get
            { return _plot_model; }

            set
            {
                _plot_model = value;
                NotifyPropertyChanged("PlotModel");
            }
        }

        /// <summary>
        /// The probe whose measurements are displayed, see <see cref="MainProbe"/>
        /// </summary>
        public MainProbe Probe
        {
            get => _probe;
            set
            {
                _probe = value;
                NotifyPropertyChanged("Probe");
            }
        }

        /// <summary>
        /// Enables or disables ui features which should only be accessed when a connection is established
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (Probe.Status == MainProbe.State.CONNECTED) return true;
                else return false;
            }
        }

        /// <summary>
        /// Command for the forced measurement button
        /// </summary>
        public ICommand Button_ForceMeasurement { get; set; }

        /// <summary>
        /// Command for the measurement config button
        /// </summary>
        public ICommand Button_MeasurementOptions { get; set; }

        /// <summary>
        /// The time increment for each measurement, displayed along the horizontal axis
        /// </summary>
        private double _xValue = 1;
        
        /// <summary>
        /// Holds the last values for the expsected probe resources
        /// </summary>
        private List<ChartSeries> _chartseries = new List<ChartSeries>();

        /// <summary>
        /// The timer for updating <see cref="_chartseries"/>
        /// </summary>
        private System.Timers.Timer _measurement_timer = new();

        /// <summary>
        /// Held by the tick that is running, so that ticks on the timer's pool threads do not overlap
        /// </summary>
        private readonly object _tick_lock = new object();

        /// <summary>
        /// Distance is stored internally within the application in mm. This allows conversion back and forth the units that are used by the timestamp in <see cref="Models.MainProbe"/>.
        /// </summary>
        private Dictionary<string, double> DISTANCE_CONVERSIONS = new Dictionary<string, double>()
        {
            { "mm", 1},
            { "cm", 10},
            { "m", 1000 },
            { "in", 25.4 },
            { "ft", 304.8 }
        };

        /// <summary>
        /// Time is stored internally within the application in seconds. This allows conversion back and forth the units that are used by the useroptions in <see cref="Models.MainProbe"/>.
        /// </summary>
        private Dictionary<string, double> TIME_CONVERSIONS = new Dictionary<string, double>()
        {
            { "s", 1},
            { "m", 60},
        };

        /// <summary>
        /// Temperature is stored internally within the application in Celcius Degrees. This allows conversion back and forth the units that are used by the useroptions in <see cref="Models.MainProbe"/>.
        /// </summary>
        private Dictionary<string, double> TEMPERATURE_CONVERSIONS = new Dictionary<string, double>()
        {
            { "Celsius", 5},
            { "Fahrenheit", 9}
        };

        /// <summary>
        /// The number of seconds between modbus requests for device information.
        /// </summary>
        private int _interval_timer;

        /// <summary>
        /// The window instance for the measurement options window
        /// </summary>
        private IWindowService windowServiceMeasurementOptions;

        /// <summary>
        /// Creats the instance of <see cref="WindowMeasurementOptions"/>
        /// </summary>
        private WindowMeasurementOptions windowMeasurementOptions = new WindowMeasurementOptions();

        /// <summary>
        /// The constructor for MeasurementsViewModel
        /// </summary>
        /// <param name="a_probe"><see cref="MainProbe"/></param>
        public MeasurementsViewModel(MainProbe a_probe)
        {
            TabTitle = Language.Measurements;

            _probe = a_probe;

            // Set up the UoMs on the plot for the current value, this identifies the type of data when received 
            string _velocity_key;
            string _velocity_tracker;
            // The velocity register key and the tracker's decimal places follow the selected unit.
            // In the tracker, {4} is the Y value, so m/s and ft/s show three decimals. This switch
            // has to match the one in CreatePlotModel, which re-keys the series.
            switch (Properties.Settings.Default.velocityUnits)
            {
                case "mm/s":
                    _velocity_key = "Velocity_mms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
                case "cm/s":
                    _velocity_key = "Velocity_cms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.##}";
                    break;
                case "m/s":
                    _velocity_key = "Velocity_Ms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.###}";
                    break;
                case "in/s":
                    _velocity_key = "Velocity_ins";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.##}";
                    break;
                case "ft/s":
                    _velocity_key = "Velocity_fts";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.###}";
                    break;
                case "ft/m":
                    _velocity_key = "Velocity_ftm";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
                default:
                    _velocity_key = "Velocity_mms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
            }

            // Set up the UoM
            string _temperature_key;
            switch (Properties.Settings.Default.temperatureUnits)
            {
                case "Celcius":
                    _temperature_key = "Temperature_Celsius";
                    break;
                case "Fahrenheit":
                    _temperature_key = "Temperature_Fahrenheit";
                    break;
                default:
                    _temperature_key = "Temperature_Celsius";
                    break;
            }

            // Series are added in a fixed order. Index 0 is the supply voltage, and its Datetimes
            // set the start of the time axis both here and in the tick handler.
            _chartseries.Add(new ChartSeries
            {
                Key = "Supply_Voltage",
                Title = Language.Voltage,
                UoM = "V",
                Visible = Properties.Settings.Default.voltageVisible,
                Points = new List<double>(),
                Datetimes = new List<double>(),
                Color = OxyColors.Red,
                Tracker = "{1}: {2}\n{3}: {4:0.#}"
            });
            _chartseries.Add(new ChartSeries
            {
                Key = _temperature_key,
                Title = Language.Temperature,
                UoM = Properties.Settings.Default.temperatureUnits,
                Visible = Properties.Settings.Default.temperatureVisible,
                Points = new List<double>(),
                Datetimes = new List<double>(),
                Color = OxyColors.Blue,
                Tracker = "{1}: {2}\n{3}: {4:0.#}"
            });
            _chartseries.Add(new ChartSeries
            {
                Key = "Signal_Quality",
                Title = Language.SignalQuality,
                UoM = "%",
                Visible = Properties.Settings.Default.qualityVisible,
                Points = new List<double>(),
                Datetimes = new List<double>(),
                Color = OxyColors.Orange,
                Tracker = "{1}: {2}\n{3}: {4:0.#}"
            });
            _chartseries.Add(new ChartSeries
            {
                Key = _velocity_key,
                Title = Language.Velocity,
                UoM = Properties.Settings.Default.velocityUnits,
                Visible = Properties.Settings.Default.velocityVisible,
                Points = new List<double>(),
                Datetimes = new List<double>(),
                Color = OxyColors.Green,
                Tracker = _velocity_tracker
            });


            Button_ForceMeasurement = new RelayCommand(
                ForceMeasurement, ButtonIsEnabled);

            Button_MeasurementOptions = new RelayCommand(
                OpenMeasurementOptions, ButtonIsEnabled);

            Mediator.Subscribe("RedrawPlot", RedrawPlot);
            Mediator.Subscribe("MeasurementViewModelUpdateGUI", MeasurementViewModelUpdateGUI);

            // The plot is built only after _chartseries is filled, because CreatePlotModel reads
            // it.
            PlotModel = CreatePlotModel();

            // A tick that comes while another still runs is skipped
            _measurement_timer.Elapsed += (a_sender, a_args) =>
            {
                // System.Timers.Timer raises Elapsed on pool threads and does not wait for the
                // previous handler. A read that takes longer than 1000 ms would otherwise overlap
                // the next one, so TryEnter drops that tick instead of queuing it.
                if (Monitor.TryEnter(_tick_lock))
                {
                    try
                    {
                        MeasurementTimer_Tick(a_sender, a_args);
                    }
                    finally
                    {
                        Monitor.Exit(_tick_lock);
                    }
                }
            };
            // The timer period is the base unit that the measurement interval counts in.
            _measurement_timer.Interval = 1000; // time in ms
            _measurement_timer.Start();
        }

        /// <summary>
        /// ButtonIsEnabled returns true as the buttons should never be disabled
        /// </summary>
        /// <returns></returns>
        private bool ButtonIsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Triggers a forced measurement by writing 0 to the Measurements_Complete register in the modbus file.
        /// Also sets the interval_timer so the measurements are read on the next tick
        /// </summary>
        private void ForceMeasurement()
        {
            // Modbus sends register bytes high byte first, while BitConverter gives them in the
            // platform's little-endian order, so they are reversed.
            byte[] payload = BitConverter.GetBytes((UInt16)0);
            Array.Reverse(payload);

            Dictionary<string, object> tx = new Dictionary<string, object>();
            tx.Add("Register", _probe.Files[Language.Measurements].GetModbusRegisterInfo("Measurements_Complete"));
            tx.Add("ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER);
            tx.Add("Payload", payload);
            Mediator.Publish("ModbusCommsTx", tx);

            dynamic interval = _probe.Files[Language.Configuration].GetModbusRegisterValue("Measurement_Interval");

            // Check the interval has been defined and is a valid option
            if (interval == null) return;
            // The index must lie in 0 to 11 to select from the 12-entry list below.
            if (interval < 0 || interval >= 12) return;

            List<int> interval_seconds = new List<int> { 1, 5, 10, 15, 30, 60, 300, 600, 900, 1200, 1800, 3600 };
            // Setting the count one below the interval's length means the next timer tick raises
            // it to the threshold and reads at once. For example, index 2 gives 10 s, so the count
            // is set to 9 and the next tick reaches 10.
            _interval_timer = interval_seconds[interval] - 1;
        }

        /// <summary>
        /// Creates or sets the focus to window <see cref="WindowMeasurementOptions"/>
        /// </summary>
        private void OpenMeasurementOptions()
        {
            // The service is taken once from the single window instance, and each click reuses it.
            if (windowServiceMeasurementOptions == null) windowServiceMeasurementOptions = windowMeasurementOptions;
            windowServiceMeasurementOptions.CreateWindow();
        }

        /// <summary>
        /// Called by the timer initially set up in the constructor.
        /// 
        /// Triggered every 1000ms, the function counts up to the user configured measurement interval defined in
        /// <see cref="MainProbe"/>. Then reads the modbus values specified in the _chartseries.
        /// 
        /// The higher the interval, the less accurate the trend of the measurement.
        /// 
        /// The measurements are then saved in memory for plotting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeasurementTimer_Tick(object sender, EventArgs e)
        {
            //Check the probe is connected
            if(_probe.Status != MainProbe.State.CONNECTED) return;

            // All series read in one tick share this timestamp.
            DateTime datetime = DateTime.Now;
            
            // The count is raised before the interval is checked, so it also grows on ticks where
            // the interval is missing or out of range. Interlocked is used because
            // ForceMeasurement writes the same field from the UI thread.
            Interlocked.Increment(ref _interval_timer);

            dynamic interval = _probe.Files[Language.Configuration].GetModbusRegisterValue("Measurement_Interval");

            // Check the interval has been defined and is a valid option
            if (interval == null) return;
            if (interval < 0 || interval >= 12) return;

            // Check the current count for the interval has reached the required
            List<int> interval_seconds = new List<int> { 1, 5, 10, 15, 30, 60, 300, 600, 900, 1200, 1800, 3600 };
            // The register holds an index from 0 to 11, not seconds. Each tick is about 1 s, so
            // index 6 (300) means a read on every 300th connected tick, roughly five minutes
            // apart.
            if (_interval_timer < interval_seconds[interval]) return;

            _interval_timer = 0;
            // The status stays COMMUNICATING while the registers are read, and every view is told
            // to refresh both before and after.
            Probe.Status = MainProbe.State.COMMUNICATING;
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool> { { "UpdateOptions", false } });
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);

            foreach (ChartSeries series in _chartseries)
            {
                Dictionary<string, object> tx = new Dictionary<string, object>();
                tx.Add("ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Measurements].GetModbusRegisterInfo(series.Key));

                Mediator.Publish("ModbusCommsTx", tx);

                // MsgRxd is checked straight after each request is published. The first series
                // with no reply logs the probe's active error and ends the tick. The status reset
                // to CONNECTED and the plot update below are then not reached for this tick.
                if (_probe.MsgRxd == false)
                {
                    Dictionary<string, string> error = new Dictionary<string, string> {
                            { "Source", "CommsToolbar" },
                            { "Object", "Probe"},
                    { "Error", _probe.ActiveError.ToString()} };
                    Mediator.Publish("LogError", error);
                    return;
                }

                dynamic reading = _probe.Files[Language.Measurements].GetModbusRegisterValue(series.Key);

                // Check the request was interpreted
                if (reading != null)
                {
                    // The UI thread also redraws the plot from the points
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Points and Datetimes are always added together and never for a null
                        // reading, so the two lists keep the same length. CreatePlotModel relies
                        // on this when it pairs Datetimes[i] with Points[i].
                        series.Points.Add(reading);
                        series.Datetimes.Add(DateTimeAxis.ToDouble(datetime));
                    });
                }
            }

            Probe.Status = MainProbe.State.CONNECTED;
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool> { { "UpdateOptions", false } });
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
            
            // Add the new points and adjust the axis scales of the visible series, on the UI thread that shows the plot
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (ChartSeries series in _chartseries)
                {
                    if (series.Visible && series.Points.Count > 0)
                    {
                        // Draw the lines
                        for (int i = 0; i < PlotModel.Series.Count; i++)
                        {
                            // Each ChartSeries matches its plotted line only through YAxisKey, so
                            // only the newest point is appended and the legend title shows that
                            // value.
                            if ((PlotModel.Series[i] as LineSeries).YAxisKey == series.Key)
                            {
                                (PlotModel.Series[i] as LineSeries).Points.Add(new DataPoint(DateTimeAxis.ToDouble(datetime), series.Points[(series.Points.Count - 1)]));
                                (PlotModel.Series[i] as LineSeries).Title = series.Title + " - " + series.Points[(series.Points.Count - 1)].ToString("0.0");
                            }    
                        }

                        // Adjust the Y axis scales
                        for (int i = 0; i < PlotModel.Axes.Count; i++)
                        {
                            if (PlotModel.Axes[i].Key == series.Key)
                            {

                                // The axis floor stays at 0 unless some stored point is negative.
                                if (series.Points.Min() >= 0)
                                {
                                    PlotModel.Axes[i].Minimum = 0;
                                }
                                else
                                {
                                    PlotModel.Axes[i].Minimum = series.Points.Min();
                                }

                                double temp_max_min = 0;
                                // A maximum of 0 is replaced by 100 so the axis has a range, and a
                                // negative maximum uses its magnitude. With 50 the axis top and
                                // major step become 55; with -20 they become 22.
                                if (series.Points.Max() == 0)
                                {
                                    temp_max_min = 100;
                                }
                                else if(series.Points.Max() < 0)
                                {
                                    temp_max_min = series.Points.Max() * -1;
                                }
                                else
                                {
                                    temp_max_min = series.Points.Max();
                                }

                                PlotModel.Axes[i].Maximum = temp_max_min + (temp_max_min / 10);
                                PlotModel.Axes[i].MajorStep = temp_max_min + (temp_max_min / 10);
                            }
                        }
                    }
                }

                // Adjust the minumum X value for measurements outside the current plot view
                if (_chartseries[0].Datetimes.Count > 0)
                {
                    // Axes[0] is the time axis, because CreatePlotModel adds it first. Pinning its
                    // minimum to the first stored timestamp keeps the whole history in view.
                    PlotModel.Axes[0].Minimum = _chartseries[0].Datetimes[0];
                }

                // The axis end follows the current time, so each tick extends the view to now.
                PlotModel.Axes[0].Maximum = DateTimeAxis.ToDouble(DateTime.Now);

                PlotModel.InvalidatePlot(true);
                _xValue++;
            });

            // While the first plotted line has fewer than two points, the count is set one below
            // the threshold. The next tick then reads again, so a line appears after about two
            // ticks instead of a full interval.
            if (PlotModel.Series.Count > 0 && (PlotModel.Series[0] as LineSeries).Points.Count < 2)
            {
                _interval_timer = interval_seconds[interval] - 1;
            }
        }

        /// <summary>
        /// CreatePlotModel generates a Plotmodel which is bound to the view's user interface and updates periodically with
        /// new measurements. There are a number of settings in the function which configure the features of the plot.
        /// </summary>
        /// <returns></returns>
        private OxyPlot.PlotModel CreatePlotModel()
        {
            double _chart_proportion = 1;
            double _chart_padding = 0;
            int _numVisible = 0;

            String _velocity_key;
            string _velocity_tracker;
            switch (Properties.Settings.Default.velocityUnits)
            {
                case "mm/s":
                    _velocity_key = "Velocity_mms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
                case "cm/s":
                    _velocity_key = "Velocity_cms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.##}";
                    break;
                case "m/s":
                    _velocity_key = "Velocity_Ms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.###}";
                    break;
                case "in/s":
                    _velocity_key = "Velocity_ins";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.##}";
                    break;
                case "ft/s":
                    _velocity_key = "Velocity_fts";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.###}";
                    break;
                case "ft/m":
                    _velocity_key = "Velocity_ftm";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
                default:
                    _velocity_key = "Velocity_mms";
                    _velocity_tracker = "{1}: {2}\n{3}: {4:0.#}";
                    break;
            }

            string _temperature_key;
            switch (Properties.Settings.Default.temperatureUnits)
            {
                case "Celcius":
                    _temperature_key = "Temperature_Celsius";
                    break;
                case "Fahrenheit":
                    _temperature_key = "Temperature_Fahrenheit";
                    break;
                default:
                    _temperature_key = "Temperature_Celsius";
                    break;
            }

            // Makes sure the series has the correct UoM and visiblility values
            for (int i = 0; i < _chartseries.Count; i++)
            {
                // Series are re-keyed here from the current settings, so the register read for
                // each series follows a change of units. This works only while the keys keep their
                // "Velocity" and "Temperature" prefixes, which RedrawPlot also matches on.
                if (_chartseries[i].Key.StartsWith("Velocity"))
                {
                    _chartseries[i].Key = _velocity_key;
                    _chartseries[i].Visible = Properties.Settings.Default.velocityVisible;
                    _chartseries[i].Tracker = _velocity_tracker;
                }
                if (_chartseries[i].Key.StartsWith("Signal_Quality"))
                {
                    _chartseries[i].Visible = Properties.Settings.Default.qualityVisible;
                }
                if (_chartseries[i].Key.StartsWith("Temperature"))
                {
                    _chartseries[i].Key = _temperature_key;
                    _chartseries[i].Visible = Properties.Settings.Default.temperatureVisible;
                }
                if (_chartseries[i].Key.StartsWith("Supply_Voltage"))
                {
                    _chartseries[i].Visible = Properties.Settings.Default.voltageVisible;
                }
            }

            // Count the visible series
            foreach (ChartSeries series in _chartseries)
            {
                if (series.Visible)
                {
                    _numVisible++;
                }
            }

            if (_numVisible > 1)
            {
                // The visible axes share the height with a 0.03 gap between each pair. With 3
                // visible, each gets (1 - 0.06) / 3 ≈ 0.313, giving bands 0–0.313, 0.343–0.657 and
                // 0.687–1.0.
                _chart_proportion = (1 - (0.03 * (_numVisible - 1))) / _numVisible;
                _chart_padding = 0.03;
            }
            else
            {
                _chart_proportion = 1;
                _chart_padding = 0;
            }

            PlotModel plotModel = new PlotModel();

            //This controls the starting time of the x-axis!
            double minValue;
            // The time axis starts at the first stored timestamp of series 0, or ten seconds back
            // when nothing has been stored yet.
            if (_chartseries[0].Datetimes.Count > 0)
                minValue = _chartseries[0].Datetimes[0];
            else 
                minValue = DateTimeAxis.ToDouble(DateTime.Now.AddSeconds(-10));

            plotModel.Axes.Add(new DateTimeAxis
            {
                Title = Language.Time,
                Position = AxisPosition.Bottom,
                Minimum = minValue,
                Maximum = DateTimeAxis.ToDouble(DateTime.Now),
                MinorStep = 60,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "HH:mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = true
            });

            double startPosition = 0;
            double endPosition = _chart_proportion;

            foreach (ChartSeries series in _chartseries)
            {
                if (series.Visible)
                {
                    double minimum = 0;
                    double maximum = 100;

                    //Only get min, max if there is some data
                    if (series.Points.Count > 0)
                    {
                        if (series.Points.Min() > 0)
                        {
                            minimum = 0;
                        }
                        else
                        {
                            // When the smallest point is zero or negative, the axis floor is
                            // extended by a tenth of it. For example, -20 gives -22, and exactly 0
                            // gives 0.
                            minimum = series.Points.Min() + (series.Points.Min() / 10);
                        }

                        if (series.Points.Max() < 0)
                        {
                            maximum = series.Points.Max() * -1;
                        }
                        else
                        {
                            maximum = series.Points.Max();
                        }
                        // The top of the axis is 10% above the largest magnitude, so 50 gives 55.
                        // A result of zero becomes 10 so the axis keeps a nonzero range. The tick
                        // handler uses 100 for the same case.
                        maximum = maximum + (maximum / 10);

                        if (maximum == 0)
                        {
                            maximum += 10;
                        }
                    }

                    // An axis is created for every visible series
                    plotModel.Axes.Add(new LinearAxis
                    {
                        Title = series.Title + "\n(" + series.UoM + ")",
                        Key = series.Key,
                        Minimum = minimum,
                        Maximum = maximum,
                        MajorStep = maximum,
                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dot,
                        EndPosition = endPosition,
                        StartPosition = startPosition,
                        IsZoomEnabled = false //This disables the weird scaling on mouse wheel behavior
                    });

                    //A line is plotted if there are non zero points for a series
                    if (series.Points.Count() > 0)
                    {
                        plotModel.Series.Add(new LineSeries
                        {
                            Title = series.Title + " " + series.Points[series.Points.Count - 1].ToString("0.0"),
                            YAxisKey = series.Key,
                            TrackerFormatString = series.Tracker,
                            Color = series.Color
                        });

                        for (int i = 0; i < series.Points.Count(); i++)
                        {
                            (plotModel.Series[plotModel.Series.Count - 1] as LineSeries).Points.Add(new DataPoint(series.Datetimes[i], series.Points[i]));
                        }
                    }
                    else
                    {
                        // Other wise create a stub
                        plotModel.Series.Add(new LineSeries
                        {
                            Title = series.Title,
                            YAxisKey = series.Key,
                            TrackerFormatString = series.Tracker,
                            Color = series.Color
                        }) ;
                    }

                    startPosition += _chart_proportion + _chart_padding;
                    endPosition = startPosition + _chart_proportion;

                }
            }

            plotModel.Legends.Add(new Customlegend()
            {
                LegendTitle = "Legend",
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.TopCenter,
                LegendOrientation = LegendOrientation.Horizontal,
                ShowInvisibleSeries = true,
                LegendItemOrder = LegendItemOrder.Reverse
            });

            return plotModel;
        }

        /// <summary>
        /// Called when a notification string [RedrawPlot] is published to the Mediator.
        /// 
        /// The measurement configuration also defines the units that are to be used for displaying measurement values
        /// Every time a new measurement value is published to the plot the correct units should be used.
        /// This function evaluates all the plot series and checks if the values from the plot are in the displayed UoM
        /// If they are not, the plot is recreated with converted values.
        /// </summary>
        /// <param name="arg"></param>
        public void RedrawPlot(Object arg)
        {
            double conversion = 0;
            foreach (ChartSeries series in _chartseries)
            {
                if (series.Key.StartsWith("Velocity"))
                {
                    if (series.UoM != Properties.Settings.Default.velocityUnits)
                    {
                        // A unit such as "mm/s" splits into a distance part at [0] and a time part
                        // at [1]. In "ft/m", the "m" is minutes because it is looked up in
                        // TIME_CONVERSIONS. Any unit missing from the tables throws
                        // KeyNotFoundException.
                        String[] uom_1 = series.UoM.Split('/'); //current UoM
                        String[] uom_2 = Properties.Settings.Default.velocityUnits.Split('/');

                        for (int i = 0; i < uom_2.Length; i++)
                        {
                            if (uom_2[i] != uom_1[i])
                            {   //Check if in distance uom
                                if (i == 0)
                                {
                                    // Points are divided by target/current. For mm/s to cm/s this
                                    // is 10/1, so 50 mm/s becomes 5 cm/s.
                                    conversion = DISTANCE_CONVERSIONS[uom_2[i]] / DISTANCE_CONVERSIONS[uom_1[i]];
                                }
                                //Check if in time uom
                                else if (i == 1)
                                {
                                    // The time ratio is inverted compared with distance, because
                                    // time is the divisor of the unit. For s to m it is 1/60, and
                                    // dividing by it turns 1 ft/s into 60 ft/m. When both parts
                                    // differ, both ratios are applied in turn, so 304.8 mm/s
                                    // becomes 1 ft/s and then 60 ft/m.
                                    conversion = TIME_CONVERSIONS[uom_1[i]] / TIME_CONVERSIONS[uom_2[i]];
                                }
                                for (int j = 0; j < series.Points.Count; j++)
                                {
                                    series.Points[j] = series.Points[j] / conversion;
                                }
                            }
                            // uom_1 was split before the loop, so updating UoM inside the loop
                            // does not change the comparisons above.
                            series.UoM = Properties.Settings.Default.velocityUnits;
                        }
                    }
                }
                if (series.Key.StartsWith("Temperature"))
                {
                    if (series.UoM != Properties.Settings.Default.temperatureUnits)
                    {
                        String uom_1 = series.UoM;
                        String uom_2 = Properties.Settings.Default.temperatureUnits;

                        if (uom_1 != uom_2)
                        {
                            // The table holds only the 5:9 ratio between the scales. The 32 degree
                            // offset is applied around it, so C to F gives 20 * 9/5 + 32 = 68, and
                            // F to C gives (68 - 32) * 5/9 = 20.
                            conversion = TEMPERATURE_CONVERSIONS[uom_2] / TEMPERATURE_CONVERSIONS[uom_1];
                            // Using the conversion between each temperature scale we should be able to do all operations to convert from C to F
                            // These are the equations used for Converting values from degC to degF and vice versa (see wiki)
                            // https://en.wikipedia.org/wiki/Conversion_of_units_of_temperature
                            if (TEMPERATURE_CONVERSIONS[uom_2] > TEMPERATURE_CONVERSIONS[uom_1])
                            {
                                for (int i = 0; i < series.Points.Count; i++)
                                {
                                    series.Points[i] = series.Points[i] * conversion;
                                    series.Points[i] = series.Points[i] + 32;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < series.Points.Count; i++)
                                {
                                    series.Points[i] = series.Points[i] - 32;
                                    series.Points[i] = series.Points[i] * conversion;

                                }
                            }

                            series.UoM = Properties.Settings.Default.temperatureUnits;
                        }
                    }
                }
            }

            // The plot is rebuilt from the converted points, and the setter notifies the view of
            // the new model.
            PlotModel = CreatePlotModel();
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                PlotModel.InvalidatePlot(true);
            });
        }

        /// <summary>
        /// Event handler, resets the graph when the probe is disconnected.
        /// </summary>
        /// <param name="arg"></param>
        public void MeasurementViewModelUpdateGUI(Object arg)
        {
            // IsEnabled is derived from Probe.Status, so both are raised together.
            NotifyPropertyChanged("Probe");
            NotifyPropertyChanged("IsEnabled");
            if (Probe.Status == MainProbe.State.DISCONNECTED)
            {
                foreach (ChartSeries series in _chartseries)
                {
                    // Both lists are cleared together to keep them paired. The rebuilt plot then
                    // has empty lines and a time axis starting ten seconds back.
                    series.Points.Clear();
                    series.Datetimes.Clear();
                }
                PlotModel = CreatePlotModel();
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    PlotModel.InvalidatePlot(true);
                });
            }
        }
    }
}
