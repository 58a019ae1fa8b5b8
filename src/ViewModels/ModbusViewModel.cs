/*
 * Backs a Modbus tab where the user picks one of four probe files and a register, asks for its
 * value, and watches a colour-coded traffic log. ModbusViewModel wraps a MainProbe and rebuilds
 * its register list from Probe.Files, keyed by the selected file name and filtered by
 * Probe.Access, when the file changes and when a "ModbusViewModelUpdateGUI" message arrives. Read
 * requests leave through the Mediator as "ModbusCommsTx", and "BackAndForthComms" messages come
 * back as log lines. The probe must already hold an entry under the Hardware name when the view
 * model is built.
 */
using Manager.Models;
using Manager.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Manager.Resources.Languages;

namespace Manager.ViewModels
{

    class ModbusPacketViewModel : ViewModelBase
    {

        public ModbusPacketViewModel()
        {
            
        }

    }

    /// <summary>
    /// One styled log line; colour and weight are kept as plain strings such as "red" or "Bold",
    /// and the weight defaults to "Normal".
    /// </summary>
    public class CommsLog
        {
            public string Text
            {
                get { return _text; }
                set { _text = value; }
            }
            public string Colour
            {
                get { return _colour; }
                set { _colour = value; }
            }
            public string FontWeight
            {
                get { return _weight; }
                set { _weight = value; }
            }
            private string _text;
            private string _colour;
            private string _weight = "Normal";
        

    }


    class ModbusViewModel : ViewModelBase
    {
        private ObservableCollection<CommsLog> _comms_log;
        private ObservableCollection<string> _files;
        /// <summary>
        /// Starts as the Hardware name so the constructor can load registers before the user picks
        /// anything; any value must be a key of Probe.Files.
        /// </summary>
        private string _selected_file = Language.Hardware;
        private ObservableCollection<string> _registers;
        private string _selected_register;
        private string _reg_val = "";
        private MainProbe _probe;
        public MainProbe Probe
        {
            get { return _probe; }
            set
            {
                _probe = value;
                NotifyPropertyChanged("Probe");
            }
        }

        /// <summary>
        /// Only the CONNECTED state counts as enabled. There is no setter to raise a change, so
        /// ModbusViewModelUpdateGUI announces it instead.
        /// </summary>
        public bool IsEnabled
        {
            get 
            {
                if (Probe.Status == MainProbe.State.CONNECTED) return true;
                return false;
            }
        }

        public string TabTitle {get; protected set;} = "Modbus";
        public ObservableCollection<CommsLog> CommsLog
        {
            get { return _comms_log; }
            set
            {
                _comms_log = value;
            }
        }
        public ObservableCollection<string> Files
        {
            get { return _files; }
            set
            {
                _files = value;
            }
        }
        public string SelectedFile
        {
            get { return _selected_file; }
            set
            {
                _selected_file = value;
                // Looking up a name that Probe.Files lacks throws, so only names from Files should
                // be assigned.
                Registers = new ObservableCollection<string>(Probe.Files[_selected_file].GetRegisterNamesByAccess(Probe.Access));
                NotifyPropertyChanged("Registers");
            }
        }
        public ObservableCollection<string> Registers
        {
            get { return _registers; }
            set
            {
                _registers = value;
                NotifyPropertyChanged("Registers");
            }
        }
        public string SelectedRegister
        {
            get { return _selected_register; }
            set { _selected_register = value; }
        }
        public string RegisterValue
        {
            get { return _reg_val; }
            set
            {
                _reg_val = value;
                NotifyPropertyChanged("RegisterValue");
            }
        }

        public ICommand Button_GetValue { get; set; }
        public ICommand Button_ClearLog { get; set; }

        public ModbusViewModel(MainProbe a_probe) : base()
        {
            _probe = a_probe;
            CommsLog = new ObservableCollection<CommsLog>();
            Files = new ObservableCollection<string> { 
                Language.Hardware,
                Language.Unit,
                Language.Configuration,
                Language.Measurements
            };
            Registers = new ObservableCollection<string>(Probe.Files[_selected_file].GetRegisterNamesByAccess(Probe.Access));
            // ButtonIsEnabled returns true unconditionally, so both commands stay executable
            // whatever the connection state.
            Button_GetValue = new RelayCommand(GetModbusValue, ButtonIsEnabled);
            Button_ClearLog = new RelayCommand(ClearLog, ButtonIsEnabled);
            Mediator.Subscribe("BackAndForthComms", OnBackAndForthComms);
            Mediator.Subscribe("ModbusViewModelUpdateGUI", ModbusViewModelUpdateGUI);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        private void GetModbusValue()
        {
            // Nothing is sent until both a file and a register are chosen.
            if (SelectedFile == null || SelectedRegister == null) return;

            // The request pairs the read-holding-register control character with the register's
            // Modbus info taken from the selected file.
            var cmd = new Dictionary<string, object>()
            {
                { "ControlChar" , MainProbe.ModbusControlChars.READ_HOLDING_REGISTER},
                { "Register" , Probe.Files[SelectedFile].GetModbusRegisterInfo(SelectedRegister) }
            };
            Mediator.Publish("ModbusCommsTx", cmd);

            // Reads whatever the probe file holds for the register right after publishing; a null
            // result leaves the previous RegisterValue shown.
            dynamic val = Probe.Files[SelectedFile].GetModbusRegisterValue(SelectedRegister);
            if (val!=null) RegisterValue = val.ToString();
        }

        public void ClearLog()
        {
            CommsLog.Clear();
        }

        public void OnBackAndForthComms(object a_msg)
        {
            string _col;
            // A payload that is not a string makes this cast throw.
            var _msg = (string)a_msg; 
            string _weight = "Normal";

            // The prefix picks the style: "Rx…" is red, "Tx…" is blue, and anything else is bold
            // black.
            if (_msg.StartsWith("Rx")) _col = "red";            
            else if (_msg.StartsWith("Tx")) _col = "blue";
            else 
                {
                _col = "black";
                _weight = "Bold";
                }


            // The log is bound to the view, so it is changed on the UI thread; Invoke blocks the
            // publishing thread until the line is added.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CommsLog.Add(new CommsLog
                {
                    Text = _msg,
                    Colour = _col,
                    FontWeight = _weight
                });
            });
        }

        public void ModbusViewModelUpdateGUI(Object arg)
        {
            NotifyPropertyChanged("Probe");
            NotifyPropertyChanged("IsEnabled");
            // Rebuilt because Probe.Access may have changed, which alters which registers are
            // listed.
            Registers = new ObservableCollection<string>(Probe.Files[SelectedFile].GetRegisterNamesByAccess(Probe.Access));
        }


    }


}
