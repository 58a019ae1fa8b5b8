/*
 * Backs the configuration tab. The constructor loads the production database from the saved
 * settings path, builds the option lists the view binds to, wires the load, save, program and
 * verify commands, and subscribes to GUI refresh messages. Programming a device first checks that
 * a MUI is selected and the locale is not empty. It then runs on a background thread that marks
 * the probe as communicating, tells the view models to refresh, writes hardware info, keys and
 * unit info, and locks the device. A failed step logs the probe's active error and stops; full
 * success publishes a forced disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Manager.Models;
using Manager.Resources.Languages;
using Manager.Operations;

using MessageBox = System.Windows.MessageBox;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        public ConfigViewModel(MainProbe a_probe)
        {
            TabTitle = Language.Configuration;
            _probe = a_probe;

            ProductionDB = new Database();

            // Load returns 0 on success; any other value is only traced, so construction carries
            // on regardless.
            if(ProductionDB.Load(Properties.Settings.Default.productionDB) != 0)
            {
                Trace.WriteLine("Failed to load database.");
            }

            AvailableMUIs = new ObservableCollection<string>();

            // A MUI is offered only when element 14 of its record is neither -1 nor 1. For
            // example, a record whose element 14 is 0 is listed, while one with 1 is hidden. Keys
            // are added as strings, in the dictionary's enumeration order.
            foreach (int mui in ProductionDB.product_db.Keys)
            {
                if (!(ProductionDB.product_db[mui][14] == -1 || ProductionDB.product_db[mui][14] == 1))
                {
                    AvailableMUIs.Add(mui.ToString());
                }
            }

            Locale = new ObservableCollection<String>()
            {
                "UK",
                "IT",
                "CL",
                "JP",
                "ES",
                "US",
                "KR",
                "PT"
            };

            // Defaults to the first entry, UK, so ProgramDevice's locale check passes unless the
            // view later sets an empty string.
            SelectedLocale = Locale[0];


            BaudRates = new ObservableCollection<String>()
            {
                "2400",
                "4800",
                "9600",
                "19200",
                "38400",
                "57600",
                "115200"
            };

            StopBits = new ObservableCollection<String>()
            {
                "1",
                "2"
            };

            Parity = new ObservableCollection<String>()
            {
                Language.None,
                Language.Odd,
                Language.Even
            };

            DataBits = new ObservableCollection<String>()
            {
                "8"
            };

            ModbusAddress = new ObservableCollection<String>();

            // The loop runs from 0 to 247 inclusive, giving 248 entries.
            for (int x = 0; x <= 247; x++)
            {
                ModbusAddress.Add(x.ToString());
            }

            MAMSCycleCount = new ObservableCollection<String>()
            {
                Language.MAMS_Off,
                Language.HighLimit,
                Language.MediumLimit,
                Language.LowLimit
            };

            MeasurementIntervals = new ObservableCollection<String>()
            {
                Language.OnDemand,
                "5 " + Language.UoM_Seconds,
                "10 " + Language.UoM_Seconds,
                "15 " + Language.UoM_Seconds,
                "30 " + Language.UoM_Seconds,
                "1 " + Language.UoM_Minute,
                "5 " + Language.UoM_Minutes,
                "10 " + Language.UoM_Minutes,
                "15 " + Language.UoM_Minutes,
                "20 " + Language.UoM_Minutes,
                "30 " + Language.UoM_Minutes,
                "60 " + Language.UoM_Minutes,
            };

            MeasurementTimes = new ObservableCollection<String>()
            {
                "1 " + Language.UoM_Second,
                "2 " + Language.UoM_Seconds,
                "3 " + Language.UoM_Seconds,
                "4 " + Language.UoM_Seconds,
                "5 " + Language.UoM_Seconds,
                "6 " + Language.UoM_Seconds,
                "7 " + Language.UoM_Seconds,
                "8 " + Language.UoM_Seconds,
                "9 " + Language.UoM_Seconds,
                "10 " + Language.UoM_Seconds
            };

            MeasurementLimit = new ObservableCollection<String>()
            {
                Language.Off,
                Language.HighLimit,
                Language.MediumLimit,
                Language.LowLimit
            };
             
            NoiseSuppression = new ObservableCollection<String>()
            {
                Language.Low,
                Language.Medium,
                Language.High
            };

            TransmitPower = new ObservableCollection<String>()
            {
                Language.Low,
                Language.High
            };

            // Every command uses ButtonIsEnabled, which returns true, so all eight commands can
            // run whatever state the probe is in.
            Button_LoadGeneral = new RelayCommand(LoadGeneralRegisters, ButtonIsEnabled);
            Button_SaveGeneral = new RelayCommand(SaveGeneralRegisters, ButtonIsEnabled);

            Button_LoadModbus = new RelayCommand(LoadModbusRegisters, ButtonIsEnabled);
            Button_SaveModbus = new RelayCommand(SaveModbusRegisters, ButtonIsEnabled);

            Button_LoadVelocity = new RelayCommand(LoadVelocityRegisters, ButtonIsEnabled);
            Button_SaveVelocity = new RelayCommand(SaveVelocityRegisters, ButtonIsEnabled);

            Button_ProgramDevice = new RelayCommand(ProgramDevice, ButtonIsEnabled);
            Button_VerifyDevice = new RelayCommand(VerifyDevice, ButtonIsEnabled);

            // Other code, including ProgramDevice below, asks this view model to refresh by
            // publishing this message name.
            Mediator.Subscribe("ConfigViewModelUpdateGUI", ConfigViewModelUpdateGUI);
        }

        private bool ButtonIsEnabled()
        {
            return true;
        }

        private void ProgramDevice()
        {
            Trace.WriteLine("ButtonProgram_Click");

            // Checks
            if (SelectedMainstreamUI == "" || SelectedMainstreamUI == null)
            {
                MessageBox.Show("FAILED - MUI not set.");
                return;
            }
            else if (SelectedLocale == "")
            {
                MessageBox.Show("FAILED - Locale not set.");
                return;
            }

            // The work runs on a new thread, so the command returns at once and nothing waits for
            // programming to finish.
            Thread thread = new Thread(() =>
            {
                // A background thread does not keep the process alive, so closing the application
                // ends an unfinished programming run.
                Thread.CurrentThread.IsBackground = true;

                Probe.Status = MainProbe.State.COMMUNICATING;
                Mediator.Publish("CommsViewModelUpdateGUI", null);
                Mediator.Publish("HomeViewModelUpdateGUI", null);
                // The configuration refresh receives a dictionary with UpdateOptions set to false,
                // while the other view models receive null.
                Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool> {{"UpdateOptions", false}});
                Mediator.Publish("MeasurementViewModelUpdateGUI", null);
                Mediator.Publish("ModbusViewModelUpdateGUI", null);
                Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);

                // The four steps run in this fixed order, each only after the previous one
                // returned true. The first false result logs Probe.ActiveError with the step's
                // name and returns, so later steps are skipped and no disconnect is published.
                if (!ProgramHardwareFile())
                {
                    LogError($"Cannot program hardware info - {Probe.ActiveError}");
                    return;
                }

                if (!ProgramKeys())
                {
                    LogError($"Cannot program keys - {Probe.ActiveError}");
                    return;
                }

                if (!ProgramUnitFile())
                {
                    LogError($"Cannot program unit info - {Probe.ActiveError}");
                    return;
                }

                if (!LockDevice())
                {
                    LogError($"Cannot lock the device - {Probe.ActiveError}");
                    return;
                }

                // Reached only when all four steps succeeded.
                Mediator.Publish("ForceDisconnect", null);
            });

            thread.Start();
        }
    }
}
