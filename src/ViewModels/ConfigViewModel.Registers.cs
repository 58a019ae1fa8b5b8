/*
 * Reads and writes the probe's general, serial-link and velocity settings as holding registers,
 * one request per register. Each request is a dictionary holding ControlChar, the Register looked
 * up by name in one of the probe's files and, for writes, a big-endian Payload, published as
 * "ModbusCommsTx". Mediator runs handlers on the caller's thread and returns when they finish, so
 * Probe.MsgRxd can be read straight after each publish. Loads stop and log at the first request
 * without a reply, and refresh the view only when all succeed. Saves need admin access and end
 * either with a read-back or with a reboot and forced disconnect.
 */
using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Manager.ViewModels
{
    public partial class ConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads Application_Name and Device_Name from the Unit file's registers, then refreshes
        /// this view and the comms view.
        /// </summary>
        private void LoadGeneralRegisters()
        {
            Trace.WriteLine("LoadGeneralRegisters");

            var modbusRegList = new List<string>
            {
                "Application_Name",
                "Device_Name",
            };
            foreach (string s in modbusRegList)
            {
                var tx = new Dictionary<string, dynamic>();

                tx.Add("ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Unit].GetModbusRegisterInfo(s));

                Mediator.Publish("ModbusCommsTx", tx);

                // A failed read ends the load here, so registers later in the list are not read
                // and neither view is refreshed.
                if (!Probe.MsgRxd)
                {
                    var logTx = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() },
                    };
                    Mediator.Publish("LogError", logTx);
                    return;
                }
            }

            ConfigViewModelUpdateGUI(null);
            Mediator.Publish("CommsViewModelUpdateGUI", null);
        }
        /// <summary>
        /// Writes the two name registers from AppName and DeviceName, then reloads them to refresh
        /// the view with what the probe holds.
        /// </summary>
        private void SaveGeneralRegisters()
        {
            byte[] res = new byte[20];

            // The check comes before any request, so a user below admin level writes nothing and
            // gets an error pop-up.
            if (Probe.Access < AccessLevels.ADMIN)
            {
                Trace.WriteLine("Incorrect Access Level.");

                var log = new Dictionary<string,string> {
                        { "Source", "Config" },
                        { "Object", "Probe" },
                        { "Error", "Incorrect Access Level. Please log into admin mode."},
                        { "PopUp", "True" },
                };
                Mediator.Publish("LogError", log);
                return;
            }
            var modbusRegList = new List<string>
            {
                "Application_Name",
                "Device_Name",
            };
            // Writes are not checked through Probe.MsgRxd, so a failed write shows only through
            // the read-back that follows the loop.
            foreach (string reg in modbusRegList)
            {
                switch (reg)
                {
                    case "Device_Name":
                        res = System.Text.Encoding.ASCII.GetBytes(DeviceName);
                        break;
                    case "Application_Name":
                        res = System.Text.Encoding.ASCII.GetBytes(AppName);
                        break;
                }
                // Each name fills exactly 16 bytes: longer names are cut off and shorter ones are
                // padded with zero bytes.
                Array.Resize(ref res, 16);

                // Reversing the order of the 2-byte groups and then every byte swaps the two bytes
                // of each word while keeping the word order, so "ABCD" is sent as "BADC". An
                // odd-length name such as "ABC" becomes "BA", then a zero byte, then "C".
                short[] swappedBytes = new short[res.Length / 2];
                System.Buffer.BlockCopy(res, 0, swappedBytes, 0, res.Length);
                Array.Reverse(swappedBytes);
                System.Buffer.BlockCopy(swappedBytes, 0, res, 0, res.Length);
                Array.Reverse(res);

                Trace.WriteLine($"{reg} - {res}");
                var tx = new Dictionary<string, dynamic>();
                tx.Add("ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Unit].GetModbusRegisterInfo(reg));
                tx.Add("Payload", res);
                
                Mediator.Publish("ModbusCommsTx", tx);
            }
            LoadGeneralRegisters();
        }
        /// <summary>
        /// Reads the serial-link settings and the probe's own Modbus address from the Configuration
        /// file's registers, stopping at the first request without a reply.
        /// </summary>
        private void LoadModbusRegisters()
        {
            Trace.WriteLine("User Interaction - LoadModbusRegisters");

            var modbusRegList = new List<string>
            {
                "Baud_Rate",
                "Stop_Bits",
                "Data_Bits",
                "Parity",
                "Modbus_Server_Address",
            };
            foreach (string s in modbusRegList)
            {
                var tx = new Dictionary<string, dynamic>();

                tx.Add("ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(s));
                Mediator.Publish("ModbusCommsTx", tx);

                if (!Probe.MsgRxd)
                {
                    var logTx = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() },
                    };
                    Mediator.Publish("LogError", logTx);
                    return;
                }
            }
            ConfigViewModelUpdateGUI(null);
        }
        /// <summary>
        /// Writes the serial-link settings as the positions chosen in the option lists, then tells
        /// the product to reboot and forces a disconnect.
        /// </summary>
        private void SaveModbusRegisters()
        {
            int value = 0;

            if (Probe.Access < AccessLevels.ADMIN)
            {
                Trace.WriteLine("Incorrect Access Level.");
                var log = new Dictionary<string,string> {
                        { "Source", "Config" },
                        { "Object", "Probe" },
                        { "Error", "Incorrect Access Level. Please log into admin mode."},
                        { "PopUp", "True" },
                };
                Mediator.Publish("LogError", log);
                return;
            }
            var modbusRegList = new List<string>
            {
                "Baud_Rate",
                "Stop_Bits",
                "Data_Bits",
                "Parity",
                "Modbus_Server_Address",
            };
            foreach (string s in modbusRegList)
            {
                switch (s)
                {
                    case "Baud_Rate":
                        value = GetParameterIndex(BaudRates, SelectedBaudRate);
                        // The continue applies to the foreach loop, so a register whose selection
                        // is not found in its list is skipped and not written.
                        if (value == -1)
                            continue;
                        break;
                    case "Stop_Bits":
                        value = GetParameterIndex(StopBits, SelectedStopBit);
                        if (value == -1)
                            continue;
                        // Stop bits are sent as the index plus one, so index 0 is sent as 1.
                        value += 1;
                        break;
                    case "Data_Bits":
                        value = GetParameterIndex(DataBits, SelectedDataBits);
                        if (value == -1)
                            continue;
                        // Data bits are sent as the index plus eight, so index 0 is sent as 8.
                        value += 8;
                        break;
                    case "Parity":
                        value = GetParameterIndex(Parity, SelectedParity);
                        if (value == -1)
                            continue;
                        break;
                    case "Modbus_Server_Address":
                        // short.Parse throws on text that is not a number, and nothing here
                        // catches it.
                        value = short.Parse(SelectedModbusAddress);
                        if (value == -1)
                            continue;
                        break;
                }
                // BitConverter gives the low byte first on little-endian machines, so the reverse
                // puts the value in big-endian order: 9 is sent as 00 09.
                byte[] res = BitConverter.GetBytes(short.Parse(value.ToString()));
                Array.Reverse(res);

                Trace.WriteLine($"{s} - {value}");

                var tx = new Dictionary<string, dynamic>();
                tx.Add("ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(s));
                tx.Add("Payload", res);
                Mediator.Publish("ModbusCommsTx", tx);
            }

            var txSave = new Dictionary<string, dynamic>();
            txSave.Add("ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER);
            // This payload is not reversed, so on a little-endian machine 256 is sent as the bytes
            // 01 00 swapped, that is 00 01, which reads as 1 in big-endian order.
            txSave.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Reboot_Product"));
            txSave.Add("Payload", BitConverter.GetBytes((short)256));
            Mediator.Publish("ModbusCommsTx", txSave);
            // The disconnect follows the reboot request, because the product restarts with the new
            // serial settings.
            Mediator.Publish("ForceDisconnect", txSave);
        }
        /// <summary>
        /// Reads the velocity measurement settings from the Configuration file's registers, with
        /// the same stop-on-failure rule as the other loads; unlike the general load, it refreshes
        /// only this view.
        /// </summary>
        private void LoadVelocityRegisters()
        {
            Trace.WriteLine("LoadModbusRegisters");

            var modbusRegList = new List<string>
            {
                "Measurement_Time",
                "Measurement_Interval",
                "Transmit_Power",
                "Noise_Suppression",
                "MAMS_Cycle_Count",
                "Velocity_Direction_Reversal",
                "Bi_Directional_Velocity",
                "Histogram_Averaging",
            };
            foreach (string s in modbusRegList)
            {
                var tx = new Dictionary<string, dynamic>();

                tx.Add("ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER);
                tx.Add("Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(s));
                Mediator.Publish("ModbusCommsTx", tx);

                if (!Probe.MsgRxd)
                {
                    var logTx = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() },
                    };
                    Mediator.Publish("LogError", logTx);
                    return;
                }
            }
            ConfigViewModelUpdateGUI(null);
        }
    }
}
