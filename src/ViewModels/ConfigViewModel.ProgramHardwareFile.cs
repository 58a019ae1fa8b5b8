/*
 * Provisions the probe's hardware file over Modbus in a fixed order. It writes a value to each of
 * two manufacture registers, reads the hardware file from the device, and sets six registers in
 * the local copy from the selected production database entry and fixed text. It then writes the
 * file back and zeroes both registers. Every step is a "ModbusCommsTx" message published through
 * the Mediator, followed by a check of Probe.ActiveError; the first error returns false, and no
 * later step is sent, including the final zeroing writes.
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
        /// Write the main hardware information file so when the probe reboots it will
        /// be properly configured, prime the unique identifier in the configuration class.
        /// </summary>
        private bool ProgramHardwareFile()
        {
            // SelectedMainstreamUI is converted to an integer to select the production entry; if
            // that conversion throws, it does so before any Modbus traffic is sent.
            var info = ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)];
            // BitConverter yields the bytes in machine order, low byte first on little-endian
            // hosts, so 0x4F44 becomes {0x44, 0x4F}. Reversing gives {0x4F, 0x44}, the
            // high-byte-first order that Modbus uses for register values.
            var unlock = BitConverter.GetBytes((ushort)20292); // 0x4F44, reversed
            Array.Reverse(unlock);
            var parameters = new Dictionary<string, object>
                                 {
                                    { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password") },
                                    { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                                    { "Payload", unlock }
                                 };
            // The outcome is taken from Probe.ActiveError, not from the publish call, so the check
            // must follow each publish directly.
            Mediator.Publish("ModbusCommsTx" , parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;

            // Same conversion as above: 0x5052 ends up as {0x50, 0x52} for the second register.
            unlock = BitConverter.GetBytes((ushort)20562); // 0x5052, reversed
            Array.Reverse(unlock);
            parameters = new Dictionary<string, object>
                             {
                                    { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password2") },
                                    { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                                    { "Payload", unlock }
                             };
            Mediator.Publish("ModbusCommsTx", parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;

            parameters = new Dictionary<string, object>
                             {
                                    { "ControlChar", MainProbe.ModbusControlChars.READ_FILE },
                                    { "File", _probe.Files[Language.Hardware] },
                             }; // read the file out from the peripheral
            // Reading first fills the local hardware file object from the device, so the register
            // edits below are made on its current contents.
            Mediator.Publish("ModbusCommsTx", parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;

            // write the file of known values
            var id = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Mainstream_Unique_Identifier");
            // The identifier is stored as SelectedMainstreamUI itself. The database entry supplies
            // the serial number (element 2, as text), the manufacture date (element 3,
            // unconverted) and the hardware version (element 4, as text).
            id.Value = SelectedMainstreamUI;
            id.Updated = true;
            var serNum = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Serial_Number");
            serNum.Value = info[2].ToString();
            serNum.Updated = true;
            var dateOfManu = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Date");
            dateOfManu.Value = info[3];
            dateOfManu.Updated = true;
            // tmp is reused for the two registers that get fixed text, independent of the selected
            // entry.
            var tmp = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Product_Type");
            tmp.Value = "MainProbe-v RS485 Modbus";
            tmp.Updated = true;
            var hardwareVersion = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Version");
            hardwareVersion.Value = info[4].ToString();
            hardwareVersion.Updated = true;
            tmp = _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Descriptors");
            tmp.Value = "MSP1485DPSUS2TXDUVEL112NFET1FET2";
            tmp.Updated = true;

            parameters = new Dictionary<string, object>
                             {
                                 { "File", _probe.Files[Language.Hardware] }, // add selected hardware config file number
                                { "ControlChar", MainProbe.ModbusControlChars.WRITE_FILE },
                             }; // write the file to the peripheral
            // The edited file object is sent whole with WRITE_FILE.
            Mediator.Publish("ModbusCommsTx", parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;

            // lock the file again
            parameters = new Dictionary<string, object>
                             {
                                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password") },
                                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                                { "Payload", BitConverter.GetBytes((short)0) } // locked so authority is zero out of power up or reboot
                             };
            // GetBytes((short)0) gives two zero bytes, which read the same in either byte order,
            // so no reversal is needed here.
            Mediator.Publish("ModbusCommsTx", parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;

            parameters = new Dictionary<string, object>
                             {
                                { "Register", _probe.Files[Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password2") },
                                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                                { "Payload", BitConverter.GetBytes((short)0) } // locked so authority is zero out of power up or reboot
                             };
            Mediator.Publish("ModbusCommsTx", parameters);
            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
                return false;
            // Reached only when all six transmissions left ActiveError at NONE.
            return true;
        }
    }
}
