/*
 * Drives the in-game HUD. Each time it is enabled, it resets the warning banner, arms the 60, 30
 * and 10 second notices for the current round length, and picks the free-mode or classic layout.
 * While the round runs, the timer setters are fed the remaining time, and crossing each threshold
 * starts one-off banner animations. The scratch fields tempAnchoredPos, tempSizeDelta and
 * tempColor are shared by every method, as is the tween in timerTweener. OpenInGameUI and
 * CloseInGameUI switch between the playing layout and the tip banner, and the leaderboard methods
 * lay out one slot per snake.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : Panel
{
    #region Variables && Object

    /// <summary>
    /// One-shot flags for the 60, 30 and 10 second notices. OnEnable arms only the thresholds the
    /// round length exceeds, and SetTimerText clears each one as it fires, so each notice appears
    /// at most once per enable.
    /// </summary>
    private bool can60sShow;
    private bool can30sShow;
    private bool can10sShow;
    
    
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI respawnTimerText;
    public TextMeshProUGUI timerNameText;
    public TextMeshProUGUI remainingCountText;
    public TextMeshProUGUI warningTimerText;
    public TextMeshProUGUI earnedBadgeNameText;
    public TextMeshProUGUI tipText;
    public TextMeshProUGUI playersLeftText;
    public TextMeshProUGUI revivedText;
    public TextMeshProUGUI percentageText;
    public TextMeshProUGUI classicTimerText;
    
    public Image timerBackgroundImage;
    public Image timerSkullBackgroundImage;
    public Image warningTimeImage;
    public Image warningTimeBackground;
    public Image earnedBadgeImage;
    public Image timeIconImage;

    public Image barFrontImage;
    public Image barBottomImage;
    public Image hiddenBarImage;

    public GameObject controlsInfo;
    public GameObject timerParent;
    public GameObject skullObject;
    public GameObject earnedBadgeObject;
    public GameObject tipBannerObject;
    public GameObject classicModeObjects;
    public GameObject freeModeObjects;
    public GameObject classicTimerObject;
    
    public CanvasGroup controlsAnimationCanvasGroup;
    public CanvasGroup controlsAnimationCanvasGroupWeb;
    
    public Transform leaderboard;
    public Transform gainScoreParent;
    public Transform snakeArrowIndicators;
    public Transform idleLeaderboardItems;


    public RectTransform warningTimeParentRectTransform;
    public RectTransform classicTimerRectTransform;
    public Transform[] leaderboardPositionArray;
    public RectTransform[] leaderboardPositionRectTransformArray;
    public RectTransform[] leaderboardSkullRectTransformArray;
    
    private CanvasGroup ControlsAnimationCanvasGroup => controlsAnimationCanvasGroup;
    /// <summary>
    /// Id of the snake shown in the timer. OnEnable resets it to -1, so the first name update after
    /// enabling always redraws the timer unless a caller passes -1 itself.
    /// </summary>
    private int lastSnakeId = -1;
    

    /// <summary>
    /// Keeps the running scale tween of timerParent so a new name change can kill a half-finished
    /// shrink or grow before starting its own.
    /// </summary>
    private Tweener timerTweener;

    /// <summary>
    /// Scratch copies used to edit a struct property (anchoredPosition, sizeDelta or color) and
    /// assign it back, because those properties return copies.
    /// </summary>
    private Vector2 tempAnchoredPos;
    private Vector2 tempSizeDelta;
    private Color tempColor;
    
    /// <summary>
    /// The warning banner slides between these anchored Y values: -380 is the rest position set in
    /// OnEnable and -520 is the shown position. Each slide and fill takes warningTimeAnimTime
    /// seconds.
    /// </summary>
    private float warningTimeMaxAnchoredPosY = -380;
    private float warningTimeMinAnchoredPosY = -520;
    private float warningTimeAnimTime = 0.2f;

    /// <summary>
    /// Leaderboard slot widths: DisableEmptyLeaderboardPosition uses 190 when five or fewer slots
    /// are shown and 126 otherwise.
    /// </summary>
    private float inGameLeaderboardItemMinSizeX = 126;
    private float inGameLeaderboardItemMaxSizeX = 190;
    
    /// <summary>
    /// Anchored Y positions of the classic timer, chosen in OpenInGameUI: the solo value for
    /// FREE_MODE and the classic value for ONE_LEVEL_MODE.
    /// </summary>
    private float classicTimerClassicModeAnchoredPosY = -475;
    private float classicTimerSoloModeAnchoredPosY = -100;

    [HideInInspector]
    public bool isActiveInGameUI = true;
    
    private Animator warningImageAnimator;

    #endregion

    #region Unity CallBacks

    private void Awake()
    {
        // Cached once, because both SetTimerText and RemainingTextAnim play this animator.
        warningImageAnimator = warningTimeImage.GetComponent<Animator>();
        ControlsAnimationCanvasGroup.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        // Strict comparisons mean a notice is armed only if the round starts above its threshold.
        // For example, roundTimer 45 arms 30 and 10, and exactly 60 also arms only 30 and 10.
        float totalTime = GameManager.Instance.roundTimer;

        if (totalTime>60)
        {
            can60sShow = true;
            can30sShow = true;
            can10sShow = true;
        }
        else if (totalTime>30)
        {
            can60sShow = false;
            can30sShow = true;
            can10sShow = true;
        }
        else if (totalTime>10)
        {
            can60sShow = false;
            can30sShow = false;
            can10sShow = true;
        }
        else
        {
            can60sShow = false;
            can30sShow = false;
            can10sShow = false;
        }

        // Free mode tints the bars with the equipped skin's colours and shows the saved percentage
        // and a static round length. Other modes show the countdown, seeded from the level's round
        // time rather than roundTimer.
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            classicModeObjects.SetActive(false);
            freeModeObjects.SetActive(true);
            barFrontImage.color = GameManager.Instance.player.equippedSkin.properties.leaderboardFrontColor;
            barBottomImage.color = GameManager.Instance.player.equippedSkin.properties.leaderboardBottomColor;
            hiddenBarImage.color = GameManager.Instance.player.equippedSkin.properties.leaderboardFrontColor;
            SetPercentageText(GameManager.Instance.player.totalFreeModePercentage);
            SetClassicTimerText(totalTime);
        }
        else
        {
            classicModeObjects.SetActive(true);
            freeModeObjects.SetActive(false);
            SetTimerText(GameManager.Instance.GetCurrentLevelRoundTime());
        }
       
        

        // Returns the warning banner to its start state: texts hidden and transparent, fills empty
        // and the parent at rest Y. This way every enable starts clean, whatever state earlier
        // tweens left behind.
        warningTimerText.gameObject.SetActive(false);
        remainingCountText.gameObject.SetActive(false);

        warningTimeImage.fillAmount = 0;
        timeIconImage.fillAmount = 0;
        warningTimeBackground.fillAmount = 0;

        tempAnchoredPos = warningTimeParentRectTransform.anchoredPosition;
        tempAnchoredPos.y = warningTimeMaxAnchoredPosY;
        warningTimeParentRectTransform.anchoredPosition = tempAnchoredPos;

        tempColor = warningTimerText.color;
        tempColor.a = 0;
        warningTimerText.color = tempColor;

        tempColor = remainingCountText.color;
        tempColor.a = 0;
        remainingCountText.color = tempColor;
        

        tipBannerObject.transform.localScale = Vector3.zero;

        // The flag is cleared before the badge animates, so a badge earned once is shown on one
        // enable only. It pops in over 0.2s, holds 1.5s, shrinks over 0.2s and is then
        // deactivated.
        if (GameManager.Instance.canShowEarnedBadge)
        {
            GameManager.Instance.canShowEarnedBadge = false;
           
            earnedBadgeObject.transform.localScale = Vector3.zero;
            earnedBadgeObject.SetActive(true);
            earnedBadgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex].badgeUISprite;
            earnedBadgeNameText.SetText(GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex].badgeName);
            DOTween.Sequence()
                .Append(earnedBadgeObject.transform.DOScale(1, 0.2f))
                .Append(earnedBadgeObject.transform.DOScale(0, 0.2f).SetDelay(1.5f))
                .OnComplete(() =>
                {
                    earnedBadgeObject.SetActive(false);
                });
        }
        else
        {
            earnedBadgeObject.SetActive(false);
        }
        
        lastSnakeId = -1;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Acts only when the snake id changes. The timer shrinks to zero over 0.25s, swaps the name
    /// and colours while it is invisible, then grows back over 0.25s. Killing the old tween does
    /// not run its OnComplete, so an interrupted swap never applies an older name. Names longer
    /// than 7 characters are cut to 7 plus a dot, so "Anaconda1" becomes "Anacond.".
    /// </summary>
    public void SetClassicTimerNameTextAndColor(string snakeName,Color snakeColor,int snakeId)
    {
        if (lastSnakeId!=snakeId)
        {
            lastSnakeId = snakeId;

            if (timerTweener!=null&&timerTweener.IsActive())
            {
                timerTweener.Kill();
            }
            
            timerTweener = timerParent.transform.DOScale(0f,0.25f).OnComplete(() =>
            {
                if (snakeName.Length>7)
                {
                    snakeName = $"{snakeName.Substring(0,7)}.";
                }
                
                timerNameText.text = snakeName;
                timerNameText.color = snakeColor;
                timerBackgroundImage.color = snakeColor;
                timerSkullBackgroundImage.color = snakeColor;
                timerTweener = timerParent.transform.DOScale(1f,0.25f);
            });
        }
    }

    /// <summary>
    /// The cast truncates toward zero, so 12.9 shows "12s".
    /// </summary>
    public void SetClassicTimerText(float time)
    {
        classicTimerText.SetText($"{(int)time}s");
    }

    /// <summary>
    /// Shows the integer part plus one, so 4.2 displays "5". The else-if chain fires at most one
    /// notice per call. If time jumps from 65 to 25 in one call, only "60" fires, and "30" fires on
    /// the next call because its flag is still set.
    /// </summary>
    public void SetTimerText(float time)
    {
        timerText.SetText(((int) time + 1).ToString());

        if (can60sShow && time <60)
        {
            can60sShow = false;
            RemainingTextAnim("60");
        }
        else if (can30sShow && time < 30)
        {
            can30sShow = false;
            RemainingTextAnim("30");
        }
        else if (can10sShow && time < 10)
        {
            can10sShow = false;
            RemainingTextAnim("10");
        }

        // Below five seconds the two-decimal countdown is shown, for example "3.47 !". The
        // slide-in runs only when the text first turns on. Once it completes, the text is set to
        // pulse to 1.3x and back, four loops after a one-second delay. At zero or below the text
        // is hidden again.
        if (time <= 0)
        {
            warningTimerText.gameObject.SetActive(false);
        }
        else if (time < 5)
        {
            if (!warningTimerText.gameObject.activeSelf)
            {
                warningTimerText.gameObject.SetActive(true);

                DOTween.Sequence()
                    .Append(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMinAnchoredPosY, warningTimeAnimTime))
                    .Join(warningTimeImage.DOFillAmount(1, warningTimeAnimTime))
                    .Join(timeIconImage.DOFillAmount(1, warningTimeAnimTime))
                    .Join(warningTimeBackground.DOFillAmount(1, warningTimeAnimTime))
                    .Join(warningTimerText.DOFade(1, warningTimeAnimTime))
                    .OnComplete(() =>
                    {
                        DOTween.Sequence()
                            .Append(warningTimerText.transform.DOScale(1.3f, 0.1f))
                            .Append(warningTimerText.transform.DOScale(1, 0.1f))
                            .SetDelay(1)
                            .SetLoops(4);
                        
                    })
                    .OnStart(() =>
                    {
                        warningImageAnimator.Play(0);
                    });
            }

            warningTimerText.SetText($"{time:0.00} !");
        }
    }

    /// <summary>
    /// Shows a short notice in the same banner as the warning. showWarningIcon picks the animated
    /// warning image or the time icon. Alpha is zeroed first so the fade always starts from
    /// transparent. After the 0.2s slide-in, two timers start together: one deactivates the text
    /// after 3 seconds, and the other starts the 0.2s slide-out and fade after 3 seconds.
    /// </summary>
    private void RemainingTextAnim(string text,bool showWarningIcon = true)
    {
        tempColor = remainingCountText.color;
        tempColor.a = 0;
        remainingCountText.color = tempColor;
        remainingCountText.SetText(text);
        remainingCountText.gameObject.SetActive(true);
        
        if (showWarningIcon)
        {
            warningTimeImage.gameObject.SetActive(true);
            timeIconImage.gameObject.SetActive(false);
        }
        else
        {
            warningTimeImage.gameObject.SetActive(false);
            timeIconImage.gameObject.SetActive(true);
        }
        
        DOTween.Sequence()
            .Append(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMinAnchoredPosY, warningTimeAnimTime))
            .Join(warningTimeImage.DOFillAmount(1, warningTimeAnimTime))
            .Join(timeIconImage.DOFillAmount(1, warningTimeAnimTime))
            .Join(warningTimeBackground.DOFillAmount(1, warningTimeAnimTime))
            .Join(remainingCountText.DOFade(1, warningTimeAnimTime))
            .OnComplete(() =>
            {
                if (showWarningIcon)
                {
                    warningImageAnimator.Play(0);
                }
                DOVirtual.DelayedCall(3,() =>
                {
                    remainingCountText.gameObject.SetActive(false);
                });
                DOTween.Sequence()
                    .Append(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMaxAnchoredPosY,warningTimeAnimTime))
                    .Join(warningTimeImage.DOFillAmount(0,warningTimeAnimTime))
                    .Join(timeIconImage.DOFillAmount(0,warningTimeAnimTime))
                    .Join(warningTimeBackground.DOFillAmount(0,warningTimeAnimTime))
                    .Join(remainingCountText.DOFade(0,warningTimeAnimTime))
                    .SetDelay(3);
                
            });
    }

    /// <summary>
    /// Names longer than 15 characters are cut to 15 plus a dot before " revived". The text pops in
    /// over 0.2s, holds 2s, shrinks over 0.2s and is then deactivated.
    /// </summary>
    public void StartRevivedTextAnim(string snakeName,Color snakeColor)
    {
        if (snakeName.Length>15)
        {
            revivedText.text = $"{snakeName.Substring(0,15)}. revived";
        }
        else
        {
            revivedText.text = $"{snakeName} revived";
        }

        revivedText.transform.localScale = Vector3.zero;
        revivedText.color = snakeColor;
        revivedText.gameObject.SetActive(true);
        DOTween.Sequence()
            .Append(revivedText.transform.DOScale(1, 0.2f))
            .Append(revivedText.transform.DOScale(0, 0.2f).SetDelay(2))
            .OnComplete(() =>
            {
                revivedText.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Showing the respawn timer also refreshes the players-left text from snakeList outside
    /// elimination versus mode, but activates it only in CLASSIC. Hiding the respawn timer always
    /// hides the players-left text.
    /// </summary>
    public void ActiveRespawnTimerText(bool active)
    {
        respawnTimerText.gameObject.SetActive(active);
        if (active)
        {
            if (!GameManager.Instance.IsInEliminationVersusMode())
            {
                playersLeftText.text = $"{GameManager.Instance.snakeList.Count} players left!";
                if (GameManager.Instance.gameType==GameManager.GameType.CLASSIC)
                {
                    playersLeftText.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            playersLeftText.gameObject.SetActive(false);
        }
    }

    public void SetRespawnTimerText(float time)
    {
        // Rounds up, so 2.1 shows "3" and 3.0 shows "3".
        respawnTimerText.text = Mathf.Ceil(time).ToString();
    }

    public void OpenControlsInfo()
    {
        // Alpha is zeroed before activating, so the panel fades in over 0.2s instead of appearing
        // at full opacity. CloseControlsInfo runs the reverse and deactivates the panel only after
        // the fade ends.
        ControlsAnimationCanvasGroup.alpha = 0;
        controlsInfo.SetActive(true);
        DOTween.Sequence().Append(
            DOTween.To(() => ControlsAnimationCanvasGroup.alpha, x => ControlsAnimationCanvasGroup.alpha = x, 1f, .2f));
    }

    public void CloseControlsInfo()
    {
        DOTween.Sequence().Append(
            DOTween.To(() => ControlsAnimationCanvasGroup.alpha, x => ControlsAnimationCanvasGroup.alpha = x, 0f, .2f).OnComplete(()=>
        {
            controlsInfo.SetActive(false);
        } ));
    }

    /// <summary>
    /// FREE_MODE shows the classic timer at the solo height and no notice. ONE_LEVEL_MODE shows it
    /// at the classic height with the leaderboard and a round-length notice. Other modes hide it
    /// and arm timerParent at zero scale, so it appears when SetClassicTimerNameTextAndColor grows
    /// it. Every branch shrinks the tip banner.
    /// </summary>
    public void OpenInGameUI()
    {
        isActiveInGameUI = true;
        
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            classicTimerObject.SetActive(true);
            
            tempAnchoredPos = classicTimerRectTransform.anchoredPosition;
            tempAnchoredPos.y = classicTimerSoloModeAnchoredPosY;
            classicTimerRectTransform.anchoredPosition = tempAnchoredPos;
        }
        else if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE)
        {
            classicTimerObject.SetActive(true);
            
            tempAnchoredPos = classicTimerRectTransform.anchoredPosition;
            tempAnchoredPos.y = classicTimerClassicModeAnchoredPosY;
            classicTimerRectTransform.anchoredPosition = tempAnchoredPos;
            
            leaderboard.gameObject.SetActive(true);
            
            RemainingTextAnim(GameManager.Instance.roundTimer.ToString(),false);
        }
        else
        {
            classicTimerObject.SetActive(false);
            
            leaderboard.gameObject.SetActive(true);
            timerParent.transform.localScale = Vector3.zero;
            timerParent.SetActive(true);
            
            RemainingTextAnim(GameManager.Instance.roundTimer.ToString(),false);
        }
        

        
        
        tipBannerObject.transform.DOScale(0f, 0.2f);
        
        
    }

    public void CloseInGameUI()
    {
        isActiveInGameUI = false;
        classicTimerObject.SetActive(false);
        leaderboard.gameObject.SetActive(false);
        timerParent.transform.localScale = Vector3.zero;
                
        
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            tipBannerObject.transform.localScale = Vector3.zero;
        }
        else if (GameManager.Instance.currentLevelCount > GameManager.Instance.gameConfig.levelConfigList.Count - 1)
        {
            tipBannerObject.transform.localScale = Vector3.zero;
        }
        else
        {
            tipText.text = GameManager.Instance.gameConfig.tipTextArray[
                Random.Range(0, GameManager.Instance.gameConfig.tipTextArray.Length)];
           
            tipBannerObject.transform.DOScale(1f, 0.2f);
        } 
    }

    public void SetPercentageText(float percentage)
    {
        // Puts the percent sign first with one decimal, so 42.37 becomes "%42.4".
        percentageText.SetText($"%{percentage:0.0}");
    }

    /// <summary>
    /// Toggles every slot and hides every skull except index 0, which is left as it was. The skull
    /// array must be at least as long as the position array.
    /// </summary>
    public void SetActiveAllLeaderboardPositionItems(bool isActive)
    {
        for (int i = 0; i < leaderboardPositionArray.Length; i++)
        {
            leaderboardPositionArray[i].gameObject.SetActive(isActive);

            if (i!=0) //player icon
            {
                leaderboardSkullRectTransformArray[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Hides all slots, then shows and sizes the first aliveSnakeCount of them, all sharing slot
    /// 0's height. Skulls go on the last eliminatedSnakeCount shown slots. For example, 6 alive and
    /// 2 eliminated gives width 126, and the loop runs i = 5, 4, marking those two slots.
    /// aliveSnakeCount must not exceed the array lengths.
    /// </summary>
    public void DisableEmptyLeaderboardPosition(int aliveSnakeCount)
    {
        SetActiveAllLeaderboardPositionItems(false);
        float currentXSize = inGameLeaderboardItemMinSizeX;
        if (aliveSnakeCount<=5)
        {
            currentXSize = inGameLeaderboardItemMaxSizeX;
        }

        tempSizeDelta = leaderboardPositionRectTransformArray[0].sizeDelta;
        tempSizeDelta.x = currentXSize;
        
        for (int i = 0; i < aliveSnakeCount; i++)
        {
            leaderboardPositionRectTransformArray[i].sizeDelta = tempSizeDelta;
            leaderboardPositionArray[i].gameObject.SetActive(true);
        }

        for (int i = aliveSnakeCount - 1; i >= aliveSnakeCount - GameManager.Instance.eliminatedSnakeCount; i--)
        {
            leaderboardSkullRectTransformArray[i].gameObject.SetActive(true);
        }
    }

    #endregion
}
