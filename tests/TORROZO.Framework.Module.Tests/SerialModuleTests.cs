using System.Text;
using Xunit;

namespace TORROZO.Framework.Module.Tests
{
    public class SerialModuleTests
    {
        [Fact]
        public void Open_on_a_missing_port_returns_false_and_logs_the_message()
        {
            var port = new SerialModule("/tmp/no-such-port-xyz", 9600, 8) { UseExceptionLog = true };

            Assert.False(port.Open());
            Assert.False(port.isOpen);
            Assert.Contains(Log.Messages("SerialException"), m => m.Contains("no-such-port-xyz"));
        }

        [Fact]
        public void SendData_writes_and_SendWaitData_returns_the_reply()
        {
            using var device = new StandIn("pmc2hs");
            var port = new SerialModule(device.Port, 9600, '\r');

            Assert.True(port.Open());
            Assert.True(port.isOpen);
            Assert.True(port.SendData("PAB 5\r"));
            Assert.Equal("POS 00000005,00000000\r", Encoding.ASCII.GetString(port.SendWaitData(Encoding.ASCII.GetBytes("POS\r"))));
            Assert.True(port.Close());
            Assert.False(port.isOpen);
        }
    }
}
