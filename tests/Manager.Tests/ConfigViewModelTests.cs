/*
 * Checks ConfigViewModel against the probe reached through ProbeLink. Each test connects, sets the
 * probe's access level, points the productionDB setting at the file that ProductionDatabase.Write
 * returns, and only then builds the view model. The tests then compare what the view model offers
 * or loads back, and what ProbeLink holds in Sent and Errors.
 */
using System.Collections.Generic;
using Manager.Models;
using Manager.Resources.Languages;
using Manager.ViewModels;
using Xunit;

namespace Manager.Tests
{
    public class ConfigViewModelTests
    {
        /// <summary>
        /// The access level and the productionDB setting are set before the constructor runs, so
        /// anything the constructor reads from them is already in place.
        /// </summary>
        private static ConfigViewModel Connected(AccessLevels a_access)
        {
            ProbeLink.Connect();
            ProbeLink.Probe.Access = a_access;
            Properties.Settings.Default.productionDB = ProductionDatabase.Write();
            return new ConfigViewModel(ProbeLink.Probe);
        }

        /// <summary>
        /// Production access should offer only the MUIs 1001 and 1004, in that order. Choosing one
        /// should then fill the hardware fields from that MUI's row.
        /// </summary>
        [Fact]
        public void Production_OffersTheMUIsStillToProgramAndShowsTheChosenOne()
        {
            ConfigViewModel config = Connected(AccessLevels.PRODUCTION);

            Assert.Equal(new[] { "1001", "1004" }, config.AvailableMUIs);

            config.SelectedMainstreamUI = "1004";
            Assert.Equal("06/06/2024", config.MfrDate);
            Assert.Equal("1.03", config.PCBVersion);
            Assert.Equal("HW-1004", config.MfrSerialNumber);
            // Only the first eight characters of the key are expected in the view model.
            Assert.Equal(ProductionDatabase.KEY.Substring(0, 8), config.EncryptionKey);
        }

        /// <summary>
        /// Saving the general names at ADMIN level and loading them again should give back what was
        /// typed and log no errors.
        /// </summary>
        [Fact]
        public void General_SavedNamesLoadBackFromTheProbe()
        {
            ConfigViewModel config = Connected(AccessLevels.ADMIN);
            config.DeviceName = "Outfall 7";
            config.AppName = "Storm drain";

            config.Button_SaveGeneral.Execute(null);
            // Both fields are cleared before loading, so the assertions below pass only on values
            // read back from the probe, not on the ones just typed.
            config.DeviceName = config.AppName = "";
            config.Button_LoadGeneral.Execute(null);

            Assert.Equal("Outfall 7", config.DeviceName);
            Assert.Equal("Storm drain", config.AppName);
            Assert.Empty(ProbeLink.Errors);
        }

        /// <summary>
        /// At USER level a save should record exactly one error whose "Error" entry mentions the
        /// access level, and it should leave Sent empty.
        /// </summary>
        [Fact]
        public void General_SaveAtUserLevelLogsAndSendsNothing()
        {
            ConfigViewModel config = Connected(AccessLevels.USER);
            config.DeviceName = "Outfall 7";

            config.Button_SaveGeneral.Execute(null);

            Assert.Contains("Incorrect Access Level", Assert.Single(ProbeLink.Errors)["Error"]);
            Assert.Empty(ProbeLink.Sent);
        }

        /// <summary>
        /// Every Modbus and velocity selection saved at ADMIN level should come back unchanged in a
        /// second view model that loads from the same probe.
        /// </summary>
        [Fact]
        public void ModbusAndVelocity_SavedSelectionsLoadBackFromTheProbe()
        {
            ConfigViewModel config = Connected(AccessLevels.ADMIN);
            // Each entry sets a property and keeps the value it set, keyed by the property's name,
            // so the loop below can read the same property on the second view model by reflection.
            Dictionary<string, string> chosen = new Dictionary<string, string>
            {
                { nameof(config.SelectedBaudRate), config.SelectedBaudRate = "38400" },
                { nameof(config.SelectedStopBit), config.SelectedStopBit = "2" },
                { nameof(config.SelectedParity), config.SelectedParity = Language.Odd },
                { nameof(config.SelectedDataBits), config.SelectedDataBits = "8" },
                { nameof(config.SelectedModbusAddress), config.SelectedModbusAddress = "1" },
                { nameof(config.SelectedMeasurementTimes), config.SelectedMeasurementTimes = config.MeasurementTimes[2] },
                { nameof(config.SelectedMeasurementIntervals), config.SelectedMeasurementIntervals = config.MeasurementIntervals[11] },
                { nameof(config.SelectedTransmitPower), config.SelectedTransmitPower = Language.Low },
                { nameof(config.SelectedNoiseSuppression), config.SelectedNoiseSuppression = Language.High },
                { nameof(config.SelectedMAMSCycleCount), config.SelectedMAMSCycleCount = Language.LowLimit }
            };
            config.DirectionReversal = true;
            config.BidirectionVelocity = false;
            config.HistogramAveraging = true;

            config.Button_SaveModbus.Execute(null);
            config.Button_SaveVelocity.Execute(null);
            // This is a new view model over the same probe, so the values compared below come from
            // its own loads, not from the fields set on config.
            ConfigViewModel loaded = new ConfigViewModel(ProbeLink.Probe);
            loaded.Button_LoadModbus.Execute(null);
            loaded.Button_LoadVelocity.Execute(null);

            // Index 11 of the interval list is expected to read "60 minutes".
            Assert.Equal("60 minutes", config.MeasurementIntervals[11]);
            foreach (KeyValuePair<string, string> selection in chosen)
            {
                Assert.Equal(selection.Value, typeof(ConfigViewModel).GetProperty(selection.Key).GetValue(loaded));
            }
            Assert.True(loaded.DirectionReversal);
            Assert.False(loaded.BidirectionVelocity);
            Assert.True(loaded.HistogramAveraging);
            Assert.Empty(ProbeLink.Errors);
        }
    }
}
