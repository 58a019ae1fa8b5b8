/*
 * Converts one register's value between raw received bytes and a typed object, with the Datatype
 * setting choosing the conversion. DecodeDatatype keeps a copy of the payload in ValueBuff and
 * parses it into Value. EncodeDatatype does the reverse and builds ValueBuff from Value. Most
 * branches reorder bytes or 16-bit words before converting. Errors raised inside a conversion are
 * caught and written to the trace. Len sets how many bytes integer decoding reads and how many
 * bytes string and mnemonic encoding fill.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Manager.Models
{
    public enum AccessLevels
    {
        UNKNOWN,
        USER,
        ENGINEER,
        ADMIN,
        SERVICE,
        PRODUCTION,
        PRODUCTION_LOCKED,
    }

    /// <summary>
    /// Chooses the branch that DecodeDatatype and EncodeDatatype run; HEX_STRING has a decoding
    /// step only, because its encoding case does nothing.
    /// </summary>
    public enum DataTypes
    {
        INT,
        STRING,
        HEX_STRING,
        MML,
        MNEMONIC,
        FLOAT,
    }

    public class ModbusRegister
    {
        private String _name;
        public String Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        private int _tag;
        public int Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        // length in registries
        private int _len;
        /// <summary>
        /// Integer decoding reads Len*2 bytes, while STRING and MNEMONIC encoding fill Len*4 bytes.
        /// </summary>
        public int Len
        {
            get
            {
                return this._len;
            }
            set
            {
                this._len = value;
            }
        }

        private AccessLevels _access_level;
        public AccessLevels AccessLevel
        {
            get
            {
                return this._access_level;
            }
            set
            {
                this._access_level = value;
            }
        }

        private int _access;
        public int Access
        {
            get
            {
                return this._access;
            }
            set
            {
                this._access = value;
            }
        }

        private int _modbus_address;
        public int ModbusAddress
        {
            get
            {
                return this._modbus_address;
            }
            set
            {
                this._modbus_address = value;
            }
        }

        private int _modbus_size;
        public int ModbusSize
        {
            get
            {
                return this._modbus_size;
            }
            set
            {
                this._modbus_size = value;
            }
        }

        private int _modbus_read_len;
        public int ModbusReadLen
        {
            get
            {
                return this._modbus_read_len;
            }
            set
            {
                this._modbus_read_len = value;
            }
        }

        private DataTypes _data_type;
        public DataTypes Datatype
        {
            get
            {
                return this._data_type;
            }
            set
            {
                this._data_type = value;
            }
        }

        /// <summary>
        /// After decoding, its runtime type follows Datatype: short for a one-register INT, int for
        /// a two-register INT, DateTime for MML, float for FLOAT, and string for the three text
        /// types.
        /// </summary>
        private object _value;
        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
           
        /// <summary>
        /// Holds either an unchanged copy of the last decoded payload or the bytes that
        /// EncodeDatatype built from Value.
        /// </summary>
        private byte[] _value_buff;
        public byte[] ValueBuff
        {
            get
            {
                return this._value_buff;
            }
            set
            {
                this._value_buff = value;
            }
        }

        private bool _updated;
        public bool Updated
        {
            get
            {
                return this._updated;
            }
            set
            {
                this._updated = value;
            }
        }

        /// <summary>
        /// The word-swapping branches write back into a_payload, so the caller's array changes,
        /// while ValueBuff keeps the bytes as received. If a conversion fails, the error is traced
        /// and Value keeps its earlier content. A null payload throws at the clone, outside any
        /// catch.
        /// </summary>
        public void DecodeDatatype(byte[] a_payload)
        {
            // keep original received bytes
            ValueBuff = (byte[])a_payload.Clone();

            // decode by datatype
            switch (Datatype)
            {
                case DataTypes.INT:
                    {
                        try
                        {
                            // get integer from bytes with revert order
                            a_payload = Extensions.SubArray(a_payload, 0, Len * 2, false);
                            // Reversing the slice makes the first byte the most significant on a
                            // little-endian machine. With Len 1, {0x01,0x02} becomes {0x02,0x01}
                            // and decodes to 258; with Len 2, {0x00,0x01,0x00,0x02} decodes to
                            // 65538.
                            Array.Reverse(a_payload);

                            // Only a Len of 1 or 2 sets Value; any other Len leaves it unchanged.
                            if ((Len * 2) == 2)
                            {
                                Value = BitConverter.ToInt16(new ReadOnlySpan<byte>(a_payload));
                            }

                            if ((Len * 2) == 4)
                            {
                                Value = BitConverter.ToInt32(new ReadOnlySpan<byte>(a_payload));
                            }
                            
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                    }; break;

                case DataTypes.MML:
                    {
                        // create string from bytes
                        try
                        {
                            // Each byte becomes two hex digits that are read as decimal date
                            // digits, so byte 0x12 contributes "12" and four bytes give ddMMyyyy.
                            // Any other length, or a nibble above 9, makes ParseExact throw.
                            var date_hex = BitConverter.ToString(a_payload);
                            date_hex = date_hex.Replace("-", "");
                            Value = DateTime.ParseExact(date_hex, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                    }; break;

                case DataTypes.MNEMONIC:
                    {
                        try
                        {
                            // swap words
                            short[] swapped = new short[a_payload.Length / 2];
                            Buffer.BlockCopy(a_payload, 0, swapped, 0, a_payload.Length);
                            Array.Reverse(swapped);
                            Buffer.BlockCopy(swapped, 0, a_payload, 0, a_payload.Length);

                            // create string from bytes
                            Value = Encoding.ASCII.GetString(a_payload).Replace("\0", string.Empty);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                    }; break;

                case DataTypes.STRING:
                    {
                        try
                        {
                            // swap words
                            short[] swapped = new short[a_payload.Length / 2];
                            Buffer.BlockCopy(a_payload, 0, swapped, 0, a_payload.Length);
                            Array.Reverse(swapped);
                            Buffer.BlockCopy(swapped, 0, a_payload, 0, a_payload.Length);

                            // Together with the word reversal, this swaps the two bytes inside
                            // each word and keeps the word order, so "BADC" becomes "ABCD".
                            Array.Reverse(a_payload);

                            // create string from bytes
                            Value = Encoding.ASCII.GetString(a_payload).Replace("\0", string.Empty);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                    }; break;

                case DataTypes.FLOAT:
                    {
                        try
                        {
                            // swap words
                            short[] swapped = new short[a_payload.Length / 2];
                            Buffer.BlockCopy(a_payload, 0, swapped, 0, a_payload.Length);
                            Array.Reverse(swapped);
                            Buffer.BlockCopy(swapped, 0, a_payload, 0, a_payload.Length);

                            // As in STRING, the net effect swaps the bytes within each word.
                            // {0x00,0x00,0x3F,0x80} becomes {0x00,0x00,0x80,0x3F}, which ToSingle
                            // reads as 1.0 on a little-endian machine. A payload shorter than four
                            // bytes throws.
                            Array.Reverse(a_payload);

                            // create float from bytes
                            Value = BitConverter.ToSingle(a_payload);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                    }; break;


                case DataTypes.HEX_STRING:
                    {
                        // make hex string
                        Value = "";
                        // Writes each byte as two uppercase hex digits, so {0x0A,0xFF} gives
                        // "0AFF" and an empty payload gives an empty string.
                        for (int i = 0; i < a_payload.Length; i++)
                        {
                            Value += string.Format("{0:X}", a_payload[i] & 0xFF).PadLeft(2, '0');
                        }
                    }; break;
            }
        }

        /// <summary>
        /// Every encoding case ends by jumping to the empty HEX_STRING case, so a HEX_STRING
        /// register leaves ValueBuff unchanged. The STRING case allocates ValueBuff before it reads
        /// Value, so a failure there can leave a zeroed buffer.
        /// </summary>
        public void EncodeDatatype()
        {
            switch (Datatype)
            {
                

                // to send
                case DataTypes.STRING:
                    {
                        try
                        {
                            // pre-allocate byte array
                            ValueBuff = new byte[Len * 4];

                            // encode letters to bytes
                            byte[] ascii_value = Encoding.ASCII.GetBytes(Value.ToString());

                            // copy ascii letters to buffer pointer, as many as the register holds
                            Buffer.BlockCopy(ascii_value, 0, ValueBuff, 0, Math.Min(ascii_value.Length, ValueBuff.Length));

                            // copy to int array to cast to Little Endian
                            uint[] little_endian_buffer = new uint[ValueBuff.Length / 4];
                            Buffer.BlockCopy(ValueBuff, 0, little_endian_buffer, 0, ValueBuff.Length);
                            // Reversing the 32-bit groups and then every byte reverses the bytes
                            // within each four-byte group. With Len 2, "ABCDEFG" fills A B C D E F
                            // G 0 and ends as D C B A 0 G F E.
                            Array.Reverse(little_endian_buffer);

                            // copy to byte array
                            Buffer.BlockCopy(little_endian_buffer, 0, ValueBuff, 0, little_endian_buffer.Length * 4);
                            Array.Reverse(ValueBuff);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                        goto case DataTypes.HEX_STRING;
                    }

                case DataTypes.INT:
                    {
                        try
                        {
                            // encode int to big-endian bytes, the order decoding reverses (a file entry holds 32 bits)
                            ValueBuff = BitConverter.GetBytes(Convert.ToInt32(Value));
                            // On a little-endian machine this puts the most significant byte
                            // first, so 258 gives 00 00 01 02. The result is always four bytes,
                            // whatever Len is.
                            Array.Reverse(ValueBuff);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                        goto case DataTypes.HEX_STRING;
                    }

                case DataTypes.MML:
                    {
                        try
                        {
                            // Value must provide ToString(string), as DateTime does; any other
                            // type fails at run-time binding.
                            String date_txt = ((dynamic)Value).ToString("ddMMyyyy");
                            
                            List<byte> time = new List<byte>();
                            for (int i = 0; i < (date_txt.Length - 1); i += 2)
                            {
                                // Reads each pair of date digits as hex, so "12" becomes byte
                                // 0x12, which is the reverse of decoding.
                                time.Add(byte.Parse(date_txt.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
                            }

                            ValueBuff = time.ToArray();
                        }
                        catch (Exception exception)
                        {                            
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                        goto case DataTypes.HEX_STRING;
                    }

                // set mnemonics string to match endianess
                case DataTypes.MNEMONIC:
                    {
                        try
                        {

                            // fill the register, whose words decoding takes in reverse order
                            char[] letters = ((string)Value).PadRight(Len * 4, '\0').Substring(0, Len * 4).ToCharArray();
                            // Padding or cutting to Len*4 characters, reversing them and then
                            // reversing each four-byte group puts the four-letter groups in
                            // reverse order with their letters kept in order. With Len 2,
                            // "ABCDEFGH" becomes "EFGHABCD".
                            Array.Reverse(letters);

                            // Encoding.ASCII turns each non-ASCII character into one '?' byte, so
                            // the buffer stays Len*4 bytes long.
                            ValueBuff = Encoding.ASCII.GetBytes(new string(letters));

                            // a file entry swaps the two words of each 32-bit word: keep their letters in order
                            for (int i = 0; i < ValueBuff.Length; i += 4)
                            {
                                Array.Reverse(ValueBuff, i, 4);
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                        goto case DataTypes.HEX_STRING;
                    }

                case DataTypes.FLOAT:
                    {
                        try
                        {
                            // encode float to bytes, reversed as decoding reverses them
                            ValueBuff = BitConverter.GetBytes((dynamic)Value);
                            // The runtime type of Value picks the GetBytes overload, so a float
                            // gives four bytes and a double gives eight. After the reversal, 1.0f
                            // is stored as 3F 80 00 00 on a little-endian machine.
                            Array.Reverse(ValueBuff);
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine(String.Format("Exception {0}", exception));
                        }
                        goto case DataTypes.HEX_STRING;
                    }
                case DataTypes.HEX_STRING:
                    {

                    }; break;
            }
        }
    }
}
