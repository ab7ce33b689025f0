// Playing rounds: steering, loops, growth, camera, AI, and what follows a round (revive, extra time, badges,
// records, ads). Each round is driven by a player's touches; the paths below are timed to the scene's maps.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test reaches the menu through ToMenu, so no tutorial runs. The waits are timed to the seed
/// of 1 that GameTest sets and to the scene's maps, so changing a wait or a map shifts where each
/// touch lands.
/// </summary>
public class PlayTests : GameTest
{
    // One finger held at the middle of the screen is the joystick's centre; a drag of 100 px steers.
    private const string Centre = "touch 540 960", Up = "touch 540 1060", Down = "touch 540 860", Left = "touch 440 960", Right = "touch 640 960";

    // The first play starts at the map's top spawn heading down (3.25 s to the rock): a square loop round the
    // big rock in the middle.
    private static readonly string[] RockLoop = { Left, "wait 0.2", Down, "wait 0.7", Right, "wait 0.45", Up, "wait 0.45", Left, "wait 0.4" };

    /// <summary>
    /// The current level; the position of its level parent is taken as the middle of the map in the
    /// edge checks.
    /// </summary>
    private static GameManager.Level Map { get { return Game.GetCurrentLevel(); } }

    /// <summary>
    /// The remote game settings, which tests change before tapping a mode to shorten a round or its
    /// extra time.
    /// </summary>
    private static RemoteConfigManager.GameSettings Remote { get { return GameManager.remoteConfigManager.gameConfigData; } }

    // The snake moves, and looks, that way.
    private static void AssertHeading(Vector3 expected)
    {
        // Both the rigidbody's velocity direction and the head's forward must lie within 0.01 of
        // the expected unit vector, so a snake sliding one way while facing another fails.
        Assert.True((Game.player.GetComponent<Rigidbody>().velocity.normalized - expected).magnitude < 0.01f);
        Assert.True((Game.player.headParent.forward - expected).magnitude < 0.01f);
    }

    [Fact]
    public void DragSteersAndReleaseKeepsTheHeading()
    {
        ToMenu();
        // In Solo Run the snake is heading right by 3.2 s, before any input.
        Run("tap playButton", "tap soloRunButton", "wait 3.2");
        AssertHeading(Vector3.right);

        // A drag of 100 px up from the centre steers toward +z.
        Run(Centre, Up, "wait 0.5");
        AssertHeading(Vector3.forward);

        // Releasing the finger keeps both the heading and the cruising speed of 10.
        Run("release", "wait 0.5");
        AssertHeading(Vector3.forward);
        Assert.Equal(10f, Game.player.GetComponent<Rigidbody>().velocity.magnitude, 3);

        // A drag under 15 px is no input.
        Run(Centre, "touch 550 960", "wait 0.3");
        // This drag is 10 px, below that threshold, so the heading stays forward.
        AssertHeading(Vector3.forward);

        // Up and right into the top edge: the wall holds the head inside the map and it slides along the wall.
        Run(Centre, "touch 640 1060", "wait 5");
        Vector3 atWall = Game.player.transform.position - Map.levelParent.transform.position;
        Run("wait 1");
        Vector3 slid = Game.player.transform.position - Map.levelParent.transform.position;
        // z stays at 44.5 at the wall and a second later, while x grows by about 7.07, which is 10
        // × cos 45°, the sideways part of a diagonal run at speed 10.
        Assert.Equal(44.5f, atWall.z, 3);
        Assert.Equal(44.5f, slid.z, 3);
        Assert.Equal(7.07f, slid.x - atWall.x, 1);
    }

    [Fact]
    public void LoopSwallowsTheTargetsInsideOnlyAndTheRunReportsItsBest()
    {
        ToMenu();
        // The round time is set before the mode is tapped, so this run lasts 6 s.
        Remote.freeModeRoundTime = 6f;
        Run("tap playButton", "tap soloRunButton");

        // The loop's path is timed to enclose Target7 alone; every other target must stay uneaten.
        Run("wait 3", Centre, "wait 1.7", Down, "wait 0.25", Right, "wait 0.85", Up, "wait 0.5", Left, "wait 0.5", Down, "wait 0.5");

        Target inside = Map.targetArray.Single(t => t.name == "Target7");
        Assert.True(inside.isEaten);
        // An eaten target also stops being drawn.
        Assert.False(inside.meshRenderer.enabled);
        Assert.All(Map.targetArray.Where(t => t != inside), t => Assert.False(t.isEaten, t.name));
        Assert.Contains("percentageText: %4.0", Run("screen"));

        // The run ends during this wait, and a best of 4 % is reported as 400, the percentage
        // times 100.
        Assert.Contains("[social] ReportScore 400 leaderboard_solo_percentage", Printed("wait 2"));
        Assert.Equal(4f, Save.bestFreeModePercentage);
    }

