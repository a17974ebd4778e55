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
    }
}
