namespace Manager.Models
{
    /// <summary>
    /// Name, Modbus address and length of a file's header.
    /// </summary>
    public class ModbusHeader
    {
        private string _name;

        /// <summary>
        /// Name of the file.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        private int _address;

        /// <summary>
        /// Address of the file in READ_FILE and WRITE_FILE requests.
        /// </summary>
        public int Address { get { return _address; } set { _address = value; } }

        private int _len;

        /// <summary>
        /// Length of the header.
        /// </summary>
        public int Len { get { return _len; } set { _len = value; } }
    }
}
