// The scene's canvas: UIManager and every panel the game opens, each with the buttons, texts and images its
// code reads, grouped where the code shows and hides them together.
using UnityEngine;
using UnityEngine.UI;
using static Wire;

public static class GameUi
{
    /// <summary>
    /// Builds every panel as a child of the canvas and returns the UIManager holding the panels the
    /// game addresses directly, and also sets gm.skinsParent. For each panel the Group calls come
    /// before Fill. Group places the named fields' objects under the group's object, and Fill then
    /// creates only fields that are still null or empty, so the grouped objects keep their places
    /// and are not made twice.
    /// </summary>
    public static UIManager Build(GameObject canvas, GameManager gm, ChooseSkin chooseSkin)
    {
        Transform c = canvas.transform;
        var ui = canvas.AddComponent<UIManager>();

        var first = NewPanel<FirstPanel>(c, "firstPanel", Panel.Type.First);
        Fill(first);

        var main = NewPanel<MainPanel>(c, "mainPanel", Panel.Type.Main);
        main.chooseSkin = chooseSkin;
        // Group returns the transform of the group object, so this hides the settings popup
        // together with the four controls made under it.
        Group(main, "settingsPopup", "vibrationToggle", "leaderboardButton", "restoreIAPButton", "settingsPopupExitButton").gameObject.SetActive(false);
        Group(main, "badge", "badgeImage", "badgeNameText");
        // Order matters for nesting. This line makes badgeContainer under earnedBadgeObject, and
        // the next line finds it already set and makes the badge image and name under it. In the
        // reverse order, badgeContainer would be made under the panel's root and stay there,
        // because Group never moves an object that already exists.
        Group(main, "earnedBadgeObject", "badgeContainer");
        Group(main, "badgeContainer", "earnedBadgeImage", "earnedBadgeNameText");
        Group(main, "startBiggerButton", "startBiggerAdIconImage", "startBiggerShineRectTransform");
        ui.mainPanel = Fill(main);

        var select = NewPanel<SelectModePanel>(c, "selectModePanel", Panel.Type.SelectMode);
        // A three-slot array is set before Fill, which fills only arrays that are null or empty,
        // so it does not get the Wire.ArrayCount entries Fill would otherwise make.
        select.buttonParentTransformArray = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            select.buttonParentTransformArray[i] = Ui(select.transform, "buttonSlot" + i).transform;
        }
        // Label puts thanksText under the rewardedNotification object that Group returns. The
        // banner resized on the next line was made by this same Group call.
        Label(Group(select, "rewardedNotification", "thanksBannerRectTransform"), "thanksText", "Thanks! You start bigger.");
        select.thanksBannerRectTransform.sizeDelta = new Vector2(1080f, 200f);
        Fill(select);

        var skins = NewPanel<SkinsPanel>(c, "skinsPanel", Panel.Type.Skins);
        // Group with no members still makes the scrollSnap object and returns its transform, and
        // the skins' parent is created under it and handed to GameManager.
        gm.skinsParent = Ui(Group(skins, "scrollSnap"), "skinsParent").transform;
        // The ChangeColor component and changeColorPanel point at one object. Setting both before
        // Fill(skins) keeps Fill from making a second changeColorPanel, and
        // Fill(skins.changeColor) fills that component's own fields under it.
        skins.changeColor = Add<ChangeColor>(skins.transform, "changeColorPanel");
        skins.changeColorPanel = skins.changeColor.gameObject;
        Fill(skins.changeColor);
        Group(skins, "descriptionPanel", "descriptionText");
        Group(skins, "watchAdCooldownPanel", "cooldownText");
        Group(skins, "unlockWithCoinButton", "unlockWithCoinText");
        Label(Group(skins, "failedToLoadImage"), "failedToLoadText", "Failed to load the video");
        Label(Group(skins, "notEnoughCoinsImage"), "notEnoughCoinsText", "Not enough coins");
        ui.skinsPanel = Fill(skins);
        skins.scrollSnap.OnSelectionPageChangedEvent.AddListener(skins.ViewSkin);

