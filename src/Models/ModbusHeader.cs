namespace Manager.Models
{
    /// <summary>
    /// Name, Modbus address and length of a file's header.
    /// </summary>
    public class ModbusHeader
    {
        private string _name;
        public string Name { get { return _name; } set { _name = value; } }

        private int _address;
        public int Address { get { return _address; } set { _address = value; } }

        private int _len;
        public int Len { get { return _len; } set { _len = value; } }
    }
}
