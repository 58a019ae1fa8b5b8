using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Manager.Models;
using MessageBox = System.Windows.MessageBox;
using Manager.Operations;
using static Manager.Models.MainProbe;
using Manager.Resources.Languages;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Programs the unit file. It unlocks with both unit passwords, reads the file, changes
        /// three registers, writes the file back and clears both passwords. Returns false at the
        /// first step that leaves Probe.ActiveError set, and no later step is sent.
        /// </summary>
        private bool ProgramUnitFile()
        {
            /**************
            * INSTRUCTIONS
            * 1 - Unlock meta-access
            * 1a - Register 19525 (two bytes): Manufacture Password GG
            * 2 - Unlock deeper meta-access
            * 2a - Register 21313 (two bytes): Manufacture Password2 UA
            * 3a - Read Unit/Feature_Descriptor
            * 3b - Change Unit/Feature_Descriptor.Value
            * 3c -Change Unit/Feature_Descriptor.Updated --> True
            * 4a - Read Unit/Unit_Manufacture_Date
            * 4b - Change Unit/Unit_Manufacture_Date.Value
            * 4c -Change Unit/Unit_Manufacture_Date.Updated --> True
            * 5a - Read Unit/Unit_Serial_Number
            * 5b - Change Unit/Unit_Serial_Number.Value
            * 5c -Change Unit/Unit_Serial_Number.Updated --> True
            * 6a - Write Unit
            * 7a - Clear Unit_Manufacture_Password
            * 8a - Clear Unit_Manufacture_Password2
            * 1 - Unlock meta-access
            **************/
            var values = BitConverter.GetBytes((ushort)19525);
            // On a little-endian host this puts the high byte first, as Modbus registers expect.
            Array.Reverse(values);
            var data = new Dictionary<string, dynamic>
            {
                { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password") },                    // Register
                { "ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER },   // Modbus ControlChar
                { "Payload", values }                                           // Payload
            };
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }

            /**************
            * 2 - Unlock deeper meta-access
            **************/
            values = BitConverter.GetBytes((ushort)21313);
            Array.Reverse(values);
            data = new Dictionary<string, dynamic>
            {
                { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password2") }, // Register
                { "ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER },   // Modbus ControlChar
                { "Payload", values }                                           // Payload
            };
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }
            /**************
            * 3a - Read Unit/Feature_Descriptor
            **************/
            data = new Dictionary<string, dynamic>
            {
                { "ControlChar", ModbusControlChars.READ_FILE },                // Modbus ControlChar
                { "File", _probe.Files[Language.Unit] }                         // File
            };
            // Reading first fills the unit file with the device's current values, so the write in
            // step 6a carries them along with the three registers changed here.
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }
            // register is dynamic, so a misspelt Value or Updated only fails at run time. The date
            // below is DateTime.Now in local time when this step runs. The serial is "MP" plus the
            // selection left-padded with zeros to five characters: "42" gives "MP00042", while
            // "123456" stays "MP123456". A null selection throws at PadLeft.
            dynamic register = _probe.Files[Language.Unit].GetModbusRegisterInfo("Feature_Descriptor");
            /**************
            * 3b - Change Unit/Feature_Descriptor.Value 
            **************/
            register.Value = "UVELT112MBUSVTXPPSUS";
            /**************
            * 3c -Change Unit/Feature_Descriptor.Updated --> True
            **************/
            register.Updated = true;
            /**************
            * 4a - Read Unit/Unit_Manufacture_Date
            **************/
            register = _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Date");
            /**************
            * 4b - Change Unit/Unit_Manufacture_Date.Value
            **************/
            register.Value = DateTime.Now;
            /**************
            * 4c -Change Unit/Unit_Manufacture_Date.Updated --> True
            **************/
            register.Updated = true;
            /**************
            * 5a - Read Unit/Unit_Serial_Number
            **************/
            register = _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Serial_Number");
            /**************
            * 5b - Change Unit/Unit_Serial_Number.Value 
            **************/
            register.Value = "MP" + SelectedMainstreamUI.PadLeft(5, '0');
            /**************
            * 5c -Change Unit/Unit_Serial_Number.Updated --> True
            **************/
            register.Updated = true;
            /**************
            * 6a - Write Unit
            **************/
            data = new Dictionary<string, dynamic>
            {
                { "File", _probe.Files[Language.Unit] },                        // File
                { "ControlChar", ModbusControlChars.WRITE_FILE }                // Modbus ControlChar                        
            };
            // Only the three registers marked Updated above were changed by this method before the
            // write.
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }

            /**************
            * 7a - Clear Unit_Manufacture_Password
            **************/
            var payload = BitConverter.GetBytes((short)0);
            // Clears Unit_Manufacture_Password before Password2, matching the unlock order. A zero
            // value needs no byte reversal.
            data = new Dictionary<string, dynamic>
            {
                { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password") }, // Register
                { "ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER },   // Modbus ControlChar
                { "Payload", payload },                                         // Payload
            };
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }

            /**************
            * 8a - Clear Unit_Manufacture_Password2
            **************/
            payload = BitConverter.GetBytes((short)0);
            data = new Dictionary<string, dynamic>
            {
                { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo("Unit_Manufacture_Password2") }, // Register
                { "ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER },   // Modbus ControlChar
                { "Payload", payload },                                         // Payload
            };
            Mediator.Publish("ModbusCommsTx", data);

            if (Probe.ActiveError != MainProbe.ErrorCodes.NONE)
            { return false; }

            // True only when all seven transmissions left Probe.ActiveError at NONE.
            return true;
        }
    }
}
