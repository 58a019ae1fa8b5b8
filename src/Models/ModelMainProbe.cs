/*
 * Holds the state of one probe: its Modbus address, connection state, access level, last error,
 * serial settings, transmit and receive buffers, and the four data-file objects keyed by localized
 * names. Other code reads and writes these public fields directly. The class itself only builds
 * and rebuilds the set of files.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Manager.Resources.Languages;

namespace Manager.Models
{
    public class MainProbe
    {
        /// <summary>   
        /// Modbus address, connection state and file data of the probe.
        /// </summary>
        int _modbus_addr;
        State _status = State.DISCONNECTED;
        bool _msg_rxd = false;
        /// <summary>
        /// Keys come from Language resource strings, so lookups must use the same localized text.
        /// Values are dynamic, so member calls on them are bound at run time, and a wrong member
        /// name fails only when that call runs.
        /// </summary>
        public Dictionary<string, dynamic> Files = new Dictionary<string, dynamic>();
        /// <summary>
        /// Starts at USER. GetRegisterNamesByAccess returns registers at or below the level passed
        /// to it.
        /// </summary>
        public AccessLevels Access = AccessLevels.USER;
        public ErrorCodes ActiveError = ErrorCodes.NONE;

        /// <summary>
        /// Not one to be modified by the user. Information for the serial communications <br/>
        /// Obtained from user defined Options <see cref="ViewModels.CommsViewModel"/>
        /// </summary>
        public string   ComPort;
        public int      BaudRate;
        public Parity   Parity = Parity.None;
        public StopBits StopBits;
        public int      DataBits;

        /// <summary>
        /// Serial port communication variables
        /// </summary>
        public bool ReplyReceived = false;
        public bool Timeout = false;
        public int BytesRxd = 0;
        public List<byte[]> TxBuff = new List<byte[]>();
        /// <summary>
        /// A 10240-byte receive area, allocated once per probe.
        /// </summary>
        public byte[] RxBuff = new byte[1024 * 10];

        public enum ModbusControlChars
        {
            READ_HOLDING_REGISTER   = 0x03,
            WRITE_HOLDING_REGISTER  = 0x06,
            READ_FILE               = 0x42,
            /// <summary>
            /// Written as byte 1 of every frame built by File.ParseFileToBinary.
            /// </summary>
            WRITE_FILE              = 0x68,
            WRITE_FIRMWARE          = 0x69   
        }

        public enum ErrorCodes
        {
            NONE                                    = 0,
            MODBUS_ADDR_NOT_SET                     = 1,
            NO_RESPONSE                             = 2,
            INVALID_RESPONSE                        = 3,
            INVALID_FUNCTION_CODE                   = 4,
            ILLEGAL_DATA_FLAG                       = 5,
            INSUFFICIENT_PERMISSIONS                = 6,
            CANNOT_PARSE_DATATYPE_STRING            = 7,
            CANNOT_PARSE_DATATYPE_INT               = 8,
            CANNOT_PARSE_DATATYPE_MML               = 9,
            CANNOT_PARSE_DATATYPE_MNEMONIC          = 10,
            CANNOT_PARSE_DATATYPE_FLOAT             = 11
        }

        public enum State
        {
            DISCONNECTED    = 0,
            CONNECTED       = 1,
            COMMUNICATING   = 2,
            UPDATING        = 3
        }

        public int ModbusAddr
        {
            get { return _modbus_addr; }
            set { _modbus_addr = value; }
        }

        public State Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool MsgRxd
        {
            get { return _msg_rxd; }
            set { _msg_rxd = value; }
        }

        public MainProbe()
        {
            Files.Add(Language.Hardware, new Hardware());
            Files.Add(Language.Unit, new Unit());
            Files.Add(Language.Configuration, new Configuration());
            Files.Add(Language.Measurements, new MeasurementsFile());
        }

        /// <summary>
        /// Clear must come first because Dictionary.Add throws on an existing key. Afterwards every
        /// file is a new object, so decoded values and Updated flags are dropped, and any
        /// references kept elsewhere point to files no longer in the dictionary.
        /// </summary>
        public void Reset()
        {
            Files.Clear();
            Files.Add(Language.Hardware, new Hardware());
            Files.Add(Language.Unit, new Unit());
            Files.Add(Language.Configuration, new Configuration());
            Files.Add(Language.Measurements, new MeasurementsFile());
        }
    }
}
