using Xunit;

public class FirstLaunchTests : GameTest
{
    [Fact]
    public void FirstLaunchShowsTheNamePanel()
    {
        string screen = Run("screen");

        Assert.Contains("[First]", screen);
        Assert.Contains("playButton", screen);
    }
}
