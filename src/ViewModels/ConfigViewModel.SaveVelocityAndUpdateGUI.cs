/*
 * Sends the velocity selections of the configuration view model to the probe as Modbus
 * holding-register writes, and fills those selections back in from register values the probe
 * reports. SaveVelocityRegisters checks the access level, turns each selection into a 16-bit
 * value, publishes one "ModbusCommsTx" message per register and then a reboot write.
 * ConfigViewModelUpdateGUI does the reverse mapping from register values to list entries and
 * flags. The index offsets in the two methods must stay paired: Measurement_Time is saved as index
 * plus one and loaded as value minus one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Text;

using Manager.Models;
using Manager.Operations;
using Manager.Resources;
using Manager.Resources.Languages;

namespace Manager.ViewModels {
	/// <summary>
	/// Config view model.
	/// </summary>
	public partial class ConfigViewModel : ViewModelBase {
		private void SaveVelocityRegisters() {
			int _setting = 0;
			Dictionary<string, object> _data;
			Dictionary<string, string> _error_dct;

			// Accounts at USER level or lower are refused. An error with PopUp set to "True" is
			// published on "LogError", and no register is written.
			if(Probe.Access <= AccessLevels.USER) {
				Trace.WriteLine("Incorrect Access Level.");
				_error_dct = new Dictionary<string, string>() {
					{"Source", "Config" },
					{"Object", "Probe" },
					{"Error", "Incorrect Access Level. Please log into admin mode." },
					{"PopUp", "True" }
				};
				Mediator.Publish("LogError",_error_dct);
				return;
			}

			List<string> _register_sets = new() {
				"Measurement_Time",
				"Measurement_Interval",
				"Transmit_Power",
				"Noise_Suppression",
				"MAMS_Cycle_Count",
				"Velocity_Direction_Reversal",
				"Bi_Directional_Velocity",
				"Histogram_Averaging"
			};

			// Every name in the list has a case, and each case sets _setting, so no value carries
			// over from the previous register. A selection that is not found (-1) skips only that
			// register's write and leaves the probe's value as it was.
			foreach(string _register in _register_sets) {
				switch(_register) {
					case "Measurement_Time":
						_setting = GetParameterIndex(MeasurementTimes, SelectedMeasurementTimes);
						if(_setting == -1)
							continue;
						_setting++;
						break;
					case "Measurement_Interval":
						_setting = GetParameterIndex(MeasurementIntervals, SelectedMeasurementIntervals);
						if(_setting == -1)
							continue;
						break;
					case "Transmit_Power":
						_setting = GetParameterIndex(TransmitPower, SelectedTransmitPower);
						if(_setting == -1)
							continue;
						break;
					case "Noise_Suppression":
						_setting = GetParameterIndex(NoiseSuppression, SelectedNoiseSuppression);
						if(_setting == -1)
							continue;
						break;
					case "MAMS_Cycle_Count":
						_setting = GetParameterIndex(MAMSCycleCount, SelectedMAMSCycleCount);
						if(_setting == -1)
							continue;
						break;
					case "Velocity_Direction_Reversal":
						if(DirectionReversal)
							_setting = 1;
						else
							_setting = 0;
						break;
					case "Bi_Directional_Velocity":
						if(BidirectionVelocity)
							_setting = 1;
						else
							_setting = 0;
						break;
					case "Histogram_Averaging":
						if(HistogramAveraging) {
							_setting = 1;
						} else {
							_setting = 0;
						}
						break;
				}
				// The setting is turned into a two-byte Int16, and the reversal puts the high byte
				// first. For example, 3 becomes {0x00, 0x03} on a little-endian host, which
				// matches Modbus big-endian register order.
				byte[] _data_buffer = BitConverter.GetBytes(Int16.Parse(_setting.ToString()));
				Array.Reverse(_data_buffer);

				_data = new() {
					{ "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
					{ "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(_register) },
					{ "Payload", _data_buffer }
				};
				Mediator.Publish("ModbusCommsTx", _data);
			}

			//Reboot probe
			_data = new() {
				{ "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
				{ "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Reboot_Product") },
				{ "Payload", BitConverter.GetBytes(((Int16)(256))) }
			};
			// The reboot is published after all setting writes. Its payload is not reversed, so
			// 256 gives {0x00, 0x01} on a little-endian host, which reads as 1 in register order.
			Mediator.Publish("ModbusCommsTx", _data);
		}

		/// <summary>
		/// Configs the view model update GUI.
		/// </summary>
		/// <param name="arg">Argument.</param>
		public void ConfigViewModelUpdateGUI(object arg) {
			// Both notifications fire even when the option refresh below is skipped.
			NotifyPropertyChanged("Probe");
			NotifyPropertyChanged("IsEnabled");
			// A null arg means a full refresh. Otherwise arg must be a Dictionary<string,bool>
			// holding "UpdateOptions", and a false value stops after the notifications.
			if(arg != null) {
				if(!((Dictionary<string,bool>)arg)["UpdateOptions"])
					return;
			}
			if(Probe.Status != MainProbe.State.DISCONNECTED) {
				List<string> _register_names = new() {
					"Measurement_Time",
					"Measurement_Interval",
					"Transmit_Power",
					"Noise_Suppression",
					"MAMS_Cycle_Count",
					"Velocity_Direction_Reversal",
					"Bi_Directional_Velocity",
					"Histogram_Averaging",
					"Baud_Rate",
					"Stop_Bits",
					"Data_Bits",
					"Parity",
					"Modbus_Server_Address"
				};
				foreach(string _name in _register_names) {
					// A null value skips that register and keeps its current selection. Any other
					// value is cast to int and used as a list index.
					dynamic _data = _probe.Files[Language.Configuration].GetModbusRegisterValue(_name);
					if(_data != null) {
						int _index = (int)_data;

						switch(_name) {
							case "Measurement_Time":
								SelectedMeasurementTimes = MeasurementTimes[_index - 1];
								continue;
							case "Measurement_Interval":
								SelectedMeasurementIntervals = MeasurementIntervals[_index];
								continue;
							case "Transmit_Power":
								SelectedTransmitPower = TransmitPower[_index];
								continue;
							case "Noise_Suppression":
								SelectedNoiseSuppression = NoiseSuppression[_index];
								continue;
							case "MAMS_Cycle_Count":
								SelectedMAMSCycleCount = MAMSCycleCount[_index];
								continue;
							case "Velocity_Direction_Reversal":
								if(_index == 1) {
									DirectionReversal = true;
								} else {
									DirectionReversal = false;
								}
								continue;
							case "Bi_Directional_Velocity":
								if(_index == 1) {
									BidirectionVelocity = true;
								} else {
									BidirectionVelocity = false;
								}
								continue;
							case "Histogram_Averaging":
								if(_index == 1) {
									HistogramAveraging = true;
								} else {
									HistogramAveraging = false;
								}
								continue;
							case "Baud_Rate":
								SelectedBaudRate = BaudRates[_index];
								continue;
							case "Stop_Bits":
								// Stop bits are one-based: register value 1 selects StopBits[0].
								SelectedStopBit = StopBits[_index - 1];
								continue;
							case "Data_Bits":
								// Data bits are offset by eight: register value 8 selects
								// DataBits[0].
								SelectedDataBits = DataBits[_index - 8];
								continue;
							case "Parity":
								SelectedParity = Parity[_index];
								continue;
							case "Modbus_Server_Address":
								SelectedModbusAddress = _index.ToString();
								continue;
						}
					}
				}
				// The names come from the Unit file, not the Configuration file, and are trimmed
				// of padding.
				DeviceName = _probe.Files[Language.Unit].GetModbusRegisterValue("Device_Name").Trim();
				AppName = _probe.Files[Language.Unit].GetModbusRegisterValue("Application_Name").Trim();
				
			} else {
				// When disconnected, every selection is cleared to null and every flag set to
				// false, so no stale probe values stay on show.
				SelectedMeasurementTimes = null;
				SelectedMeasurementIntervals = null;
				SelectedTransmitPower = null;
				SelectedNoiseSuppression = null;
				SelectedMAMSCycleCount = null;
				DirectionReversal = false;
				BidirectionVelocity = false;
				HistogramAveraging = false;
				SelectedBaudRate = null;
				SelectedStopBit = null;
				SelectedDataBits = null;
				SelectedParity = null;
				SelectedModbusAddress = null;
				DeviceName = null;
				AppName = null;
			}
		}

		private int GetParameterIndex(ObservableCollection<string> a_list, string a_selected_item) {
			// A linear search returns the first position whose entry equals the selection by
			// ordinal string comparison. It returns -1 when there is no match, including when the
			// selection is null and the list holds no null.
			for(int _setting = 0; _setting < a_list.Count; _setting++) {
				if(a_list[_setting] == a_selected_item) {
					return _setting;
				}
			}
			return -1;

		}

		private byte[] ConvertHexStringToArray(string a_hex_string) {
			List<byte> _array = new();
			// The string is read four hex characters at a time, and the second pair is emitted
			// before the first. For example, "12AB" gives {0xAB, 0x12}, so the input is expected
			// to be a whole number of four-character groups.
			for(int _len = 0; _len < (a_hex_string.Length - 1); _len += 4) {
				_array.Add(Byte.Parse(a_hex_string.Substring(_len + 2, 2), NumberStyles.HexNumber));
				_array.Add(Byte.Parse(a_hex_string.Substring(_len, 2) , NumberStyles.HexNumber));
			}
			return _array.ToArray();
		}
	}
}
