/*
 * Offers a rewarded ad to continue after a run, using either a free-mode or a classic layout.
 * OnEnable fills in the completion or score text, fades the panel in through PanelAnim, and starts
 * a heartbeat and a 7.5 s countdown on the heart icon. Watching the ad kills the countdown and
 * starts a rewarded ad placed as "freeModeRevive" or "revive". Exiting, or letting the countdown
 * run out, fades the panel out and then calls GameManager.CloseRevive. Tweens are kept in fields
 * so that a new opening or a tap can kill any that are still running.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using DalraVo.TransportLayer;

public class RevivePanel : Panel
{
    public GameObject classicModeObjects;
    public GameObject freeModeObjects;
    public Button okButton;
    public Button exitButton;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI completionText;
    public TextMeshProUGUI freeModeQuestionText;
    public Transform reviveHeartParent;
    public Transform background;
    public Image reviveHeartImage;

    private Image[] imageArray;
    private TextMeshProUGUI[] textArray;
    private Sequence skipLevelHeartbeatSequence, panelSequence;
    private Tweener skipLevelCountdownTween;
    private Tween exitButtonTween;

    void Awake()
    {
        okButton.onClick.AddListener(() =>
        {
            // The countdown is killed first so its expiry callback cannot close the panel while
            // the ad is showing.
            KillSkipLevelCountdownTweens();
            UIManager.Instance.ShowPanel(Type.Empty);

            if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
            {
                AnalyticUtility.SendEvent("UI_Button_SoloExtraTime_Watch", default(AnalyticPlatform));
                AnalyticUtility.LogUI_ButtonEvent("SoloExtraTime", "Watch");
                AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "freeModeRevive");
            }
            else
            {
                AnalyticUtility.SendEvent("UI_Button_LevelCompleted_SkipLevel", default(AnalyticPlatform));
                AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "SkipLevel");
                AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "revive");
            }
        });
        exitButton.onClick.AddListener(() =>
        {
            KillSkipLevelCountdownTweens();

            if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
            {
                AnalyticUtility.SendEvent("UI_Button_SoloExtraTime_Close", default(AnalyticPlatform));
                AnalyticUtility.LogUI_ButtonEvent("SoloExtraTime", "Close");
            }
            else
            {
                AnalyticUtility.SendEvent("UI_Button_LevelCompleted_SkipLevelExit", default(AnalyticPlatform));
                AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "SkipLevelExit");
            }

            // CloseRevive runs only after the 0.3 s fade-out has finished.
            PanelAnim(false, () =>
            {
                GameManager.Instance.CloseRevive();
            });
        });
        // Without includeInactive, only components on objects that are active at Awake are
        // collected, so children of a mode object that is inactive at that point are not faded.
        imageArray = GetComponentsInChildren<Image>();
        textArray = GetComponentsInChildren<TextMeshProUGUI>();
    }

    void OnEnable()
    {
        // Stops a panel animation or exit-button timer left over from a previous opening; killing
        // them does not run their callbacks.
        if (panelSequence != null && panelSequence.IsActive())
            panelSequence.Kill();
        if (exitButtonTween != null && exitButtonTween.IsActive())
            exitButtonTween.Kill();
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            // Shows one decimal after a leading percent sign; for example, 42.37 becomes "%42.4".
            completionText.text = string.Format("%{0:0.0}", GameManager.Instance.player.totalFreeModePercentage);
            classicModeObjects.SetActive(false);
            freeModeObjects.SetActive(true);
        }
        else
        {
            scoreText.text = GameManager.Instance.ScoreToString(GameManager.Instance.player.score);
            classicModeObjects.SetActive(true);
            freeModeObjects.SetActive(false);
        }
        exitButton.gameObject.SetActive(false);
        // The exit button appears only after 2 s, and the tween is stored so the next OnEnable can
        // cancel it.
        exitButtonTween = DOVirtual.DelayedCall(2f, () =>
        {
            exitButton.gameObject.SetActive(true);
        });

        PanelAnim(true);
        StartSkipLevelButtonAnim();
    }

    void PanelAnim(bool isOpening, TweenCallback Callback = null)
    {
        // Both buttons stay non-interactable until the sequence completes, so a tap during the
        // fade is ignored.
        okButton.interactable = false;
        exitButton.interactable = false;
        panelSequence = DOTween.Sequence();

        if (isOpening)
        {
            background.localScale = Vector3.zero;
            for (int i = 0; i < imageArray.Length; i++)
            {
                // A zero-length fade sets the alpha at once. All joined tweens run in parallel, so
                // the whole animation lasts 0.3 s.
                imageArray[i].DOFade(0f, 0f);
                panelSequence.Join(imageArray[i].DOFade(1f, 0.3f));
            }
            for (int i = 0; i < textArray.Length; i++)
            {
                textArray[i].DOFade(0f, 0f);
                panelSequence.Join(textArray[i].DOFade(1f, 0.3f));
            }
            panelSequence.Join(background.DOScale(1f, 0.3f));
        }
        else
        {
            background.localScale = Vector3.one;
            for (int i = 0; i < imageArray.Length; i++)
            {
                imageArray[i].DOFade(1f, 0f);
                panelSequence.Join(imageArray[i].DOFade(0f, 0.3f));
            }
            for (int i = 0; i < textArray.Length; i++)
            {
                textArray[i].DOFade(1f, 0f);
                panelSequence.Join(textArray[i].DOFade(0f, 0.3f));
            }
            panelSequence.Join(background.DOScale(0f, 0.3f));
        }

        panelSequence.OnComplete(() =>
        {
            okButton.interactable = true;
            exitButton.interactable = true;
            if (Callback != null)
                Callback();
        });
    }

    void StartSkipLevelButtonAnim()
    {
        reviveHeartParent.localScale = Vector3.one;
        reviveHeartImage.fillAmount = 1f;
        skipLevelHeartbeatSequence = DOTween.Sequence();
        // Each step scales to 1.2 or back in 0.125 s. Four yoyo loops make two beats in 0.5 s and
        // end at the starting scale, and the outer sequence repeats until it is killed.
        skipLevelHeartbeatSequence.Append(
            reviveHeartParent.DOScale(new Vector3(1.2f, 1.2f, 0f), 0.125f).SetLoops(4, LoopType.Yoyo).SetDelay(0.5f)
        ).SetLoops(-1);

        // The fill drains linearly from 1 to 0 over 7.5 s, so it is half empty at 3.75 s. Reaching
        // 0 counts as expiry and closes the panel the same way the exit button does.
        skipLevelCountdownTween = reviveHeartImage.DOFillAmount(0f, 7.5f).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
                {
                    AnalyticUtility.SendEvent("UI_Button_SoloExtraTime_Expired", default(AnalyticPlatform));
                    AnalyticUtility.LogUI_ButtonEvent("SoloExtraTime", "Expired");
                }
                else
                {
                    AnalyticUtility.SendEvent("UI_Button_LevelCompleted_SkipLevelExpired", default(AnalyticPlatform));
                    AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "SkipLevelExpired");
                }

                // The heartbeat loops forever, so it has to be killed here; the countdown has
                // already completed by this point.
                skipLevelHeartbeatSequence.Kill();
                PanelAnim(false, () =>
                {
                    GameManager.Instance.CloseRevive();
                });
            });
    }

    /// <summary>
    /// The IsActive checks skip tweens that have already finished or been killed. Both buttons call
    /// this before leaving the panel.
    /// </summary>
    void KillSkipLevelCountdownTweens()
    {
        if (skipLevelCountdownTween != null && skipLevelCountdownTween.IsActive())
            skipLevelCountdownTween.Kill();

        if (skipLevelHeartbeatSequence != null && skipLevelHeartbeatSequence.IsActive())
            skipLevelHeartbeatSequence.Kill();
    }

}
