/*
 * Checks that a QuickDebugThingy writes its greeting only once its first frame runs, not when
 * created.
 */
using StandIn;
using Xunit;

public class StartTests : Scene
{
    [Fact]
    public void QuickDebugThingyLogsOnItsFirstFrame()
    {
        Obj("helper", null, typeof(QuickDebugThingy));
        Assert.DoesNotContain("Diddy is here to help!", log.ToString());
        Engine.Step();
        Assert.Contains("Diddy is here to help!", log.ToString());
    }
}
