// Stands in for the MainProbe velocity probe, a device that is not rebuilt here: it answers the Manager's Modbus
// frames as src/Models/ModbusPacketEncoder.cs builds them, from a 16-bit register memory laid out by the Manager's
// own file classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Models;

namespace ProbeStandIn
{
    /// <summary>
    /// The probe stand-in: <see cref="Answer"/> turns a request frame into its reply frame.
    /// </summary>
    public class StandInProbe
    {
        /// <summary>
        /// The Modbus address the stand-in answers at.
        /// </summary>
        public const int ADDRESS = 1;

        /// <summary>
        /// Seconds between readings for each Measurement_Interval index, as the Manager counts them.
        /// </summary>
        private static readonly int[] INTERVALS = { 1, 5, 10, 15, 30, 60, 300, 600, 900, 1200, 1800, 3600 };

        private readonly ushort[] _memory = new ushort[0x10000];
        private readonly bool[] _mapped = new bool[0x10000];
        private readonly File[] _files = { new Hardware(), new Unit(), new Configuration(), new MeasurementsFile() };
        private readonly Dictionary<string, ModbusRegister> _registers = new Dictionary<string, ModbusRegister>();
        private readonly DateTime _started = DateTime.Now;
        private DateTime _last_reading;
        private int _next_firmware_packet;

        /// <summary>
        /// A stand-in with the starting contents listed in the README.
        /// </summary>
        public StandInProbe()
        {
            foreach (File file in _files)
            {
                foreach (string name in file.GetRegisterNames())
                {
                    ModbusRegister register = file.GetModbusRegisterInfo(name);
                    _registers[name] = register;
                    for (int i = 0; i < Math.Max(register.Len * 2, register.ModbusReadLen); i++)
                    {
                        _mapped[register.ModbusAddress + i] = true;
                    }
                }
            }

            Set("Mainstream_Unique_Identifier", "1001");
            Set("Hardware_Serial_Number", "HW-1001");
            Set("Hardware_Manufacture_Date", new DateTime(2024, 6, 3));
            Set("Product_Type", "MainProbe-v RS485 Modbus");
            Set("Hardware_Version", "1.02");
            Set("Unit_Serial_Number", "MP01001");
            Set("Unit_Manufacture_Date", new DateTime(2024, 6, 17));
            Set("Firmware_Version", "3.24");
            Set("Device_Name", "MainProbe");
            Set("Application_Name", "River gauge");
            Set("Device_Locale", 0);
            Set("Basic_Mode_Passwords", 0x1111);
            Set("Advanced_Mode_Password", 0x2222);
            Set("Service_Mode_Passwords", 0x3333);
            Set("Production_Mode_Passwords", 0x4444);
            Set("Access_Mode", 0);
            Set("Baud_Rate", 3);
            Set("Stop_Bits", 1);
            Set("Data_Bits", 8);
            Set("Parity", 2);
            Set("Modbus_Server_Address", ADDRESS);
            Set("Measurement_Time", 1);
            Set("Measurement_Interval", 1);
            Set("Transmit_Power", 1);
            Set("Noise_Suppression", 1);
            Set("MAMS_Cycle_Count", 0);
            Set("Velocity_Direction_Reversal", 0);
            Set("Bi_Directional_Velocity", 1);
            Set("Histogram_Averaging", 0);
            TakeReading();
        }

