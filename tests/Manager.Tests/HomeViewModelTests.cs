/*
 * Checks HomeViewModel against a probe freshly connected through ProbeLink. Login must refuse
 * malformed passwords before anything is sent, and otherwise take the access level the probe
 * grants. HomeViewModelUpdateGUI must fill the displayed hardware and unit fields from the four
 * files read at connect.
 */
using Manager.Models;
using Manager.Resources.Languages;
using Manager.ViewModels;
using Xunit;

namespace Manager.Tests
{
    public class HomeViewModelTests
    {
        /// <summary>
        /// "123" is one digit short and "12G4" holds a non-hex digit, so each must raise exactly
        /// one LogError entry and publish no request.
        /// </summary>
        [Theory]
        [InlineData("123")]
        [InlineData("12G4")]
        public void Login_RefusesPasswordThatIsNotFourHexDigits(string a_password)
        {
            ProbeLink.Connect();
            HomeViewModel home = new HomeViewModel(ProbeLink.Probe) { Password = a_password };

            home.Button_Login.Execute(null);

            Assert.Single(ProbeLink.Errors);
            Assert.Empty(ProbeLink.Sent);
        }

        /// <summary>
        /// Connect leaves Probe.Access at USER, so only the "2222" row shows the login changing the
        /// level.
        /// </summary>
        [Theory]
        [InlineData("2222", AccessLevels.ADMIN, "Admin")]
        [InlineData("ABCD", AccessLevels.USER, "User")]
        public void Login_SetsTheAccessLevelTheProbeGrants(string a_password, AccessLevels a_level, string a_shown)
        {
            ProbeLink.Connect();
            HomeViewModel home = new HomeViewModel(ProbeLink.Probe) { Password = a_password };

            home.Button_Login.Execute(null);

            Assert.Equal(a_level, ProbeLink.Probe.Access);
            Assert.Equal(a_shown, home.AccessLevel);
        }

        [Fact]
        public void Connect_ReadingTheFourFilesFillsWhatTheProgramShows()
        {
            ProbeLink.Connect();
            HomeViewModel home = new HomeViewModel(ProbeLink.Probe);

            // Passing null fills the shown properties from the files already held in
            // ProbeLink.Probe.
            home.HomeViewModelUpdateGUI(null);

            int access_mode = ProbeLink.Probe.Files[Language.Configuration].GetModbusRegisterValue("Access_Mode");
            Assert.Equal(0, access_mode);
            Assert.Equal("MainProbe-v RS485 Modbus", home.HardwareProductType);
            Assert.Equal("MP01001", home.UnitSerialNumber);
            Assert.Equal("MainProbe", home.UnitDeviceName);
            Assert.Equal("UK", home.UnitLocale);
            // Expected dates go through ToString("d"), so they follow the current culture's short
            // date format rather than a fixed text.
            Assert.Equal(new System.DateTime(2024, 6, 3).ToString("d"), home.HardwareMfrDate);
            Assert.Equal(new System.DateTime(2024, 6, 17).ToString("d"), home.UnitMfrDate);
            Assert.Equal("1.02", home.HardwareVersion);
        }
    }
}
