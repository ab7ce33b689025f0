// Tester tools (jobs 50-54): the config overlay, the config file with its restart, the config value field,
// the FPS counter and the remote settings.
using System.IO;
using UnityEngine;
using Xunit;

public class ToolTests : GameTest
{
    // The Solo Run quest on the Select Mode panel shows gameConfig.freeModeRoundTime.
    private string SoloQuest()
    {
        // Opening the Select Mode panel and then tapping exit returns to the menu, so the caller
        // can tap menu buttons like showConfigButton right after reading the quest text.
        string screen = Run("tap playButton", "wait 0.5", "screen");
        Run("tap exitButton", "wait 0.5");
        return screen;
    }

    private static bool IsLast(Component c)
    {
        // A transform is last when its sibling index equals childCount - 1; Unity UI draws later
        // siblings over earlier ones, so this checks which panel was brought to the front.
        return c.transform.GetSiblingIndex() == c.transform.parent.childCount - 1;
    }

    [Fact]
    public void ConfigOverlayInspectsTheLiveGameConfig()
    {
        ToMenu();
        ConfigManager tools = ConfigManager.Instance;

        Assert.Contains("hideConfigButton", Run("tap showConfigButton", "screen"));
        // The inspector holds the same GameConfig instance the game uses, so a field edit in the
        // overlay changes the running game directly.
        Assert.Same(Game.gameConfig, tools.runtimeInspector.InspectedObject);
        Run("tap hierarchyButton");
        Assert.True(IsLast(tools.runtimeHierarchy));
        Run("tap inspectorButton");
        Assert.True(IsLast(tools.runtimeInspector));

        Run("edit freeModeRoundTime 45");
        // The quest text defaults to 70 seconds, so reading 45 here shows the edited value reached
        // the panel.
        Assert.Contains("Destroy %100 of the map in 45 secs!", SoloQuest());

        string hidden = Run("tap hideConfigButton", "screen");
        Assert.Contains("showConfigButton", hidden);
        Assert.DoesNotContain("configsButton", hidden);
    }

    [Fact]
    public void SavedConfigFileIsLoadedIntoTheRestartedSceneUntilReset()
    {
        ToMenu();
        string file = Path.Combine(DataDir, "tuned");
        Run("tap showConfigButton", "edit freeModeRoundTime 45");

        // The picked path has no extension and the saved file gets ".txt" added, which is why the
        // load step below picks file + ".txt".
        Run("tap SaveConfigs", "pick " + file, "wait 0.5");
        Assert.True(File.Exists(file + ".txt"));
        Assert.Contains("in 45 secs", SoloQuest());

        // Resetting to default fields gives 70 again in the same scene, without a restart.
        Run("tap showConfigButton", "tap LoadDefaultComponentFields", "wait 0.5");
        Assert.Contains("in 70 secs", SoloQuest());

        GameManager before = Game;
        // Cancelling the file picker keeps the same GameManager, so no restart happens; picking
        // the saved file creates a new one, and it still reads 45.
        Run("tap showConfigButton", "tap LoadConfigs", "cancel");
        Assert.Same(before, Game);
        Run("tap LoadConfigs", "pick " + file + ".txt", "wait 0.5");
        Assert.NotSame(before, Game);
        Assert.Contains("in 45 secs", SoloQuest());
    }

    [Fact]
    public void ConfigValueFieldGoesBackToItsDefault()
    {
        string screen = Run("tap showConfigButton", "type input 12.5", "screen");
        Assert.Contains("input = 12.5", screen);
        // The field shows 70 as its default while holding the typed 12.5, and defaultButton puts
        // that 70 back.
        Assert.Contains("defaultValueText: 70", screen);

        Assert.Contains("input = 70", Run("tap defaultButton", "screen"));
    }

    [Fact]
    public void FpsCounterShowsFrameTimeAndRate()
    {
        // 16.7 ms is 1000 / 60, the frame time at 60 fps.
        Assert.Contains("fpsText: Avg: 16.7 ms (60 fps) / Frame: 16.7 ms (60 fps)", Run("wait 2", "screen"));
    }
}

public class RemoteSettingsTests : GameTest
{
    public RemoteSettingsTests() : base(Remote())
    {
    }

    // The bundled game settings with the rate button on, Classic and Elimination swapped and 40 s Classic rounds.
    private static string Remote()
    {
        // Each Replace needs the exact JSON text, spaces included; if no match is found the string
        // comes back unchanged and that setting keeps its bundled value.
        string game = Resources.Load<TextAsset>("RemoteGameConfig").text.Replace("\"isActiveRateMainMenu\": false", "\"isActiveRateMainMenu\": true")
            .Replace("\"classicButtonIndex\": 2", "\"classicButtonIndex\": 0").Replace("\"eliminationButtonIndex\": 0", "\"eliminationButtonIndex\": 2")
            .Replace("\"oneLevelModeRoundTime\": 70.0", "\"oneLevelModeRoundTime\": 40.0");
        // The whole config JSON becomes one string value under the key "GameConfig", so it is
        // encoded twice.
        return System.Text.Json.JsonSerializer.Serialize(new System.Collections.Generic.Dictionary<string, string> { { "GameConfig", game } });
    }

    [Fact]
    public void RemoteSettingsOverrideTheConfigAtStartAndOnUpdate()
    {
        SaveManager.Instance.SetTutorialFinished();
        Relaunch();

        Assert.Contains("rateButton", Run("screen"));
        Assert.Contains("buttons: classicButton, soloRunButton, eliminationButton", Run("tap playButton", "wait 0.5", "screen"));
        // Classic rounds count down from the 40 s remote value instead of the 70 s default.
        Assert.Contains("classicTimerText: 38s", Run("tap classicButton", "wait 5", "screen"));
    }
}