    [Fact]
    public void SwallowingGrowsSpeedsUpScoresAndZoomsOut()
    {
        ToMenu();
        Run("tap playButton", "tap classicButton", "wait 3", Centre, "wait 1");
        Transform camera = Game.gameCamera.transform;
        Vector3 offset = camera.position - Game.player.transform.position;
        Run("wait 1");
        // Before any swallow, the camera keeps a fixed offset from the head while the snake moves.
        Assert.True((camera.position - Game.player.transform.position - offset).magnitude < 0.01f, "the camera follows");

        // After 1.25 s more heading down, RockLoop closes round the big rock.
        string printed = Printed(new[] { "wait 1.25" }.Concat(RockLoop).ToArray());

        Assert.True(Map.targetArray.Single(t => t.name == "BigRock").isEaten);
        Assert.Equal(20, Game.player.bodyParts.Count);
        // Right after swallowing, the speed rises above 11, past the cruising 10, and the score of
        // 1000 is shown as 1.00k.
        Assert.True(Game.player.movementSpeed > 11f, "speed burst");
        Assert.Equal("1.00k", Game.player.scoreText.text);
        Assert.Contains("GainScoreText(Clone): +1000", Run("screen"));
        Assert.Contains("[vibration] Haptic LightImpact", printed);

        Run("wait 1");
        // A second later the burst is over, and the camera sits more than 1.1 times its first
        // distance from the head.
        Assert.True(Game.player.movementSpeed < 10f, "back to the speed of its size");
        Assert.True((camera.position - Game.player.transform.position).magnitude > offset.magnitude * 1.1f, "the camera zooms out");
    }

    [Fact]
    public void TargetBetweenCameraAndPlayerIsSeenThrough()
    {
        ToMenu();
        Run("tap playButton", "tap soloRunButton", "wait 3", Centre, Up, "wait 0.3", Right, "wait 0.9");
        Material rock = Map.targetArray.Single(t => t.name == "Target2").meshRenderer.material;
        // While Target2 stands between camera and player, its material turns 0.3 alpha with the
        // Transparent shader; 0.6 s later it is back to opaque Standard.
        Assert.Equal(0.3f, rock.color.a);
        Assert.Equal("Transparent", rock.shader.name);

        Run("wait 0.6");
        Assert.Equal(1f, rock.color.a);
        Assert.Equal("Standard", rock.shader.name);
    }

    [Fact]
    public void AiSnakesHuntTargetsAndBounceOffTheEdges()
    {
        ToMenu();
        Run("tap playButton", "tap classicButton", "wait 3");
        Vector3 middle = Map.levelParent.transform.position;
        Snake[] rivals = Game.snakeList.Where(s => s != Game.player).ToArray();
        Vector3[] starts = rivals.Select(s => s.transform.position).ToArray();
        float nearest = 45f;
        // Eighty waits of 0.5 s give 40 s of play. Distance from the edge is 45 minus the larger
        // of |x| and |z|, so a rival at (43.5, 0, -10) is 1.5 from the edge. It must stay above
        // zero, and the nearest, which starts at 45, must drop below 2.
        for (int i = 0; i < 80; i++)
        {
            Run("wait 0.5");
            foreach (Snake rival in rivals)
            {
                Vector3 p = rival.transform.position - middle;
                float fromEdge = 45f - Math.Max(Math.Abs(p.x), Math.Abs(p.z));
                Assert.True(fromEdge > 0f, rival.snakeName + " left the map at " + p);
                nearest = Math.Min(nearest, fromEdge);
            }
        }

        Assert.All(rivals, s => Assert.NotEqual(starts[Array.IndexOf(rivals, s)], s.transform.position));
        Assert.True(nearest < 2f, "a rival reached an edge");
        // Over the round the rivals eat more than 20 targets between them, and each ends with a
        // positive score.
        Assert.True(Map.targetArray.Count(t => t.isEaten) > 20);
        Assert.All(rivals, s => Assert.True(s.score > 0));
    }

