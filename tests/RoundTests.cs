// The modes' rounds, from Select Mode to the results and on: Elimination and its duels, Solo Run, Classic.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the game through text commands and checks the screen dump, the save and the live game
/// state across Elimination, its duels, Solo Run and Classic. Each scenario begins with Start,
/// which edits the remote config after the relaunch, so the first start copies the shortened rounds
/// and the chosen levels. Play then waits out the countdown, sets scores and runs the round for the
/// shared field seconds. Round adds the wait to the end of the results. Assertions read the dump's
/// "name: value" lines and its buttons list, with timings chained from one Run to the next.
/// </summary>
public class RoundTests : GameTest
{
    // Off the 1/60 s frame grid: no round ends with a sliver left, which a losing rival's credit divides by.
    private float seconds = 4.01f;

    // Skips the tutorial by its save, relaunches, shortens the rounds (and sets the levels) in the remote config
    // that the first start copies, then taps Play and the mode.
    private void Start(string mode, int[] players = null, bool versus = true)
    {
        SaveManager.Instance.SetTutorialFinished();
        Relaunch();
        RemoteConfigManager remote = GameManager.remoteConfigManager;
        if (players != null)
        {
            // Replaces the whole level list with one level per entry. With { 8, 5, 4 }, there are
            // three levels that start with 8, 5 and 4 snakes, so the drop between neighbouring
            // counts is how many snakes each level eliminates.
            remote.levelConfigData.levelConfigList = players.Select(p => new GameManager.LevelConfig { playerCount = p }).ToList();
        }
        // This runs after the optional replacement, so the new levels are shortened too. With
        // players null, the existing levels only get the shorter time.
        remote.levelConfigData.levelConfigList.ForEach(level => level.roundTime = seconds);
        // The three mode-wide round times are set alike, so every mode's round lasts seconds.
        remote.gameConfigData.oneLevelModeRoundTime = remote.gameConfigData.freeModeRoundTime = remote.gameConfigData.versusModeRoundTime = seconds;
        // With versus off, the last level ends the run with COMPLETED! instead of leading on to
        // duels.
        remote.gameConfigData.isVersusModeEnabled = versus;
        // No skin offer pops up over the results (the skin tests play those).
        remote.gameConfigData.specialOfferLevelIdList.Clear();
        // A gap far above any test's number of plays keeps the offer away in Solo Run and Classic
        // as well.
        remote.gameConfigData.soloAndClassicModeSpecialOfferGap = 1000;
        Tap("playButton");
        // Button names are the mode plus "Button": "elimination" taps eliminationButton.
        Tap(mode + "Button");
    }

    private void Tap(string button)
    {
        // Run answers "no button" when the named button isn't on screen, so a tap that did nothing
        // fails the test here.
        Assert.DoesNotContain("no button", Run("tap " + button));
    }

    private string Wait(float time)
    {
        // Invariant formatting keeps a dot as the decimal mark under any culture, so 3.5f is sent
        // as 3.5 and not 3,5.
        return Run(FormattableString.Invariant($"wait {time}"));
    }

    // Waits out the countdown, sets the player's score (and the rivals'), plays the round out.
    private void Play(int score, int rivals = -1)
    {
        // 3.5 s covers the countdown, so the scores below are set once the round is under way.
        Wait(3.5f);
        Game.player.score = score;
        // The rivals >= 0 test sits inside the filter, so the default -1 matches no snake and
        // leaves every rival's score alone. Rivals at 1000 against a player at 0 make the level
        // fail.
        Game.snakeList.Where(s => s != Game.player && rivals >= 0).ToList().ForEach(s => s.score = rivals);
        Wait(seconds);
    }

    // A round, then the results screen at the end of its animations (after the skip offer expires, if any).
    private string Round(int score, int rivals = -1)
    {
        Play(score, rivals);
        // After a lost round the Revive panel is on top, and 14 s lets it run out before the
        // results. Otherwise 6 s covers the board and coin animations.
        return Run(UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.Revive ? "wait 14" : "wait 6", "screen");
    }

