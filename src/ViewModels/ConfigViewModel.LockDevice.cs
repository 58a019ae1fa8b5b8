/*
 * Locks the attached device by publishing five Modbus holding-register writes in a fixed order to
 * the "ModbusCommsTx" channel: two password registers, a production-test register cleared to zero,
 * then two processor-lock registers. Each register's details are looked up by name in the hardware
 * file of _probe. After every write the method reads Probe.ActiveError and stops at the first
 * error, so any later writes are never sent.
 */
using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;
using System;
using System.Collections.Generic;
using System.Text;

namespace Manager.ViewModels
{
    /// <summary>
    /// This ViewModel class is the parent primary view (all other sub-views are added here) for the configuration page, and handles main control of all required config functions/commands
    /// </summary>
    public partial class ConfigViewModel : ViewModelBase
    {
        #region Private Helper Methods

        /// <summary>
        /// Sequence of messages that should be sent to the attached system to lock it
        /// </summary>
        /// <returns>TRUE if the lock was successful, FALSE if otherwise</returns>
        private bool LockDevice()
        {
            // The numeric value is cast to ushort so BitConverter returns exactly two bytes, one
            // register's worth.
            byte[] data = BitConverter.GetBytes((ushort)20292);
            // BitConverter gives the host's byte order, which on little-endian hosts is low byte
            // first; reversing makes it high byte first, the order Modbus registers carry.
            Array.Reverse(data);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() 
            { 
                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password") },
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Payload", data }
            });
            // Any code other than NONE ends the sequence here with false, before the second
            // password write is attempted.
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) 
                { return false; }

            data = BitConverter.GetBytes((ushort)20562);
            Array.Reverse(data);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() 
            { 
                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password2") },
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Payload", data }
            });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) 
                { return false; }

            // This payload is not reversed because both bytes of a short zero are 0x00, so the
            // byte order makes no difference.
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() 
            { 
                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Production_Test") },
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Payload", BitConverter.GetBytes((short)0) }
            });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) 
                { return false; }

            data = BitConverter.GetBytes((ushort)17227);
            Array.Reverse(data);
            // The processor-lock writes come only after both password writes and the
            // production-test write have passed their error checks.
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() 
            { 
                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Lock_Processor") },
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Payload", data }
            });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) 
                { return false; }

            data = BitConverter.GetBytes((ushort)19535);
            Array.Reverse(data);
            Mediator.Publish("ModbusCommsTx", new Dictionary<string, object>() 
            { 
                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Lock_Processor2") },
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Payload", data }
            });
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE) 
                { return false; }

            // True is reached only when all five writes left ActiveError at NONE.
            return true;
        }

        #endregion
    }
}