        /// <summary>
        /// The reply to the first <paramref name="a_count"/> bytes of <paramref name="a_request"/>,
        /// or null for a frame to another address or with a wrong CRC.
        /// </summary>
        public byte[] Answer(byte[] a_request, int a_count)
        {
            if (a_count < 4 || a_request[0] != ADDRESS
                || ModbusPacketEncoder.Crc(a_request, a_count - 2) != (a_request[a_count - 2] | a_request[a_count - 1] << 8))
            {
                return null;
            }

            byte function = a_request[1];
            int address = a_count >= 6 ? a_request[2] << 8 | a_request[3] : -1;
            List<byte> reply = new List<byte> { a_request[0], function };
            File file = _files.FirstOrDefault(a_file => a_file.header.Address == address);

            switch ((MainProbe.ModbusControlChars)function)
            {
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTER:
                    int count = a_request[4] << 8 | a_request[5];
                    if (!IsMapped(address, count))
                    {
                        return ExceptionReply(function, 2);
                    }
                    TakeReadingIfDue(address, count);
                    reply.Add((byte)(count * 2));
                    for (int i = 0; i < count; i++)
                    {
                        ModbusPacketEncoder.AddWord(reply, _memory[address + i]);
                    }
                    break;

                case MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER:
                    int words = (a_count - 6) / 2;
                    if (!IsMapped(address, words))
                    {
                        return ExceptionReply(function, 2);
                    }
                    for (int i = 0; i < words; i++)
                    {
                        _memory[address + i] = (ushort)(a_request[4 + 2 * i] << 8 | a_request[5 + 2 * i]);
                    }
                    AfterWrite(address);
                    reply.AddRange(a_request.SubArray(2, a_count - 4));
                    break;

                case MainProbe.ModbusControlChars.READ_FILE when file != null:
                    if (file is MeasurementsFile)
                    {
                        TakeReadingIfDue(_registers["Measurements_Complete"].ModbusAddress, 1);
                    }
                    ReadFile(file, reply);
                    break;

                case MainProbe.ModbusControlChars.WRITE_FILE when file != null:
                    if (!WriteFile(file, a_request, a_count))
                    {
                        return ExceptionReply(function, 2);
                    }
                    ModbusPacketEncoder.AddWord(reply, 6);
                    break;

                case MainProbe.ModbusControlChars.WRITE_FIRMWARE:
                    bool in_order = address == 0 || address == _next_firmware_packet;
                    _next_firmware_packet = in_order ? address + 1 : _next_firmware_packet;
                    ModbusPacketEncoder.AddWord(reply, address);
                    reply.Add((byte)(in_order ? 0 : 1));
                    break;

                case MainProbe.ModbusControlChars.READ_FILE:
                case MainProbe.ModbusControlChars.WRITE_FILE:
                    return ExceptionReply(function, 2);

                default:
                    return ExceptionReply(function, 1);
            }

            return ModbusPacketEncoder.AddCrc(reply);
        }

        private static byte[] ExceptionReply(byte a_function, byte a_code)
        {
            return ModbusPacketEncoder.AddCrc(new List<byte> { ADDRESS, (byte)(a_function | 0x80), a_code });
        }

        private bool IsMapped(int a_address, int a_count)
        {
            return a_count > 0 && a_address + a_count <= _mapped.Length
                && Enumerable.Range(a_address, a_count).All(a_word => _mapped[a_word]);
        }

        /// <summary>
        /// Reply body of READ_FILE: file header, then one entry per distinct tag with its value's 16-bit words
        /// swapped in each 32-bit word (MML as is), and the frame length in bytes 2-3.
        /// </summary>
        private void ReadFile(File a_file, List<byte> a_reply)
        {
            List<byte> entries = new List<byte>();
            HashSet<int> tags = new HashSet<int>();
            foreach (string name in a_file.GetRegisterNames())
            {
                ModbusRegister register = a_file.GetModbusRegisterInfo(name);
                if (!tags.Add(register.Tag))
                {
                    continue;
                }
                AddLong(entries, register.Tag);
                ModbusPacketEncoder.AddWord(entries, (int)register.AccessLevel);
                ModbusPacketEncoder.AddWord(entries, register.Len);
                for (int i = 0; i < register.Len * 2; i++)
                {
                    int word = register.Datatype == DataTypes.MML ? i : i ^ 1;
                    ModbusPacketEncoder.AddWord(entries, _memory[register.ModbusAddress + word]);
                }
            }

            ModbusPacketEncoder.AddWord(a_reply, 4 + 12 + entries.Count + 2);
            a_reply.AddRange(a_file.password);
            AddLong(a_reply, entries.Count / 4);
            AddLong(a_reply, tags.Count);
            a_reply.AddRange(entries);
        }

        /// <summary>
        /// Stores each entry of a WRITE_FILE request back in register order.
        /// </summary>
        private bool WriteFile(File a_file, byte[] a_request, int a_count)
        {
            int position = 18;
            while (position + 8 <= a_count - 2)
            {
                int tag = a_request[position] << 24 | a_request[position + 1] << 16 | a_request[position + 2] << 8 | a_request[position + 3];
                int len = a_request[position + 6] << 8 | a_request[position + 7];
                position += 8;
                ModbusRegister register;
                try
                {
                    register = a_file.GetModbusRegisterInfo(tag);
                }
                catch (Exception)
                {
                    return false;
                }
                StoreFileValue(register, a_request.SubArray(position, Math.Min(len * 4, a_count - 2 - position)));
                position += len * 4;
            }
            return true;
        }

