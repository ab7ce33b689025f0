// Skins (jobs 32-42): the special offer, quest unlocks, the rate pop-up, and the skins panel's routes.
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the skin features through the same text commands: the special offer after a Classic
/// match, the quest skins that unlock at launch, the rate pop-up, and the skins panel's pages with
/// their unlock routes. A test first sets the save through SaveManager or PlayerPrefs, then goes to
/// the menu or relaunches so the game reads that state. It then plays or taps and checks both the
/// screen and each skin's saved status. PlayShortClassic and OpenSkinPage are the shared routes,
/// and IsLocked reads a lock straight from the save.
/// </summary>
public class SkinTests : GameTest
{
    private string OpenSkinPage(int page)
    {
        // Page is the panel's swipe index. The tests use 1 for gold, 2 for neon, 3 for ninja, 5
        // for knight and 9 for the follow skin.
        return Run("tap changeSkinButton", "wait 0.5", "swipe " + page, "screen");
    }

    // One Classic match of a few seconds, to its results.
    private string PlayShortClassic()
    {
        // Set just before the tap, so the 12 s wait covers the half-second, the match and its
        // results.
        GameManager.remoteConfigManager.gameConfigData.oneLevelModeRoundTime = 3f;
        return Run("tap playButton", "wait 0.5", "tap classicButton", "wait 12", "screen");
    }

    private static bool IsLocked(string uuid)
    {
        return Save.skinStatusList.Find(s => s.UUID == uuid).isLocked;
    }

    [Fact]
    public void SpecialOfferUnlocksTheOfferedSkinForAWatchedAd()
    {
        ToMenu();
        // Two recorded plays make this match the third, which brings the offer.
        SaveManager.Instance.AddPlayCountForClassic();
        SaveManager.Instance.AddPlayCountForClassic();

        Assert.Contains("[OfferSkin]", PlayShortClassic());
        string offered = Game.lastOfferSkin.UUID;
        // "ad watch" completes the ad and "ad close" dismisses it early. The skin unlocks and is
        // selected only on completion.
        string screen = Run("tap watchButton", "ad watch", "wait 1", "screen");

        Assert.Contains("[SkinUnlock]", screen);
        Assert.False(IsLocked(offered));
        Assert.Equal(offered, Save.selectedSkinUUID);
    }

    [Fact]
    public void SpecialOfferComesOnlyOnEveryThirdPlayAndAnUnwatchedAdUnlocksNothing()
    {
        ToMenu();
        // One recorded play: the first short match gets no offer, and the next one brings it.
        SaveManager.Instance.AddPlayCountForClassic();

        Assert.DoesNotContain("[OfferSkin]", PlayShortClassic());
        Assert.Contains("[OfferSkin]", Run("tap menuButton", "wait 1") + PlayShortClassic());
        string screen = Run("tap watchButton", "ad close", "wait 0.5", "screen");

        Assert.Contains("Video not complete", screen);
        Assert.DoesNotContain("[SkinUnlock]", screen);
        Assert.True(IsLocked(Game.lastOfferSkin.UUID));
    }

    [Fact]
    public void QuestSkinsUnlockAtLaunchOneAfterAnotherOnlyWhenTheGoalIsMet()
    {
        // Set before ToMenu so that the launch check sees them. Level 5 and a Classic win meet the
        // Ninja and Champion goals, while Knight and Gold stay locked.
        SaveManager.Instance.SetBestLevel(5);
        for (int i = 0; i < 3; i++)
        {
            SaveManager.Instance.AddWinToTotalWins();
        }
        SaveManager.Instance.AddWinInClassicMode();
        ToMenu();

        Assert.Contains("You unlocked the Ninja skin!", Run("wait 0.5", "screen"));
        Assert.False(IsLocked("skin-ninja"));
        Assert.Equal("skin-ninja", Save.selectedSkinUUID);
        // Unlocks come one pop-up at a time, and each okButton brings the next. The last skin
        // unlocked is the one left selected.
        Assert.Contains("You unlocked the Champion skin!", Run("tap okButton", "wait 0.5", "screen"));
        Assert.DoesNotContain("[SkinUnlock]", Run("tap okButton", "wait 0.5", "screen"));
        Assert.True(IsLocked("skin-knight"));
        Assert.True(IsLocked("skin-gold"));
        Assert.Equal("skin-champion", Save.selectedSkinUUID);
    }

