/*
 * Checks that the forced-measurement command still reaches the probe when the measurement interval
 * register has no value.
 */
using Manager.Models;
using Manager.Resources.Languages;
using Manager.ViewModels;
using Xunit;

namespace Manager.Tests
{
    public class MeasurementsViewModelTests
    {
        [Fact]
        public void ForceMeasurement_AsksTheProbeForAReadingEvenBeforeTheIntervalIsKnown()
        {
            ProbeLink.Connect();
            MeasurementsViewModel measurements = new MeasurementsViewModel(ProbeLink.Probe);
            ((dynamic)ProbeLink.Probe.Files[Language.Configuration]).GetModbusRegisterInfo("Measurement_Interval").Value = null;

            // With the interval value just cleared, exactly one request must be published, it must
            // target Measurements_Complete, and its reply must parse.
            measurements.Button_ForceMeasurement.Execute(null);

            Assert.Equal("Measurements_Complete", ((ModbusRegister)Assert.Single(ProbeLink.Sent)["Register"]).Name);
            Assert.True(ProbeLink.Probe.MsgRxd);
        }
    }
}