        private void StoreFileValue(ModbusRegister a_register, byte[] a_value)
        {
            Array.Resize(ref a_value, a_register.Len * 4);
            for (int i = 0; i < a_register.Len * 2; i++)
            {
                int word = a_register.Datatype == DataTypes.MML ? i : i ^ 1;
                _memory[a_register.ModbusAddress + word] = (ushort)(a_value[2 * i] << 8 | a_value[2 * i + 1]);
            }
        }

        private void AfterWrite(int a_address)
        {
            if (a_address == _registers["Access_Code"].ModbusAddress)
            {
                int code = _memory[a_address];
                int mode = 0;
                string[] levels = { "Basic_Mode_Passwords", "Advanced_Mode_Password", "Service_Mode_Passwords", "Production_Mode_Passwords" };
                for (int level = 0; level < levels.Length; level++)
                {
                    ModbusRegister passwords = _registers[levels[level]];
                    for (int i = 0; i < passwords.Len * 2; i++)
                    {
                        if (code != 0 && _memory[passwords.ModbusAddress + i] == code)
                        {
                            mode = level + 1;
                        }
                    }
                }
                Set("Access_Mode", mode);
            }
            else if (a_address == _registers["Measurements_Complete"].ModbusAddress)
            {
                TakeReading();
            }
        }

        private void TakeReadingIfDue(int a_address, int a_count)
        {
            int first = _registers["Measurements_Complete"].ModbusAddress;
            int last = _registers["Velocity_ftm"].ModbusAddress + 1;
            int interval = INTERVALS[Math.Min((int)_memory[_registers["Measurement_Interval"].ModbusAddress], INTERVALS.Length - 1)];
            if (a_address <= last && a_address + a_count > first && (DateTime.Now - _last_reading).TotalSeconds >= interval)
            {
                TakeReading();
            }
        }

        /// <summary>
        /// A reading from a simple model: a velocity that swings over two minutes, a slowly changing temperature,
        /// a supply voltage and a signal quality. Each velocity and temperature register holds it in its own unit.
        /// </summary>
        private void TakeReading()
        {
            _last_reading = DateTime.Now;
            double seconds = (_last_reading - _started).TotalSeconds;
            double velocity_mms = 400 + 150 * Math.Sin(2 * Math.PI * seconds / 120);
            double celsius = 12 + 3 * Math.Sin(2 * Math.PI * seconds / 600);

            Set("Supply_Voltage", 12 + 0.2 * Math.Cos(2 * Math.PI * seconds / 300));
            Set("Temperature_Celsius", celsius);
            Set("Temperature_Fahrenheit", celsius * 9 / 5 + 32);
            Set("Signal_Quality", 85 + 10 * Math.Sin(2 * Math.PI * seconds / 90));
            Set("Velocity_mms", velocity_mms);
            Set("Velocity_cms", velocity_mms / 10);
            Set("Velocity_Ms", velocity_mms / 1000);
            Set("Velocity_ins", velocity_mms / 25.4);
            Set("Velocity_fts", velocity_mms / 304.8);
            Set("Velocity_ftm", velocity_mms / 304.8 * 60);
        }

        /// <summary>
        /// Puts a starting value into memory as a holding-register read returns it: an INT in its first word, a FLOAT
        /// low word first, and the other types as the Manager's own encoding writes them in a file.
        /// </summary>
        private void Set(string a_name, object a_value)
        {
            ModbusRegister register = _registers[a_name];
            switch (register.Datatype)
            {
                case DataTypes.INT:
                    _memory[register.ModbusAddress] = (ushort)(int)a_value;
                    break;
                case DataTypes.FLOAT:
                    int bits = BitConverter.SingleToInt32Bits((float)(double)a_value);
                    _memory[register.ModbusAddress] = (ushort)bits;
                    _memory[register.ModbusAddress + 1] = (ushort)(bits >> 16);
                    break;
                default:
                    register.Value = a_value;
                    register.EncodeDatatype();
                    StoreFileValue(register, register.ValueBuff);
                    break;
            }
        }

        private static void AddLong(List<byte> a_bytes, int a_value)
        {
            ModbusPacketEncoder.AddWord(a_bytes, a_value >> 16);
            ModbusPacketEncoder.AddWord(a_bytes, a_value);
        }
    }
}
