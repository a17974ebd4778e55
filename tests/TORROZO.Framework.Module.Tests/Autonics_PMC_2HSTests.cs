using Xunit;

namespace TORROZO.Framework.Module.Tests
{
    public class Autonics_PMC_2HSTests
    {
        static Autonics_PMC_2HS Open(StandIn device)
        {
            // Exceptions are logged so that the last test can check that the exception logger
            // stays empty.
            var stage = new Autonics_PMC_2HS(device.Port, 9600) { UseExceptionLog = true };
            stage.Open();
            return stage;
        }

        [Fact]
        public void Speed_set_per_axis_is_read_back()
        {
            using var device = new StandIn("pmc2hs");
            var stage = Open(device);

            stage.Set_Speed_X(150);
            stage.Set_Speed_Y(250);
            stage.Request_Speed();

            Assert.Equal(150, stage.SpeedX);
            Assert.Equal(250, stage.SpeedY);
        }

        [Fact]
        public void Absolute_move_is_read_back_negative_included()
        {
            using var device = new StandIn("pmc2hs");
            var stage = Open(device);

            stage.Move_X_ABS(-1234);
            stage.Move_Y_ABS(5678);
            stage.Request_Pos();

            Assert.Equal(-1234, stage.PosX);
            Assert.Equal(5678, stage.PosY);
        }

        [Fact]
        public void State_follows_home_jog_and_stop()
        {
            using var device = new StandIn("pmc2hs");
            var stage = Open(device);

            stage.Home_X();
            stage.Request_State_X();
            Assert.True(stage.Status_X.HOM);
            Assert.True(stage.Status_X.Inpos);
            Assert.False(stage.Status_X.RUN);
            Assert.True(stage.Status_Parallel.X);

            stage.Speed_Setting(10, 20);
            stage.Move_Y_Minus();
            stage.Request_State_Y();
            Assert.True(stage.Status_Y.RUN);
            Assert.False(stage.Status_Y.Inpos);
            Assert.False(stage.Status_Parallel.Y);

            stage.Stop_Y();
            stage.Request_State_Y();
            stage.Request_Pos();
            Assert.False(stage.Status_Y.RUN);
            Assert.True(stage.Status_Parallel.Y);
            Assert.Equal(-20, stage.PosY);
        }

        [Fact]
        public void Error_and_version_replies_are_read_without_exception()
        {
            using var device = new StandIn("pmc2hs");
            var stage = Open(device);

            stage.Request_Error_X();
            stage.Request_Error_Y();
            stage.Request_Ver();

            Assert.Empty(Log.Messages("Autonics_PMC_2HS_Exception"));
        }
    }
}
