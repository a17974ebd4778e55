using System.Text;
using System.Threading;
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
            // PAB 5 sets only X to 5 and gets no reply, and POS answers both axes as eight hex
            // digits.
            Assert.Equal("POS 00000005,00000000\r", Encoding.ASCII.GetString(port.SendWaitData(Encoding.ASCII.GetBytes("POS\r"))));
            Assert.True(port.Close());
            Assert.False(port.isOpen);
        }

        [Fact]
        public void A_send_that_throws_wakes_a_sender_waiting_for_the_port()
        {
            // 닫힌 포트라 Write가 예외를 던지고, 그 예외를 기록하는 동안 다른 스레드가 포트를 기다립니다.
            var port = new SerialModule("/tmp/no-such-port-xyz", 9600, 8) { UseExceptionLog = true };
            var waiting = new Thread(() => port.SendData("B")) { IsBackground = true };
            // The hook runs on the first sender's thread while it logs its exception, starts a
            // second sender and waits until that sender blocks. The second sender must then finish
            // within two seconds of the first one failing.
            Log.OnNext("SerialException", () =>
            {
                waiting.Start();
                while ((waiting.ThreadState & ThreadState.WaitSleepJoin) == 0)
                    Thread.Sleep(10);
            });

            Assert.False(port.SendData("A"));
            Assert.True(waiting.Join(2000));
        }
    }
}
