namespace Manager.Models
{
    /// <summary>
    /// Collection of possible ComPort baud rates
    /// </summary>
    public class ComPortOpt_BaudRate
    {
        /// <summary>
        /// Held as text only; nothing in this class checks that it is a valid baud rate.
        /// </summary>
        private string _baud;
        public string Baud { get { return _baud; } set { _baud = value; } }
    }

    /// <summary>
    /// Collection of possible ComPort Stop Bits
    /// </summary>
    public class ComPortOpt_StopBits
    {
        /// <summary>
        /// Held as text; no parsing or range check is done here.
        /// </summary>
        private string _stop_bits;
        public string StopBits { get { return _stop_bits; } set { _stop_bits = value; } }
    }

    /// <summary>
    /// Collection of possible ComPort parities
    /// </summary>
    public class ComPortOpt_Parity
    {
        private string _parity;
        public string Parity { get { return _parity; } set { _parity = value; } }
    }

    /// <summary>
    /// Used to present the ComPort values available in the Options menu
    /// </summary>
    public class ComPort
    {
        private int _id;
        private string _name;
        public int Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Number is backed by _name, not by a numeric field, and is independent of Id.
        /// </summary>
        public string Number { get { return _name; } set { _name = value; } }
    }
}
