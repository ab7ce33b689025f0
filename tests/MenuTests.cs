// Jobs 1-7 (first launch, tutorial, main menu, rename, modes, start bigger), 35 (rate), 43-44 (settings, No Ads),
// 47 (notification), 48 (back key), 49 (web and desktop entry points).
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh data folder and scene from the GameTest constructor, so saves never pass
/// from one test to the next. ToMenu and Relaunch rebuild the scene in that same folder, which is
/// how a test stands for a later launch that reads what an earlier one saved.
/// </summary>
public class MenuTests : GameTest
{
    [Fact]
    public void FirstLaunchSavesTheNameAndStartsTheTutorial()
    {
        // A fresh save has the tutorial unfinished, so the first screen is the first-launch panel
        // rather than the main menu.
        Assert.Contains("[First] firstPanel (top)", Run("screen"));

        string printed = Printed("type nameInputField Ann", "tap playButton", "wait 1");

        Assert.Contains("[Tutorial] tutorialPanel (top)", Run("screen"));
        Assert.Equal("Ann", PlayerPrefs.GetString("PlayerName"));
        // The banner must not appear within the first second after play but must appear once eight
        // more seconds pass, so its delay falls inside that window.
        Assert.DoesNotContain("[ads] Banner shown", printed);
        Assert.Contains("[ads] Banner shown", Printed("wait 8"));
    }

    [Fact]
    public void TutorialPlayedToItsEndStartsTheFirstGame()
    {
        // The 3.5 s wait lets the tutorial's guide animation begin; its counter being above zero
        // confirms it is running before any touch is sent.
        Run("tap playButton", "wait 3.5");
        Assert.True(Game.tutorialLines.loopStartFinishCounter > 0);
        Assert.Contains("Loop around the targets to eat them!", Run("screen"));

        // A finger down, then dragged right, up, left, down and right again: a loop round the three targets.
        Run("touch 540 960", "touch 640 960", "wait 0.5", "touch 540 1060", "wait 2", "touch 440 960", "wait 1",
            "touch 540 860", "wait 1", "touch 640 960", "wait 2", "release");

        Assert.All(Game.tutorialLines.targets, target => Assert.True(target.isEaten));
        string wellDone = Run("screen");
        Assert.Contains("tutorialFinishText: Well Done!", wellDone);
        // Once the finish text shows, the controls text must be gone, so the two never share the
        // screen.
        Assert.DoesNotContain("controlsText", wellDone);
        // The tutorial is saved as finished only after this further wait, and by then the first
        // game has started in ONE_LEVEL_MODE.
        Run("wait 2");
        Assert.True(Save.isTutorialFinished);
        Assert.Equal(GameManager.GameType.ONE_LEVEL_MODE, Game.gameType);
        Assert.Contains("[Game] gamePanel (top)", Run("screen"));
    }

    [Fact]
    public void SkippingTheTutorialStartsTheFirstGameAndLaterLaunchesOpenTheMenu()
    {
        Run("tap playButton", "wait 1", "tap skipTutorialButton", "wait 1");

        Assert.True(Save.isTutorialFinished);
        Assert.Equal(GameManager.GameType.ONE_LEVEL_MODE, Game.gameType);
        Assert.Contains("[Game] gamePanel (top)", Run("screen"));
        // Relaunch keeps the data folder, so the saved tutorial flag sends this later launch
        // straight to the main menu.
        Relaunch();
        Assert.Contains("[Main] mainPanel (top)", Run("screen"));
    }

