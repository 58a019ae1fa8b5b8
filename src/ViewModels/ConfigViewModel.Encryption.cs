/*
 * Programs a probe's encryption material over Modbus. Two password writes open the hardware's
 * protected registers. The key, initialisation vector and password from the selected product's
 * database row are then written, and zeros written back to both password registers close them
 * again. Every write is a packet dictionary of register, control character and payload, published
 * on the ModbusCommsTx channel. The first write that leaves Probe.ActiveError set ends the
 * sequence with false.
 */
using System;
using System.Collections.Generic;
using static Manager.Models.MainProbe;
using Manager.Operations;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel
    {
        private bool ProgramKeys()
        {
            // The selected product index picks the row; its columns 10, 11 and 12 hold the hex
            // strings for key, vector and password used further down.
            var info = ProductionDB.product_db[Convert.ToInt32(SelectedMainstreamUI)];

            //>> Unlock Flash <<//
            var pkt = new Dictionary<string, object>();
            var payload = BitConverter.GetBytes((ushort)20292);
            // BitConverter gives host byte order, so on a little-endian host reversing puts the
            // high byte first, the order Modbus uses for register values.
            Array.Reverse(payload); 
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            pkt.Add("Payload", payload);
            Mediator.Publish("ModbusCommsTx", pkt);
            // Stops at the first failed write, so none of the later steps are sent.
            if (Probe.ActiveError != ErrorCodes.NONE) return false;
            
            // The second password goes to its own register after the first; both are written
            // before any of the protected registers.
            payload = BitConverter.GetBytes((ushort)20562);
            Array.Reverse(payload); 
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password2"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            pkt.Add("Payload", payload);
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;

            //>> Write KEY Array <<//
            string key = info[10];
            string init_vector = info[11];
            string password = info[12];
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Encryption_Keys"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            // The hex text becomes bytes here, and the register info returned by the hardware file
            // decides where they land.
            pkt.Add("Payload", ConvertHexStringToArray(key));
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;

            //>> Write Init Vector <<//
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Initialisation_Vector"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            pkt.Add("Payload", ConvertHexStringToArray(init_vector));
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;
            
            //>> Write Flash Write Password Ekey <<//
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Unencrypted_Password"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            pkt.Add("Payload", ConvertHexStringToArray(password));
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;

            //>> Lock Flash <<//
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            // Zero needs no reversal, since its two bytes are the same in either order.
            pkt.Add("Payload", BitConverter.GetBytes((short)0));
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;
            
            pkt = new Dictionary<string, object>();
            pkt.Add("Register", _probe.Files[Resources.Languages.Language.Hardware].GetModbusRegisterInfo("Hardware_Manufacture_Password2"));
            pkt.Add("ControlChar", ModbusControlChars.WRITE_HOLDING_REGISTER);
            pkt.Add("Payload", BitConverter.GetBytes((short)0));
            Mediator.Publish("ModbusCommsTx", pkt);
            if (Probe.ActiveError != ErrorCodes.NONE) return false;

            // True only when all seven writes finished without an error.
            return true;
        }
    }
}
