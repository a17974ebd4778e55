using TORROZO.Framework.Module._01_SerialModules;
using Xunit;

namespace TORROZO.Framework.Module.Tests
{
    public class IVC3000Tests
    {
        // 스탠드인 값: 압력 1.5, MFC 레인지 200, 유량 40 %, 설정 유량 25 %
        static StandIn Device() => new StandIn("ivc3000", "1.5", "200", "40", "25");

        static IVC3000 Open(StandIn device)
        {
            var ivc = new IVC3000(device.Port, 9600);
            ivc.Open();
            return ivc;
        }

        [Fact]
        public void Valve_position_set_is_read_back()
        {
            using var device = Device();
            var ivc = Open(device);

            ivc.SetValvePos("42");
            ivc.Request_ThrottleValvePos();

            Assert.Equal("42", ivc.VlvPos);

            // 정수가 아닌 위치는 보내지 않습니다.
            ivc.SetValvePos("12.5");
            ivc.Request_ThrottleValvePos();

            Assert.Equal("42", ivc.VlvPos);
        }

        [Fact]
        public void Pressure_is_reply_times_ten()
        {
            using var device = Device();
            var ivc = Open(device);

            ivc.Request_SystemPressure();

            Assert.Equal("15", ivc.Pressure);
        }

        [Fact]
        public void Flows_are_range_times_percent()
        {
            using var device = Device();
            var ivc = Open(device);

            // The range is read first, and 40 % and 25 % of 200 give 80 and 50.
            ivc.Request_MFCRange();
            ivc.Request_MFCFlow();
            ivc.Request_MFCSet();

            Assert.Equal("80", ivc.MFCFlow);
            Assert.Equal("50", ivc.MFCSetFlow);
        }

        [Fact]
        public void MFC_valve_opens_and_closes()
        {
            using var device = Device();
            var ivc = Open(device);

            ivc.RUN_MFCOpen(true);
            ivc.Request_MFCOpen();
            Assert.True(ivc.MFCOpen);

            ivc.RUN_MFCOpen(false);
            ivc.Request_MFCOpen();
            Assert.False(ivc.MFCOpen);
        }
    }
}
