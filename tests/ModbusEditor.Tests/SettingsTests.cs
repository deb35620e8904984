using System.IO;
using Xunit;

namespace ModbusEditor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingSettingsFileIsCreatedWithDefaultsAndReadBack()
        {
            string dir = TestFolder.Create();
            SetupPageMgr first = new SetupPageMgr(dir);
            Assert.True(File.Exists(Path.Combine(dir, "Settings.txt")));

            first.PortSettings.SerialPort = "COM9";
            first.PortSettings.UseEthernet = true;
            first.SaveSettings(dir);

            SetupPageMgr second = new SetupPageMgr(dir);
            Assert.Equal("COM9", second.PortSettings.SerialPort);
            Assert.True(second.PortSettings.UseEthernet);
            Assert.True(second.PortSettings.UseSerial);
            Assert.Equal(500, second.PortSettings.LoggingInterval);
        }
    }
}
