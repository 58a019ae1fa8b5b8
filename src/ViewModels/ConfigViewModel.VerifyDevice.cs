/*
 * Checks a connected probe against the production database row picked by SelectedMainstreamUI,
 * then records the probe's unit details in that row. On a background thread it marks the probe as
 * communicating, sends Modbus read requests for the hardware and unit files, and compares three
 * hardware registers with entries 2–4 of the row. If they match and production mode is disabled,
 * it copies unit registers into the row, saves the database and marks the probe connected. Each
 * state change is followed by Mediator messages that tell every view model to refresh.
 */
using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.IO;
using Manager.Properties;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns as soon as the worker thread is started, so the caller never waits for the
        /// Modbus traffic or the database save.
        /// </summary>
        private void VerifyDevice()
        {
            Trace.WriteLine("Verify");

            // Both empty and null are rejected here. Convert.ToInt32 below would throw on an empty
            // string, and would turn null into 0, which selects row 0.
            if (SelectedMainstreamUI == "" || SelectedMainstreamUI == null)
            {
                MessageBox.Show("FAILED - MUI not set.");
                return;
            }

            // The row is read once and captured by the thread delegate. For example,
            // SelectedMainstreamUI "3" selects product_db[3], whose entries 2, 3 and 4 are the
            // expected hardware serial number, manufacture date and version.
            dynamic _config = ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)];

            new System.Threading.Thread(delegate ()
            {
                /* Mark state as communicating */
                Thread.CurrentThread.IsBackground = true;
                // The status is set before the refresh messages, so each view model redraws with
                // COMMUNICATING already in place.
                Probe.Status = MainProbe.State.COMMUNICATING;

                /* Update user interface */
                Mediator.Publish("CommsViewModelUpdateGUI", null);
                Mediator.Publish("HomeViewModelUpdateGUI", null);
                // ConfigViewModel is the only receiver given a payload; UpdateOptions is false.
                Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool>() { { "UpdateOptions", false } });
                Mediator.Publish("MeasurementViewModelUpdateGUI", null);
                Mediator.Publish("ModbusViewModelUpdateGUI", null);
                Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);

                /* Read hardware and unit files */
                Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>()
                {
                    { "ControlChar", MainProbe.ModbusControlChars.READ_FILE },
                    { "File", _probe.Files[Language.Hardware] }
                });

                // Values from this unit file are traced below and copied into the database row
                // once verification passes.
                Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>()
                {
                    { "ControlChar", MainProbe.ModbusControlChars.READ_FILE },
                    { "File", _probe.Files[Language.Unit] }
                });

                /* Compare device to production database */
                {
                    Trace.WriteLine((string)String.Format("Hardware_Serial_Number:       {0}", Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Serial_Number")));
                    Trace.WriteLine((string)String.Format("Hardware_Manufacture_Date:    {0}", Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Manufacture_Date")));
                    Trace.WriteLine((string)String.Format("Hardware_Version:             {0}", Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Version")));
                    Trace.WriteLine((string)String.Format("Unit_Serial_Number:           {0}", Probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Serial_Number")));
                    Trace.WriteLine((string)String.Format("Unit_Manufacture_Date:        {0}", Probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Manufacture_Date")));
                    Trace.WriteLine((string)String.Format("Firmware_Version:             {0}", Probe.Files[Language.Unit].GetModbusRegisterValue("Firmware_Version")));

                    // The comparison uses dynamic dispatch, and any single mismatch aborts. For
                    // example, if the serial number and date match but the version differs, the
                    // method returns before production mode is touched or the row is changed.
                    if ((Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Serial_Number") != _config[2]) ||
                        (Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Manufacture_Date") != _config[3]) ||
                        (Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Version") != _config[4]))
                    {
                        Trace.WriteLine("Device info does not match database.");
                        LogError("Device info does not match database.");
                        return;
                    }
                }

                /* Disable production mode */
                if (!DisableProduction())
                {
                    // Disable production mode failed
                    LogError(String.Format("Cannot disable production mode - {0}", Probe.ActiveError));
                    // Returning here leaves the database row and file unchanged.
                    return;
                }

                /* Populate and save production database */
                ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)][5] = Probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Serial_Number");
                ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)][6] = Probe.Files[Language.Unit].GetModbusRegisterValue("Unit_Manufacture_Date");
                ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)][9] = Probe.Files[Language.Unit].GetModbusRegisterValue("Device_Locale");
                ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)][8] = Probe.Files[Language.Unit].GetModbusRegisterValue("Firmware_Version");
                // Entry 14 is set to 1 only after the hardware check and the production-mode
                // change have both succeeded. Entries 5, 6, 8 and 9 hold the unit values read from
                // the probe.
                ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)][14] = 1;
                if (!ProductionDB.Write())
                {
                    // A failed save only shows a message; execution continues, and the probe is
                    // still marked connected.
                    MessageBox.Show("Failed to save the database.");
                }

                /* Mark state as connected */
                Probe.Status = MainProbe.State.CONNECTED;

                /* Update user interface */
                Mediator.Publish("CommsViewModelUpdateGUI", null);
                // This final refresh mirrors the one at the start, so the views leave the
                // communicating display.
                Mediator.Publish("HomeViewModelUpdateGUI", null);
                Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool>() { { "UpdateOptions", false } });
                Mediator.Publish("MeasurementViewModelUpdateGUI", null);
                Mediator.Publish("ModbusViewModelUpdateGUI", null);
                Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
            }).Start();
        }
    }
}