    [Fact]
    public void MainMenuShowsCoinsSkinBadgeAndAdButton()
    {
        // Coins go into the save before ToMenu, so the menu built by the relaunch reads 250 from
        // it.
        SaveManager.Instance.AddCoinsToTotalCoins(250);
        ToMenu();

        string menu = Run("screen");
        Assert.Contains("coinText: 250", menu);
        Assert.Contains("badgeNameText: Rookie", menu);
        Assert.Contains("startBiggerButton", menu);
        // With default settings there is no rate button; MenuRemoteTests turns it on through
        // remote settings.
        Assert.DoesNotContain("rateButton", menu);
        // The first child under the skin model parent is a ClassicHead clone, the skin a new save
        // shows.
        Assert.Equal("ClassicHead(Clone)", UIManager.Instance.mainPanel.chooseSkin.modelParent.GetChild(0).name);
        Assert.Contains(0, Save.unlockedBadgeIndexList);
        // The first menu launch counts as day one.
        Assert.Equal(1, Save.gameOpenedDaysCount);
    }

    [Fact]
    public void DaysOpenedCountOncePerCalendarDay()
    {
        ToMenu();
        // Moving the last-opened date back one day makes the next launch fall on a new calendar
        // day, so the count goes from 1 to 2; a second launch on the same day leaves it at 2.
        SaveManager.Instance.SetLastGameOpenedDate(DateTime.Today.AddDays(-1));

        Relaunch();
        Assert.Equal(2, Save.gameOpenedDaysCount);
        Relaunch();
        Assert.Equal(2, Save.gameOpenedDaysCount);
    }

    [Fact]
    public void RenamedPlayerKeepsTheNameInTheNextGame()
    {
        ToMenu();
        // A name typed on the menu is saved, survives Relaunch in the input field, and reaches the
        // player's name text in a Classic game.
        Run("type nameInputField Bob");
        Relaunch();

        Assert.Contains("nameInputField = Bob", Run("screen"));
        Run("tap playButton", "tap classicButton");
        Assert.Equal("Bob", Game.player.nameText.text);
    }