    [Fact]
    public void RatePopupShowsOnceWhenThePlayCountIsReached()
    {
        // With PlayCount at 3 before launch, the first match brings no rate pop-up and the second
        // does. After it is closed, the third match brings none.
        PlayerPrefs.SetInt("PlayCount", 3);
        ToMenu();

        Assert.DoesNotContain("[Rate]", PlayShortClassic());
        Assert.Contains("[Rate]", Run("tap menuButton", "wait 1") + PlayShortClassic());
        Run("tap closeButton", "wait 1", "tap menuButton", "wait 1");
        Assert.DoesNotContain("[Rate]", PlayShortClassic());
    }

    [Fact]
    public void EachSkinPageShowsItsUnlockRouteAndProgress()
    {
        SaveManager.Instance.SetBestLevel(3);
        SaveManager.Instance.AddWinInClassicMode();
        ToMenu();
        // Set after ToMenu, so the neon page shows 1 of 3 ads when it is opened.
        SaveManager.Instance.SetSkinWatchAdCount("skin-neon", 1);

        Assert.Contains("changeColorNextButton", OpenSkinPage(0));
        string gold = Run("swipe 1", "screen");
        Assert.Contains("unlockWithCoinText: 500", gold);
        Assert.DoesNotContain("selectButton", gold);
        string neon = Run("swipe 2", "screen");
        Assert.Contains("progressText: 1/3", neon);
        Assert.Contains("watchAdButton", neon);
        string ninja = Run("swipe 3", "screen");
        Assert.Contains("Reach level 5 in Elimination.", ninja);
        // Best level 3, set above, against the level 5 goal.
        Assert.Contains("progressText: Best:  3", ninja);
        Assert.Contains("tryButton", ninja);
        string knight = Run("swipe 5", "screen");
        Assert.Contains("progressText: 1/2", knight);
        Assert.Contains("unlockWithCoinText: 2000", knight);
        Assert.Contains("facebookButton", Run("swipe 9", "screen"));
    }

    [Fact]
    public void SelectingAnUnlockedSkinSavesItAndReskinsThePlayer()
    {
        ToMenu();
        SaveManager.Instance.SetSkinIsLocked("skin-ninja", false);
        Relaunch();

        Run("tap changeSkinButton", "wait 0.5", "swipe 3", "tap selectButton");

        Assert.Equal("skin-ninja", Save.selectedSkinUUID);
        Assert.Equal("skin-ninja", Game.player.equippedSkin.UUID);
    }

    [Fact]
    public void DefaultSkinColourWrapsAroundBothWays()
    {
        ToMenu();
        Run("tap changeSkinButton", "wait 0.5");

        Run("tap changeColorPreviousButton");
        // Previous from colour 0 wraps to the last index. Two Nexts from there pass through 0 to
        // 1.
        Assert.Equal(Game.snakeProperties.Length - 1, Save.defaultSkinColorId);
        Run("tap changeColorNextButton", "tap changeColorNextButton");
        Assert.Equal(1, Save.defaultSkinColorId);
        // The default skin takes the properties of the selected colour index.
        Assert.Same(Game.snakeProperties[1], Game.skinsList[0].properties);
    }

    [Fact]
    public void UnlockingWithCoinsNeedsThePriceThenSpendsItAndSelectsTheSkin()
    {
        ToMenu();
        // 499 coins is one short of the 500 price, so the first tap changes nothing.
        SaveManager.Instance.AddCoinsToTotalCoins(499);
        OpenSkinPage(1);

        Assert.Contains("Not enough coins", Run("tap unlockWithCoinButton", "screen"));
        Assert.Equal(499, Save.totalCoins);
        Assert.True(IsLocked("skin-gold"));

        SaveManager.Instance.AddCoinsToTotalCoins(1);
        Assert.Contains("[SkinUnlock]", Run("tap unlockWithCoinButton", "wait 0.5", "screen"));
        Assert.Equal(0, Save.totalCoins);
        Assert.False(IsLocked("skin-gold"));
        Assert.Equal("skin-gold", Save.selectedSkinUUID);
    }

