using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using DG.Tweening;
using System;
using DalraVo.TransportLayer;

/// <summary>
/// Main menu panel: wires every menu and settings button once in Awake, then refreshes ad
/// availability, skin, badge, vibration and coins each time it is enabled.
/// </summary>
public class MainPanel : Panel
{
    public Button playButton;
    public Button startBiggerButton;
    public Button settingsButton;
    public Button noadsButton;
    public Button rateButton;
    public Button youtubeButton;
    public Button changeSkinButton;
    public TMP_InputField nameInputField;

    [Space]
    public GameObject crossPromotion;
    public GameObject gameTitle;
    public GameObject earnedBadgeObject;
    public Transform badgeContainer;
    public ChooseSkin chooseSkin;

    [Header("Settings")]
    public GameObject settingsPopup;
    public GameObject badge;
    public Button leaderboardButton;
    public Button restoreIAPButton;
    public Button settingsPopupExitButton;
    public Toggle vibrationToggle;

    [Header("Texts")]
    public TextMeshProUGUI badgeNameText;
    public TextMeshProUGUI earnedBadgeNameText;
    public TextMeshProUGUI coinText;

    [Header("Images")]
    public Image badgeImage;
    public Image earnedBadgeImage;
    public Image startBiggerAdIconImage;
    public Sprite startBiggerAdIconAndroidSprite;
    public Sprite startBiggerAdIconIOSSprite;

    [Header("Miscs")]
    public RectTransform middlePart, startBiggerShineRectTransform;

    private RectTransform vibrationRectTransform;
    private Vector2 tempAnchoredPos;