        ui.skinUnlockPanel = Fill(NewPanel<SkinUnlockPanel>(c, "skinUnlockPanel", Panel.Type.SkinUnlock));
        ui.offerSkinPanel = Fill(NewPanel<OfferSkinPanel>(c, "offerSkinPanel", Panel.Type.OfferSkin));
        // The rate panel is the only one built with isAlwaysPopup set, and it is not stored on the
        // UIManager.
        Fill(NewPanel<RatePanel>(c, "ratePanel", Panel.Type.Rate, true));

        var revive = NewPanel<RevivePanel>(c, "revivePanel", Panel.Type.Revive);
        Group(revive, "classicModeObjects", "scoreText");
        Group(revive, "freeModeObjects", "completionText", "freeModeQuestionText");
        ui.revivePanel = Fill(revive);

        ui.versusPanel = Fill(NewPanel<VersusPanel>(c, "versusPanel", Panel.Type.Versus));

        var tutorial = NewPanel<TutorialPanel>(c, "tutorialPanel", Panel.Type.Tutorial);
        tutorial.tutorialEatText = Label(tutorial.transform, "tutorialEatText", "Loop around the targets to eat them!");
        tutorial.tutorialFinishText = Label(tutorial.transform, "tutorialFinishText", "Well Done!").transform;
        tutorial.controlsAnimationCanvasGroup = Add<CanvasGroup>(tutorial.transform, "controlsInfo");
        Label(tutorial.controlsAnimationCanvasGroup.transform, "controlsText", "Touch and drag to steer");
        ui.tutorialPanel = Fill(tutorial);
        // These deactivations come after Fill because nothing here assigns
        // controlsAnimationCanvasGroupWeb before Fill runs; the other three objects were made
        // above.
        tutorial.tutorialEatText.gameObject.SetActive(false);
        tutorial.tutorialFinishText.gameObject.SetActive(false);
        tutorial.controlsAnimationCanvasGroup.gameObject.SetActive(false);
        tutorial.controlsAnimationCanvasGroupWeb.gameObject.SetActive(false);

        var game = NewPanel<GamePanel>(c, "gamePanel", Panel.Type.Game);
        // controlsInfo is set to the canvas group's own object, so Fill does not add a separate
        // controlsInfo child.
        game.controlsAnimationCanvasGroup = Add<CanvasGroup>(game.transform, "controlsInfo");
        game.controlsInfo = game.controlsAnimationCanvasGroup.gameObject;
        Label(game.controlsInfo.transform, "controlsText", "Touch and drag to steer");
        Group(game, "freeModeObjects", "percentageText", "barFrontImage", "barBottomImage", "hiddenBarImage");
        // leaderboard and timerParent are made here under classicModeObjects and then used as
        // groups on the next lines, so their contents end up inside the classic mode objects.
        Group(game, "classicModeObjects", "leaderboard", "playersLeftText", "remainingCountText", "timerParent");
        Group(game, "leaderboard", "leaderboardPositionArray", "leaderboardSkullRectTransformArray", "idleLeaderboardItems");
        Group(game, "timerParent", "timerText", "timerNameText", "timerBackgroundImage", "timerSkullBackgroundImage", "timeIconImage");
        Group(game, "classicTimerObject", "classicTimerText", "classicTimerRectTransform");
        Group(game, "tipBannerObject", "tipText");
        Group(game, "earnedBadgeObject", "earnedBadgeImage", "earnedBadgeNameText");
        Group(game, "warningTimeParentRectTransform", "warningTimeImage", "warningTimerText", "warningTimeBackground");
        game.warningTimeImage.gameObject.AddComponent<Animator>();
        // Both leaderboard arrays were created by Group with Wire.ArrayCount entries each, so the
        // skull array has an entry for every position index. The cast relies on each element
        // having been made as a UI object, which Make does when the parent is a RectTransform.
        game.leaderboardPositionRectTransformArray = new RectTransform[game.leaderboardPositionArray.Length];
        for (int i = 0; i < game.leaderboardPositionArray.Length; i++)
        {
            game.leaderboardPositionRectTransformArray[i] = (RectTransform)game.leaderboardPositionArray[i];
            game.leaderboardSkullRectTransformArray[i].gameObject.AddComponent<Image>();
        }
        ui.gamePanel = Fill(game);
        // Hidden after Fill so it starts switched off, even though Group made it active along with
        // the classic mode objects.
        game.playersLeftText.gameObject.SetActive(false);

