using System;
using System.Collections.Generic;

namespace Manager.Models
{
    /// <summary>
    /// Builds the Modbus frames of a request into <see cref="MainProbe.TxBuff"/> and parses the probe's reply
    /// from <see cref="MainProbe.RxBuff"/> into the request's register or file. <br/>
    /// A frame is: probe address, function, big-endian data, CRC-16/Modbus (low byte first).
    /// </summary>
    public class ModbusPacketEncoder
    {
        /// <summary>
        /// Largest firmware chunk in one packet: the serial port's write buffer holds 4200 bytes.
        /// </summary>
        private const int FIRMWARE_CHUNK_SIZE = 4096;

        /// <summary>
        /// Fills <see cref="MainProbe.TxBuff"/> with one frame per packet for the request in <paramref name="a_dict"/>
        /// (ControlChar with Register, Payload, File or Firmware as it needs them).
        /// </summary>
        /// <returns>The number of packets; 0 when nothing can be sent.</returns>
        public int BuildModbusMessage(MainProbe a_probe, Dictionary<string, object> a_dict)
        {
            a_probe.TxBuff.Clear();

            if (a_probe.ModbusAddr == 0)
            {
                a_probe.ActiveError = MainProbe.ErrorCodes.MODBUS_ADDR_NOT_SET;
                return 0;
            }

            MainProbe.ModbusControlChars control_char = (MainProbe.ModbusControlChars)a_dict["ControlChar"];
            ModbusRegister register = a_dict.GetValueOrDefault("Register") as ModbusRegister;
            File file = a_dict.GetValueOrDefault("File") as File;
            List<byte> frame = new List<byte> { (byte)a_probe.ModbusAddr, (byte)control_char };

            switch (control_char)
            {
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTER when register != null:
                    AddWord(frame, register.ModbusAddress);
                    AddWord(frame, register.ModbusReadLen);
                    break;

                case MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER when register != null && a_dict.GetValueOrDefault("Payload") is byte[] payload:
                    AddWord(frame, register.ModbusAddress);
                    frame.AddRange(payload);
                    break;

                case MainProbe.ModbusControlChars.READ_FILE when file != null:
                    AddWord(frame, file.header.Address);
                    break;

                case MainProbe.ModbusControlChars.WRITE_FILE when file != null:
                    (byte[] file_binary, int file_bytes) = file.ParseFileToBinary();
                    frame.AddRange(file_binary.SubArray(2, file_bytes - 2));
                    break;

                case MainProbe.ModbusControlChars.WRITE_FIRMWARE when a_dict.GetValueOrDefault("Firmware") is byte[] image:
                    for (int packet = 0; packet * FIRMWARE_CHUNK_SIZE < image.Length; packet++)
                    {
                        int chunk_size = Math.Min(FIRMWARE_CHUNK_SIZE, image.Length - packet * FIRMWARE_CHUNK_SIZE);
                        List<byte> chunk_frame = new List<byte>(frame);
                        AddWord(chunk_frame, packet);
                        AddWord(chunk_frame, chunk_size);
                        chunk_frame.AddRange(image.SubArray(packet * FIRMWARE_CHUNK_SIZE, chunk_size));
                        a_probe.TxBuff.Add(AddCrc(chunk_frame));
                    }
                    return a_probe.TxBuff.Count;

                default:
                    return 0;
            }

            a_probe.TxBuff.Add(AddCrc(frame));
            return 1;
        }

        /// <summary>
        /// Checks the reply in the first <paramref name="a_bytes_rxd"/> bytes of <see cref="MainProbe.RxBuff"/> against the
        /// request in <paramref name="a_dict"/> and stores what it carries in the request's register or file.
        /// </summary>
        /// <returns>False, with <see cref="MainProbe.ErrorCodes.INVALID_RESPONSE"/>, when the reply does not answer the request.</returns>
        public bool ParseModbusMessage(MainProbe a_probe, Dictionary<string, object> a_dict, int a_bytes_rxd)
        {
            byte[] rx = a_probe.RxBuff;
            MainProbe.ModbusControlChars control_char = (MainProbe.ModbusControlChars)a_dict["ControlChar"];

            bool valid = a_bytes_rxd >= 5 && a_bytes_rxd <= rx.Length
                && Crc(rx, a_bytes_rxd - 2) == (rx[a_bytes_rxd - 2] | rx[a_bytes_rxd - 1] << 8)
                && rx[0] == a_probe.ModbusAddr
                && rx[1] == (byte)control_char;

            if (valid)
            {
                switch (control_char)
                {
                    case MainProbe.ModbusControlChars.READ_HOLDING_REGISTER:
                        ((ModbusRegister)a_dict["Register"]).DecodeDatatype(rx.SubArray(3, a_bytes_rxd - 5));
                        break;
                    case MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER:
                        valid = a_bytes_rxd >= 6 && (rx[2] << 8 | rx[3]) == ((ModbusRegister)a_dict["Register"]).ModbusAddress;
                        break;
                    case MainProbe.ModbusControlChars.READ_FILE:
                        ((File)a_dict["File"]).ParseBinaryToFile(rx, a_bytes_rxd);
                        break;
                    case MainProbe.ModbusControlChars.WRITE_FIRMWARE:
                        valid = a_bytes_rxd == 7 && rx[4] == 0;
                        break;
                }
            }

            if (!valid)
            {
                a_probe.ActiveError = MainProbe.ErrorCodes.INVALID_RESPONSE;
            }
            return valid;
        }

        /// <summary>
        /// CRC-16/Modbus of the first <paramref name="a_count"/> bytes of <paramref name="a_bytes"/>.
        /// </summary>
        public static int Crc(byte[] a_bytes, int a_count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < a_count; i++)
            {
                crc ^= a_bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Returns <paramref name="a_frame"/> with its CRC appended, low byte first.
        /// </summary>
        public static byte[] AddCrc(List<byte> a_frame)
        {
            int crc = Crc(a_frame.ToArray(), a_frame.Count);
            a_frame.Add((byte)crc);
            a_frame.Add((byte)(crc >> 8));
            return a_frame.ToArray();
        }

        /// <summary>
        /// Appends <paramref name="a_value"/> as a big-endian 16-bit word.
        /// </summary>
        public static void AddWord(List<byte> a_frame, int a_value)
        {
            a_frame.Add((byte)(a_value >> 8));
            a_frame.Add((byte)a_value);
        }
    }
}