    [Fact]
    public void EmptyNameBecomesTheDefaultNameInTheNextGame()
    {
        ToMenu();
        // Typing nothing clears the field; the game must then use a non-empty default and store
        // that same value under PlayerName.
        Run("type nameInputField", "tap playButton", "tap classicButton");

        Assert.NotEqual("", Game.player.nameText.text);
        Assert.Equal(Game.player.nameText.text, PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void SelectModeShowsRecordsQuestsAndExitsToTheMenu()
    {
        // Records are written straight into the save before the relaunch, so the mode panel reads
        // them when it is built.
        SaveManager.Instance.SetBestLevel(4);
        SaveManager.Instance.SetBestScore(1234);
        SaveManager.Instance.SetBestFreeModePercentage(87.25f);
        SaveManager.Instance.AddWinInClassicMode();
        ToMenu();
        // The records unlock quest skins: their pop-ups cover the menu until closed.
        while (UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.SkinUnlock)
        {
            // Each skin-unlock pop-up gets a second's wait before its okButton is tapped, and the
            // loop repeats for however many pop-ups the records unlocked.
            Run("wait 1", "tap okButton");
        }

        string modes = Run("tap playButton", "screen");
        Assert.Contains("eliminationLevelText: 4", modes);
        // 1234 is shown abbreviated as 1.23k, and 87.25 rounded to one decimal as %87.3.
        Assert.Contains("eliminationBestScoreText: 1.23k", modes);
        Assert.Contains("soloRunBestPercentageText: %87.3", modes);
        Assert.Contains("classicWinCountText: 1", modes);
        Assert.Contains("Destroy %100 of the map in 70 secs!", modes);
        Assert.Contains("Play a match with 8 players!", modes);
        Assert.Contains("[Main] mainPanel (top)", Run("tap exitButton", "screen"));
    }

    [Fact]
    public void StartBiggerAdWatchedStartsTheNextGameBigger()
    {
        ToMenu();

        // Watching the startBigger rewarded ad to its end grants the bonus; the half-second wait
        // lets the result reach the mode panel.
        Assert.Contains("[ads] Rewarded ad open: startBigger", Printed("tap startBiggerButton", "ad watch", "wait 0.5"));
        string modes = Run("screen");
        Assert.Contains("[SelectMode] selectModePanel (top)", modes);
        Assert.Contains("Thanks! You start bigger.", modes);
        // The exit button is hidden after the reward, so a mode must be picked.
        Assert.DoesNotContain("exitButton", modes);
        Run("tap classicButton");
        // A Classic game starts at the start level of levels[4]; a watched ad adds 7, so a start
        // level of 3 would become 10.
        Assert.Equal(Game.gameConfig.levels[4].startLevel + 7, Game.player.currentLevel);
    }

    [Fact]
    public void StartBiggerAdClosedEarlyShowsNotCompleteAndGrantsNothing()
    {
        ToMenu();

        // Closing the ad before it ends leaves the menu on top with the not-complete message after
        // 0.6 s.
        string menu = Run("tap startBiggerButton", "ad close", "wait 0.6", "screen");
        Assert.Contains("[Main] mainPanel (top)", menu);
        Assert.Contains("notCompleteText: Video not complete", menu);
        Run("tap playButton", "tap classicButton");
        // No bonus: the player starts at the plain start level.
        Assert.Equal(Game.gameConfig.levels[4].startLevel, Game.player.currentLevel);
    }

    [Fact]
    public void SettingsSaveVibrationOffAndOpenTheLeaderboards()
    {
        ToMenu();
        // One tap on the vibration toggle turns it off; the relaunch afterwards proves the setting
        // was saved.
        string printed = Printed("tap settingsButton", "tap vibrationToggle", "tap leaderboardButton", "tap settingsPopupExitButton");

        Assert.Contains("[social] ShowLeaderboards", printed);
        Relaunch();
        Assert.Contains("vibrationToggle [off]", Run("tap settingsButton", "screen"));
        // A full Classic round then prints no vibration line at all.
        Assert.DoesNotContain("[vibration]", Printed(() => PlayClassicRound()));
    }

    [Fact]
    public void NoAdsAndRestoreSendTheirEvents()
    {
        ToMenu();
        string printed = Printed("tap noadsButton", "tap settingsButton", "tap restoreIAPButton");

        Assert.Contains("SendEvent UI_Button_MainMenu_NoAds", printed);
        Assert.Contains("SendEvent UI_Button_Settings_RestoreIAP", printed);
    }

    // A Classic round cut to a second, played to its end and back to the menu.
    private void PlayClassicRound()
    {
        Run("tap playButton", "tap classicButton");
        // Setting roundTimer after the game starts cuts the round to one second; the long wait
        // leaves time for the end of the round before the taps on okButton, closeButton and
        // menuButton.
        Game.roundTimer = 1f;
        Run("wait 14", "tap okButton", "tap closeButton", "wait 3.5", "tap menuButton", "wait 1");
    }

    [Fact]
    public void NotificationPermissionIsAskedOnceAfterTwoPlays()
    {
        const string asked = "[notifications] InitializeNotificationManager";
        ToMenu();

        // The prompt is asked after the second round, not the first, and never again after the
        // third round or on a later launch.
        Assert.DoesNotContain(asked, Printed(() => PlayClassicRound()));
        Assert.Contains(asked, Printed(() => PlayClassicRound()));
        Assert.DoesNotContain(asked, Printed(() => PlayClassicRound()));
        Assert.DoesNotContain(asked, Printed(() => Relaunch()));
    }

    [Fact]
    public void BackKeyShowsAToastAndASecondPressWithinTheCooldownQuits()
    {
        ToMenu();

        // The first back press builds an Android Toast carrying the exit message and shows it.
        string toast = Printed("back");
        Assert.Contains("AndroidJavaObject(java.lang.String, \"Press back again to exit\")", toast);
        Assert.Contains("AndroidJavaObject(android.widget.Toast).Call(show)", toast);
        // A second press 2.5 s later is past the cooldown, so it shows the toast again instead of
        // quitting.
        Assert.Contains("Call(show)", Printed("wait 2.5", "back"));
        Assert.False(EngineLoop.QuitRequested);
        // A press one second after the last is within the cooldown and requests a quit, so the
        // cooldown lies between 1 and 2.5 s.
        Run("wait 1", "back");
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void WebPageStartsModesByNameOnTheDesktopLayout()
    {
        // A 1920x1080 screen gives the desktop layout; Dispose clears the variable again.
        Environment.SetEnvironmentVariable("SNAKE_SCREEN", "1920x1080");
        ToMenu();
        // send calls a method by name on an object, as the web page does; after SetForNonMobile
        // the menu keeps these three buttons in this order.
        Run("send mainPanel SetForNonMobile");
        Assert.Contains("buttons: startBiggerButton, playButton, changeSkinButton", Run("screen"));
        // The page's mode names do not match the game types: Elimination starts CLASSIC, SoloRun
        // starts FREE_MODE and Classic starts ONE_LEVEL_MODE. A watched startBigger ad still adds
        // 7 to the start level of levels[0].
        Run("tap startBiggerButton", "ad watch", "send GameManager StartGame Elimination");
        Assert.Equal(GameManager.GameType.CLASSIC, Game.gameType);
        Assert.Equal(Game.gameConfig.levels[0].startLevel + 7, Game.player.currentLevel);

        Relaunch();
        Run("send GameManager StartGame SoloRun");
        Assert.Equal(GameManager.GameType.FREE_MODE, Game.gameType);
        Relaunch();
        Run("send GameManager StartGame Classic");
        Assert.Equal(GameManager.GameType.ONE_LEVEL_MODE, Game.gameType);
        Assert.Contains("[Game] gamePanel (top)", Run("wait 1", "screen"));
    }
}

// Remote settings that turn the menu's rate button on and reorder the mode buttons.
public class MenuRemoteTests : GameTest
{
    /// <summary>
    /// The remote settings are the bundled RemoteGameConfig text under a GameConfig key, changed by
    /// three exact string replacements. A replacement only takes effect where the text holds that
    /// key with that exact spacing.
    /// </summary>
    public MenuRemoteTests() : base("{\"GameConfig\": " + Resources.Load<TextAsset>("RemoteGameConfig").text
        .Replace("\"isActiveRateMainMenu\": false", "\"isActiveRateMainMenu\": true")
        .Replace("\"classicButtonIndex\": 2", "\"classicButtonIndex\": 0")
        .Replace("\"eliminationButtonIndex\": 0", "\"eliminationButtonIndex\": 2") + "}")
    {
    }

    [Fact]
    public void RateButtonOpensTheStoreAndSavesTheGameAsRated()
    {
        SaveManager.Instance.SetTutorialFinished();
        Relaunch();

        // Tapping the rate button opens the store without the native popup and stores GameRated as
        // 1.
        Assert.Contains("[rating] Rate (native popup: False)", Printed("wait 0.1", "tap rateButton"));
        Assert.Equal(1, PlayerPrefs.GetInt("GameRated"));
    }

    [Fact]
    public void ModeButtonsSitInTheSlotsTheConfigNames()
    {
        SaveManager.Instance.SetTutorialFinished();
        Relaunch();
        Run("wait 0.1", "tap playButton");

        SelectModePanel modes = UnityEngine.Object.FindObjectOfType<SelectModePanel>();
        // classicButtonIndex 0 and eliminationButtonIndex 2 put those buttons under slots 0 and 2,
        // and Solo Run takes slot 1 between them.
        Assert.Same(modes.buttonParentTransformArray[0], modes.classicButton.transform.parent);
        Assert.Same(modes.buttonParentTransformArray[1], modes.soloRunButton.transform.parent);
        Assert.Same(modes.buttonParentTransformArray[2], modes.eliminationButton.transform.parent);
    }
}
