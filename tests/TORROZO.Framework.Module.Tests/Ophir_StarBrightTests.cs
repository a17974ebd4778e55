using Xunit;

namespace TORROZO.Framework.Module.Tests
{
    public class Ophir_StarBrightTests
    {
        [Fact]
        public void Flag_energy_and_mode_replies_are_parsed()
        {
            using var device = new StandIn("starbright", "1", "2.5E-3");
            var meter = new Ophir_StarBright(device.Port, 9600);
            meter.Open();

            Assert.True(meter.Read_Flag());
            Assert.True(meter.Flag);
            Assert.Equal(2.5e-3, meter.Read_Energy(), 12);
            Assert.Equal(2.5e-3, meter.Energy, 12);
            Assert.True(meter.Set_Measurement_Mode(1));
            Assert.False(meter.Set_Measurement_Mode(7));
        }
    }
}
