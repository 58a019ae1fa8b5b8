/*
 * Presents a connected probe's identity, hardware and unit details as bindable strings, and lets
 * the user change the probe's access level with a four-hex-digit code. The view model holds the
 * MainProbe it is given and does not poll it. It refreshes when a "HomeViewModelUpdateGUI" message
 * arrives through the Mediator, reading values from the probe's Hardware and Unit register files.
 * Login publishes a Modbus write of the code, then a read of the access mode, maps the
 * Configuration file's Access_Mode value to an access level and broadcasts refresh messages to
 * three view models, this one included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;

namespace Manager.ViewModels
{
	public class HomeViewModel : ViewModelBase
    {
		#region Fields
		/// <summary>
		/// Each display string below stays null until the first refresh with a connected probe, and
		/// goes back to null whenever a refresh sees the probe disconnected.
		/// </summary>
		private string _probe_modbus_address;
		private string _hardware_mfr_date;
		private string _hardware_mfr_serial_number;
		private string _hardware_product_type;
		private string _hardware_version;
		private string _unit_serial_number;
		private string _unit_mfr_date;
		private string _unit_firmware_version;
		private string _unit_device_name;
		private string _unit_app_name;
		private string _unit_locale;
		private string _access_level;
		private MainProbe _probe;
		#endregion

		#region Properties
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
		/// Has no backing field and raises no change of its own, so bindings only re-read it when
		/// HomeViewModelUpdateGUI raises the notification.
		/// </summary>
		public bool IsEnabled
		{
			get => Probe.Status == MainProbe.State.CONNECTED;
		}

		/// <summary>
		/// Raises no change notification; the value is only read when the login command runs.
		/// </summary>
		public string Password
		{
			get => _password;
			set => _password = value;
		}

		public string ProbeModbusAddress
		{
			get => _probe_modbus_address;
			set
			{
				_probe_modbus_address = value;
				NotifyPropertyChanged(nameof(ProbeModbusAddress));
			}
		}

		public string HardwareMfrDate
		{
			get => _hardware_mfr_date;
			set
			{
				_hardware_mfr_date = value;
				NotifyPropertyChanged(nameof(HardwareMfrDate));
			}
		}

		public string HardwareMfrSerial
		{
			get => _hardware_mfr_serial_number;
			set
			{
				_hardware_mfr_serial_number = value;
				NotifyPropertyChanged(nameof(HardwareMfrSerial));
			}
		}

		public string HardwareProductType
		{
			get => _hardware_product_type;
			set
			{
				_hardware_product_type = value;
				NotifyPropertyChanged(nameof(HardwareProductType));
			}
		}

		public string HardwareVersion
		{
			get => _hardware_version;
			set
			{
				_hardware_version = value;
				NotifyPropertyChanged(nameof(HardwareVersion));
			}
		}

		public string UnitSerialNumber
		{
			get => _unit_serial_number;
			set
			{
				_unit_serial_number = value;
				NotifyPropertyChanged(nameof(UnitSerialNumber));
			}
		}

		public string UnitMfrDate
		{
			get => _unit_mfr_date;
			set
			{
				_unit_mfr_date = value;
				NotifyPropertyChanged(nameof(UnitMfrDate));
			}
		}

		public string UnitFirmwareVersion
		{
			get => _unit_firmware_version;
			set
			{
				_unit_firmware_version = value;
				NotifyPropertyChanged(nameof(UnitFirmwareVersion));
			}
		}

		public string UnitDeviceName
		{
			get => _unit_device_name;
			set
			{
				_unit_device_name = value;
				NotifyPropertyChanged(nameof(UnitDeviceName));
			}
		}

		public string UnitAppName
		{
			get => _unit_app_name;
			set
			{
				_unit_app_name = value;
				NotifyPropertyChanged(nameof(UnitAppName));
			}
		}

		public string UnitLocale
		{
			get => _unit_locale;
			set
			{
				_unit_locale = value;
				NotifyPropertyChanged(nameof(UnitLocale));
			}
		}

		public string AccessLevel
		{
			get => _access_level;
			set
			{
				_access_level = value;
				NotifyPropertyChanged(nameof(AccessLevel));
			}
		}

		public ICommand Button_Login { get; set; }

		private string _password = "";
		/// <summary>
		/// Taken from the resource text once, when the instance is built.
		/// </summary>
		public string TabTitle { get; protected set; } = Language.Home;
		#endregion

		public HomeViewModel(MainProbe a_probe)
		{
			_probe = a_probe;

			// ButtonIsEnabled always returns true, so the login command can run in any connection
			// state.
			Button_Login = new RelayCommand(ChangeAccessLevel, ButtonIsEnabled);
			
			// This subscription is the only path by which the display strings get filled or
			// cleared.
			Mediator.Subscribe("HomeViewModelUpdateGUI", HomeViewModelUpdateGUI);
        }

		#region Command Methods
		private bool ButtonIsEnabled() => true;

		private void ChangeAccessLevel()
		{
			Dictionary<string, string> er;
			Dictionary<string, object> dict;

			// Only the length is checked here; hex letters A to F also pass the parse below, so
			// "00AF" is accepted.
			if (Password.Length != 4)
			{
				er = new Dictionary<string, string>()
				{
					{"Source", "Home" },
					{"Object", "Access Level" },
					{"Error", "Password must be 4 digits." }
				};

				Mediator.Publish("LogError", er);
				return;
			}

			byte[] bytes;
			try
			{
				// Four hex digits always fit in a short, and values above 7FFF wrap to negative,
				// so "FFFF" gives -1 and the bytes still come out as FF FF.
				bytes = BitConverter.GetBytes(short.Parse(Password, NumberStyles.HexNumber));
			}
			catch (FormatException)
			{
				er = new Dictionary<string, string>()
				{
					{"Source", "Home" },
					{"Object", "Access Level" },
					{"Error", "Password is not a valid number." }
				};

				Mediator.Publish("LogError", er);
				return; 
			}
			
			// BitConverter uses the host's byte order; on a little-endian host "1234" gives 34 12,
			// and the reverse sends 12 34, high byte first.
			Array.Reverse(bytes);

			dict = new Dictionary<string, object>();
			dict.Add("ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER);
			dict.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Access_Code"));
			dict.Add("Payload", bytes);
			// The access code is sent as a write holding register request to the Configuration
			// file's Access_Code register.
			Mediator.Publish("ModbusCommsTx", dict);
			
			dict = new Dictionary<string, object>();
			dict.Add("ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER);
			dict.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Access_Mode"));
			Mediator.Publish("ModbusCommsTx", dict);

			// The level comes from the Access_Mode value in the Configuration file; 0 to 4 map to
			// USER through PRODUCTION, and any other value gives UNKNOWN.
			int level = _probe.Files[Language.Configuration].GetModbusRegisterValue("Access_Mode");
			switch(level)
			{
				case 0:
					Probe.Access = AccessLevels.USER;
					break;
				case 1:
					Probe.Access = AccessLevels.ENGINEER;
					break;
				case 2:
					Probe.Access = AccessLevels.ADMIN;
					break;
				case 3:
					Probe.Access = AccessLevels.SERVICE;
					break;
				case 4:
					Probe.Access = AccessLevels.PRODUCTION;
					break;
				default:
					Probe.Access = AccessLevels.UNKNOWN;
					break;
			}

			Mediator.Publish("CommsViewModelUpdateGUI", null);
			// This instance subscribes to this message, so the step also refreshes its own
			// AccessLevel text from the new Probe.Access.
			Mediator.Publish("HomeViewModelUpdateGUI", null);
			Mediator.Publish("ModbusViewModelUpdateGUI", null);
		}
		#endregion

		#region HomeViewModel Methods
		public void HomeViewModelUpdateGUI(object arg)
		{
			// Raised first, so controls bound to the probe and to IsEnabled update even when the
			// disconnected branch returns early.
			NotifyPropertyChanged(nameof(Probe));
			NotifyPropertyChanged(nameof(IsEnabled));

			if (_probe.Status == MainProbe.State.DISCONNECTED)
			{
				ProbeModbusAddress = null;
				HardwareMfrDate = null;
				HardwareMfrSerial = null;
				HardwareProductType = null;
				HardwareVersion = null;
				UnitSerialNumber = null;
				UnitMfrDate = null;
				UnitFirmwareVersion = null;
				UnitDeviceName = null;
				UnitAppName = null;
				UnitLocale = null;
				AccessLevel = null;

				return;
			}

			ProbeModbusAddress = Probe.ModbusAddr.ToString();

			// If the hardware date throws, the unit date is skipped too, and both keep their
			// previous values; the failure only goes to Trace.
			try
			{
				HardwareMfrDate = _probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Manufacture_Date").ToString("d");
				UnitMfrDate = _probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Manufacture_Date").ToString("d");
			}
			catch (Exception)
			{
				Trace.WriteLine("Cannot parse dates.");
			}

			// These reads sit outside the try, so an exception from any of them stops the refresh
			// partway, leaving later fields at their old values.
			HardwareMfrSerial = _probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Serial_Number");
			HardwareProductType = _probe.Files[Language.Hardware].GetModbusRegisterValue("Product_Type");
			HardwareVersion = _probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Version");
			UnitSerialNumber = _probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Serial_Number");
			UnitFirmwareVersion = _probe.Files[Language.Unit].GetModbusRegisterValue("Firmware_Version");
			UnitDeviceName = _probe.Files[Language.Unit].GetModbusRegisterValue("Device_Name");
			UnitAppName = _probe.Files[Language.Unit].GetModbusRegisterValue("Application_Name");

			int device_locale = (int)_probe.Files[Language.Unit].GetModbusRegisterValue("Device_Locale");
			// Numbers 0 to 8 map to two-letter region codes; for example 6 gives "US", and
			// anything else, such as 9, shows "Unknown".
			switch(device_locale)
			{
				case 0:
					UnitLocale = "UK";
					break;
				case 1:
					UnitLocale = "FR";
					break;
				case 2:
					UnitLocale = "IT";
					break;
				case 3:
					UnitLocale = "CL";
					break;
				case 4:
					UnitLocale = "JP";
					break;
				case 5:
					UnitLocale = "ES";
					break;
				case 6:
					UnitLocale = "US";
					break;
				case 7:
					UnitLocale = "KR";
					break;
				case 8:
					UnitLocale = "PT";
					break;
				default:
					UnitLocale = "Unknown";
					break;
			}

			// Uses the level last stored on the probe, such as the one set by the login command,
			// and shows it as localized text; the fallback "Unknown" is a literal, not a resource.
			switch(Probe.Access)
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
		}
        #endregion
    }
}