    [Fact]
    public void EliminationDropsTheBottomSnakeAndGoesOnAfterAnInterstitialWithTheScore()
    {
        Start("elimination");
        Play(100000);
        // Read before the results, so this is the bottom-listed snake that the elimination is
        // about to remove.
        int bottom = Game.listedIds.Last();
        // The results' buttons slide in only after the board and the coins, so no tap skips the elimination.
        string opening = Run("wait 0.35", "screen");
        Assert.Contains("[TimeOut]", opening);
        foreach (string button in new[] { "nextLevelButton", "menuButton" })
        {
            Assert.DoesNotContain(button, opening);
            // "no button" for each tap proves that neither button can be pressed this early.
            Assert.Contains("no button", Run("tap " + button));
        }
        string results = Run("wait 6", "screen");

        Assert.Contains("bannerLevelText: LEVEL 1", results);
        Assert.Contains("buttons: nextLevelButton, giveUpButton", results);
        // Eight snakes start, so one elimination leaves seven.
        Assert.Equal(7, Game.snakeList.Count);
        Assert.DoesNotContain(Game.snakeList, s => s.id == bottom);
        Assert.Contains("Interstitial ad shown", Printed("tap nextLevelButton"));
        Assert.Contains("playersLeftText: 7 players left!", Run("wait 0.5", "screen"));
        // The score carries into level 2 instead of resetting.
        Assert.Equal(100000, Game.player.score);
        Assert.Contains("bannerLevelText: LEVEL 2", Round(150000));
        Assert.Equal(2, Save.bestLevel);
        Assert.Equal(150000, Save.bestScore);
    }

    [Fact]
    public void EachLevelEliminatesItsDropInPlayersAndTheLastOneOnlyForVersus()
    {
        // Levels of 8, 5 and 4 snakes: the first round drops 3 snakes and the second drops 1. With
        // versus on, the third drops to 3 and announces the duel.
        Start("elimination", new[] { 8, 5, 4 });
        Round(100000);
        Assert.Equal(5, Game.snakeList.Count);
        Tap("nextLevelButton");
        Assert.Contains("playersLeftText: 5 players left!", Run("wait 0.5", "screen"));
        Round(200000);
        Assert.Equal(4, Game.snakeList.Count);
        Tap("nextLevelButton");
        Assert.Contains("nextLevelText: NEXT DUEL", Round(300000));
        Assert.Equal(3, Game.snakeList.Count);

        // Versus off, with two levels: the last round removes nobody and offers only the menu.
        Start("elimination", new[] { 8, 5 }, versus: false);
        Round(100000);
        Tap("nextLevelButton");
        string last = Round(200000);
        Assert.Equal(5, Game.snakeList.Count);
        Assert.Contains("completedText: COMPLETED!", last);
        Assert.Contains("buttons: menuButton", last);
    }

    [Fact]
    public void DuelsFollowTheLastLevelWithTheirIntroAndSaveWinsAndStreak()
    {
        // Levels of 3 and then 2 snakes reach the duel fast, with a single rival left.
        Start("elimination", new[] { 3, 2 });
        Round(100000);
        Tap("nextLevelButton");
        Round(200000);
        Tap("nextLevelButton");
        // One second into the intro, the player is named on top with 0 wins and the rival on the
        // bottom.
        string intro = Run("wait 1", "screen");
        Assert.Contains("topInfoNameText: " + Game.player.nameText.text, intro);
        Assert.Contains("topInfoWinsText: Wins : 0", intro);
        Assert.Contains("bottomInfoNameText: " + Game.snakeList.Single(s => s != Game.player).snakeName, intro);

        Wait(2);
        string won = Round(300000);
        Assert.Contains("bannerLevelText: YOU", won);
        Assert.Contains("completedText: WON!", won);
        Assert.Equal(1, Save.totalWinsCount);
        Assert.Equal(1, Save.bestWinStreak);
        Tap("nextLevelButton");
        Wait(3);
        // A score of 0 loses the duel: the wins stay at 1 and only the menu is offered.
        string lost = Round(0);
        Assert.Contains("completedText: LOSE!", lost);
        Assert.Contains("buttons: menuButton", lost);
        Assert.Equal(1, Save.totalWinsCount);
    }

