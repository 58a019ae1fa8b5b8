/*
 * Models the probe's four data files as fixed tables of Modbus registers, and converts between
 * those tables and the binary file format exchanged with the device. File holds the shared logic:
 * lookups by name or tag, name lists filtered by access level, and two converters.
 * ParseBinaryToFile walks a received buffer entry by entry and hands each value to the register
 * with the matching tag to decode. ParseFileToBinary packs only the registers flagged Updated into
 * a write frame and then clears their flags. The four subclasses differ only in their
 * constructors, which set the password bytes, the header address and the register table that every
 * File method reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using System.Diagnostics;

namespace Manager.Models
{
    /// <summary>
    /// Encapsulates data inside a DLL file. <br/>
    /// Contains information about file and holds array of registers. <br/>
    /// It has 1 variable for the headers and registers that are all determined at compile time. <br/>
    /// Contains many methods to interact with these variables. <br/>
    /// </summary>
    public class File
    {
        /// <summary>
        /// All variables used for holding headers and registers.
        /// </summary>
        public ModbusHeader header;
        /// <summary>
        /// Receives the first 16 bytes of each buffer passed to ParseBinaryToFile, replacing
        /// whatever header it held before.
        /// </summary>
        public byte[] header_bin;
        /// <summary>
        /// Four bytes set by each subclass constructor and copied into bytes 6–9 of every write
        /// frame. ParseFileToBinary indexes 0 to 3, so the array must hold at least four bytes.
        /// </summary>
        public byte[] password;
        /// <summary>
        /// Filled only by the subclass constructors. A File built without one has a null table, and
        /// every method that scans it then throws.
        /// </summary>
        protected ModbusRegister[] registers;

        /// <summary>
        /// Returns information of a modbus object.
        /// </summary>
        /// <param name="a_modbus_reg_name">Name of the register to get information from</param>
        /// <returns></returns>
        public ModbusRegister GetModbusRegisterInfo(string a_modbus_reg_name)
        {
            // Linear scan in array order. The first register whose Name equals the argument wins,
            // and names are compared with case-sensitive ordinal string equality.
            for (int i = 0; i < registers.Length; i++)
                if (registers[i].Name == a_modbus_reg_name)
                    return registers[i];
            // Reached when nothing matches, including an empty table. This is a plain Exception
            // rather than KeyNotFoundException, so callers that filter by exception type must
            // catch Exception.
            throw new Exception("Cannot find register.");
        }

        /// <summary>
        /// Returns information of a modbus object.
        /// </summary>
        /// <param name="a_modbus_reg_tag">Tag of the register to get information from</param>
        /// <returns></returns>
        public ModbusRegister GetModbusRegisterInfo(int a_modbus_reg_tag)
        {
            // Returns the earliest entry in array order that carries the tag. When two entries
            // share a tag, the later one is never returned by this overload.
            for (int i = 0; i < registers.Length; i++)
                if (registers[i].Tag == a_modbus_reg_tag)
                    return registers[i];
            // ParseBinaryToFile calls this overload inside its try block. An entry with an unknown
            // tag is therefore traced and skipped instead of ending the parse.
            throw new Exception("Cannot find register.");
        }

        /// <summary>
        /// Returns the value from a register.
        /// </summary>
        /// <param name="a_modbus_reg_name">Name of register to get value from</param>
        /// <returns></returns>
        public object GetModbusRegisterValue(string a_modbus_reg_name)
        {
            // Same first-match name search as GetModbusRegisterInfo(string), but returns Value
            // itself. Value can be null; ParseFileToBinary checks for that case.
            for (int i = 0; i < registers.Length; i++)
                if (registers[i].Name == a_modbus_reg_name)
                    return registers[i].Value;
            // The failure is the same plain Exception as the lookups, so a missing name and a null
            // Value are distinguishable only by whether this throws.
            throw new Exception("Cannot find register.");
        }

        /// <summary>
        /// Returns an array of all register names.
        /// </summary>
        /// <returns></returns>
        public string[] GetRegisterNames()
        {
            // Names come back in table order with duplicates kept. Throws if no subclass
            // constructor has filled the table.
            return registers.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Returns an array of all register names that can be accessed by user access level.
        /// </summary>
        /// <returns></returns>
        public string[] GetRegisterNamesByAccess(AccessLevels a_access)
        {
            // Keeps registers whose AccessLevel is at or below a_access, comparing the enum's
            // underlying values. A higher level therefore sees every name a lower level sees, plus
            // its own.
            List<ModbusRegister> regs = new List<ModbusRegister>();
            for(int i = 0; i < registers.Length; i++)
                if (registers[i].AccessLevel <= a_access)
                    regs.Add(registers[i]);
            // Order follows the register table. A level below every entry yields an empty array,
            // not null.
            return regs.Select(x => x.Name).ToArray();

        }

        /// <summary>
        /// Strips trailing zero bytes only; zeros inside the data stay. Example: [0x41, 0x00, 0x42,
        /// 0x00, 0x00] gives a last non-zero index of 2 and returns [0x41, 0x00, 0x42].
        /// </summary>
        public static byte[] TrimEnd(byte[] array)
        {
            // FindLastIndex returns -1 when every byte is zero or the array is empty. The resize
            // below then produces a zero-length array.
            var lastIndex = Array.FindLastIndex(array, b => b != 0);
            // Array.Resize replaces only the local reference, so the caller's array keeps its
            // length. The trimmed bytes are available only through the return value.
            Array.Resize(ref array, lastIndex + 1);
            return array;
        }

        /// <summary>
        /// Takes a formatted binary array as input. <br/>
        /// Decodes the binary into a format that the GUI can use. <br/>
        /// Saves the result to that files class variable "registers". <br/>
        /// </summary>
        public void ParseBinaryToFile(byte[] a_binary, int a_bytes_rxd)
        {
            // Get the header.
            header_bin = a_binary.SubArray(0, 16);
            // Get the body.
            byte[] registers_binary = a_binary.SubArray(16, a_binary.Length - 16);
            // Loop here through all values in the body.
            int byte_position = 0;
            // After a 16-byte header, entries follow back to back, each an 8-byte descriptor plus
            // reg_len * 4 value bytes. a_binary needs at least 16 bytes, or the header copy
            // throws. The bound uses a_bytes_rxd rather than the array length and stops two bytes
            // early, so the last two received bytes never start an entry. Example: a_bytes_rxd =
            // 30 with one Len 1 entry runs once (0 < 12), moves byte_position to 12 and stops. An
            // entry reaching past a_binary's end makes SubArray throw outside the try.
            while (byte_position < a_bytes_rxd - 16 - 2)
            {
                // Get the register LAT
                // Each register LAT looks like this [sssssss] divided into 16 bits:
                // [s.ttt] - [sss] - [rrr] - [wwwwwwwww]
                // sss = ID of one register. 
                // -------
                // Finds where the specific registers LAT is in the body.
                byte[] lat = registers_binary.SubArray(byte_position, 8);
                // -------
                // Gets ID of register from LAT and calculates where it is in the GUIs register array.
                int reg_tag = BitConverter.ToInt32(lat.SubArray(0, 4, true));
                // rrr = Length of the value in 32bit words.
                // -------
                // Gets the length of the incoming data buffer from LAT.
                short reg_len = BitConverter.ToInt16(lat.SubArray(6, 2, true));
                // -------
                byte[] buff = registers_binary.SubArray(byte_position + 8, reg_len * 4);
                // The cursor advances before the lookup, so an entry with an unknown tag or a
                // failed decode is still skipped by its full size. The next descriptor is then
                // read from the right offset. Example: reg_len 8 moves the cursor 8 + 32 = 40
                // bytes.
                byte_position += 8 + reg_len * 4;
                try
                {
                    // reg_tag came from descriptor bytes 0–3 reversed before BitConverter, so on a
                    // little-endian machine it is read high byte first: 00 01 00 05 gives 0x10005.
                    // Bytes 4–5 of the descriptor are not read.
                    ModbusRegister reg = GetModbusRegisterInfo(reg_tag);
                    // Access is zeroed on every register found in a reply. ParseFileToBinary later
                    // writes this value into the 16-bit field that follows the tag.
                    reg.Access = 0;
                    // MML values reach DecodeDatatype in the order received. Every other datatype
                    // first has its bytes reordered by the steps below.
                    if (reg.Datatype != DataTypes.MML)
                    {
                        // The data needs to be parsed the same way it was sent over modbus.
                        // 1. Split byte array into array of 16 bit ints.
                        // CommsViewModel sends these bytes but then it reverses the order
                        // so here we need to parse it in reverse so it is sent correctly.
                        short[] half_words = new short[buff.Length / 2];
                        // On a little-endian machine, the copies and two reversals keep word order
                        // but swap the two 16-bit halves inside each 32-bit word. Example with
                        // bytes b0..b7: reversing the shorts gives b6 b7 b4 b5 b2 b3 b0 b1.
                        // Reversing the ints then gives b2 b3 b0 b1 b6 b7 b4 b5. Buffer.BlockCopy
                        // counts bytes, which is why buff.Length is the count for every copy.
                        System.Buffer.BlockCopy(buff, 0, half_words, 0, buff.Length);
                        // 2. Then reverse the array.
                        Array.Reverse(half_words);
                        // 3. Parse every 2 shorts as an int.
                        int[] words = new int[buff.Length / 4];
                        // buff always holds reg_len * 4 bytes. The short and int arrays are
                        // therefore exactly 2 * reg_len and reg_len long, and each copy covers
                        // every byte.
                        System.Buffer.BlockCopy(half_words, 0, words, 0, buff.Length);
                        // 4. Then reverse this array.
                        Array.Reverse(words);
                        // 5. Copy back to the 8 bit array.
                        System.Buffer.BlockCopy(words, 0, buff, 0, buff.Length);
                    }
                    // The register decodes the bytes itself, reordered or not. An exception thrown
                    // there is caught below in the same way as a failed lookup.
                    reg.DecodeDatatype(buff);
                }
                catch (Exception e)
                {
                    // Failures only reach the trace output. The loop goes on with the next entry,
                    // and the caller is not told which registers were skipped.
                    Trace.WriteLine(string.Format("Exception: {0}", e));
                }
            }
        }

        /// <summary>
        /// Returns all file variables in binary format with updated(has to be updated - no other way to know) <br/>
        /// variables correctly formatted. <br/>
        /// Write the values in the "GUI form" to ByteStream correctly formatted.
        /// </summary>
        /// <returns></returns>
        public (byte[], int) ParseFileToBinary()
        {
            // Fixed 2048-byte frame; bytes never written stay zero. An update set whose entries
            // would run past 2048 bytes makes BlockCopy throw.
            byte[] ByteStream = new byte[2048];

            // Modbus 4 byte header
            int bytes_to_send = 0;
            // Frame layout: byte 0 is 0x01, byte 1 the WRITE_FILE code, bytes 2–3 header.Address
            // high byte first, and bytes 4–5 a length patched at the end. Bytes 6–9 hold the
            // password, bytes 10–17 two counts written after the loop, and entries start at byte
            // 18.
            ByteStream[bytes_to_send++] = 0x01;
            ByteStream[bytes_to_send++] = (byte)MainProbe.ModbusControlChars.WRITE_FILE;
            // The byte cast keeps the low 8 bits, so Address 0x1000 is sent as 0x10 then 0x00.
            ByteStream[bytes_to_send++] = (byte)(header.Address >> 8);
            ByteStream[bytes_to_send++] = (byte)(header.Address);

            // Modbus register length
            ByteStream[bytes_to_send++] = 0x00;
            ByteStream[bytes_to_send++] = 0x00;

            // DLL password
            ByteStream[bytes_to_send++] = password[0];
            ByteStream[bytes_to_send++] = password[1];
            ByteStream[bytes_to_send++] = password[2];
            ByteStream[bytes_to_send++] = password[3];

            // Binary header
            int update_count = 0;
            // Skips bytes 10–17, which are filled after the loop once both counts are known.
            // bytes_to_send is 10 just before this line.
            bytes_to_send = 18;
            for (int i = 0; i < registers.Length; i++)
            {
                // Only registers flagged Updated are written, in table order. Two entries sharing
                // a tag each get their own entry when both are flagged.
                if (registers[i].Updated)
                {
                    // Increment update count.
                    update_count++;
                    // 32 bit tag.
                    byte[] tag = BitConverter.GetBytes(registers[i].Tag);
                    // Reversing BitConverter's output gives high-byte-first order on a
                    // little-endian machine, which is the order ParseBinaryToFile reads back. Tag
                    // 0x10005 becomes 00 01 00 05.
                    Array.Reverse(tag);
                    System.Buffer.BlockCopy(tag, 0, ByteStream, bytes_to_send, 4);
                    bytes_to_send += 4;
                    // 16 bit password.
                    byte[] pass = BitConverter.GetBytes((short)registers[i].Access);
                    // Access is cast to short, so only its low 16 bits fill the two bytes after
                    // the tag.
                    Array.Reverse(pass);
                    System.Buffer.BlockCopy(pass, 0, ByteStream, bytes_to_send, 2);
                    bytes_to_send += 2;
                    // 16 bit length.
                    byte[] len = BitConverter.GetBytes((short)registers[i].Len);
                    // Len counts 32-bit words, not bytes. Len 8 is written as 00 08 and reserves
                    // 32 value bytes.
                    Array.Reverse(len);
                    System.Buffer.BlockCopy(len, 0, ByteStream, bytes_to_send, 2);
                    bytes_to_send += 2;
                    // A null Value leaves its Len * 4 value bytes at zero, because the frame array
                    // starts zeroed.
                    if (registers[i].Value != null)
                    {
                        // EncodeDatatype runs first because the copy below reads ValueBuff. The
                        // whole of ValueBuff is copied, whatever its length.
                        registers[i].EncodeDatatype();
                        // The traced size can be compared with Len * 4, the slot the cursor
                        // reserves below.
                        Trace.WriteLine("ValueBuff: " + registers[i].ValueBuff.Length + " bytes");

                        // Copy value.
                        System.Buffer.BlockCopy(registers[i].ValueBuff, 0, ByteStream, bytes_to_send, registers[i].ValueBuff.Length);
                        // The cursor moves by Len * 4, not ValueBuff.Length. Each entry's slot
                        // size therefore follows Len, matching the length field written above.
                        bytes_to_send += registers[i].Len * 4;
                    }
                    else
                    {
                        bytes_to_send += registers[i].Len * 4;
                    }
                    // With the flag cleared, a second call sends none of these registers again
                    // until Updated is set once more.
                    registers[i].Updated = false;
                }
            }

            // Total Application Layer length bytes.
            int total_bytes = bytes_to_send - 6;   // Minus 6 bytes to account for Modbus Header.
            // total_bytes excludes the first six bytes. Example: one updated Len 1 register gives
            // bytes_to_send = 18 + 8 + 4 = 30, so total_bytes is 24 and bytes 4–5 become 00 18.
            ByteStream[4] = (byte)((total_bytes >> 8) & 0xFF);
            ByteStream[5] = (byte)((total_bytes >> 0) & 0xFF);

            // 32 bit header total registers sent bytes.
            int total_registers = total_bytes / 4;
            // Integer division: in the example, 24 / 4 = 6, written as 00 00 00 06 at bytes 10–13.
            // With nothing updated, total_bytes is 12 and this count is 3.
            byte[] total_regs_bytes = new byte[4] {
                (byte)((total_registers >> 24) & 0xFF),
                (byte)((total_registers >> 16) & 0xFF),
                (byte)((total_registers >> 8)  & 0xFF),
                (byte)((total_registers >> 0)  & 0xFF)
            };
            System.Buffer.BlockCopy(total_regs_bytes, 0, ByteStream, 10, total_regs_bytes.Length);

            // 32 bit header total updated registers bytes.
            byte[] total_updated = new byte[4]{
                (byte)((update_count >> 24) & 0xFF),
                (byte)((update_count >> 16) & 0xFF),
                (byte)((update_count >> 8)  & 0xFF),
                (byte)((update_count >> 0 )  & 0xFF)
            };
            // update_count goes to bytes 14–17 high byte first: 1 in the example. With no updated
            // registers it is 0 in an 18-byte frame.
            System.Buffer.BlockCopy(total_updated, 0, ByteStream, 14, total_updated.Length);

            // The caller gets the whole 2048-byte array plus the count of bytes that make up the
            // frame.
            return (ByteStream, bytes_to_send);
        }
    }

    /// <summary>
    /// Encapsulates all data inside the Hardware files DLL. <br/>
    /// </summary>
    public class Hardware : File
    {
        /// <summary>
        /// Sets password, header and registers, the three fields every File method depends on. Each
        /// instance gets its own new register objects.
        /// </summary>
        public Hardware()
        {
            // These four bytes land in bytes 6–9 of every frame ParseFileToBinary builds for this
            // file. ParseBinaryToFile does not read them.
            password = new byte[] { 0x48, 0x41, 0x52, 0x44 };                       // Convert from "HARD" ASCII.
            // Of the header, ParseFileToBinary reads only Address: 0x1000 becomes frame bytes 10
            // 00. The tags below all take the form 0x1xxxx.
            header = new ModbusHeader()
            {
                Name = Manager.Resources.Languages.Language.Hardware,    // Register name.
                Address = 0x1000,                                       // Register modbus address.
                Len = 1,                                                // Register length. Can be ignored for this register type.
            };
            // Table order is lookup order. ModbusAddress grows by Len * 2 from entry to entry,
            // e.g. 0x9C76 with Len 128 is followed by 0x9D76. A "2" entry sits one address above
            // its partner, and the pair together spans two addresses. Every entry here has
            // ModbusReadLen 2 whatever its Len.
            registers = new ModbusRegister[]
            {
                new ModbusRegister()
                {
                    // Shares tag 0x10001 with Hardware_Manufacture_Password2, just as
                    // Lock_Processor and Lock_Processor2 share 0x10008. Tag lookups and
                    // ParseBinaryToFile resolve each tag to this earlier entry.
                    Name = "Hardware_Manufacture_Password",
                    Tag = 0x10001,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9C40,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Manufacture_Password2",
                    Tag = 0x10001,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9C41,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Mainstream_Unique_Identifier",
                    Tag = 0x10002,
                    Len = 8,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9C42,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Serial_Number",
                    Tag = 0x10003,
                    Len = 8,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9C52,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Manufacture_Date",
                    Tag = 0x10004,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9C62,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MML
                },
                new ModbusRegister()
                {
                    Name = "Product_Type",
                    Tag = 0x10005,
                    Len = 8,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9C64,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Version",
                    Tag = 0x10006,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9C74,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Descriptors",
                    Tag = 0x10007,
                    Len = 128,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9C76,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Lock_Processor",
                    Tag = 0x10008,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D76,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Lock_Processor2",
                    Tag = 0x10008,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D77,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Processor_Locked",
                    Tag = 0x10009,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D78,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Wipe_Processor",
                    Tag = 0x1000A,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D7A,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Encryption_Keys",
                    Tag = 0x1000B,
                    Len = 8,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D7C,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.HEX_STRING
                },
                new ModbusRegister()
                {
                    Name = "Initialisation_Vector",
                    Tag = 0x1000C,
                    Len = 4,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D8C,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.HEX_STRING
                },
                new ModbusRegister()
                {
                    Name = "Unencrypted_Password",
                    Tag = 0x1000D,
                    Len = 4,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D94,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.HEX_STRING
                },
                new ModbusRegister()
                {
                    Name = "Auxiliary_Key_Set",
                    Tag = 0x1000E,
                    Len = 8,
                    AccessLevel = AccessLevels.PRODUCTION_LOCKED,
                    ModbusAddress = 0x9D9C,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.HEX_STRING
                },
                new ModbusRegister()
                {
                    Name = "Random_Seed",
                    Tag = 0x1000F,
                    Len = 4,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9DAC,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Service_Log",
                    Tag = 0x10010,
                    Len = 160,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9DB4,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Add_Service_Log",
                    Tag = 0x10011,
                    Len = 8,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9EF4,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Hardware_Production_Test",
                    Tag = 0x10012,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9F04,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Restore_Factory_Hardware",
                    Tag = 0x10013,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9F06,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                }
            };
        }
    }

    /// <summary>
    /// Encapsulates all data inside the Unit files DLL. <br/>
    /// </summary>
    public class Unit : File
    {
        public Unit()
        {
            // Unlike the frame-level counts, these bytes are copied as they stand, in array order,
            // into bytes 6–9.
            password = new byte[] { 0x55, 0x4E, 0x49, 0x54 };                       // Convert from "UNIT" ASCII.
            // Address 0x2000 becomes frame bytes 20 00. Tags in this table run from 0x20001 to
            // 0x20013.
            header = new ModbusHeader()
            {
                Name = Manager.Resources.Languages.Language.Unit,        // Register name.
                Address = 0x2000,                                        // Register modbus address.
                Len = 1,                                                 // Register length. Can be ignored for this register type.
            };
            // Addresses continue straight after Hardware's last entry at 0x9F06, starting at
            // 0x9F08 and growing by Len * 2 per entry. Unlike Hardware, every entry here has
            // ModbusReadLen equal to Len * 2, e.g. Feature_Descriptor with Len 128 and
            // ModbusReadLen 256.
            registers = new ModbusRegister[]
            {
                new ModbusRegister()
                {
                    // Shares tag 0x20001 with Unit_Manufacture_Password2, as
                    // Disable_Production_Mode shares 0x2000F with its partner. Tag lookups return
                    // the earlier entry of each pair.
                    Name = "Unit_Manufacture_Password",
                    Tag = 0x20001,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9F08,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Unit_Manufacture_Password2",
                    Tag = 0x20001,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9F09,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Unit_Serial_Number",
                    Tag = 0x20002,
                    Len = 8,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9F0A,
                    ModbusSize = 16,
                    ModbusReadLen = 16,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Unit_Manufacture_Date",
                    Tag = 0x20003,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9F1A,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MML
                },
                new ModbusRegister()
                {
                    Name = "Firmware_Version",
                    Tag = 0x20004,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0x9F1C,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Feature_Descriptor",
                    Tag = 0x20005,
                    Len = 128,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0x9F1E,
                    ModbusSize = 16,
                    ModbusReadLen = 256,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Device_Name",
                    Tag = 0x20006,
                    Len = 8,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA01E,
                    ModbusSize = 16,
                    ModbusReadLen = 16,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Application_Name",
                    Tag = 0x20007,
                    Len = 8,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA02E,
                    ModbusSize = 16,
                    ModbusReadLen = 16,
                    Datatype = DataTypes.STRING
                },
                new ModbusRegister()
                {
                    Name = "Device_Locale",
                    Tag = 0x20008,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA03E,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Customer_Code",
                    Tag = 0x20009,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA040,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Production_Mode_Passwords",
                    Tag = 0x2000A,
                    Len = 5,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA042,
                    ModbusSize = 16,
                    ModbusReadLen = 10,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Service_Mode_Passwords",
                    Tag = 0x2000B,
                    Len = 5,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA04C,
                    ModbusSize = 16,
                    ModbusReadLen = 10,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Advanced_Mode_Password",
                    Tag = 0x2000C,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA056,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Basic_Mode_Passwords",
                    Tag = 0x2000D,
                    Len = 5,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA058,
                    ModbusSize = 16,
                    ModbusReadLen = 10,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Read_Only_Mode_Password",
                    Tag = 0x2000E,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA062,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Disable_Production_Mode",
                    Tag = 0x2000F,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA064,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Disable_Production_Mode2",
                    Tag = 0x2000F,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA065,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Production_Mode_Disabled",
                    Tag = 0x20010,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA066,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Fault_Codes",
                    Tag = 0x20011,
                    Len = 32,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA068,
                    ModbusSize = 16,
                    ModbusReadLen = 64,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Fault_Code_Wipe",
                    Tag = 0x20012,
                    Len = 1,
                    AccessLevel = AccessLevels.PRODUCTION,
                    ModbusAddress = 0xA0A8,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.MNEMONIC
                },
                new ModbusRegister()
                {
                    Name = "Restore_Factory_Unit",
                    Tag = 0x20013,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0AA,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                }
            };
        }
    }

    /// <summary>
    /// Encapsulates all data inside the Configuration files DLL. <br/>
    /// </summary>
    public class Configuration : File
    {
        public Configuration()
        {
            password = new byte[] { 0x43, 0x4F, 0x4E, 0x46 };                       // Convert from "CONF" ASCII.
            // Address 0x3000 becomes frame bytes 30 00.
            header = new ModbusHeader()
            {
                Name = Manager.Resources.Languages.Language.Configuration,  // Register name.
                Address = 0x3000,                                        // Register modbus address.
                Len = 1,                                                 // Register length. Can be ignored for this register type.
            };
            // Sixteen single-word USER-level INT registers at every second address from 0xA0AC to
            // 0xA0CA, continuing after Unit's last address 0xA0AA. No tag repeats here, so each
            // tag lookup in this file has exactly one match.
            registers = new ModbusRegister[]
            {
                new ModbusRegister()
                {
                    Name = "Access_Code",
                    Tag = 0x30001,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0AC,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Access_Mode",
                    Tag = 0x30002,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0AE,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Baud_Rate",
                    Tag = 0x30003,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0B0,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Stop_Bits",
                    Tag = 0x30004,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0B2,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Data_Bits",
                    Tag = 0x30005,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0B4,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Parity",
                    Tag = 0x30006,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0B6,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Modbus_Server_Address",
                    Tag = 0x30007,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0B8,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Reboot_Product",
                    Tag = 0x30008,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0BA,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Measurement_Time",
                    Tag = 0x30009,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0BC,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Measurement_Interval",
                    Tag = 0x3000A,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0BE,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Transmit_Power",
                    Tag = 0x3000B,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0C0,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Noise_Suppression",
                    Tag = 0x3000C,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0C2,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "MAMS_Cycle_Count",
                    Tag = 0x3000D,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0C4,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_Direction_Reversal",
                    Tag = 0x3000E,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0C6,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Bi_Directional_Velocity",
                    Tag = 0x3000F,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0C8,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Histogram_Averaging",
                    Tag = 0x30010,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0CA,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                }
            };
        }
    }

    /// <summary>
    /// Encapsulates all data inside the Measurements files DLL. <br/>
    /// </summary>
    public class MeasurementsFile : File
    {
        public MeasurementsFile()
        {
            password = new byte[] { 0x4D, 0x45, 0x41, 0x53 };                       // Convert from "MEAS" ASCII.
            // Address 0x4000 becomes frame bytes 40 00.
            header = new ModbusHeader()
            {
                Name = Manager.Resources.Languages.Language.Measurements,   // Register name.
                Address = 0x4000,                                        // Register modbus address.
                Len = 1,                                                 // Register length. Can be ignored for this register type.
            };
            // Eleven single-word USER-level registers from 0xA0CC to 0xA0E0, following
            // Configuration's 0xA0CA. The first is INT and the rest are FLOAT. None is MML, so
            // ParseBinaryToFile half-word swaps all of them.
            registers = new ModbusRegister[]
            {
                new ModbusRegister()
                {
                    Name = "Measurements_Complete",
                    Tag = 0x40001,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0CC,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.INT
                },
                new ModbusRegister()
                {
                    Name = "Supply_Voltage",
                    Tag = 0x40002,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0CE,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Temperature_Celsius",
                    Tag = 0x40003,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0D0,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Temperature_Fahrenheit",
                    Tag = 0x40004,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0D2,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Signal_Quality",
                    Tag = 0x40005,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0D4,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_mms",
                    Tag = 0x40006,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0D6,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_cms",
                    Tag = 0x40007,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0D8,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_Ms",
                    Tag = 0x40008,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0DA,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_ins",
                    Tag = 0x40009,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0DC,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_fts",
                    Tag = 0x4000A,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0DE,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                },
                new ModbusRegister()
                {
                    Name = "Velocity_ftm",
                    Tag = 0x4000B,
                    Len = 1,
                    AccessLevel = AccessLevels.USER,
                    ModbusAddress = 0xA0E0,
                    ModbusSize = 16,
                    ModbusReadLen = 2,
                    Datatype = DataTypes.FLOAT
                }
            };
        }
    }
}
