/*
 * Disables the connected unit's production mode over Modbus and reports failures.
 * DisableProduction writes four fixed 16-bit values through the ModbusCommsTx message: two to the
 * manufacture password registers, then two to the production-mode registers. It checks
 * Probe.ActiveError after each write. LogError publishes an error with a pop-up request on the UI
 * thread, then sets the probe status back to CONNECTED and asks each listed view model to refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns true only when all four writes leave Probe.ActiveError at NONE; the first write
        /// that leaves an error stops the sequence and returns false, so later registers are never
        /// written.
        /// </summary>
        private bool DisableProduction()
        {
            byte[] msg1 = BitConverter.GetBytes((ushort)19525);
            // Reversing the BitConverter bytes puts the high byte first on a little-endian host,
            // which matches Modbus big-endian register order.
            Array.Reverse(msg1);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() { { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password") }, { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER }, { "Payload", msg1 } });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) return false;

            byte[] msg2 = BitConverter.GetBytes((ushort)21313);
            Array.Reverse(msg2);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() { { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password2") }, { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER }, { "Payload", msg2 } });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) return false;

            // The production-mode registers are written only after both password writes succeed.
            byte[] msg3 = BitConverter.GetBytes((ushort)17227);
            Array.Reverse(msg3);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() { { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Disable_Production_Mode") }, { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER }, { "Payload", msg3 } });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) return false;

            byte[] msg4 = BitConverter.GetBytes((ushort)19535);
            Array.Reverse(msg4);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() { { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Disable_Production_Mode2") }, { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER }, { "Payload", msg4 } });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) return false;

            return true;
        }

        private void LogError(string a_error_msg)
        {
            // Invoke blocks until the log message has been published on the UI thread, so the
            // pop-up request goes out before the status reset below.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                Dictionary<string, string> errorMsg = new Dictionary<string, string>() { { "Source", "CommsToolbar" }, { "Object", "Probe" }, { "Error", a_error_msg }, { "PopUp", "True" } };
                Mediator.Publish("LogError", errorMsg);
            });

            Probe.Status = MainProbe.State.CONNECTED;
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            // The config view is told not to refresh its options.
            Mediator.Publish("ConfigViewModelUpdateGUI", new Dictionary<string, bool>() { { "UpdateOptions", false } });
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }
    }
}