    [Fact]
    public void DuelRivalStartsBelowThePlayerByTheLeadTier()
    {
        Start("elimination", new[] { 3, 2 });
        // Set on the live config after Start, so the duels that follow use a tier 1 that ends at
        // level 4.
        Game.gameConfig.adjustScoreTier1MaxLevel = 4;
        Round(100000);
        Tap("nextLevelButton");
        Snake Rival() => Game.snakeList.Single(s => s != Game.player);
        // From the player's score and last lead: to level 4 (tier 1) 75 % of a big lead or 5000 below, then 40 %.
        var tiers = new Func<int, int, int>[] { (p, lead) => p - lead * 3 / 4, (p, lead) => p - 5000, (p, lead) => p - lead * 2 / 5 };
        int player = 200000;
        foreach (var rival in tiers)
        {
            Play(player);
            // Taken right after Play, while the round's final scores are still on the snakes.
            int lead = player - Rival().score;
            Run("wait 6");
            Tap("nextLevelButton");
            Wait(1);
            // The rival's starting score is read 1 s into the next duel's intro.
            Assert.Equal(rival(player, lead), Rival().score);
            // The next player score switches the lead case. After a lead over 50000 the player
            // finishes only 3000 ahead, a small lead. After a small lead the player finishes
            // 100000 ahead.
            player = Rival().score + (lead > 50000 ? 3000 : 100000);
            Wait(2);
        }
    }

    [Fact]
    public void SoloRunShowsThePercentClearedSavesTheBestAndRetries()
    {
        Start("soloRun");
        string run = Run("wait 3.5", "screen");
        Assert.Contains("classicTimerText: 3s", run);
        // Two eats of 10 show as %8.0 cleared, both during the run and at its completion.
        Game.player.AddEatScore(10f);
        Game.player.AddEatScore(10f);
        Assert.Contains("percentageText: %8.0", Run("wait 1", "screen"));
        Assert.Contains("completionText: %8.0", Run("wait 3", "screen"));
        // Waits out the rest of the run and the results animations.
        string results = Run("wait 14", "screen");
        Assert.Contains("bannerLevelText: %8.0", results);
        Assert.Contains("completedText: DESTROYED!", results);
        Assert.Contains("buttons: menuButton, retryFreeModeButton", results);
        // The 8 % of this run is saved as the best.
        Assert.Equal(8f, Save.bestFreeModePercentage);
        Assert.Contains("Interstitial ad shown", Printed("tap retryFreeModeButton"));
        Assert.Contains("percentageText: %0.0", Run("wait 3.5", "screen"));
        // The retry counts as the second solo play.
        Assert.Equal(2, Save.playCountForSoloMode);
    }

    [Fact]
    public void ClassicPlacesThePlayerAndSavesAWinForFirst()
    {
        Start("classic");
        string output = Round(100000);
        Assert.Contains("bannerLevelText: 1st", output);
        Assert.Contains("completedText: PLACE!", output);
        // All eight snakes are listed on the results, one nameText line each.
        Assert.Equal(8, output.Split('\n').Count(line => line.Contains("nameText: ")));
        Assert.Equal(1, Save.totalWinsInClassicMode);
    }

    [Fact]
    public void RoundStartsWithCountdownPlayersLeftAndTipThenWarnsOfTime()
    {
        // A 12 s round leaves room to read the running timer and the end warning.
        seconds = 12f;
        Start("elimination");
        string countdown = Run("wait 0.5", "screen");
        Assert.Contains("respawnTimerText: 3", countdown);
        Assert.Contains("playersLeftText: 8 players left!", countdown);
        Assert.Contains(Game.gameConfig.tipTextArray, tip => countdown.Contains("tipText: " + tip));
        Assert.Contains("respawnTimerText: 2", Run("wait 1", "screen"));
        // 0.5 + 1 + 1.6 = 3.1 s in, the countdown is over: the timer shows the full 12 and the
        // countdown text is gone.
        string start = Run("wait 1.6", "screen");
        Assert.Contains("remainingCountText: 12", start);
        Assert.DoesNotContain("respawnTimerText", start);
        Assert.Contains("remainingCountText: 10", Run("wait 2.5", "screen"));
        string end = Run("wait 6", "screen");
        // Near the end, the warning counts down and names the bottom-listed snake.
        Assert.Contains("warningTimerText: 3.", end);
        Assert.Contains("timerNameText: " + Game.snakeList.Single(s => s.id == Game.listedIds.Last()).snakeName, end);
    }