        var timeOut = NewPanel<TimeOutPanel>(c, "timeOutPanel", Panel.Type.TimeOut);
        Group(timeOut, "bannerObject", "bannerLevelText", "completedText");
        Group(timeOut, "timerObject", "timerStaticText", "timerText", "timerWarningObject");
        Group(timeOut, "buttonsRectTransform", "nextLevelButtonsObject", "menuButtonsObject");
        Group(timeOut, "nextLevelButtonsObject", "nextLevelButtonsContainerRectTransform");
        Group(timeOut, "nextLevelButtonsContainerRectTransform", "nextLevelButton", "nextLevelText", "giveUpButton");
        Group(timeOut, "menuButtonsObject", "menuButton", "retryFreeModeButton");
        Group(timeOut, "claimBadgeRectTransform", "claimBadgeButton", "badgeImage", "badgeNameText");
        Group(timeOut, "versusObjects", "versusSnakeImage", "versusSnakeCrownRectTranform", "versusWinsText", "versusWinsCup");
        Group(timeOut, "tipBannerRectTransform", "tipText");
        timeOut.tipBannerRectTransform.anchorMin = timeOut.tipBannerRectTransform.anchorMax = new Vector2(0.5f, 1f);
        Group(timeOut, "coinSlotRectTransform", "coinText", "gainedCoinText");
        timeOut.gainedCoinText.text = "+0\nCOINS";
        Group(timeOut, "leaderboard", "leaderboardParentRectTransform", "eliminatedText", "eliminatedIconImage");
        Group(timeOut, "leaderboardParentRectTransform", "leaderboardPositionArray", "leaderboardSkullRectTransformArray");
        // The time-out leaderboard's skulls each get an Image, like the game panel's, across every
        // entry the Group above created.
        foreach (RectTransform skull in timeOut.leaderboardSkullRectTransformArray)
        {
            skull.gameObject.AddComponent<Image>();
        }
        ui.timeOutPanel = Fill(timeOut);

        var notification = NewPanel<RewardedNotificationPanel>(c, "rewardedNotificationPanel", Panel.Type.RewardedNotification);
        Label(Group(notification, "thanksBannerRectTransform"), "thanksText", "Thanks!");
        Label(Group(notification, "notCompleteBannerRectTransform"), "notCompleteText", "Video not complete");
        Group(notification, "filterRectTransform");
        // The filter is sized 1080 by 1920 and both banners 1080 by 300; each of these objects was
        // made by the Group calls just above.
        notification.filterRectTransform.sizeDelta = new Vector2(1080f, 1920f);
        notification.thanksBannerRectTransform.sizeDelta = notification.notCompleteBannerRectTransform.sizeDelta = new Vector2(1080f, 300f);
        ui.rewardedNotificationPanel = Fill(notification);

        Fill(NewPanel<Panel>(c, "emptyPanel", Panel.Type.Empty));
        Fill(NewPanel<Panel>(c, "lockUIPanel", Panel.Type.LockUI));

        // Passing true includes panels that are already inactive, so every panel, nested ones too,
        // is hidden when Build returns.
        foreach (Panel panel in canvas.GetComponentsInChildren<Panel>(true))
        {
            panel.gameObject.SetActive(false);
        }
        return ui;
    }

    /// <summary>
    /// Adds the panel component on a new child of the canvas and sets its type and popup flag
    /// before any Fill call; isAlwaysPopup is false unless passed.
    /// </summary>
    private static T NewPanel<T>(Transform canvas, string name, Panel.Type type, bool isAlwaysPopup = false) where T : Panel
    {
        var panel = Add<T>(canvas, name);
        panel.panelType = type;
        panel.isAlwaysPopup = isAlwaysPopup;
        return panel;
    }
}