    // Rivals that always take the targets round their own, at face value and with no background credits: what
    // they score is what they swallow, each target once, an abandoned one off screen too.
    [Fact]
    public void RivalsScoreEachSwallowedTargetOnce()
    {
        ToMenu();
        Run("tap playButton", "tap classicButton");
        Game.gameConfig.multipleTargetingStartTime = -1f;
        Game.gameConfig.AIRandomScoreMinFactor = Game.gameConfig.AIRandomScoreMaxFactor = Game.gameConfig.loserAIRandomScoreFactor = 0f;
        Snake[] rivals = Game.snakeList.Where(s => s != Game.player).ToArray();
        foreach (Brain brain in rivals.Select(s => s.enemyBrain))
        {
            brain.multipleTargetingChance = brain.loserAIScoreFactor = brain.winnerAIScoreFactor = brain.betterAIScoreFactor = 1f;
        }
        // Start scores are recorded so that only what is gained afterwards is compared.
        int[] starts = rivals.Select(s => s.score).ToArray();
        // Slowed once they have picked their targets, they run out of time to take them.
        Run("wait 3.5");
        // Speed 3 is set after the rivals have chosen their targets.
        Array.ForEach(rivals, s => s.movementSpeed = 3f);

        Run("wait 20");

        // Each eaten target counts eatScore × scoreFactor cut to an int, so eatScore 100 with
        // factor 1.5 adds 150. The player gives no input, and the sum covers every eaten target.
        Assert.Equal(Map.targetArray.Where(t => t.isEaten).Sum(t => (int)(t.eatScore * Map.scoreFactor)), rivals.Sum(s => s.score) - starts.Sum());
    }

    // Elimination with 8 s levels: a player who eats nothing ends the first level last, and is offered to skip it.
    private string FailFirstEliminationLevel()
    {
        foreach (GameManager.LevelConfig level in GameManager.remoteConfigManager.levelConfigData.levelConfigList)
        {
            // Every elimination level is cut to 8 s, so the 11.5 s wait reaches the end of the
            // first one.
            level.roundTime = 8f;
        }
        return Printed("tap playButton", "tap eliminationButton", "wait 11.5");
    }

    [Fact]
    public void WatchingTheReviveAdContinuesAtTheNextLevel()
    {
        ToMenu();
        string printed = FailFirstEliminationLevel();
        // A failed first level still reports a score of 0 and a max level of 1 and saves 1 as the
        // best level.
        Assert.Contains("[social] ReportScore 0 leaderboard_score", printed);
        Assert.Contains("[social] ReportScore 1 leaderboard_max_level", printed);
        Assert.Equal(1, Save.bestLevel);
        Assert.Contains("[Revive] revivePanel (top)", Run("screen"));

        // okButton on the revive panel opens the ad; once it is watched the game goes on with one
        // player fewer.
        Run("tap okButton", "ad watch", "wait 1");

        string screen = Run("screen");
        Assert.Contains("[Game] gamePanel (top)", screen);
        Assert.Contains("playersLeftText: 7 players left!", screen);
        Assert.Contains("revivedText: " + Game.player.nameText.text + " revived", screen);
        Assert.Contains("thanksText: Thanks!", screen);
        Assert.Equal("Level1", Map.levelName);
    }

    [Fact]
    public void ReviveLetExpireOrAdClosedLeadsToTheResults()
    {
        ToMenu();
        FailFirstEliminationLevel();
        // Letting the revive offer run out brings the time-out panel with no revive.
        Run("wait 8");
        string screen = Run("screen");
        Assert.Contains("[TimeOut] timeOutPanel (top)", screen);
        Assert.DoesNotContain("[Revive]", screen);

        // Going to the menu from the results shows an interstitial.
        Assert.Contains("[ads] Interstitial ad shown and closed", Printed("wait 6", "tap menuButton", "wait 1.5"));
        Assert.Contains("[Main] mainPanel (top)", Run("screen"));

        FailFirstEliminationLevel();
        // Closing the revive ad early also leads to the results, marked FAILED and not complete.
        Run("tap okButton", "ad close", "wait 1");
        screen = Run("screen");
        Assert.Contains("[TimeOut] timeOutPanel (top)", screen);
        Assert.Contains("completedText: FAILED!", screen);
        Assert.Contains("notCompleteText: Video not complete", screen);
    }