    void Awake()
    {
        // Hides the colour-choice objects and the star particle before leaving the menu, so
        // neither stays on screen over the mode-select panel.
        playButton.onClick.AddListener(() =>
        {
            GameManager.Instance.chooseColorObjects.SetActive(false);
            UIManager.Instance.timeOutPanel.CloseCurrentParticle();
            UIManager.Instance.ShowPanel(Type.SelectMode, false);

            AnalyticUtility.SendEvent("UI_Button_MainMenu_Play", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Play");
            // Logs the vibration setting at the moment play starts, not when it changes, so each
            // play event records the current value.
            AnalyticUtility.SendEvent("GD_Player_Vibration_" + (vibrationToggle.isOn ? "On" : "Off"), default(AnalyticPlatform));
            AnalyticUtility.LogGD_PlayerEvent("Vibration", vibrationToggle.isOn ? "On" : "Off");
        });

        startBiggerButton.onClick.AddListener(() =>
        {
            GameManager.Instance.chooseColorObjects.SetActive(false);
            UIManager.Instance.timeOutPanel.CloseCurrentParticle();
            // Switches to the empty panel first so the menu is not shown behind the rewarded ad;
            // what happens after the ad is keyed on the "startBigger" placement name.
            UIManager.Instance.ShowPanel(Type.Empty);
            // Uses the first rewarded ad unit, the same one OnEnable checks, so the button only
            // appears when this unit has a video ready.
            AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "startBigger");

            AnalyticUtility.SendEvent("UI_Button_MainMenu_StartBigger", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "StartBigger");
        });

        settingsButton.onClick.AddListener(() =>
        {
            settingsPopup.SetActive(true);

            AnalyticUtility.SendEvent("UI_Button_MainMenu_Settings", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Settings");
        });
        noadsButton.onClick.AddListener(() =>
        {
            AnalyticUtility.SendEvent("UI_Button_MainMenu_NoAds", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "NoAds");
        });
        rateButton.onClick.AddListener(() =>
        {
            GameManager.Instance.RateGame(false);

            AnalyticUtility.SendEvent("UI_Button_MainMenu_Rate", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Rate");
        });
        settingsPopupExitButton.onClick.AddListener(() =>
        {
            settingsPopup.SetActive(false);

            AnalyticUtility.SendEvent("UI_Button_Settings_Exit", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("Settings", "Exit");
        });

        // Reads the field's text rather than the callback argument; both hold the edited value
        // when editing ends.
        nameInputField.onEndEdit.AddListener(a =>
        {
            GameManager.Instance.SavePlayerName(nameInputField.text);
        });
        vibrationToggle.onValueChanged.AddListener(a =>
        {
            SaveManager.Instance.SetActiveVibration(vibrationToggle.isOn);
        });

        leaderboardButton.onClick.AddListener(() =>
        {
            TransportLayer.SocialPlatformManager.ShowLeaderboards();

            AnalyticUtility.SendEvent("UI_Button_Settings_Leaderboard", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("Settings", "Leaderboard");
        });
        restoreIAPButton.onClick.AddListener(() =>
        {
            AnalyticUtility.SendEvent("UI_Button_Settings_RestoreIAP", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("Settings", "RestoreIAP");
        });

        youtubeButton.onClick.AddListener(() =>
        {
            GameManager.Instance.SubscribeYoutube();

            AnalyticUtility.SendEvent("UI_Button_MainMenu_Youtube", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Youtube");
        });

        changeSkinButton.onClick.AddListener(() =>
        {
            UIManager.Instance.timeOutPanel.CloseCurrentParticle();
            UIManager.Instance.ShowPanel(Type.Skins, false);

            AnalyticUtility.SendEvent("UI_Button_MainMenu_ChangeSkin", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "ChangeSkin");
        });

        // Restores the saved name before any edit; an absent key gives PlayerPrefs' default empty
        // string.
        nameInputField.text = PlayerPrefs.GetString("PlayerName");

        // Moves the vibration toggle's parent up by 100 units on every Awake; since Awake runs
        // once per instance, the shift is applied once.
        vibrationRectTransform = vibrationToggle.transform.parent.GetComponent<RectTransform>();
        tempAnchoredPos = vibrationRectTransform.anchoredPosition;
        tempAnchoredPos.y += 100;
        vibrationRectTransform.anchoredPosition = tempAnchoredPos;

        // Each platform shows its own ad icon.
#if UNITY_IOS
        startBiggerAdIconImage.sprite = startBiggerAdIconIOSSprite;
#else
        startBiggerAdIconImage.sprite = startBiggerAdIconAndroidSprite;
#endif
    }

    /// <summary>
    /// Runs each time the menu is shown, so ad availability, skin, badge and coins reflect state
    /// changed on other panels.
    /// </summary>
    void OnEnable()
    {
        GameManager.Instance.chooseColorObjects.SetActive(true);

        // The bigger-start button and its star particle appear only when a rewarded video is
        // loaded for this unit, so a tap always has an ad to show.
        if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
        {
            startBiggerButton.gameObject.SetActive(true);
            UIManager.Instance.timeOutPanel.OpenParticle(TimeOutPanel.ParticleType.Star);
        }
        else
            startBiggerButton.gameObject.SetActive(false);

        // Find returns null when no skin matches the saved UUID, and that null is passed on to the
        // skin preview.
        SetChooseSkinSnake(GameManager.Instance.skinsList.Find(x => x.UUID == SaveManager.Instance.state.selectedSkinUUID));
        vibrationToggle.isOn = SaveManager.Instance.state.isActiveVibration;

        // A negative index means no badge is equipped; any other value must be a valid index into
        // badgeQuestList or the lookup throws.
        if (SaveManager.Instance.state.equippedBadgeIndex >= 0)
        {
            badgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.equippedBadgeIndex].badgeUISprite;
            badgeNameText.text = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.equippedBadgeIndex].badgeName;
            badge.SetActive(true);
        }
        else
            badge.SetActive(false);

        SetActiveRateButton(GameManager.Instance.gameConfig.isActiveRateMainMenu);

        // The flag is cleared at once so the earned-badge pop-up plays only on the first menu
        // opening after the badge is earned.
        if (GameManager.Instance.canShowEarnedBadge)
        {
            GameManager.Instance.canShowEarnedBadge = false;
            badgeContainer.localScale = Vector3.zero;
            earnedBadgeObject.SetActive(true);
            earnedBadgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex].badgeUISprite;
            earnedBadgeNameText.text = GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex].badgeName;
            // Scales in over 0.2 s, holds for 1.5 s, then scales out over 0.2 s, about 1.9 s in
            // all, before the pop-up object is hidden.
            DOTween.Sequence().Append(badgeContainer.DOScale(1f, .2f)).Append(badgeContainer.DOScale(0f, .2f).SetDelay(1.5f))
                .OnComplete(() => { earnedBadgeObject.SetActive(false); });
        }
        else
            earnedBadgeObject.SetActive(false);

        UpdateCoinText();
    }

    void Update()
    {
        // Turns the shine by -5 degrees per second, clockwise, independent of frame rate.
        startBiggerShineRectTransform.RotateAround(startBiggerShineRectTransform.position, Vector3.forward, -5f * Time.deltaTime);
    }

    public void SetActiveRateButton(bool isActive)
    {
        rateButton.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Hides mobile-only buttons and branding, then re-centres the middle section and the
    /// bigger-start button for non-mobile layouts.
    /// </summary>
    public void SetForNonMobile()
    {
        noadsButton.gameObject.SetActive(false);
        rateButton.gameObject.SetActive(false);
        settingsButton.gameObject.SetActive(false);
        crossPromotion.SetActive(false);
        gameTitle.SetActive(false);
        youtubeButton.gameObject.SetActive(false);
        leaderboardButton.gameObject.SetActive(false);
        middlePart.anchoredPosition = new Vector2(0f, 175f);
        RectTransform rect = startBiggerButton.GetComponent<RectTransform>();
        // Keeps the current y so only the anchors and the x offset change.
        float anchoredPosY = rect.anchoredPosition.y;
        rect.anchorMin = new Vector2(.5f, .5f);
        rect.anchorMax = new Vector2(.5f, .5f);
        // With both anchors at the centre, x = 600 places the button 600 units right of the
        // parent's centre.
        rect.anchoredPosition = new Vector2(600, anchoredPosY);
    }

    public void SetChooseSkinSnake(SkinController skinController)
    {
        chooseSkin.SetSnake(skinController);
    }

    public void UpdateCoinText()
    {
        coinText.text = GameManager.Instance.GetCoinString(SaveManager.Instance.GetTotalCoins());
    }
}