    [Fact]
    public void WatchingAnAdForASkinCountsItAndStartsTheCooldown()
    {
        ToMenu();
        OpenSkinPage(2);

        string screen = Run("tap watchAdButton", "ad watch", "wait 0.5", "screen");

        Assert.Contains("progressText: 1/3", screen);
        // Right after the ad, the cooldown reads just under an hour.
        Assert.Contains("cooldownText: 00 : 59 :", screen);
        Assert.DoesNotContain("watchAdButton", screen);
    }

    [Fact]
    public void AdSkinCountsOnlyWatchedAdsReopensAfterTheCooldownAndUnlocksAtTheNextCheck()
    {
        ToMenu();
        OpenSkinPage(2);

        string closed = Run("tap watchAdButton", "ad close", "wait 0.5", "screen");
        Assert.Contains("Video not complete", closed);
        Assert.Contains("progressText: 0/3", closed);

        SaveManager.Instance.SetSkinWatchAdCount("skin-neon", 1);
        Run("tap watchAdButton", "ad watch", "wait 0.5");
        // Backdating the last ad by 61 minutes ends the cooldown, and the button returns.
        SaveManager.Instance.SetSkinLastAdTime("skin-neon", DateTime.Now.AddMinutes(-61));
        Assert.Contains("watchAdButton", Run("wait 0.1", "screen"));

        Run("tap watchAdButton", "ad watch", "wait 0.5");
        // Three watched ads reach the goal, but the skin stays locked until the next launch checks
        // it.
        Assert.Equal(3, SaveManager.Instance.GetSkinWatchAdCount("skin-neon"));
        Assert.True(IsLocked("skin-neon"));
        Relaunch();
        Assert.Contains("You unlocked the Neon skin!", Run("screen"));

        // Unlocked, its page offers no more ads, its cooldown over too.
        SaveManager.Instance.SetSkinLastAdTime("skin-neon", DateTime.Now.AddMinutes(-61));
        // Dismisses the unlock pop-up, reopens the neon page and waits past the backdated
        // cooldown.
        string unlocked = Run("wait 0.5", "tap okButton", "wait 0.5") + OpenSkinPage(2) + Run("wait 0.5", "screen");
        Assert.DoesNotContain("watchAdButton", unlocked);
        Assert.DoesNotContain("progressText", unlocked);
        Assert.Contains("selectButton", unlocked);
    }

    [Fact]
    public void TryingASkinPlaysOneGameWithItAndUnlocksNothing()
    {
        ToMenu();
        OpenSkinPage(3);

        // Closing the try ad early keeps the panel on top. A watched one starts a game with the
        // skin.
        Assert.Contains("[Skins] skinsPanel (top)", Run("tap tryButton", "ad close", "wait 0.5", "screen"));
        GameManager.remoteConfigManager.gameConfigData.oneLevelModeRoundTime = 3f;
        Assert.Contains("[Game]", Run("tap tryButton", "ad watch", "wait 1", "screen"));
        Assert.Equal("skin-ninja", Game.player.equippedSkin.UUID);
        Assert.True(IsLocked("skin-ninja"));
        // The try equips the skin for that game only. The saved selection stays the default, and
        // the next match uses it.
        Assert.Equal("skin-classic", Save.selectedSkinUUID);

        Run("wait 12", "tap menuButton", "wait 1");
        PlayShortClassic();
        Assert.Equal("skin-classic", Game.player.equippedSkin.UUID);
    }

    [Fact]
    public void FollowingOnFacebookOpensThePageAndUnlocksItsSkinASecondAndAHalfLater()
    {
        ToMenu();
        OpenSkinPage(9);

        // The page opens at once, yet at 1.4 s the skin is still locked. By 1.6 s it is unlocked.
        Assert.Contains("OpenURL: https://facebook.com/", Printed("tap facebookButton", "wait 1.4"));
        Assert.True(IsLocked("skin-facebook"));
        Assert.Contains("You unlocked the Facebook skin!", Run("wait 0.2", "screen"));
        Assert.False(IsLocked("skin-facebook"));
    }
}
