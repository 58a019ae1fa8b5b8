/*
 * A WPF view model that owns the one serial link to a probe and lets the user pick the port and
 * line settings for it. Connect copies the chosen settings into the shared MainProbe, then reads
 * the Hardware, Unit, Configuration and Measurements files on a worker thread by publishing
 * "ModbusCommsTx" messages that this class handles itself. ModbusCommsTx asks ModbusPacketEncoder
 * to build packets into Probe.TxBuff, then sends and retries each one, and hands each reply in
 * Probe.RxBuff back to the encoder to parse. Probe.Status, Probe.MsgRxd and Probe.ActiveError are
 * the shared state that callers read after a request. After a connect or disconnect, Mediator
 * messages tell every view model to refresh its display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Manager.Models;
using Manager.Operations;
using Manager.Properties;
using CommunityToolkit.Mvvm.Input;
using Language = Manager.Resources.Languages.Language;

namespace Manager.ViewModels
{
    public class CommsViewModel : ViewModelBase
    {
        private ObservableCollection<ComPort> _com_ports;

        /// <summary>
        /// Setting this raises a change notification, so the whole list can be swapped at once and
        /// the bound list picks up the new port set.
        /// </summary>
        public ObservableCollection<ComPort> ComPorts
        {
            get => _com_ports;
            set
            {
                _com_ports = value;
                NotifyPropertyChanged(nameof(ComPorts));
            }
        }

        private ComPort _selected_com_port;

        /// <summary>
        /// Connect does nothing while this is null, and its Number is used as the serial port name.
        /// </summary>
        public ComPort SelectedComPort
        {
            get => _selected_com_port;
            set => _selected_com_port = value;
        }

        private ObservableCollection<ComPortOpt_BaudRate> _baud_rates;

        public ObservableCollection<ComPortOpt_BaudRate> BaudRates
        {
            get => _baud_rates;
            set => _baud_rates = value;
        }

        private ComPortOpt_BaudRate _selected_baud_rate;

        public ComPortOpt_BaudRate SelectedBaudRate
        {
            get => _selected_baud_rate;
            set
            {
                _selected_baud_rate = value;
                NotifyPropertyChanged(nameof(SelectedBaudRate));
            }
        }

        private ObservableCollection<ComPortOpt_Parity> _parities;

        public ObservableCollection<ComPortOpt_Parity> Parities
        {
            get => _parities;
            set => _parities = value;
        }

        private ComPortOpt_Parity _selected_parity;

        public ComPortOpt_Parity SelectedParity
        {
            get => _selected_parity;
            set
            {
                _selected_parity = value;
                NotifyPropertyChanged(nameof(SelectedParity));
            }
        }

        private ObservableCollection<ComPortOpt_StopBits> _stop_bits;

        public ObservableCollection<ComPortOpt_StopBits> StopBits
        {
            get => _stop_bits;
            set => _stop_bits = value;
        }

        private ComPortOpt_StopBits _selected_stop_bit;

        public ComPortOpt_StopBits SelectedStopBit
        {
            get => _selected_stop_bit;
            set
            {
                _selected_stop_bit = value;
                NotifyPropertyChanged(nameof(SelectedStopBit));
            }
        }

        private ObservableCollection<string> _data_bits;

        public ObservableCollection<string> DataBits
        {
            get => _data_bits;
            set => _data_bits = value;
        }

        private string _selected_data_bits;

        public string SelectedDataBits
        {
            get => _selected_data_bits;
            set
            {
                _selected_data_bits = value;
                NotifyPropertyChanged(nameof(SelectedDataBits));
            }
        }

        private int _selected_modbus_addr = 1;

        /// <summary>
        /// Accepts only 1 to 254 and stores 0 for anything else. For example, 255 or -3 both become
        /// 0.
        /// </summary>
        public int ModbusAddr
        {
            get => _selected_modbus_addr;
            set
            {
                if (value > 0 && value < 255)
                {
                    _selected_modbus_addr = value;
                }
                else
                {
                    _selected_modbus_addr = 0;
                }
            }
        }

        /// <summary>
        /// Caption of the connect button, switched between the Connect, Communicating, Disconnect
        /// and "Updating" texts as the probe status changes.
        /// </summary>
        private string _connect_disconnect = Language.Connect;

        public string ConnectDisconnect
        {
            get => _connect_disconnect;
            set
            {
                _connect_disconnect = value;
                NotifyPropertyChanged(nameof(ConnectDisconnect));
            }
        }

        private string _device_name;

        public string DeviceName
        {
            get => _device_name;
            set
            {
                _device_name = value;
                NotifyPropertyChanged(nameof(DeviceName));
            }
        }

        private string _access_level;

        public string AccessLevel
        {
            get => _access_level;
            set
            {
                _access_level = value;
                NotifyPropertyChanged(nameof(AccessLevel));
            }
        }

        private string _serial_number;

        public string SerialNumber
        {
            get => _serial_number;
            set
            {
                _serial_number = value;
                NotifyPropertyChanged(nameof(SerialNumber));
            }
        }

        private string _product_type;

        public string ProductType
        {
            get => _product_type;
            set
            {
                _product_type = value;
                NotifyPropertyChanged(nameof(ProductType));
            }
        }

        private Visibility _connected = Visibility.Hidden;

        /// <summary>
        /// Becomes Visible only after Connect has read all four files; set back to Hidden on any
        /// disconnect.
        /// </summary>
        public Visibility Connected
        {
            get => _connected;
            set
            {
                _connected = value;
                NotifyPropertyChanged(nameof(Connected));
            }
        }

        private MainProbe _probe;

        public MainProbe Probe
        {
            get => _probe;
            set
            {
                _probe = value;
                NotifyPropertyChanged(nameof(Probe));
            }
        }

        /// <summary>
        /// False while a request or firmware update is running. Nothing raises a notification for
        /// it when Status changes, so code that changes Status calls
        /// NotifyPropertyChanged(nameof(IsEnabled)) itself.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (Probe.Status == MainProbe.State.COMMUNICATING
                    || Probe.Status == MainProbe.State.UPDATING)
                {
                    return false;
                }

                return true;
            }
        }

        public ICommand Button_RefreshComPorts { get; set; }

        public AsyncRelayCommand Button_Connect { get; set; }

        /// <summary>
        /// One port object is used for the whole session. ModbusCommsTx opens it on demand through
        /// OpenSerialPort, and it is closed after a silent reply or on disconnect.
        /// </summary>
        private SerialPort _serialPort = new();
        /// <summary>
        /// Builds outgoing packets into Probe.TxBuff and checks replies in Probe.RxBuff.
        /// </summary>
        private ModbusPacketEncoder _modbus_packet_encoder = new();

        /// <summary>
        /// Each option list gets a default selection first, which is then replaced by the entry
        /// whose text matches the saved setting. Values with no match keep the default.
        /// </summary>
        public CommsViewModel(MainProbe a_probe)
        {
            _probe = a_probe;
            ScanComPorts();

            BaudRates = new ObservableCollection<ComPortOpt_BaudRate>
            {
                new ComPortOpt_BaudRate { Baud = "2400" },
                new ComPortOpt_BaudRate { Baud = "4800" },
                new ComPortOpt_BaudRate { Baud = "9600" },
                new ComPortOpt_BaudRate { Baud = "19200" },
                new ComPortOpt_BaudRate { Baud = "38400" },
                new ComPortOpt_BaudRate { Baud = "57600" },
                new ComPortOpt_BaudRate { Baud = "115200" }
            };
            // Index 3 is "19200", which is used when the saved baud rate is not in the list.
            SelectedBaudRate = BaudRates[3];

            for (int i = 0; i < BaudRates.Count; i++)
            {
                if (Settings.Default.baudRate.ToString() == BaudRates[i].Baud)
                {
                    SelectedBaudRate = BaudRates[i];
                }
            }

            DataBits = new ObservableCollection<string>
            {
                "8"
            };
            SelectedDataBits = DataBits[0];

            for (int i = 0; i < DataBits.Count; i++)
            {
                if (Settings.Default.databits.ToString() == DataBits[i])
                {
                    SelectedDataBits = DataBits[i];
                }
            }

            Parities = new ObservableCollection<ComPortOpt_Parity>
            {
                new ComPortOpt_Parity { Parity = Language.Odd },
                new ComPortOpt_Parity { Parity = Language.Even },
                new ComPortOpt_Parity { Parity = Language.None }
            };
            // The default is Even. Parity is saved as the text in the current UI language, so a
            // value saved under another language will not match and Even stays selected.
            SelectedParity = Parities[1];

            for (int i = 0; i < Parities.Count; i++)
            {
                if (Settings.Default.parity.ToString() == Parities[i].Parity)
                {
                    SelectedParity = Parities[i];
                }
            }

            StopBits = new ObservableCollection<ComPortOpt_StopBits>
            {
                new ComPortOpt_StopBits { StopBits = "1" },
                new ComPortOpt_StopBits { StopBits = "2" }
            };
            SelectedStopBit = StopBits[0];

            for (int i = 0; i < StopBits.Count; i++)
            {
                if (Settings.Default.stopBits.ToString() == StopBits[i].StopBits)
                {
                    SelectedStopBit = StopBits[i];
                }
            }

            // Saved addresses outside 1 to 247 fall back to 1. Values inside that range also pass
            // the ModbusAddr setter, which accepts 1 to 254.
            if (Settings.Default.modbusAddress >= 1 && Settings.Default.modbusAddress <= 247)
            {
                ModbusAddr = Settings.Default.modbusAddress;
            }
            else
            {
                ModbusAddr = 1;
            }

            Button_RefreshComPorts = new RelayCommand(ScanComPorts, ButtonIsEnabled);
            Button_Connect = new AsyncRelayCommand(Connect);

            // The handlers run whenever anyone publishes these messages, including this class
            // itself through Connect and GetModbusFiles.
            Mediator.Subscribe("ModbusCommsTx", ModbusCommsTx);
            Mediator.Subscribe("ForceDisconnect", ForceDisconnect);
            Mediator.Subscribe("CommsViewModelUpdateGUI", CommsViewModelUpdateGUI);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the port list from the ports the OS reports, giving each port its index as Id,
        /// and reselects the port saved at the last successful connect. If that port is missing,
        /// SelectedComPort keeps its previous value.
        /// </summary>
        private void ScanComPorts()
        {
            ComPorts = new ObservableCollection<ComPort>();
            string[] port_names = SerialPort.GetPortNames();

            for (int i = 0; i < port_names.Length; i++)
            {
                ComPorts.Add(new ComPort { Id = i, Number = port_names[i] });
                Trace.WriteLine("Add com port " + port_names[i]);
                if (port_names[i] == Settings.Default.comPort)
                {
                    SelectedComPort = ComPorts[i];
                }
            }
        }

        /// <summary>
        /// Toggles the link. When the status is CONNECTED, it tears the link down. Otherwise it
        /// tries to connect, and leaves the probe CONNECTED only if all four files were read.
        /// </summary>
        private async Task Connect()
        {
            if (Probe.Status == MainProbe.State.CONNECTED)
            {
                // The probe's cached data is cleared with Reset after the port closes, so other
                // views see an empty probe after their refresh.
                _serialPort.Close();
                Probe.Status = MainProbe.State.DISCONNECTED;
                ConnectDisconnect = Language.Connect;
                Connected = Visibility.Hidden;
                Probe.Reset();
            }
            else
            {
                // Returns before anything is published, so no view is refreshed when no port is
                // chosen.
                if (_selected_com_port == null)
                {
                    return;
                }

                // COMMUNICATING makes IsEnabled false for the whole connect attempt.
                Probe.Status = MainProbe.State.COMMUNICATING;
                ConnectDisconnect = Language.Communicating;
                NotifyPropertyChanged(nameof(IsEnabled));

                // OpenSerialPort reads these probe fields, not the selections, so they must be set
                // before any request is sent.
                _probe.ComPort = _selected_com_port.Number;
                _probe.BaudRate = int.Parse(_selected_baud_rate.Baud);
                _probe.DataBits = int.Parse(_selected_data_bits);

                // Parity is matched by its localized display text; any other text throws.
                if (_selected_parity.Parity == Language.Odd)
                {
                    _probe.Parity = Parity.Odd;
                }
                else if (_selected_parity.Parity == Language.Even)
                {
                    _probe.Parity = Parity.Even;
                }
                else if (_selected_parity.Parity == Language.None)
                {
                    _probe.Parity = Parity.None;
                }
                else
                {
                    throw new Exception("Cannot parse selected comm port parity.");
                }

                _probe.StopBits = _selected_stop_bit.StopBits switch
                {
                    "1" => System.IO.Ports.StopBits.One,
                    "2" => System.IO.Ports.StopBits.Two,
                    _ => throw new Exception("Cannot parse selected comm port stop bits.")
                };

                _probe.ModbusAddr = _selected_modbus_addr;

                bool connected = false;
                // The file reads block on sleeps and serial reads, so they run on a worker thread
                // while the UI thread awaits the result.
                await Task.Run(() => connected = GetModbusFiles());

                // On failure the status and caption return to disconnected and the method returns
                // early, so no refresh messages are published.
                if (!connected)
                {
                    Probe.Status = MainProbe.State.DISCONNECTED;
                    ConnectDisconnect = Language.Connect;
                    NotifyPropertyChanged(nameof(IsEnabled));
                    return;
                }

                // Available because the Configuration file was read just above. Values 0 to 4 map
                // to access levels; any other value becomes UNKNOWN.
                int access_level = Probe.Files[Language.Configuration].GetModbusRegisterValue("Access_Mode");

                Probe.Access = access_level switch
                {
                    0 => AccessLevels.USER,
                    1 => AccessLevels.ENGINEER,
                    2 => AccessLevels.ADMIN,
                    3 => AccessLevels.SERVICE,
                    4 => AccessLevels.PRODUCTION,
                    _ => AccessLevels.UNKNOWN,
                };

                Probe.Status = MainProbe.State.CONNECTED;
                ConnectDisconnect = Language.Disconnect;
                NotifyPropertyChanged(nameof(IsEnabled));
                // The port name is stored outside the try. If one of the parses below throws, the
                // settings after it keep their old values, but Save still runs.
                Settings.Default.comPort = SelectedComPort.Number;

                try
                {
                    Settings.Default.baudRate = int.Parse(SelectedBaudRate.Baud);
                    Settings.Default.databits = int.Parse(SelectedDataBits);
                    Settings.Default.parity = SelectedParity.Parity;
                    Settings.Default.stopBits = int.Parse(SelectedStopBit.StopBits);
                    Settings.Default.modbusAddress = _selected_modbus_addr;
                }
                catch (Exception)
                {
                    Trace.WriteLine("Failed to parse baud rate to an int.");
                }
                
                Settings.Default.Save();
                Connected = Visibility.Visible;
            }

            // Published after both a disconnect and a successful connect, so every view, this one
            // included, redraws from the new Probe state.
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }

        /// <summary>
        /// Same teardown as the disconnect branch of Connect. It runs for any status other than
        /// DISCONNECTED, and only logs an error when nothing is connected.
        /// </summary>
        private void ForceDisconnect(object a_dictionary)
        {
            if (Probe.Status == MainProbe.State.DISCONNECTED)
            {
                Dictionary<string, string> err = new Dictionary<string, string>
                {
                    { "Source", "CommsToolbar" },
                    { "Object", "Disconnect" },
                    { "Error", "No device connected." },
                };
                Mediator.Publish("LogError", err);
            }
            else
            {
                _serialPort.Close();
                Probe.Status = MainProbe.State.DISCONNECTED;
                ConnectDisconnect = Language.Connect;
                Connected = Visibility.Hidden;
                Probe.Reset();
            }

            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }

        /// <summary>
        /// Serves one request. The dictionary must hold "ControlChar" and whatever the encoder
        /// needs, such as "File". Success is reported through Probe.MsgRxd and Probe.ActiveError,
        /// not through a return value.
        /// </summary>
        public void ModbusCommsTx(object a_dictionary)
        {
            int packets_to_send = 0;
            Dictionary<string, object> dict = (Dictionary<string, object>)a_dictionary;

            // Returns with no state changed when the key is missing or the encoder builds no
            // packets.
            if (!dict.ContainsKey("ControlChar"))
            {
                return;
            }

            Trace.WriteLine(string.Format("ModbusCommsTx, {0}", dict["ControlChar"]));

            // Cleared so that ActiveError shows only errors from this request.
            Probe.ActiveError = MainProbe.ErrorCodes.NONE;

            // Return value is the number of packets the encoder placed in Probe.TxBuff; packet j
            // is sent as TxBuff[j].
            packets_to_send = _modbus_packet_encoder.BuildModbusMessage(Probe, dict);

            if (packets_to_send == 0)
            {
                return;
            }

            // During a firmware update the status stays UPDATING so the update view keeps its
            // state. Every exit below sets it to CONNECTED.
            if (Probe.Status != MainProbe.State.UPDATING)
            {
                Probe.Status = MainProbe.State.COMMUNICATING;
                Mediator.Publish("CommsViewModelUpdateGUI", null);
            }

            // Packets go out in order. If one packet gets no valid reply, the method returns and
            // the later packets are never sent.
            for (int j = 0; j < packets_to_send; j++)
            {
                if (Probe.Status == MainProbe.State.UPDATING)
                {
                    Mediator.Publish("UpdateFirmwareUpdateCommsLog", string.Format("Sending packet {0} out of {1}", j + 1,
                        packets_to_send));
                }

                // Up to txAttempts tries per packet. A try ends on a parsed reply, an error reply
                // or a failed open; silence or a bad parse moves on to the next try.
                for (int x = 0; x < Settings.Default.txAttempts; x++)
                {
                    // Opens the port only when it is closed. It is closed after every silent try,
                    // so a retry reopens it.
                    if (!_serialPort.IsOpen && !OpenSerialPort())
                    {
                        Mediator.Publish("BackAndForthComms", "Cannot open serial port " + _probe.ComPort);
                        Probe.Status = MainProbe.State.CONNECTED;
                        Mediator.Publish("CommsViewModelUpdateGUI", null);
                        return;
                    }

                    // A failed write is only logged; the code still listens, and a silent port
                    // then leads to the next try.
                    if (!WriteToSerialPort(Probe.TxBuff[j]))
                    {
                        Mediator.Publish("BackAndForthComms", "Cannot write to serial port " + _probe.ComPort);
                    }

                    // RxBuff is cleared and MsgRxd reset before each listen, so leftover bytes or
                    // flags from a previous try cannot count as a reply.
                    Array.Clear(Probe.RxBuff, 0, Probe.RxBuff.Length); // Clear receive buffer
                    Probe.MsgRxd = false;

                    int bytes_received = ListenToSerialPort((MainProbe.ModbusControlChars)dict["ControlChar"]);
                    
                    // Nothing arrived; the port is closed so the next try opens it fresh.
                    if (bytes_received == 0)
                    {
                        _serialPort.Close();
                        continue;
                    }

                    _probe.BytesRxd = bytes_received;

                    // When the second received byte equals 131, the reply is taken as an error
                    // reply. Its third byte chooses the error: 1, 2 and 3 map to codes, and any
                    // other value leaves ActiveError at NONE. The method returns with MsgRxd still
                    // false, so callers such as GetModbusFiles treat the request as failed.
                    if (Probe.RxBuff[1] == 131)
                    {
                        Mediator.Publish("BackAndForthComms",
                            "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                        switch (Probe.RxBuff[2])
                        {
                            case 1:
                                Probe.ActiveError = MainProbe.ErrorCodes.INVALID_FUNCTION_CODE;
                                break;
                            case 2:
                                Probe.ActiveError = MainProbe.ErrorCodes.ILLEGAL_DATA_FLAG;
                                break;
                            case 3:
                                Probe.ActiveError = MainProbe.ErrorCodes.INSUFFICIENT_PERMISSIONS;
                                break;
                        }

                        Dictionary<string, string> err = new Dictionary<string, string>
                        {
                            { "Source", "CommsToolbar" },
                            { "Object", "Probe" },
                            { "Error", Probe.ActiveError.ToString() },
                        };
                        Mediator.Publish("LogError", err);
                        Probe.Status = MainProbe.State.CONNECTED;
                        Mediator.Publish("CommsViewModelUpdateGUI", null);
                        return;
                    }
                    
                    // The encoder decides whether the reply is valid for this request and sets
                    // ActiveError when it is not. A rejected reply is logged and the packet is
                    // sent again.
                    if (!_modbus_packet_encoder.ParseModbusMessage(Probe, dict, _probe.BytesRxd))
                    {
                        Dictionary<string, string> err = new Dictionary<string, string>
                        {
                            { "Source", "CommsToolbar" },
                            { "Object", "Probe" },
                            { "Error", Probe.ActiveError.ToString() },
                        };
                        Mediator.Publish("LogError", err);
                        continue;
                    }
                    else
                    {
                        Probe.MsgRxd = true;

                        if (Probe.Status != MainProbe.State.UPDATING)
                        {
                            Mediator.Publish("BackAndForthComms",
                                "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                        }
                        else
                        {
                            Mediator.Publish("UpdateFirmwareUpdateCommsLog",
                                "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                        }

                        // Leaves the retry loop and moves on to the next packet.
                        break;
                    }
                }

                // Every try failed, so the request ends with NO_RESPONSE and the remaining packets
                // are dropped.
                if (!Probe.MsgRxd)
                {
                    Probe.ActiveError = MainProbe.ErrorCodes.NO_RESPONSE;
                    Probe.Status = MainProbe.State.CONNECTED;
                    Mediator.Publish("CommsViewModelUpdateGUI", null);
                    return;
                }
            }

            Probe.Status = MainProbe.State.CONNECTED;
            Mediator.Publish("CommsViewModelUpdateGUI", null);
        }

        /// <summary>
        /// Handles "CommsViewModelUpdateGUI". It sets the caption from Status and re-raises
        /// IsEnabled; only when CONNECTED does it refresh the device fields from the Hardware and
        /// Unit file registers.
        /// </summary>
        public void CommsViewModelUpdateGUI(object arg)
        {
            switch (Probe.Status)
            {
                case MainProbe.State.CONNECTED:
                    ConnectDisconnect = Language.Disconnect;
                    break;
                case MainProbe.State.DISCONNECTED:
                    ConnectDisconnect = Language.Connect;
                    break;
                case MainProbe.State.COMMUNICATING:
                    ConnectDisconnect = Language.Communicating;
                    break;
                case MainProbe.State.UPDATING:
                    ConnectDisconnect = "Updating";
                    break;
            }

            NotifyPropertyChanged(nameof(IsEnabled));

            if (Probe.Status == MainProbe.State.CONNECTED)
            {
                ProductType = Probe.Files[Language.Hardware].GetModbusRegisterValue("Product_Type");

                switch (Probe.Access)
                {
                    case AccessLevels.USER:
                        AccessLevel = Language.User;
                        break;
                    case AccessLevels.ENGINEER:
                        AccessLevel = Language.Engineer;
                        break;
                    case AccessLevels.ADMIN:
                        AccessLevel = Language.Admin;
                        break;
                    case AccessLevels.SERVICE:
                        AccessLevel = Language.Service;
                        break;
                    case AccessLevels.PRODUCTION:
                        AccessLevel = Language.Production;
                        break;
                    default:
                        AccessLevel = "Unknown";
                        break;
                }

                SerialNumber = Probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Serial_Number");

                DeviceName = Probe.Files[Language.Unit].GetModbusRegisterValue("Device_Name");
                // Trailing padding is trimmed from the device name for display.
                if (DeviceName != null)
                {
                    DeviceName = DeviceName.TrimEnd();
                }
            }
        }

        /// <summary>
        /// Reads the four files in a fixed order, stopping at the first one without a valid reply,
        /// and logs that error. Configuration must be among them, because Connect reads Access_Mode
        /// from it next.
        /// </summary>
        private bool GetModbusFiles()
        {
            List<string> files_to_get = new List<string>();

            files_to_get.Add(Language.Hardware);
            files_to_get.Add(Language.Unit);
            files_to_get.Add(Language.Configuration);
            files_to_get.Add(Language.Measurements);

            foreach (var file in files_to_get)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("ControlChar", MainProbe.ModbusControlChars.READ_FILE);
                dict.Add("File", Probe.Files[file]);
                // MsgRxd is checked straight after publishing, so this relies on the ModbusCommsTx
                // handler having finished the request by the time Publish returns.
                Mediator.Publish("ModbusCommsTx", dict);
                if (!Probe.MsgRxd)
                {
                    Dictionary<string, string> err = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() },
                    };
                    Mediator.Publish("LogError", err);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the line settings that Connect copied into the probe, with 10 second read and
        /// write timeouts and a 4200 byte write buffer. Any failure in setup or in Open is logged
        /// and returns false.
        /// </summary>
        private bool OpenSerialPort()
        {
            try
            {
                _serialPort.PortName = _probe.ComPort;
                _serialPort.BaudRate = _probe.BaudRate;
                _serialPort.Parity = _probe.Parity;
                _serialPort.StopBits = _probe.StopBits;
                _serialPort.WriteTimeout = 10000;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteBufferSize = 4200;
                _serialPort.DataBits = _probe.DataBits;
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> err = new Dictionary<string, string>
                {
                    { "Source", "CommsToolbar" },
                    { "Object", "SerialPort" },
                    { "Error", ex.Message },
                };
                Mediator.Publish("LogError", err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the whole packet, then logs it as dash-separated hex to the firmware update log
        /// during an update and to the comms log otherwise. A failure is logged and returns false.
        /// </summary>
        private bool WriteToSerialPort(byte[] a_tx_buff)
        {
            try
            {
                _serialPort.Write(a_tx_buff, 0, a_tx_buff.Length);

                if (Probe.Status != MainProbe.State.UPDATING)
                {
                    Mediator.Publish("BackAndForthComms", "Tx: " + BitConverter.ToString(a_tx_buff));
                }
                else
                {
                    Mediator.Publish("UpdateFirmwareUpdateCommsLog", "Tx: " + BitConverter.ToString(a_tx_buff));
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> err = new Dictionary<string, string>
                {
                    { "Source", "CommsToolbar" },
                    { "Object", "SerialPort" },
                    { "Error", ex.Message },
                };
                Mediator.Publish("LogError", err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies whatever bytes are waiting into the buffer starting at the given offset and
        /// returns how many were read. It returns 0 when nothing is waiting or when the read
        /// throws.
        /// </summary>
        private int ReadFromSerialPort(byte[] a_rx_buffer, int a_rx_buff_index)
        {
            int retVal = 0;
            int bytes_to_read = _serialPort.BytesToRead;

            if (bytes_to_read == 0)
            {
                return bytes_to_read;
            }

            // The read gets a token that cancels after 25 ms, and the call blocks on Result until
            // the read ends.
            using (CancellationTokenSource cts = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, 25)))
            {
                try
                {
                    retVal = _serialPort.BaseStream.ReadAsync(a_rx_buffer, a_rx_buff_index, bytes_to_read, cts.Token).Result;
                }
                catch (Exception e)
                {
                    Dictionary<string, string> err = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "SerialPort" },
                        { "Error", e.Message },
                    };
                    Mediator.Publish("LogError", err);
                    return 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Polls every 100 ms and appends bytes to Probe.RxBuff until the expected length is
        /// reached or the line goes quiet, then returns the total read. A quiet line also closes
        /// the port.
        /// </summary>
        private int ListenToSerialPort(MainProbe.ModbusControlChars a_ctrl_char)
        {
            // Very large starting target, so only READ_FILE, WRITE_FILE and WRITE_FIRMWARE replies
            // can end by length. Other requests always end on silence.
            int num_bytes_to_read = 100000;
            int total_bytes_read = 0;
            int since_last_read_count = 0;

            do
            {
                Thread.Sleep(100);

                since_last_read_count++;

                if (!_serialPort.IsOpen)
                {
                    Dictionary<string, string> err = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Serial Port" },
                        { "Error", "Port timed out and closed." },
                    };
                    Mediator.Publish("LogError", err);
                    return 0;
                }

                // Each read lands at offset total_bytes_read, so a reply split over several polls
                // is stored in one contiguous block.
                Probe.BytesRxd = ReadFromSerialPort(Probe.RxBuff, total_bytes_read);

                total_bytes_read += Probe.BytesRxd;

                if (Probe.BytesRxd > 0)
                {
                    since_last_read_count = 0;
                }

                if (_serialPort == null)
                {
                    return 0;
                }

                // since_last_read_count is reset by every read that returns bytes. The loop stops
                // on the sixth empty poll in a row; with no reply at all, that is also the sixth
                // poll.
                if (_probe.BytesRxd == 0 && since_last_read_count > 5) // No more to read and havent received a response in 500ms
                {
                    _serialPort.Close();
                    break;
                }
                else if (a_ctrl_char == MainProbe.ModbusControlChars.READ_FILE ||
                         a_ctrl_char == MainProbe.ModbusControlChars.WRITE_FILE)
                {
                    if (total_bytes_read >= 4)
                    {
                        // For file requests, bytes 2 and 3 of the reply give a big-endian total
                        // length. For example, 0x01 and 0x2C give 256 + 44 = 300, and the loop
                        // runs until 300 bytes are in.
                        num_bytes_to_read = ((Probe.RxBuff[2] << 8) + Probe.RxBuff[3]);
                    }
                }
                else if (a_ctrl_char == MainProbe.ModbusControlChars.WRITE_FIRMWARE)
                {
                    // A firmware write reply is taken as complete once 7 bytes have arrived.
                    num_bytes_to_read = 7;
                }
            }
            while (total_bytes_read < num_bytes_to_read);

            // May exceed the target if extra bytes arrived in the last poll, and may be short of
            // it after a silence break.
            return total_bytes_read;
        }
    }
}