    [Fact]
    public void RivalsFailOnePerLevelInFirstSessionsAndScoreWhileThePlayerIdles()
    {
        seconds = 12f;
        Start("elimination");
        // On a first session, each rival id from 0 to 6 is set to fail exactly once.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Game.failLevelIds.OrderBy(id => id));
        Play(0);
        // Rivals score on their own even while the player's score stays at 0.
        Assert.All(Game.snakeList.Where(s => s != Game.player), s => Assert.True(s.score > 0));

        // Saved before Start's relaunch, so the new game counts as a later session. There ids 0
        // and 1 each fail once and id 6 fails at least twice.
        PlayerPrefs.SetInt("SessionCount", 10);
        PlayerPrefs.Save();
        Start("elimination");
        Assert.Equal(1, Game.failLevelIds.Count(id => id == 0));
        Assert.Equal(1, Game.failLevelIds.Count(id => id == 1));
        Assert.True(Game.failLevelIds.Count(id => id == 6) >= 2);
    }

    [Fact]
    public void RankingCrownsTheTopThreeAndSkullsTheBottom()
    {
        Start("elimination");
        Snake[] rivals = Game.snakeList.Where(s => s != Game.player).ToArray();
        // With the player at 500, the order is 700, 600, player, 400 and so on. The player takes
        // bronze and the rival at 0 is last.
        int[] scores = { 700, 600, 400, 300, 200, 100, 0 };
        for (int i = 0; i < scores.Length; i++)
        {
            rivals[i].score = scores[i];
        }
        Game.player.score = 500;
        string board = Run("wait 3.2", "screen");
        Assert.True(rivals[0].goldCrown.activeSelf);
        Assert.True(rivals[1].silverCrown.activeSelf);
        Assert.True(Game.player.bronzeCrown.activeSelf);
        Assert.True(rivals[6].skullIcon.activeSelf);
        Assert.Contains("scoreText: 700\n  scoreText: 600\n  scoreText: 500\n  scoreText: 400", board);
        // Index 7, the eighth and last place, carries the skull on the board.
        Assert.True(UIManager.Instance.gamePanel.leaderboardSkullRectTransformArray[7].gameObject.activeSelf);
    }

    [Fact]
    public void RankingPutsThePlayerAheadOfARivalWithTheSameScore()
    {
        Start("elimination");
        Snake[] rivals = Game.snakeList.Where(s => s != Game.player).ToArray();
        // Tied with rivals[0] at 500 and behind the rival at 700, the player ranks first of the
        // tied pair: silver for the player, bronze for rivals[0].
        Game.player.score = rivals[0].score = 500;
        rivals[6].score = 700;
        Run("wait 0.5");
        Assert.True(Game.player.silverCrown.activeSelf);
        Assert.True(rivals[0].bronzeCrown.activeSelf);

        // Everyone tied in the round: the board's bars still have places.
        Run("wait 3");
        // With every score equal, each bar's y position must still come out as a number, checked
        // as not NaN.
        Game.snakeList.ForEach(s => s.score = 500);
        Run("wait 0.1");
        Assert.All(Game.leaderboardItemList, item => Assert.False(float.IsNaN(item.barRectTransform.anchoredPosition.y)));
    }

    [Fact]
    public void ArrowsPointFromTheEdgeAtRivalsOutOfView()
    {
        Start("elimination");
        Wait(4.5f);
        Assert.Equal(7, Game.snakeArrowIndicatorList.Count);
        foreach (SnakeArrowIndicator indicator in Game.snakeArrowIndicatorList)
        {
            Vector3 view = Game.gameCamera.WorldToViewportPoint(indicator.mySnake.transform.position);
            // On screen, viewport x and y run from 0 to 1, and z > 0 means in front of the camera.
            // Anything else counts as out of view.
            bool inView = view.z > 0 && view.x >= 0 && view.x <= 1 && view.y >= 0 && view.y <= 1;
            Assert.Equal(!inView, indicator.arrow.activeSelf);
            Vector3 at = indicator.transform.position;
            // An out-of-view indicator must lie within 1 unit of one of four fixed coordinates,
            // two for x and two for y.
            Assert.True(inView || new[] { at.x - 60, at.x - 1020, at.y - 60, at.y - 1860 }.Min(Mathf.Abs) < 1);
        }
        Assert.Contains(Game.snakeArrowIndicatorList, indicator => indicator.arrow.activeSelf);
        Round(100000);
        // The eliminated rival's arrow is removed with it, taking the count from 7 to 6.
        Assert.Equal(6, Game.snakeArrowIndicatorList.Count);
    }

