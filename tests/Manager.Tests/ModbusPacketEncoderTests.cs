/*
 * Drives ModbusPacketEncoder end to end against a freshly connected StandInProbe through
 * ProbeLink. File writes followed by reads show register values survive the round trip, and a
 * forced measurement fills the float registers. A firmware image is split into packets, and
 * ParseModbusMessage and BuildModbusMessage refuse bad replies and incomplete requests. The first
 * tests publish through ProbeLink.Send, so each packet is built, answered and parsed in turn. The
 * last three call the encoder directly to inspect TxBuff, RxBuff and ActiveError.
 */
using System;
using System.Collections.Generic;
using Manager.Models;
using Manager.Resources.Languages;
using Xunit;

namespace Manager.Tests
{
    public class ModbusPacketEncoderTests
    {
        private static MainProbe Probe => ProbeLink.Probe;

        [Fact]
        public void WriteFile_HardwareRegistersComeBackAsVerifyDeviceComparesThem()
        {
            ProbeLink.Connect();
            dynamic config = new dynamic[] { 1002, "", "HW-2002", new DateTime(2025, 1, 31), "2.01" };
            dynamic hardware = Probe.Files[Language.Hardware];
            string[] names = { "Hardware_Serial_Number", "Hardware_Manufacture_Date", "Hardware_Version" };
            object[] values = { config[2], config[3], config[4] };
            for (int i = 0; i < names.Length; i++)
            {
                ModbusRegister register = hardware.GetModbusRegisterInfo(names[i]);
                register.Value = values[i];
                register.Updated = true;
            }

            // The whole hardware file goes out in one WRITE_FILE once its three registers hold
            // values and are marked Updated, and MsgRxd confirms every reply parsed.
            ProbeLink.Send(MainProbe.ModbusControlChars.WRITE_FILE, "File", hardware);
            Assert.True(Probe.MsgRxd);
            // After Reset the file is read back, so the comparisons look at what READ_FILE returns
            // from the device.
            Probe.Reset();
            ProbeLink.Send(MainProbe.ModbusControlChars.READ_FILE, "File", Probe.Files[Language.Hardware]);

            Assert.False(Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Serial_Number") != config[2]);
            Assert.False(Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Manufacture_Date") != config[3]);
            Assert.False(Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Version") != config[4]);
            // Product_Type was not among the written registers and must keep its value.
            Assert.Equal("MainProbe-v RS485 Modbus", (string)Probe.Files[Language.Hardware].GetModbusRegisterValue("Product_Type"));
        }

        [Fact]
        public void WriteFile_IntFloatMnemonicAndOverlongTextComeBackAsWritten()
        {
            ProbeLink.Connect();
            // These 32 characters come back in full, while the 40-character identifier below comes
            // back cut to its first 32.
            string descriptors = "MSP1485DPSUS2TXDUVEL112NFET1FET2";
            (string File, string Register, object Value)[] writes =
            {
                (Language.Configuration, "Measurement_Interval", (short)11),
                (Language.Measurements, "Supply_Voltage", 12.5f),
                (Language.Hardware, "Hardware_Descriptors", descriptors),
                (Language.Hardware, "Mainstream_Unique_Identifier", new string('7', 40))
            };
            // One WRITE_FILE per register, covering a short, a float and two strings; the register
            // name is the assertion message, so a failing write names itself.
            foreach ((string file, string name, object value) in writes)
            {
                ModbusRegister register = ((dynamic)Probe.Files[file]).GetModbusRegisterInfo(name);
                register.Value = value;
                register.Updated = true;
                ProbeLink.Send(MainProbe.ModbusControlChars.WRITE_FILE, "File", Probe.Files[file]);
                Assert.True(Probe.MsgRxd, name);
            }

            // Reset comes before all three files are read back, so each value checked below comes
            // from a READ_FILE reply.
            Probe.Reset();
            foreach (string file in new[] { Language.Configuration, Language.Measurements, Language.Hardware })
            {
                ProbeLink.Send(MainProbe.ModbusControlChars.READ_FILE, "File", Probe.Files[file]);
            }

            Assert.Equal((short)11, (short)Probe.Files[Language.Configuration].GetModbusRegisterValue("Measurement_Interval"));
            Assert.Equal(12.5f, (float)Probe.Files[Language.Measurements].GetModbusRegisterValue("Supply_Voltage"));
            Assert.Equal(descriptors, (string)Probe.Files[Language.Hardware].GetModbusRegisterValue("Hardware_Descriptors"));
            Assert.Equal(new string('7', 32), (string)Probe.Files[Language.Hardware].GetModbusRegisterValue("Mainstream_Unique_Identifier"));
        }

        [Fact]
        public void Measurement_FloatRegistersHoldTheForcedReadingInTheirUnits()
        {
            ProbeLink.Connect();
            dynamic measurements = Probe.Files[Language.Measurements];

            // Writing zero to Measurements_Complete forces a reading, and the two velocity
            // registers are then read one at a time.
            ProbeLink.Send(MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER, "Register",
                measurements.GetModbusRegisterInfo("Measurements_Complete"), new byte[] { 0, 0 });
            ProbeLink.Send(MainProbe.ModbusControlChars.READ_HOLDING_REGISTER, "Register", measurements.GetModbusRegisterInfo("Velocity_mms"));
            ProbeLink.Send(MainProbe.ModbusControlChars.READ_HOLDING_REGISTER, "Register", measurements.GetModbusRegisterInfo("Velocity_cms"));

            float velocity_mms = measurements.GetModbusRegisterValue("Velocity_mms");
            float velocity_cms = measurements.GetModbusRegisterValue("Velocity_cms");
            Assert.InRange(velocity_mms, 250f, 550f);
            // Velocity_cms must equal Velocity_mms divided by 10 to three decimal places, so a
            // reading of 400 gives 40.
            Assert.Equal(velocity_mms / 10, velocity_cms, 3);
        }

        [Fact]
        public void Firmware_ImageIsSentInPacketsTheProbeAccepts()
        {
            ProbeLink.Connect();

            // A 10000-byte image makes three packets of 4096, 4096 and 1808 data bytes; the first
            // and last are checked at 4104 and 1816 bytes, data plus 8.
            ProbeLink.Send(MainProbe.ModbusControlChars.WRITE_FIRMWARE, "Firmware", new byte[10000]);

            Assert.Equal(3, Probe.TxBuff.Count);
            Assert.Equal(4096 + 8, Probe.TxBuff[0].Length);
            Assert.Equal(10000 - 2 * 4096 + 8, Probe.TxBuff[2].Length);
            Assert.True(Probe.MsgRxd);

            // A packet out of order is refused: the reply's status is not 0.
            byte[] reply = ProbeLink.Device.Answer(Probe.TxBuff[2], Probe.TxBuff[2].Length);
            // The device is asked about the third packet again after the whole transfer, and its
            // reply is parsed against the firmware request recorded in Sent[0].
            reply.CopyTo(Probe.RxBuff, 0);
            Assert.False(ProbeLink.Encoder.ParseModbusMessage(Probe, ProbeLink.Sent[0], reply.Length));
        }

        [Fact]
        public void Parse_RefusesReplyWithWrongCrcOrOtherRegister()
        {
            ProbeLink.Connect();
            dynamic configuration = Probe.Files[Language.Configuration];
            // Built and parsed directly, without Send, so the reply can be altered between the
            // device and the parser.
            Dictionary<string, object> read = new Dictionary<string, object>
            {
                { "ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER },
                { "Register", configuration.GetModbusRegisterInfo("Baud_Rate") }
            };
            ProbeLink.Encoder.BuildModbusMessage(Probe, read);
            byte[] reply = ProbeLink.Device.Answer(Probe.TxBuff[0], Probe.TxBuff[0].Length);
            // Flipping every bit of the last byte corrupts the CRC at the end of the reply, so
            // parsing must fail with INVALID_RESPONSE.
            reply[^1] ^= 0xFF;
            reply.CopyTo(Probe.RxBuff, 0);

            Assert.False(ProbeLink.Encoder.ParseModbusMessage(Probe, read, reply.Length));
            Assert.Equal(MainProbe.ErrorCodes.INVALID_RESPONSE, Probe.ActiveError);

            Dictionary<string, object> write = new Dictionary<string, object>
            {
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Register", configuration.GetModbusRegisterInfo("Parity") },
                { "Payload", new byte[] { 0, 1 } }
            };
            ProbeLink.Encoder.BuildModbusMessage(Probe, write);
            reply = ProbeLink.Device.Answer(Probe.TxBuff[0], Probe.TxBuff[0].Length);
            reply.CopyTo(Probe.RxBuff, 0);
            // The reply answers the Parity write, and pointing the request at Stop_Bits afterwards
            // makes it a reply for another register, which the parse must refuse.
            write["Register"] = configuration.GetModbusRegisterInfo("Stop_Bits");

            Assert.False(ProbeLink.Encoder.ParseModbusMessage(Probe, write, reply.Length));
        }

        [Fact]
        public void Build_SendsNothingWithoutAddressOrWhatTheRequestNeeds()
        {
            // A new MainProbe, not ProbeLink.Probe, so ModbusAddr is unset; BuildModbusMessage
            // must return zero packets, leave TxBuff empty and set MODBUS_ADDR_NOT_SET.
            MainProbe probe = new MainProbe();
            ModbusRegister register = ((dynamic)probe.Files[Language.Configuration]).GetModbusRegisterInfo("Parity");
            Dictionary<string, object> read = new Dictionary<string, object>
            {
                { "ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER },
                { "Register", register }
            };

            Assert.Equal(0, ProbeLink.Encoder.BuildModbusMessage(probe, read));
            Assert.Empty(probe.TxBuff);
            Assert.Equal(MainProbe.ErrorCodes.MODBUS_ADDR_NOT_SET, probe.ActiveError);

            // With an address set, a read without a Register and a write without a Payload must
            // each still build zero packets.
            probe.ModbusAddr = 1;
            read.Remove("Register");
            Dictionary<string, object> write = new Dictionary<string, object>
            {
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Register", register }
            };
            Assert.Equal(0, ProbeLink.Encoder.BuildModbusMessage(probe, read));
            Assert.Equal(0, ProbeLink.Encoder.BuildModbusMessage(probe, write));
        }
    }
}
