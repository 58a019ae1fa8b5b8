namespace Manager.Models
{
    /// <summary>
    /// An instance of this class is updated when new values come in.<br/>
    /// It contains properties for each measurable parameter. <br/>
    /// </summary>
    public class Measurements
    {
        /// <summary>
        /// Plain data holder: unit and format strings stay null and values stay 0 until assigned.
        /// </summary>
        public string TemperatureUnit { get; set; }
        public string VelocityUnit { get; set; }
        public string SignalQualityUnit { get; set; }
        public string SupplyVoltageUnit { get; set; }

        public string TemperatureFormat { get; set; }
        public string VelocityFormat { get; set; }
        public string SignalQualityFormat { get; set; }
        public string SupplyVoltageFormat { get; set; }

        public float TemperatureValue { get; set; }
        public float VelocityValue { get; set; }
        public float SignalQualityValue { get; set; }
        public float SupplyVoltageValue { get; set; }
    }
}
