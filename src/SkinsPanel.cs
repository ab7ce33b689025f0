/*
 * Runs the skin browser. ViewSkin enlarges the skin in view, stores it as lastViewedSkin and shows
 * only the controls that match how that skin is gained. SelectSkin marks the chosen skin. The
 * button handlers set up in Awake all act on lastViewedSkin, so OnEnable first calls
 * SetSelectedSkinOnUI to view and select the saved skin. Ad-gated skins keep a per-skin watch
 * count and last-ad time in SaveManager; WatchAd_Handler advances these and Update counts down the
 * cooldown. Failed ads and short coin balances show brief fading toast images.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DalraVo.TransportLayer;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SkinsPanel : Panel {
  public HorizontalScrollSnap scrollSnap;
  public ChangeColor changeColor;

  public GameObject descriptionPanel;
  public GameObject changeColorPanel;
  public GameObject watchAdCooldownPanel;

  public Button facebookButton;
  public Button twitterButton;
  public Button instagramButton;
  public Button youtubeButton;
  public Button tryButton;
  public Button watchAdButton;
  public Button selectButton;
  public Button exitButton;
  public Button closePanelButton;
  public Button unlockWithCoinButton;

  public TextMeshProUGUI descriptionText;
  public TextMeshProUGUI progressText;
  public TextMeshProUGUI cooldownText;
  public TextMeshProUGUI unlockWithCoinText;
  public TextMeshProUGUI coinText;

  public Image failedToLoadImage;
  public Image notEnoughCoinsImage;

  /// <summary>
  /// In this class only ViewSkin assigns this. It is read by the select, try, watch-ad and unlock
  /// handlers, by Update and by WatchAd_Handler.
  /// </summary>
  [HideInInspector]
  public SkinController lastViewedSkin;
  /// <summary>
  /// Scratch reference used only by SetDefaultSkinSnakeProperties.
  /// </summary>
  private SkinController tempSkinController;

  /// <summary>
  /// Each sequence is kept so that restarting an animation can kill the run still in progress.
  /// </summary>
  private Sequence descriptionPanelSequence;
  private Sequence failedToLoadSequence;
  private Sequence notEnoughCoinsSequence;
  private Color tempColor;

  private void Awake() {
    exitButton.onClick.AddListener(() => {
      UIManager.Instance.ReturnToPreviousPanel();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Exit", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Exit");
    });
    // Selects whichever skin is currently in view, not the one the scroll snap started on.
    selectButton.onClick.AddListener(() => {
      SelectSkin(lastViewedSkin.UUID);
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Select", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Select");
    });
    facebookButton.onClick.AddListener(() => {
      GameManager.Instance.LikeFacebook();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Facebook", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Facebook");
    });
    twitterButton.onClick.AddListener(() => {
      GameManager.Instance.FollowTwitter();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Twitter", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Twitter");
    });
    instagramButton.onClick.AddListener(() => {
      GameManager.Instance.FollowInstagram();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Instagram", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Instagram");
    });
    youtubeButton.onClick.AddListener(() => {
      GameManager.Instance.SubscribeYoutube();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Youtube", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Youtube");
    });
    tryButton.onClick.AddListener(() => {
      // Only the first rewarded ad unit is checked and shown; when it has no video ready, the
      // failed-to-load toast appears instead. trySkin is stored before the ad call, so it is
      // already set when the ad starts.
      if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id)) {
        AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Try", AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Try");

        GameManager.Instance.trySkin = lastViewedSkin;
        UIManager.Instance.ShowPanel(Panel.Type.Empty, true, false);
        AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "trySkin");
      } else {
        ShowFailedToLoad();
      }
    });
    watchAdButton.onClick.AddListener(() => {
      if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id)) {
        AnalyticUtility.SendEvent("UI_Button_SkinsPanel_WatchAd", AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "WatchAd");

        UIManager.Instance.ShowPanel(Panel.Type.Empty, true, false);
        // Unlike the try button, this leaves trySkin untouched and tags the ad "watchAdSkin".
        AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "watchAdSkin");
      } else {
        ShowFailedToLoad();
      }
    });

    // Reports the same Exit event names as exitButton.
    closePanelButton.onClick.AddListener(() => {
      UIManager.Instance.ReturnToPreviousPanel();
      AnalyticUtility.SendEvent("UI_Button_SkinsPanel_Exit", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "Exit");
    });

    unlockWithCoinButton.onClick.AddListener(() => {
      // When the balance covers coinCountToUnlock, the coins are removed before the skin is
      // unlocked and the coin label is then refreshed. Otherwise the not-enough-coins toast is
      // shown. The event name includes the skin's displayed title.
      if (SaveManager.Instance.IsCoinEnough(lastViewedSkin.coinCountToUnlock)) {
        AnalyticUtility.SendEvent(string.Format("UI_Button_SkinsPanel_UnlockWithCoin_{0}", lastViewedSkin.skinTitleText.text), AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SkinsPanel", "UnlockWithCoin", lastViewedSkin.skinTitleText.text);

        SaveManager.Instance.RemoveCoinsToTotalCoins(lastViewedSkin.coinCountToUnlock);

        GameManager.Instance.UnlockSkinWithCoin(lastViewedSkin);

        UpdateCoinText();
      } else {
        ShowNotEnoughCoins();
      }
    });
  }

  /// <summary>
  /// SetSelectedSkinOnUI runs first so that lastViewedSkin is set before Update reads it.
  /// </summary>
  private void OnEnable() {
    SetSelectedSkinOnUI();
    changeColor.SetChangeColorImage();
    changeColor.SetDefaultSkin();

    // Hides both toast images so that none remains visible from an earlier visit.
    failedToLoadImage.gameObject.SetActive(false);
    notEnoughCoinsImage.gameObject.SetActive(false);

    UpdateCoinText();
  }

  private void Update() {
    // Polls every frame only while a locked skin's cooldown is running, which is when the
    // watch-ad button is hidden, and swaps back to the button once it ends.
    if (lastViewedSkin.isLocked && lastViewedSkin.watchAdCount > 0 && !watchAdButton.gameObject.activeSelf) {
      // The cooldown ends at the last ad time plus watchAdCooldown hours; an ad at 14:00 with a
      // cooldown of 4 ends at 18:00.
      var lastAdDate = SaveManager.Instance.GetSkinLastAdTime(lastViewedSkin.UUID).AddHours(lastViewedSkin.watchAdCooldown);

      if (lastAdDate <= DateTime.Now) {
        // SetWatchAdUI turns the watch-ad button back on, so this polling condition stops
        // matching.
        SetWatchAdUI(lastViewedSkin);
      } else {
        // The remaining span's ticks become a date in year 1, so only the clock part prints: 1 h 5
        // m 3 s shows as "01 : 05 : 03".
        cooldownText.text = new DateTime((lastAdDate - DateTime.Now).Ticks).ToString("HH : mm : ss");
      }
    }
  }

  public void SetSelectedSkinOnUI() {
    // FindIndex returns -1 when the saved UUID matches no skin, and the view then falls back to
    // the first skin.
    int selectedSkinIndex = GameManager.Instance.skinsList.FindIndex(s => s.UUID == SaveManager.Instance.state.selectedSkinUUID);
    if (selectedSkinIndex < 0) {
      selectedSkinIndex = 0;
    }
    scrollSnap.StartingScreen = selectedSkinIndex;

    ViewSkin(selectedSkinIndex);
    // Selection uses the saved UUID itself, which must match a skin in skinsList.
    SelectSkin(SaveManager.Instance.state.selectedSkinUUID);

    // Unity cannot start a coroutine on an inactive object, so the scroll jump is only requested
    // while the panel is active.
    if (gameObject.activeSelf) {
      StartCoroutine(GoToScreen(selectedSkinIndex));
    }
  }

  private IEnumerator GoToScreen(int skinIndex) {
    // Waiting one frame runs the jump after the rest of this frame's enable and start calls.
    yield return null;
    scrollSnap.GoToScreen(skinIndex);
  }

  /// <summary>
  /// An index outside skinsList is ignored and leaves the current view as it was.
  /// </summary>
  public void ViewSkin(int skinIndex) {
    if (0 <= skinIndex && skinIndex < GameManager.Instance.skinsList.Count) {
      // close all ui panels/buttons
      descriptionPanel.SetActive(false);
      progressText.gameObject.SetActive(false);
      changeColorPanel.SetActive(false);
      facebookButton.gameObject.SetActive(false);
      twitterButton.gameObject.SetActive(false);
      instagramButton.gameObject.SetActive(false);
      youtubeButton.gameObject.SetActive(false);
      tryButton.gameObject.SetActive(false);
      watchAdButton.gameObject.SetActive(false);
      selectButton.gameObject.SetActive(false);
      watchAdCooldownPanel.SetActive(false);
      unlockWithCoinButton.gameObject.SetActive(false);

      // All skins are shrunk first, so only the viewed skin stays enlarged.
      for (int i = 0; i < GameManager.Instance.skinsList.Count; i++) {
        GameManager.Instance.skinsList[i].DescaleSkinForNonView();
      }

      SkinController viewSkin = GameManager.Instance.skinsList[skinIndex];
      viewSkin.ScaleSkinForView();
      lastViewedSkin = viewSkin;

      // Three cases: the default skin gets the colour panel and select button; a locked skin gets
      // its description and unlock controls; any other skin gets only the select button.
      if (viewSkin.isDefaultSkin) {
        changeColorPanel.SetActive(true);
        selectButton.gameObject.SetActive(true);
      } else if (viewSkin.isLocked) {
        // show description
        descriptionPanel.SetActive(true);

        // Kills a pop still running from a previous view so that the two scale tweens do not
        // overlap.
        if (descriptionPanelSequence != null && descriptionPanelSequence.IsActive()) {
          descriptionPanelSequence.Kill();
        }

        // Pop effect: scale to 0.5 over 0.1 s, then back to 1 over 0.1 s.
        descriptionPanelSequence = DOTween.Sequence()
                                          .Append(descriptionPanel.transform.DOScale(0.5f, 0.1f))
                                          .Append(descriptionPanel.transform.DOScale(1f, 0.1f));
        descriptionText.SetText(viewSkin.description);

        // The first matching flag wins, so a social skin never shows ad or progress controls even
        // if it also has a watch-ad count.
        if (viewSkin.isFacebookSkin) {
          facebookButton.gameObject.SetActive(true);
        } else if (viewSkin.isTwitterSkin) {
          twitterButton.gameObject.SetActive(true);
        } else if (viewSkin.isInstagramSkin) {
          instagramButton.gameObject.SetActive(true);
        } else if (viewSkin.isYoutubeSkin) {
          youtubeButton.gameObject.SetActive(true);
        } else if (viewSkin.watchAdCount > 0) {
          SetWatchAdUI(viewSkin);
        } else {
          progressText.gameObject.SetActive(true);
          tryButton.gameObject.SetActive(true);

          // The first positive requirement picks the text. With totalWinsCount 10 and 3 saved wins
          // it reads "3/10", while bestLevel shows only the player's own best, without a target.
          if (viewSkin.bestLevel > 0) {
            progressText.SetText("Best:  " + SaveManager.Instance.state.bestLevel);
          } else if (viewSkin.totalWinsCount > 0) {
            progressText.SetText(SaveManager.Instance.state.totalWinsCount + "/" + viewSkin.totalWinsCount);
          } else if (viewSkin.claimBadgeCount > 0) {
            // One entry of unlockedBadgeIndexList is left out of the count: 4 entries against a
            // claim of 5 reads "3/5".
            progressText.SetText((SaveManager.Instance.state.unlockedBadgeIndexList.Count - 1) + "/" + viewSkin.claimBadgeCount);
          } else if (viewSkin.gameOpenedDaysCount > 0) {
            progressText.SetText(SaveManager.Instance.state.gameOpenedDaysCount + "/" + viewSkin.gameOpenedDaysCount);
          } else if (viewSkin.totalWinsInClassicMode > 0) {
            progressText.SetText(SaveManager.Instance.state.totalWinsInClassicMode + "/" + viewSkin.totalWinsInClassicMode);
          } else if (viewSkin.soloModePercentage > 0) {
            progressText.SetText(string.Format("Best:  %{0:0.0}", SaveManager.Instance.state.bestFreeModePercentage));
          }
        }

        // The coin option is added alongside whichever unlock control was chosen above.
        if (viewSkin.canUnlockWithCoin) {
          unlockWithCoinButton.gameObject.SetActive(true);
          unlockWithCoinText.text = viewSkin.coinCountToUnlock.ToString();
        }
      } else {
        selectButton.gameObject.SetActive(true);
      }
    }
  }

  public void SelectSkin(string skinUUID) {
    // iterate all skins to deselect
    for (int i = 0; i < GameManager.Instance.skinsList.Count; i++) {
      GameManager.Instance.skinsList[i].DeselectSkin();
    }

    // select the selected skin
    var selectedSkin = GameManager.Instance.skinsList.Find(x => x.UUID == skinUUID);
    selectedSkin.SelectSkin();
  }

  /// <summary>
  /// Resets both ad controls, shows progress as watched over required (2 of 5 reads "2/5"), then
  /// shows either the button or the cooldown panel.
  /// </summary>
  public void SetWatchAdUI(SkinController viewedSkin) {
    watchAdCooldownPanel.SetActive(false);
    watchAdButton.gameObject.SetActive(false);
    progressText.gameObject.SetActive(true);

    progressText.SetText(SaveManager.Instance.GetSkinWatchAdCount(viewedSkin.UUID) + "/" + viewedSkin.watchAdCount);

    var lastAdDate = SaveManager.Instance.GetSkinLastAdTime(viewedSkin.UUID).AddHours(viewedSkin.watchAdCooldown);
    if (lastAdDate <= DateTime.Now) {
      watchAdButton.gameObject.SetActive(true);
    } else {
      watchAdCooldownPanel.SetActive(true);
      cooldownText.text = new DateTime((lastAdDate - DateTime.Now).Ticks).ToString("HH : mm : ss");
    }
  }

  /// <summary>
  /// Counts one more watched ad for the viewed skin and stamps the current time, which restarts its
  /// cooldown. The refresh therefore shows the cooldown panel unless watchAdCooldown is zero or
  /// less.
  /// </summary>
  public void WatchAd_Handler() {
    UIManager.Instance.ReturnToPreviousPanel();
    SaveManager.Instance.SetSkinWatchAdCount(lastViewedSkin.UUID, SaveManager.Instance.GetSkinWatchAdCount(lastViewedSkin.UUID) + 1);
    SaveManager.Instance.SetSkinLastAdTime(lastViewedSkin.UUID, DateTime.Now);
    SetWatchAdUI(lastViewedSkin);
  }

  public void SetDefaultSkinSnakeProperties() {
    tempSkinController = GameManager.Instance.skinsList.Find(x => x.isDefaultSkin);
    // defaultSkinColorId indexes snakeProperties and must be within its range.
    tempSkinController.properties = GameManager.Instance.snakeProperties[SaveManager.Instance.state.defaultSkinColorId];
  }

  /// <summary>
  /// Toast: alpha is set to 0 and the image activated, then it fades in over 0.3 s, holds 1.5 s and
  /// fades out over 0.3 s before hiding. Killing the earlier sequence first stops its OnComplete
  /// from hiding the new toast.
  /// </summary>
  public void ShowFailedToLoad() {
    if (failedToLoadSequence != null && failedToLoadSequence.IsActive()) {
      failedToLoadSequence.Kill();
    }

    tempColor = failedToLoadImage.color;
    tempColor.a = 0;
    failedToLoadImage.color = tempColor;

    failedToLoadImage.gameObject.SetActive(true);
    failedToLoadSequence = DOTween.Sequence()
                                  .Append(failedToLoadImage.DOFade(1f, 0.3f))
                                  .Append(failedToLoadImage.DOFade(0f, 0.3f).SetDelay(1.5f))
                                  .OnComplete(() => {
                                    failedToLoadImage.gameObject.SetActive(false);
                                  });
  }
  /// <summary>
  /// Same 2.1 s toast for the coin message. It has its own sequence, so it can overlap the
  /// failed-to-load toast.
  /// </summary>
  public void ShowNotEnoughCoins() {
    if (notEnoughCoinsSequence != null && notEnoughCoinsSequence.IsActive()) {
      notEnoughCoinsSequence.Kill();
    }

    tempColor = notEnoughCoinsImage.color;
    tempColor.a = 0;
    notEnoughCoinsImage.color = tempColor;

    notEnoughCoinsImage.gameObject.SetActive(true);
    notEnoughCoinsSequence = DOTween.Sequence()
                                     .Append(notEnoughCoinsImage.DOFade(1f, 0.3f))
                                     .Append(notEnoughCoinsImage.DOFade(0f, 0.3f).SetDelay(1.5f))
                                     .OnComplete(() => {
                                       notEnoughCoinsImage.gameObject.SetActive(false);
                                     });
  }

  /// <summary>
  /// Called on enable and after a coin unlock, so the label follows every spend made in this panel.
  /// </summary>
  public void UpdateCoinText() {
    coinText.text = GameManager.Instance.GetCoinString(SaveManager.Instance.GetTotalCoins());
  }
}
