/*
 * Checks that ModbusViewModel reads one selected register from the connected probe and shows its
 * value as text, for a string, an integer and a float register.
 */
using Manager.Resources.Languages;
using Manager.ViewModels;
using Xunit;

namespace Manager.Tests
{
    public class ModbusViewModelTests
    {
        [Fact]
        public void GetValue_ShowsTheProbesValueForStringIntAndFloatRegisters()
        {
            ProbeLink.Connect();
            ModbusViewModel modbus = new ModbusViewModel(ProbeLink.Probe);

            modbus.SelectedFile = Language.Unit;
            modbus.SelectedRegister = "Device_Name";
            modbus.Button_GetValue.Execute(null);
            Assert.Equal("MainProbe", modbus.RegisterValue);

            modbus.SelectedFile = Language.Configuration;
            modbus.SelectedRegister = "Baud_Rate";
            modbus.Button_GetValue.Execute(null);
            Assert.Equal("3", modbus.RegisterValue);

            modbus.SelectedFile = Language.Measurements;
            // Selecting the Measurements file must refill Registers with that file's names before
            // one is chosen.
            Assert.Contains("Supply_Voltage", modbus.Registers);
            modbus.SelectedRegister = "Supply_Voltage";
            modbus.Button_GetValue.Execute(null);
            // The float is parsed back from its text and checked within a range rather than
            // against one value.
            Assert.InRange(float.Parse(modbus.RegisterValue), 11.8f, 12.2f);
        }
    }
}