    [Fact]
    public void SoloRunGetsExtraTimeOnceAndKeepsItsBest()
    {
        ToMenu();
        SaveManager.Instance.SetBestFreeModePercentage(50f);
        Remote.freeModeRoundTime = 4f;
        Remote.freeModeExtraTime = 5f;
        string printed = Printed("tap playButton", "tap soloRunButton", "wait 7.5");
        // The leaderboard gets the saved best of 50 %, reported as 5000, although this run
        // completed 0 %, and the best stays 50.
        Assert.Contains("[social] ReportScore 5000 leaderboard_solo_percentage", printed);
        Assert.Equal(50f, Save.bestFreeModePercentage);
        string screen = Run("screen");
        Assert.Contains("[Revive] revivePanel (top)", screen);
        Assert.Contains("completionText: %0.0", screen);

        // Watching the extra-time ad resumes the game and restarts the timer, and the snake keeps
        // moving afterwards.
        Run("tap okButton", "ad watch", "wait 3.5");
        Assert.Equal(GameManager.GameState.GAME, Game.gameState);
        Assert.Contains("classicTimerText: 4s", Run("screen"));
        Vector3 resumed = Game.player.transform.position;
        Run("wait 1");
        Assert.NotEqual(resumed, Game.player.transform.position);

        // When time runs out again no revive is offered, so extra time is given once per run.
        Run("wait 4.5");
        screen = Run("screen");
        Assert.Contains("[TimeOut] timeOutPanel (top)", screen);
        Assert.DoesNotContain("[Revive]", screen);
    }

    // A round of 6.5 s, rivals without off-screen credits, won by the loop round the rock.
    private string WinRound(string modeButton)
    {
        // The one-level round and every elimination level last 6.5 s, and rivals get no off-screen
        // score, so the rock loop wins the round.
        Remote.oneLevelModeRoundTime = 6.5f;
        GameManager.remoteConfigManager.levelConfigData.levelConfigList.ForEach(level => { level.roundTime = 6.5f; level.limitScoreForLoserAI = 0; });
        return Printed(new[] { "tap playButton", "tap " + modeButton, "wait 3", Centre, "wait 3.25" }.Concat(RockLoop).Concat(new[] { "wait 1.5" }).ToArray());
    }

    [Fact]
    public void WinnerClaimsABadgeByAdAndSeesItOnceThenBesideTheName()
    {
        ToMenu();
        // A Classic win is reported and counted, and the badge offer appears 3 s later.
        Assert.Contains("[social] ReportScore 1 leaderboard_classic_wins", WinRound("classicButton"));
        Assert.Equal(1, Save.totalWinsInClassicMode);
        Assert.Contains("badgeNameText: Hatchling Badge", Run("wait 3", "screen"));

        // Claiming by ad unlocks and equips badge 1 and moves the next quest to 2.
        Run("tap claimBadgeButton", "ad watch", "wait 1");
        Assert.Contains(1, Save.unlockedBadgeIndexList);
        Assert.Equal(1, Save.equippedBadgeIndex);
        Assert.Equal(2, Save.nextBadgeQuestIndex);
        string screen = Run("screen");
        Assert.Contains("[Main] mainPanel (top)", screen);
        Assert.Contains("earnedBadgeNameText: Hatchling", screen);
        Assert.Contains("badgeNameText: Hatchling", screen);

        // The earned badge name shows once only; going back to the menu later no longer shows it.
        Run("wait 2", "tap playButton", "tap exitButton", "wait 0.5");
        Assert.DoesNotContain("earnedBadgeNameText", Run("screen"));

        Run("tap playButton", "tap soloRunButton", "wait 1");
        Assert.DoesNotContain("earnedBadgeNameText", Run("screen"));
        // In a game the player's badge sprite is active and shows the in-game sprite of badge
        // quest 1.
        Assert.True(Game.player.badgeSpriteRenderer.gameObject.activeInHierarchy);
        Assert.Same(Game.gameConfig.badgeQuestList[1].badgeInGameSprite, Game.player.badgeSpriteRenderer.sprite);
    }

    [Fact]
    public void PassingUpTheLastChanceSkipsTheBadge()
    {
        ToMenu();
        // The badge was offered after an earlier round and passed up: this offer is the last.
        Game.canShowClaimReward = true;
        WinRound("eliminationButton");
        // The offer after this round is marked as the last chance.
        Assert.Contains("Last Chance!", Run("wait 8", "screen"));

        // Passing it up with nextLevelButton shows an interstitial, moves the quest on to 2
        // without unlocking badge 1, and continues to the next elimination level.
        Assert.Contains("[ads] Interstitial ad shown and closed", Printed("tap nextLevelButton", "wait 1"));
        Assert.Equal(2, Save.nextBadgeQuestIndex);
        Assert.DoesNotContain(1, Save.unlockedBadgeIndexList);
        Assert.Contains("playersLeftText: 7 players left!", Run("screen"));
    }

    [Fact]
    public void MenuShowsTheBannerAfterEightSeconds()
    {
        ToMenu();
        // The menu banner is not shown at 7.5 s but is by 8.5 s, using the banner-unit ad unit.
        Assert.DoesNotContain("[ads] Banner shown", Printed("wait 7.5"));
        Assert.Contains("[ads] Banner shown: banner-unit", Printed("wait 1"));
    }
}