    [Fact]
    public void FailedLevelShowsFailedAndOnlyTheMenu()
    {
        Start("elimination");
        // Rivals at 1000 beat the player's 0, so the level fails and the Revive panel comes first.
        Play(0, 1000);
        Assert.Contains("[Revive]", Run("screen"));
        // 7.5 s lets the revive offer run out. The results then open without the menu button until
        // their animations end.
        string opening = Run("wait 7.5", "screen");
        Assert.Contains("[TimeOut]", opening);
        Assert.DoesNotContain("menuButton", opening);
        string results = Run("wait 6.5", "screen");
        Assert.Contains("bannerLevelText: LEVEL 1", results);
        Assert.Contains("completedText: FAILED!", results);
        Assert.Contains("tipText: 5 Levels to Versus Mode!", results);
        Assert.Contains("buttons: menuButton\n", results);
        Tap("menuButton");
        Assert.Contains("[Main]", Run("wait 1.5", "screen"));
    }

    [Fact]
    public void LevelCompletedBoardRanksEveryoneWithShortNamesAndASkull()
    {
        // A name longer than seven characters is typed before Start, so the board's shortened form
        // can be checked.
        Run("type nameInputField Alexandria");
        Start("elimination");
        Play(100000);
        // Expected board names: any name over 7 characters keeps its first 7 and gains a dot.
        string[] names = Game.listedNames.Select(name => name.Length > 7 ? name.Substring(0, 7) + "." : name).ToArray();
        string board = Run("wait 6", "screen");
        Assert.Equal(names, board.Split('\n').Where(line => line.Contains("nameText: ")).Select(line => line.Split(": ")[1]));
        Assert.Equal("Alexand.", names[0]);
        // 100000 is shown as 100.0k.
        Assert.Contains("scoreText: 100.0k", board);
        TimeOutPanel results = UIManager.Instance.timeOutPanel;
        // Position 0 holds the player, marked by its indicator.
        Assert.True(results.leaderboardPositionArray[0].GetComponentInChildren<LevelCompletedLeaderboardItem>().playerIndicatorObject.activeSelf);
        Assert.True(results.leaderboardSkullRectTransformArray[7].gameObject.activeSelf);
    }

    [Fact]
    public void CoinsFollowModeAndPlacementOrPercent()
    {
        Start("classic");
        // First place in Classic pays 300.
        Assert.Contains("coinText: 300", Round(100000));
        Assert.Equal("+300\nCOINS", UIManager.Instance.timeOutPanel.gainedCoinText.text);
        Start("classic");
        // Eighth place in Classic adds 200, taking the total from 300 to 500.
        Assert.Contains("bannerLevelText: 8th", Round(0, 1000));
        Assert.Equal(500, Save.totalCoins);

        Start("elimination");
        Round(100000);
        // A completed Elimination level adds 200.
        Assert.Equal(700, Save.totalCoins);
        Tap("nextLevelButton");
        Round(100000, 1000000);
        // Losing the next level to rivals at 1000000 still adds 100.
        Assert.Equal(800, Save.totalCoins);

        Start("soloRun");
        Round(0);
        // A Solo Run with nothing eaten adds 300.
        Assert.Equal(1100, Save.totalCoins);
        Tap("retryFreeModeButton");
        Wait(3.5f);
        // Eighteen eats of 10 add 200 more when this run ends.
        for (int i = 0; i < 18; i++)
        {
            Game.player.AddEatScore(10f);
        }
        // The round plus 14 s for its results.
        Wait(seconds + 14);
        Assert.Equal(1300, Save.totalCoins);
    }

    [Fact]
    public void GiveUpReturnsToTheMenuAfterAnInterstitialWithNoRivalsLeft()
    {
        Start("elimination");
        Round(100000);
        Assert.Contains("Interstitial ad shown", Printed("tap giveUpButton"));
        Assert.Contains("[Main]", Run("wait 1.5", "screen"));
        Assert.Equal(GameManager.GameState.MENU, Game.gameState);
        // No Brain objects remain after giving up, and the arrow and board lists are emptied.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Brain>());
        Assert.Empty(Game.snakeArrowIndicatorList);
        Assert.Empty(Game.leaderboardItemList);
    }
}
