/*
 * Runs the screen shown when a round ends. Each time the panel is enabled it adds the round's coin
 * reward to the save. It then puts every animated element back at its hidden or off-screen start
 * and fills the banner text, buttons and particles from the game mode and the player's placement.
 * After that it plays a chain of DOTween sequences, where each stage's completion callback builds
 * the next stage into panelSequence. That is why KillPanelSequence, called first by every button
 * handler, stops whichever stage is current. Free mode goes straight to the coin count-up; the
 * other modes first animate the versus snake or a pooled leaderboard, may show skin, offer or rate
 * popups, and then reach ContinuePanelSequence, which may offer a timed badge claim before the
 * buttons slide in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using DalraVo.TransportLayer;

public class TimeOutPanel : Panel
{
    /// <summary>
    /// Selects which of the two particle objects OpenParticle shows. PrepareForAnim uses Star for a
    /// top-three finish and Rain for a failed classic or versus round.
    /// </summary>
    public enum ParticleType
    {
        Star,
        Rain
    }

    [SerializeField] private GameObject particleCameraObject;
    [SerializeField] private GameObject particleImageObject;
    [SerializeField] private GameObject starParticle;
    [SerializeField] private GameObject rainParticle;

    /// <summary>
    /// RectTransforms of leaderboardPositionArray. Awake fills this with the same length and order,
    /// so index i here and index i there are always the same slot.
    /// </summary>
    private RectTransform[] leaderboardPositionRectTransformArray;
    private RectTransform bannerLevelTextRectTransform;
    private RectTransform completedTextRectTransform;
    private RectTransform eliminatedTextRectTransform;
    private RectTransform particleImageRectTransform;
    private RectTransform bannerRectTransform;
    private RectTransform versusWinsIconRectTransform;
    private RectTransform menuButtonRectTransform;
    private RectTransform versusSnakeRectTransform;

    /// <summary>
    /// Animation durations in seconds. snakeAnimTime also times other steps: the banner appears a
    /// third of the way into the snake's flight (about 0.33 s), and the text sequence is delayed by
    /// half of it (0.5 s).
    /// </summary>
    private float snakeAnimTime = 1f;
    private float scaleUpAnimTime = 0.2f;
    private float scaleDownAnimTime = 0.1f;
    private float textScaleUpValue = 1.2f;
    private float imageScaleUpValue = 1.5f;
    /// <summary>
    /// Off-screen horizontal offset. The buttons start at x = 2000, the menu and next-level buttons
    /// are pushed out by 2000 while the badge claim shows, and the claim leaves to x = -2000.
    /// </summary>
    private float leaderboardAnchoredPosOffset = 2000f;
    /// <summary>
    /// Degrees per second that Update turns the banner shine. It is reset to shineMaxSpeed (-50) on
    /// each enable and then tweened to shineMinSpeed (-5). Both values are negative, so the shine
    /// slows down without reversing.
    /// </summary>
    private float shineSpeed;
    private float shineMaxSpeed = -50f;
    private float shineMinSpeed = -5f;
    /// <summary>
    /// Height the leaderboard parent slides up to when the badge claim is shown;
    /// StartTimerForClaimBadge slides it back to 0.
    /// </summary>
    private float leaderboardParentLastAnchoredPosY = 735f;
    private float bannerShineMinAnchoredPosY = -680f;
    private float bannerShineMaxAnchoredPosY = -520f;
    private float particleImageMinAnchoredPosY = -200f;
    private float bannerFirstAnchoredPosY = -240f;
    private float inGameLeaderboardItemMinSizeX = 126f;
    private float inGameLeaderboardItemMaxSizeX = 190f;
    /// <summary>
    /// Gap between the top of the safe area and the top of the screen, computed once in Awake. It
    /// is added to the particle image and banner positions so they sit below that gap.
    /// </summary>
    private float safeAreaTopPadding;
    private float tipBannerMinAnchoredPosY = -20f;
    private float tipBannerMaxAnchoredPosY = 350f;
    private float coinSlotTopAnchoredPosY = -126f;
    private float coinSlotMidAnchoredPosY = -480f;
    private float coinSlotAnchoredPosX = -30f;
    /// <summary>
    /// Start and end positions for the versus snake, crown and wins icon. The fields without
    /// initializers are derived from the serialized layout in Awake.
    /// </summary>
    private float versusIconFirstAnchoredPosX;
    private float versusWinsIconFirstAnchoredPosX;
    private float snakeImageFirstAnchoredPosX;
    private float snakeImageLastAnchoredPosX = -220f;
    private float snakeCrownImageFirstAnchoredPosY;
    private float snakeCrownImageLastAnchoredPosY = -770f;
    private float snakeImageFirstAnchoredPosY;
    private float snakeImageLastAnchoredPosY;
    private float versusWinsCountWonAnchoredPosY = -70f;
    private float versusWinsCountLoseAnchoredPosY = 100f;
    private float coinSlotBottomAnchoredPosY = -570f;

    /// <summary>
    /// Set when the rate popup is shown; when set, the final stage of ContinuePanelSequence does
    /// not start the badge claim timer.
    /// </summary>
    [HideInInspector] public bool isShowingRatePopup;
    /// <summary>
    /// Set when a skin-unlocked or special-offer panel is shown from the second-stage completion;
    /// while it is set, that completion does not call ContinuePanelSequence itself.
    /// </summary>
    [HideInInspector] public bool isShowingSpecialOfferOrSkinUnlocked;
    /// <summary>
    /// Scratch fields reused as working copies across methods; a value matters only within the few
    /// statements that set and apply it.
    /// </summary>
    private Snake tempSnake;
    private Sequence panelSequence;
    /// <summary>
    /// The decorative snake flies from (-2001, 354) to (4280, 650) over snakeAnimTime;
    /// PrepareForAnim snaps it back to the first point on each enable.
    /// </summary>
    private Vector2 snakeFirstAnchoredPos = new Vector2(-2001, 354f);
    private Vector2 snakeLastAnchoredPos = new Vector2(4280f, 650f);
    private GameObject tempObject;
    private LevelCompletedLeaderboardItem tempLeaderboardItem;
    /// <summary>
    /// Leaderboard items spawned from the pool in the leaderboard branch. They are used to find the
    /// player's item and to despawn them in DeleteAllLevelCompletedLeaderboardItems.
    /// </summary>
    private List<LevelCompletedLeaderboardItem> levelCompletedLeaderboardItemList = new List<LevelCompletedLeaderboardItem>();
    /// <summary>
    /// Stack of the effects opened with OpenParticle. Every call pushes, and each
    /// CloseCurrentParticle call pops one level and re-shows the effect underneath, so nested open
    /// and close pairs restore the earlier effect.
    /// </summary>
    private Stack<ParticleType> openedParticles = new Stack<ParticleType>();
    private Color tempColor;
    private Vector2 tempAnchoredPos;
    private Vector2 claimBadgeButtonFirstAnchoredPos;
    private Vector2 tempSizeDelta;

    public Button nextLevelButton;
    public Button claimBadgeButton;
    public Button menuButton;
    public Button retryFreeModeButton;
    public Button giveUpButton;

    public GameObject bannerObject;
    public GameObject hiddenBannerObject;
    public GameObject nextLevelButtonsObject;
    public GameObject menuButtonsObject;
    public GameObject timerObject;
    public GameObject timerWarningObject;
    public GameObject bannerShineObject;
    public GameObject versusWinsIconObject;
    public GameObject leaderboard;
    public GameObject coinParticleCameraObject;
    public GameObject coinGainParticleCameraObject;
    public GameObject coinWindZoneMinObject;
    public GameObject coinWindZoneMaxObject;
    public GameObject coinParticleImageObject;
    public GameObject coinGainParticleImageObject;
    public GameObject versusObjects;
    public GameObject versusWinsCup;

    public TextMeshProUGUI bannerLevelText;
    public TextMeshProUGUI completedText;
    public TextMeshProUGUI timerStaticText;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI eliminatedText;
    public TextMeshProUGUI nextLevelText;
    public TextMeshProUGUI versusWinsText;
    public TextMeshProUGUI tipText;
    public TextMeshProUGUI badgeNameText;
    public TextMeshProUGUI coinText;
    public TextMeshProUGUI gainedCoinText;

    public RectTransform leaderboardParentRectTransform;
    public RectTransform snakeRectTransform;
    public RectTransform bannerShineRectTransform;
    public RectTransform buttonsRectTransform;
    public RectTransform tipBannerRectTransform;
    public RectTransform claimBadgeRectTransform;
    public RectTransform nextLevelButtonsContainerRectTransform;
    public RectTransform coinSlotRectTransform;
    public RectTransform versusSnakeCrownRectTranform;
    public RectTransform versusWinsCountRectTransform;

    public Image trophyImage;
    public Image badgeImage;
    public Image versusSnakeImage;
    public Image eliminatedIconImage;

    public Transform[] leaderboardPositionArray;
    public RectTransform[] leaderboardSkullRectTransformArray;

    /// <summary>
    /// True once ContinuePanelSequence has shown the badge claim button. The final animation uses
    /// it to bring the buttons back and start the timer, and the next-level handler uses it to
    /// decide on SkipBadgeQuest.
    /// </summary>
    private bool isShowingClaimReward;
    /// <summary>
    /// Coin total read before this round's reward is added, in CheckGainedCoin;
    /// UpdateCoinTextWithAnim counts the coin text up from this value to the new saved total.
    /// </summary>
    private int tempCoinCount;
    private int gainedCoinCount;
    [HideInInspector] public bool dontStopParticle;
    /// <summary>
    /// Recomputed in each PrepareForAnim: true when the placement is worse than the number of
    /// snakes not eliminated. ContinuePanelSequence then offers no badge claim.
    /// </summary>
    [HideInInspector] public bool isFailedOnClassic;
    /// <summary>
    /// Separator for splitting gainedCoinText in CheckGainedCoin, which keeps the part after the
    /// first line break.
    /// </summary>
    private string[] lineSeparator = new string[] { "\n" };

    /// <summary>
    /// Runs before the first OnEnable on this object, so the handlers, cached components and start
    /// positions set here are ready when PrepareForAnim and the animations read them.
    /// </summary>
    private void Awake()
    {
        // Each handler first kills the current panelSequence; a killed sequence does not fire its
        // OnComplete, so a pending stage cannot open popups or move buttons after the player has
        // left the panel.
        nextLevelButton.onClick.AddListener(() => {
            KillPanelSequence();
            GameManager.Instance.CloseTimeOutPanelForNextLevel();
            AnalyticUtility.SendEvent(string.Format("UI_Button_LevelCompleted_NextLevel_Level{0}",
                GameManager.Instance.currentLevelCount), default(AnalyticPlatform));
            AnalyticUtility.SendEvent("UI_Button_LevelCompleted_NextLevel", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "NextLevel");
            // Trace of the skip: the first time the claim is offered, ContinuePanelSequence flips
            // canShowClaimReward from false to true, so passing it by does nothing. The next offer
            // flips it back to false (the timer then reads "Last Chance!"), and passing that one
            // calls SkipBadgeQuest.
            if (isShowingClaimReward && !GameManager.Instance.canShowClaimReward)
            {
                GameManager.Instance.SkipBadgeQuest();
            }
        });

        claimBadgeButton.onClick.AddListener(() => {
            KillPanelSequence();
            AnalyticUtility.SendEvent("UI_Button_LevelCompleted_ClaimBadge", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "ClaimBadge");
            UIManager.Instance.ShowPanel(Panel.Type.Empty, false, false);
            // Switches the UI to the Empty panel and requests a rewarded ad from the first
            // configured rewarded unit, tagged "claimBadge".
            AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "claimBadge");
        });

        menuButton.onClick.AddListener(() => {
            KillPanelSequence();
            AnalyticUtility.SendEvent("UI_Button_LevelCompleted_MainMenu", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "MainMenu");
            // Menu and give-up both end the game with GameOver(true, true); only their analytics
            // events differ.
            GameManager.Instance.GameOver(true, true);
        });

        retryFreeModeButton.onClick.AddListener(() => {
            KillPanelSequence();
            AnalyticUtility.SendEvent("UI_Button_LevelCompleted_FreeModeRetry", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "FreeModeRetry");
            GameManager.Instance.RetryFreeMode();
        });

        giveUpButton.onClick.AddListener(() => {
            KillPanelSequence();
            AnalyticUtility.SendEvent(string.Format("UI_Button_LevelCompleted_GiveUp_Level{0}",
                GameManager.Instance.currentLevelCount), default(AnalyticPlatform));
            AnalyticUtility.SendEvent("UI_Button_LevelCompleted_GiveUp", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "GiveUp");
            GameManager.Instance.GameOver(true, true);
        });

        // Cache the RectTransforms that the animations move, so they are looked up once per Awake
        // rather than on every enable.
        bannerLevelTextRectTransform = bannerLevelText.GetComponent<RectTransform>();
        completedTextRectTransform = completedText.GetComponent<RectTransform>();
        eliminatedTextRectTransform = eliminatedText.GetComponent<RectTransform>();
        particleImageRectTransform = particleImageObject.GetComponent<RectTransform>();
        bannerRectTransform = bannerObject.GetComponent<RectTransform>();
        versusWinsIconRectTransform = versusWinsIconObject.GetComponent<RectTransform>();
        menuButtonRectTransform = menuButton.GetComponent<RectTransform>();
        versusSnakeRectTransform = versusSnakeImage.GetComponent<RectTransform>();

        // Build the parallel RectTransform array in the same order as leaderboardPositionArray, so
        // DisableEmptyLeaderboardPosition can set sizes by the same index.
        leaderboardPositionRectTransformArray = new RectTransform[leaderboardPositionArray.Length];
        for (int i = 0; i < leaderboardPositionRectTransformArray.Length; i++)
        {
            leaderboardPositionRectTransformArray[i] = leaderboardPositionArray[i].GetComponent<RectTransform>();
        }

        // Remember the claim button's layout position; StartTimerForClaimBadge moves it to x =
        // -2000, and PrepareForAnim restores it from this value.
        claimBadgeButtonFirstAnchoredPos = claimBadgeRectTransform.anchoredPosition;
        versusIconFirstAnchoredPosX = versusWinsIconRectTransform.anchoredPosition.x;
        // Hidden starts are derived from sizes plus a 200-unit margin. For an icon 300 wide, the
        // wins icon starts at x = -500, left of its slot. The snake image starts to the right by
        // its width plus 200, and the crown starts above by its height plus 200.
        versusWinsIconFirstAnchoredPosX = -(versusWinsIconRectTransform.sizeDelta.x) - 200f;
        snakeImageFirstAnchoredPosX = versusSnakeRectTransform.sizeDelta.x + 200f;
        snakeCrownImageFirstAnchoredPosY = versusSnakeCrownRectTranform.sizeDelta.y + 200f;
        snakeImageFirstAnchoredPosY = versusSnakeRectTransform.anchoredPosition.y;
        // The winning snake dips 50 units below its rest height while the crown drops on, then
        // springs back to snakeImageFirstAnchoredPosY.
        snakeImageLastAnchoredPosY = snakeImageFirstAnchoredPosY - 50f;
        // Screen height minus safe-area height minus safe-area y. For a 2436-pixel screen with a
        // safe area 2202 high starting at y = 102, this gives 132.
        safeAreaTopPadding = Screen.height - SetPanelBounds.GetSafeArea().height - SetPanelBounds.GetSafeArea().y;
    }

    /// <summary>
    /// The order matters. UpdateCoinText shows the total before the reward, CheckGainedCoin then
    /// saves the reward and keeps the old total in tempCoinCount, PrepareForAnim resets the layout,
    /// and only then does StartPanelAnim start tweening from those reset values.
    /// </summary>
    private void OnEnable()
    {
        UpdateCoinText();
        CheckGainedCoin();
        PrepareForAnim();
        StartPanelAnim();
    }

    private void Update()
    {
        // Spins the shine about its own position on the z axis each frame. At -50 degrees per
        // second and 60 frames per second, that is about -0.83 degrees a frame.
        bannerShineRectTransform.RotateAround(bannerShineRectTransform.position, Vector3.forward, shineSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Both effects are hidden and the particle camera is enabled before the requested effect is
    /// shown, so exactly one effect is visible after the call.
    /// </summary>
    public void OpenParticle(ParticleType particleType)
    {
        rainParticle.SetActive(false);
        starParticle.SetActive(false);
        particleCameraObject.SetActive(true);
        if (particleType == ParticleType.Star)
        {
            starParticle.SetActive(true);
        }
        else
        {
            rainParticle.SetActive(true);
        }
        openedParticles.Push(particleType);
    }

    /// <summary>
    /// An empty stack also reaches the else branch, which just clears it and turns the camera off;
    /// PrepareForAnim relies on this when it calls here on every enable.
    /// </summary>
    public void CloseCurrentParticle()
    {
        rainParticle.SetActive(false);
        starParticle.SetActive(false);
        // With more than one entry on the stack, this pops the top entry and shows the one beneath
        // it. Otherwise it empties the stack and turns the particle camera off.
        if (openedParticles.Count > 1)
        {
            openedParticles.Pop();
            ParticleType lastParticleType = openedParticles.Peek();
            if (lastParticleType == ParticleType.Star)
            {
                starParticle.SetActive(true);
            }
            else
            {
                rainParticle.SetActive(true);
            }
        }
        else
        {
            openedParticles.Clear();
            particleCameraObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets every animated element to its start state and then configures the texts, particles
    /// and button groups for the current game type. It ends by sending the first-play analytics.
    /// </summary>
    private void PrepareForAnim()
    {
        //set buttons first position
        tempAnchoredPos = buttonsRectTransform.anchoredPosition;
        // Buttons start 2000 units to the right and are slid to x = 0 at the end of the coin
        // stage.
        tempAnchoredPos.x = leaderboardAnchoredPosOffset;
        buttonsRectTransform.anchoredPosition = tempAnchoredPos;

        //reset shine position
        tempAnchoredPos = bannerShineRectTransform.anchoredPosition;
        tempAnchoredPos.y = bannerShineMaxAnchoredPosY;
        bannerShineRectTransform.anchoredPosition = tempAnchoredPos;

        //reset banner first position
        tempAnchoredPos = bannerRectTransform.anchoredPosition;
        tempAnchoredPos.y = bannerFirstAnchoredPosY;
        bannerRectTransform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = leaderboardParentRectTransform.anchoredPosition;
        // Leaderboard back to y = 0, since an earlier badge-claim stage may have left it at 735.
        tempAnchoredPos.y = 0;
        leaderboardParentRectTransform.anchoredPosition = tempAnchoredPos;

        //reset tipBanner
        tempAnchoredPos = tipBannerRectTransform.anchoredPosition;
        // The tip banner is hidden at y = 350; StartPanelAnim slides it down to -20 only for
        // classic rounds with levels still left.
        tempAnchoredPos.y = tipBannerMaxAnchoredPosY;
        tipBannerRectTransform.anchoredPosition = tempAnchoredPos;

        //reset coin slot
        tempAnchoredPos = coinSlotRectTransform.anchoredPosition;
        // The coin slot is moved right by its own width plus 200; the coin stages later slide it
        // to x = -30.
        tempAnchoredPos.x = coinSlotRectTransform.sizeDelta.x + 200f;
        coinSlotRectTransform.anchoredPosition = tempAnchoredPos;

        //reset versus icon
        tempAnchoredPos = versusWinsIconRectTransform.anchoredPosition;
        tempAnchoredPos.x = versusWinsIconFirstAnchoredPosX;
        versusWinsIconRectTransform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = versusSnakeCrownRectTranform.anchoredPosition;
        tempAnchoredPos.y = snakeCrownImageFirstAnchoredPosY;
        versusSnakeCrownRectTranform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = versusSnakeRectTransform.anchoredPosition;
        tempAnchoredPos.x = snakeImageFirstAnchoredPosX;
        versusSnakeRectTransform.anchoredPosition = tempAnchoredPos;

        // The default skin's sprite comes from snakeProperties at defaultSkinPropertyIndex; any
        // other skin uses the sprite of its unlocked-skin image.
        if (GameManager.Instance.player.equippedSkin.isDefaultSkin)
        {
            versusSnakeImage.sprite = GameManager.Instance.snakeProperties[GameManager.Instance.player.defaultSkinPropertyIndex].skinControllerSprite;
        }
        else
        {
            versusSnakeImage.sprite = GameManager.Instance.player.equippedSkin.unlockedSkinImage.sprite;
        }

        //reset banner text
        tempColor = bannerLevelText.color;
        // Texts and icons are set to alpha 0 so the later DOFade calls fade them in from fully
        // transparent.
        tempColor.a = 0f;
        bannerLevelText.color = tempColor;

        //reset completed text
        tempColor = completedText.color;
        tempColor.a = 0f;
        completedText.color = tempColor;

        //reset gainedCoinText
        tempColor = gainedCoinText.color;
        tempColor.a = 0f;
        gainedCoinText.color = tempColor;

        //reset eliminated icon
        tempColor = eliminatedIconImage.color;
        tempColor.a = 0f;
        eliminatedIconImage.color = tempColor;

        gainedCoinText.transform.localScale = Vector3.zero;
        // The eliminated icon starts at three times its size and invisible; the loss animation
        // shrinks it to 1 while fading it in with an InQuart ease.
        eliminatedIconImage.transform.localScale = Vector3.one * 3f;

        // Cleared here and set again below only when the placement counts as a failure.
        isFailedOnClassic = false;

        bannerObject.SetActive(false);
        hiddenBannerObject.SetActive(false);
        bannerLevelTextRectTransform.localScale = Vector2.zero;
        completedTextRectTransform.localScale = Vector2.zero;
        snakeRectTransform.anchoredPosition = snakeFirstAnchoredPos;

        timerObject.SetActive(false);

        shineSpeed = shineMaxSpeed;
        bannerShineObject.SetActive(true);
        bannerShineRectTransform.localScale = Vector2.zero;

        // Closes the effect left from the previous showing; the branches below open a new one when
        // this round needs it.
        CloseCurrentParticle();
        particleImageObject.SetActive(false);

        retryFreeModeButton.gameObject.SetActive(false);

        leaderboard.SetActive(true);

        eliminatedTextRectTransform.localScale = Vector2.zero;

        menuButton.interactable = true;
        giveUpButton.interactable = true;
        nextLevelButton.interactable = true;
        claimBadgeButton.interactable = true;
        claimBadgeRectTransform.gameObject.SetActive(false);
        isShowingClaimReward = false;

        coinParticleImageObject.SetActive(false);
        coinGainParticleImageObject.SetActive(false);

        versusObjects.SetActive(false);

        // Free mode shows the run percentage with one decimal, for example 37.26 becomes "%37.3".
        // It hides the leaderboard and wins icon and shows only the menu buttons and the retry
        // button.
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            retryFreeModeButton.gameObject.SetActive(true);
            leaderboard.SetActive(false);
            bannerLevelText.text = string.Format("%{0:0.0}", GameManager.Instance.player.totalFreeModePercentage);
            completedText.text = "DESTROYED!";
            versusWinsIconObject.SetActive(false);
            nextLevelButtonsObject.SetActive(false);
            menuButtonsObject.SetActive(true);
        }
        else
        {
            // Shows one leaderboard slot per entry in snakeList and sizes them to that count.
            DisableEmptyLeaderboardPosition(GameManager.Instance.snakeList.Count);

            tempAnchoredPos = particleImageRectTransform.anchoredPosition;
            // The particle image sits at the safe-area gap; ContinuePanelSequence may move it to
            // -200 plus that gap, and the timer restores it here.
            tempAnchoredPos.y = safeAreaTopPadding;
            particleImageRectTransform.anchoredPosition = tempAnchoredPos;

            claimBadgeRectTransform.anchoredPosition = claimBadgeButtonFirstAnchoredPos;

            trophyImage.transform.localScale = Vector2.zero;

            // Placement to ordinal: 1, 2 and 3 get "1st", "2nd" and "3rd", and any other number
            // gets "th", for example placement 5 gives "5th".
            if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE)
            {
                if (GameManager.Instance.playerPlacement == 1)
                {
                    bannerLevelText.text = "1st";
                }
                else if (GameManager.Instance.playerPlacement == 2)
                {
                    bannerLevelText.text = "2nd";
                }
                else if (GameManager.Instance.playerPlacement == 3)
                {
                    bannerLevelText.text = "3rd";
                }
                else
                {
                    bannerLevelText.text = string.Format("{0}th", GameManager.Instance.playerPlacement);
                }
                completedText.text = "PLACE!";
            }
            else
            {
                // With 10 configured levels: level 9 reads "NEXT LEVEL" and level 10 reads "NEXT
                // DUEL", both with the leaderboard. Level 11 is past the list, so it switches to
                // the versus objects and shows 11 on the wins icon.
                if (GameManager.Instance.currentLevelCount <= GameManager.Instance.gameConfig.levelConfigList.Count)
                {
                    if (GameManager.Instance.currentLevelCount == GameManager.Instance.gameConfig.levelConfigList.Count)
                    {
                        nextLevelText.text = "NEXT DUEL";
                    }
                    else
                    {
                        nextLevelText.text = "NEXT LEVEL";
                    }
                    versusWinsIconObject.SetActive(false);
                }
                else
                {
                    leaderboard.SetActive(false);
                    versusObjects.SetActive(true);
                    nextLevelText.text = "NEXT DUEL";
                    versusWinsText.text = GameManager.Instance.currentLevelCount.ToString();
                    versusWinsIconObject.SetActive(true);
                }

                // Elimination versus rounds label the banner "YOU"; otherwise it shows the level
                // number, for example "LEVEL 4".
                if (GameManager.Instance.IsInEliminationVersusMode())
                {
                    bannerLevelText.text = "YOU";
                }
                else
                {
                    bannerLevelText.text = string.Format("LEVEL {0}", GameManager.Instance.currentLevelCount);
                }
                // Failure test: the placement must be within the number of listed snakes still
                // alive. With 8 listed and 3 eliminated, placements 1 to 5 pass and 6 or worse
                // fail. A failure opens rain, shows the particle image and hides the shine.
                if (GameManager.Instance.playerPlacement > GameManager.Instance.listedIds.Count - GameManager.Instance.eliminatedSnakeCount)
                {
                    isFailedOnClassic = true;
                    if (GameManager.Instance.IsInEliminationVersusMode())
                    {
                        completedText.text = "LOSE!";
                        // On a loss the cup is hidden and the win count is raised to y = 100; on a
                        // win the cup shows and the count sits at y = -70.
                        versusWinsCup.SetActive(false);
                        tempAnchoredPos = versusWinsCountRectTransform.anchoredPosition;
                        tempAnchoredPos.y = versusWinsCountLoseAnchoredPosY;
                        versusWinsCountRectTransform.anchoredPosition = tempAnchoredPos;
                    }
                        else
                    {
                        completedText.text = "FAILED!";
                    }                
                    OpenParticle(ParticleType.Rain);
                    particleImageObject.SetActive(true);
                    bannerShineObject.SetActive(false);
                }
                else
                {
                    if (GameManager.Instance.IsInEliminationVersusMode())
                    {
                        completedText.text = "WON!";
                        versusWinsCup.SetActive(true);
                        tempAnchoredPos = versusWinsCountRectTransform.anchoredPosition;
                        tempAnchoredPos.y = versusWinsCountWonAnchoredPosY;
                        versusWinsCountRectTransform.anchoredPosition = tempAnchoredPos;
                    }
                    else
                    {
                        completedText.text = "COMPLETED!"; 
                    }              
                    // Only placements 1 to 3 get the star effect; other passing placements close
                    // any effect and hide the particle image.
                    if (GameManager.Instance.playerPlacement < 4)
                    {
                        OpenParticle(ParticleType.Star);
                        particleImageObject.SetActive(true);
                    }
                    else
                    {
                        CloseCurrentParticle();
                        particleImageObject.SetActive(false);
                    }
                }
            }

            // At or past the last configured level with versus mode disabled, isSkippedLevel is
            // forced false. That selects the menu buttons instead of the next-level buttons below.
            if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.levelConfigList.Count
                && !GameManager.Instance.gameConfig.isVersusModeEnabled)
            {
                GameManager.Instance.player.isSkippedLevel = false;
            }

            // isSkippedLevel chooses between the next-level button group and the menu button
            // group; it also steers the versus crown animation and the popup order later.
            if (GameManager.Instance.player.isSkippedLevel)
            {
                nextLevelButtonsObject.SetActive(true);
                menuButtonsObject.SetActive(false);
            }
            else
            {
                nextLevelButtonsObject.SetActive(false);
                menuButtonsObject.SetActive(true);
            }

            // Trophy and eliminated text start transparent so the leaderboard stage can fade them
            // in.
            tempColor = trophyImage.color;
            tempColor.a = 0f;
            trophyImage.color = tempColor;

            tempColor = eliminatedText.color;
            tempColor.a = 0f;
            eliminatedText.color = tempColor;
        }
        // Runs on every enable, but the method only sends anything when playCount equals 1.
        SendAnalyticsEvents();
    }

    /// <summary>
    /// Starts two sequences at once. The first, which is not stored, flies the snake and animates
    /// the shine; KillPanelSequence cannot stop it. The second is stored in panelSequence and
    /// reveals the texts, and its OnComplete starts the mode-specific stages.
    /// </summary>
    private void StartPanelAnim()
    {
        DOTween.Sequence()
            .Append(snakeRectTransform.DOAnchorPos(snakeLastAnchoredPos, snakeAnimTime))
            .InsertCallback(snakeAnimTime / 3f, delegate {
                bannerObject.SetActive(true);
                hiddenBannerObject.SetActive(true);
            })
            .Insert(snakeAnimTime / 3f, bannerShineRectTransform.DOScale(imageScaleUpValue, scaleUpAnimTime))
            .Join(bannerShineRectTransform.DOScale(1, scaleUpAnimTime * 2f).SetDelay(1f))
            .Join(
                DOTween.To(() => shineSpeed, x => shineSpeed = x, shineMinSpeed, 0.3f).SetDelay(0.2f));

        panelSequence = DOTween.Sequence()
            .Append(bannerLevelTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime));


        // Classic rounds with levels left show a countdown tip. With 10 levels, level 7 gives "3
        // Levels to Versus Mode!" and level 9 gives "1 Level to Versus Mode!". The tip slides down
        // together with the banner text's scale-up.
        if (GameManager.Instance.gameType == GameManager.GameType.CLASSIC
            && GameManager.Instance.currentLevelCount < GameManager.Instance.gameConfig.levelConfigList.Count)
        {
            int levelLeft = GameManager.Instance.gameConfig.levelConfigList.Count - GameManager.Instance.currentLevelCount;
            tipText.text = string.Format("{0} {1} to Versus Mode!", levelLeft, levelLeft > 1 ? "Levels" : "Level");

            panelSequence.Join(tipBannerRectTransform.DOAnchorPosY(tipBannerMinAnchoredPosY, scaleUpAnimTime));
        }

        // The level text fades in while it overshoots to 1.2 and then settles at 1; the completed
        // text does the same afterwards. SetDelay here holds the whole text sequence back 0.5 s so
        // it starts as the snake passes.
        panelSequence.Join(bannerLevelText.DOFade(1f, scaleUpAnimTime / 2f))
            .Append(bannerLevelTextRectTransform.DOScale(1f, scaleDownAnimTime))
            .Append(completedTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime))
            .Append(completedText.DOFade(1f, scaleUpAnimTime / 2f))
            .Append(completedTextRectTransform.DOScale(1f, scaleDownAnimTime))
            .SetDelay(snakeAnimTime / 2f);

        //free mode
        if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            // Free mode completion: an unlocked skin takes priority; otherwise a special offer is
            // shown when the combined classic and solo play count is a non-zero multiple of the
            // configured gap (gap 5 with counts 3 and 7 gives 10, so it shows), and only if a
            // rewarded video is ready.
            panelSequence.OnComplete(delegate {
                if (GameManager.Instance.GetUnlockedSkin())
                {
                    GameManager.Instance.CheckAndShowSkinUnlocked(true);
                }
                else
                {
                    bool canSpecialOfferShow = false;

                    if (!SaveManager.Instance.IsAllSkinsUnlocked()
                        && (SaveManager.Instance.state.playCountForClassic + SaveManager.Instance.state.playCountForSoloMode) != 0
                        && (SaveManager.Instance.state.playCountForClassic + SaveManager.Instance.state.playCountForSoloMode) % GameManager.Instance.gameConfig.soloAndClassicModeSpecialOfferGap == 0)
                    {
                        canSpecialOfferShow = true;
                    }

                    if (canSpecialOfferShow)
                    {
                        if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
                        {
                            UIManager.Instance.ShowPanel(Panel.Type.OfferSkin, true, false);
                        }
                    }
                }

                // The rate popup needs enough plays, no rating yet and the "RatePopUpShowed" pref
                // at 0. The menu button is disabled for 0.5 s while it opens, and the pref is then
                // set to 1 so later rounds skip it.
                if (GameManager.Instance.playCount >= GameManager.Instance.gameConfig.ratePopupShowPlayCount 
                    && !GameManager.Instance.isRated 
                    && PlayerPrefs.GetInt("RatePopUpShowed") == 0)
                {
                    isShowingRatePopup = true;
                    menuButton.interactable = false;
                    UIManager.Instance.ShowPanel(Panel.Type.Rate, false, false);
                    DOVirtual.DelayedCall(0.5f, delegate {
                        menuButton.interactable = true;
                    });
                    PlayerPrefs.SetInt("RatePopUpShowed", 1);
                }

                // With no badge claim in free mode, the coin slot is placed at the top (y = -126),
                // uses the max wind zone, and slides in on its own tween outside panelSequence.
                tempAnchoredPos = coinSlotRectTransform.anchoredPosition;
                tempAnchoredPos.y = coinSlotTopAnchoredPosY;
                coinSlotRectTransform.anchoredPosition = tempAnchoredPos;
                coinWindZoneMinObject.SetActive(false);
                coinWindZoneMaxObject.SetActive(true);
                coinSlotRectTransform.DOAnchorPosX(coinSlotAnchoredPosX, 0.3f);


                // Third free-mode stage. At its start the gained-coin text pops in, holds for 1.5
                // s and pops out while the coin particles turn on; 0.5 s in, the coin text counts
                // up. The buttons then slide in over 1 s after a further 1 s delay.
                panelSequence = DOTween.Sequence()
                    .AppendCallback(delegate {
                        DOTween.Sequence()
                        .Append(gainedCoinText.transform.DOScale(1, 0.2f))
                        .Join(gainedCoinText.DOFade(1f, 0.1f))
                        .Append(gainedCoinText.transform.DOScale(0, 0.2f).SetDelay(1.5f))
                        .Join(gainedCoinText.DOFade(0f, 0.1f));
                        coinParticleCameraObject.SetActive(true);
                        coinParticleImageObject.SetActive(true);
                        coinGainParticleImageObject.SetActive(true);
                    })
                    .Join(DOVirtual.DelayedCall(0.5f, delegate {

                        UpdateCoinTextWithAnim(tempCoinCount);
                        coinGainParticleCameraObject.SetActive(true);
                    }))
                    .Append(buttonsRectTransform.DOAnchorPosX(0f, 1f).SetDelay(1f));
            });
        }
        else
        {
            // Non-free completion: build the versus or leaderboard stage into panelSequence, add
            // the eliminated text on failure, and attach the popup logic as that stage's
            // completion.
            panelSequence.OnComplete(delegate {

                if (GameManager.Instance.IsInEliminationVersusMode())
                {
                    // Versus stage: the player's snake slides in to x = -220.
                    panelSequence = DOTween.Sequence()
                        .Append(versusSnakeRectTransform.DOAnchorPosX(snakeImageLastAnchoredPosX, 0.2f));

                    // When isSkippedLevel is set, the crown drops to 50 below its rest point while
                    // the snake dips after 0.3 s, then both settle. Otherwise the eliminated icon
                    // stamps down and the snake squashes to 0.8 and back.
                    if (GameManager.Instance.player.isSkippedLevel)
                    {
                        panelSequence.Append(versusSnakeCrownRectTranform.DOAnchorPosY(snakeCrownImageLastAnchoredPosY - 50f, 0.4f))
                        .Join(versusSnakeRectTransform.DOAnchorPosY(snakeImageLastAnchoredPosY, 0.1f).SetDelay(0.3f))
                            .Append(versusSnakeCrownRectTranform.DOAnchorPosY(snakeCrownImageLastAnchoredPosY, 0.1f))
                            .Join(versusSnakeRectTransform.DOAnchorPosY(snakeImageFirstAnchoredPosY, 0.1f))
                        ;
                    }
                    else
                    {
                        panelSequence.Append(eliminatedIconImage.transform.DOScale(1f, 0.3f).SetEase(Ease.InQuart))
                            .Join(eliminatedIconImage.DOFade(1f, 0.3f).SetEase(Ease.InQuart))
                            .Append(versusSnakeRectTransform.DOScale(0.8f, 0.1f))
                            .Append(versusSnakeRectTransform.DOScale(1f, 0.1f));
                    }
                    // Finally the wins icon slides in from its hidden start to x = 0.
                    panelSequence.Append(versusWinsIconRectTransform.DOAnchorPosX(0, 0.2f));
                }
                else
                {
                    // Walks listedIds from last to first, placing each snake found in snakeList
                    // into slot i. The first eliminatedSnakeCount snakes found from the bottom are
                    // flagged eliminated; for example, with 6 listed and 2 eliminated, slots 5 and
                    // 4 are flagged. Ids missing from snakeList are skipped and use up no
                    // eliminated flag.
                    levelCompletedLeaderboardItemList.Clear();
                    int eliminatedSnakeAnimCount = 0;
                    for (int i = GameManager.Instance.listedIds.Count - 1; i >= 0; i--)
                    {
                        tempSnake = GameManager.Instance.snakeList.Find(x => x.id == GameManager.Instance.listedIds[i]);
                        if (tempSnake != null)
                        {
                            tempObject = PoolManager.Instance.Spawn(GameManager.LevelCompletedLeaderboardItemPoolName, leaderboardPositionArray[i]);
                            tempLeaderboardItem = tempObject.GetComponent<LevelCompletedLeaderboardItem>();
                            levelCompletedLeaderboardItemList.Add(tempLeaderboardItem);
                            if (eliminatedSnakeAnimCount < GameManager.Instance.eliminatedSnakeCount)
                            {
                                eliminatedSnakeAnimCount++;
                                tempLeaderboardItem.SetProperties(tempSnake, i, true);
                            }
                            else
                            {
                                tempLeaderboardItem.SetProperties(tempSnake, i, false);
                            }
                        }
                    }

                    // The trophy pops in to 1.5 and settles at 1; a 0.01 s delayed call then turns
                    // on the player's indicator. This relies on the player's id being among the
                    // spawned items.
                    panelSequence = DOTween.Sequence()
                        .Append(trophyImage.transform.DOScale(imageScaleUpValue, scaleUpAnimTime)).Join(trophyImage.DOFade(1f, scaleUpAnimTime / 2f))
                        .Append(trophyImage.transform.DOScale(1f, scaleDownAnimTime))
                        .Append(DOVirtual.DelayedCall(0.01f, delegate {
                            levelCompletedLeaderboardItemList.Find(x => x.snakeId == GameManager.Instance.player.id).SetActivePlayerIndicator(true);
                        }));
                }

                // Same failure test as in PrepareForAnim. The eliminated text grows and fades in
                // alongside the last tween of the stage, then shrinks back to 1 after 0.3 s.
                if (GameManager.Instance.playerPlacement > GameManager.Instance.listedIds.Count - GameManager.Instance.eliminatedSnakeCount)
                {
                    panelSequence.Join(eliminatedTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime))
                        .Join(eliminatedText.DOFade(1f, scaleUpAnimTime / 2f))
                        .Join(eliminatedTextRectTransform.DOScale(1f, scaleDownAnimTime).SetDelay(scaleUpAnimTime * 3f / 2f));
                }

                // Second completion. One-level mode tries a skin, else an offer, then the rate
                // popup. Other modes, when isSkippedLevel is set, give the rate popup priority
                // over the skin and offer. In each of these cases ContinuePanelSequence runs only
                // if no skin or offer panel was opened.
                panelSequence.OnComplete(delegate {
                    if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE)
                    {
                        if (GameManager.Instance.GetUnlockedSkin())
                        {
                            GameManager.Instance.CheckAndShowSkinUnlocked(true);
                            isShowingSpecialOfferOrSkinUnlocked = true;
                        }else
                        {
                            bool canSpecialOfferShow = false;

                            if(!SaveManager.Instance.IsAllSkinsUnlocked()
                                && (SaveManager.Instance.state.playCountForClassic + SaveManager.Instance.state.playCountForSoloMode) != 0
                                && (SaveManager.Instance.state.playCountForClassic + SaveManager.Instance.state.playCountForSoloMode) % GameManager.Instance.gameConfig.soloAndClassicModeSpecialOfferGap == 0)
                            {
                                canSpecialOfferShow = true;
                            }

                            if (canSpecialOfferShow)
                            {
                                if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
                                {
                                    isShowingSpecialOfferOrSkinUnlocked = true;
                                    UIManager.Instance.ShowPanel(Panel.Type.OfferSkin, true, false);
                                }
                            }
                        }

                        if (GameManager.Instance.playCount >= GameManager.Instance.gameConfig.ratePopupShowPlayCount
                                && !GameManager.Instance.isRated && PlayerPrefs.GetInt("RatePopUpShowed") == 0)
                        {
                            isShowingRatePopup = true;
                            menuButton.interactable = false;
                            UIManager.Instance.ShowPanel(Panel.Type.Rate, false, false);
                            DOVirtual.DelayedCall(0.5f, delegate {
                                menuButton.interactable = true;
                            });
                            PlayerPrefs.SetInt("RatePopUpShowed", 1);
                        }

                        if (!isShowingSpecialOfferOrSkinUnlocked)
                        {
                            ContinuePanelSequence();
                        }
                    }
                    else
                    {
                        if (GameManager.Instance.player.isSkippedLevel)
                        {
                            // Here the rate popup is chosen by level rather than play count. All
                            // claim and next buttons are disabled, and after 1.5 s they are
                            // re-enabled and the popup opens.
                            if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.ratePopupShowLevel
                                && !GameManager.Instance.isRated && PlayerPrefs.GetInt("RatePopUpShowed") == 0)
                            {
                                isShowingRatePopup = true;
                                claimBadgeButton.interactable = false;
                                giveUpButton.interactable = false;
                                nextLevelButton.interactable = false;

                                DOVirtual.DelayedCall(1.5f, delegate {
                                    claimBadgeButton.interactable = true;
                                    giveUpButton.interactable = true;
                                    nextLevelButton.interactable = true;
                                    UIManager.Instance.ShowPanel(Panel.Type.Rate, false, false);
                                });
                                PlayerPrefs.SetInt("RatePopUpShowed", 1);
                            }
                            else if (GameManager.Instance.GetUnlockedSkin())
                            {
                                GameManager.Instance.CheckAndShowSkinUnlocked(true);
                                isShowingSpecialOfferOrSkinUnlocked = true;
                            }
                            else
                            {
                                bool canSpecialOfferShow = false;
                                // The offer is shown only when the current level is in
                                // specialOfferLevelIdList and some skin is still locked; the first
                                // match stops the search.
                                for (int i = 0; i < GameManager.Instance.gameConfig.specialOfferLevelIdList.Count; i++)
                                {
                                    if (GameManager.Instance.currentLevelCount == GameManager.Instance.gameConfig.specialOfferLevelIdList[i] && !SaveManager.Instance.IsAllSkinsUnlocked())
                                    {
                                        canSpecialOfferShow = true;
                                        break;
                                    }
                                }

                                if (canSpecialOfferShow)
                                {
                                    if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
                                    {
                                        isShowingSpecialOfferOrSkinUnlocked = true;
                                        UIManager.Instance.ShowPanel(Panel.Type.OfferSkin, true, false);
                                    }
                                }
                            }

                            if (!isShowingSpecialOfferOrSkinUnlocked)
                            {
                                ContinuePanelSequence();
                            }
                        }
                        else
                        {
                            // Without isSkippedLevel a skin unlock can still show, but
                            // ContinuePanelSequence runs regardless.
                            if (GameManager.Instance.GetUnlockedSkin())
                            {
                                GameManager.Instance.CheckAndShowSkinUnlocked(true);
                            }
                            ContinuePanelSequence();
                        }
                    }
                });
                // Called as soon as the second stage is built, so it runs while that stage's
                // tweens are still playing.
                GameManager.Instance.CheckEliminatedSnake();
            });
        }
    }

    /// <summary>
    /// Decides whether to offer the badge claim, then builds the final stage: with a claim, the
    /// leaderboard and banner make room and the buttons move aside; either way, the coin count-up
    /// runs and the buttons slide in.
    /// </summary>
    public void ContinuePanelSequence()
    {
        bool canShowClaimReward = false;
        // Own eligibility: one-level mode needs 1st place, and classic needs a top-three place
        // that did not fail. Other game types are not eligible on their own.
        if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE)
        {
            if (GameManager.Instance.playerPlacement == 1)
            {
                canShowClaimReward = true;
            }
        }
        else if (GameManager.Instance.gameType == GameManager.GameType.CLASSIC)
        {
            if (GameManager.Instance.playerPlacement < 4 && !isFailedOnClassic)
            {
                canShowClaimReward = true;
            }
        }

        // Nothing is offered once every badge is unlocked or after a failed round. Otherwise an
        // eligible round, or a pending canShowClaimReward flag, toggles that flag (even when no ad
        // is ready) and shows the claim only if a rewarded video is available.
        if (!SaveManager.Instance.IsUnlockedAllBadges() && !isFailedOnClassic)
        {
            if (canShowClaimReward || GameManager.Instance.canShowClaimReward)
            {
                GameManager.Instance.canShowClaimReward = !GameManager.Instance.canShowClaimReward;
                if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
                {
                    isShowingClaimReward = true;
                    claimBadgeRectTransform.gameObject.SetActive(true);
                    // Badge text and sprite come from the badge quest at the saved
                    // nextBadgeQuestIndex, shown as the quest's name followed by " Badge".
                    badgeNameText.text = string.Format("{0} Badge", GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.nextBadgeQuestIndex].badgeName);
                    badgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.nextBadgeQuestIndex].badgeUISprite;
                }
                else
                {
                    claimBadgeRectTransform.gameObject.SetActive(false);
                }
            }
            else
            {
                claimBadgeRectTransform.gameObject.SetActive(false);
            }
        }
        else
        {
            claimBadgeRectTransform.gameObject.SetActive(false);
        }

        panelSequence = DOTween.Sequence();

        // The claim object's active state, set just above, is what chooses between the two
        // layouts.
        if (claimBadgeRectTransform.gameObject.activeSelf)
        {
            tempAnchoredPos = coinSlotRectTransform.anchoredPosition;
            // With the claim visible, the coin slot sits lower: -570 in elimination versus mode
            // and -480 otherwise.
            if (GameManager.Instance.IsInEliminationVersusMode())
            {
                tempAnchoredPos.y = coinSlotBottomAnchoredPosY;
            }
            else
            {
                tempAnchoredPos.y = coinSlotMidAnchoredPosY;
            }
            coinSlotRectTransform.anchoredPosition = tempAnchoredPos;
            coinWindZoneMinObject.SetActive(true);
            coinWindZoneMaxObject.SetActive(false);

            // The leaderboard rises to 735 over 0.7 s; outside versus mode, the shine and particle
            // image move up with it.
            panelSequence.Append(leaderboardParentRectTransform.DOAnchorPosY(leaderboardParentLastAnchoredPosY, 0.7f));

            if (!GameManager.Instance.IsInEliminationVersusMode())
            {
                panelSequence.Join(bannerShineRectTransform.DOAnchorPosY(bannerShineMinAnchoredPosY, 0.7f))
                .Join(particleImageRectTransform.DOAnchorPosY(particleImageMinAnchoredPosY + safeAreaTopPadding, 0.7f));
            }

            // The banner settles just below the safe-area gap. The next-level buttons and the menu
            // button are pushed 2000 units right, and the coin slot slides in.
            panelSequence.Append(bannerRectTransform.DOAnchorPosY(bannerFirstAnchoredPosY + safeAreaTopPadding, 0.2f).SetEase(Ease.Linear))
                .Join(nextLevelButtonsContainerRectTransform.DOAnchorPosX(leaderboardAnchoredPosOffset, 0.7f))
                .Join(menuButtonRectTransform.DOAnchorPosX(menuButtonRectTransform.anchoredPosition.x + leaderboardAnchoredPosOffset, 0.7f))
                .Join(coinSlotRectTransform.DOAnchorPosX(coinSlotAnchoredPosX, 0.3f));
        }
        else
        {
            // No claim: the coin slot goes to the top position and slides in outside
            // panelSequence, as in free mode.
            tempAnchoredPos = coinSlotRectTransform.anchoredPosition;
            tempAnchoredPos.y = coinSlotTopAnchoredPosY;
            coinSlotRectTransform.anchoredPosition = tempAnchoredPos;
            coinWindZoneMinObject.SetActive(false);
            coinWindZoneMaxObject.SetActive(true);
            coinSlotRectTransform.DOAnchorPosX(coinSlotAnchoredPosX, 0.3f);
        }

        // At the start of this stage, the gained-coin text pops in and out and the coin particles
        // turn on. After 0.5 s the coin text counts up and the gain particle camera and image turn
        // on.
        panelSequence.AppendCallback(delegate {
                DOTween.Sequence()
                    .Append(gainedCoinText.transform.DOScale(1, 0.2f))
                    .Join(gainedCoinText.DOFade(1f, 0.1f))
                    .Append(gainedCoinText.transform.DOScale(0, 0.2f).SetDelay(1.5f))
                    .Join(gainedCoinText.DOFade(0f, 0.1f));
                    coinParticleCameraObject.SetActive(true);
                coinParticleImageObject.SetActive(true);
            })
            .Join(DOVirtual.DelayedCall(0.5f, delegate {
                UpdateCoinTextWithAnim(tempCoinCount);
                coinGainParticleCameraObject.SetActive(true);
                coinGainParticleImageObject.SetActive(true);
            }))
            .Append(buttonsRectTransform.DOAnchorPosX(0f, 1f).SetDelay(0.2f))
            .OnComplete(delegate {
                if (isShowingClaimReward)
                {
                    DOTween.Sequence()
                    .Append(nextLevelButtonsContainerRectTransform.DOAnchorPosX(0f, 0.7f))
                    .Join(menuButtonRectTransform.DOAnchorPosX(menuButtonRectTransform.anchoredPosition.x - leaderboardAnchoredPosOffset, 0.7f));

                    if (!isShowingRatePopup)
                    {
                        StartCoroutine(StartTimerForClaimBadge());
                    }
                }
            });
    }

    /// <summary>
    /// The header text depends on the claim flag: when ContinuePanelSequence has just toggled it
    /// back to false, this is the last offer. The countdown runs 7.5 s on frame time, but the timer
    /// only shows in the last 5 s, for example "4.9s". When it ends, the claim slides off and the
    /// banner, coin slot, leaderboard, shine and particle image return to their start positions.
    /// </summary>
    private IEnumerator StartTimerForClaimBadge()
    {
        if (!GameManager.Instance.canShowClaimReward)
        {
            timerStaticText.text = "        Last Chance!";
            timerWarningObject.SetActive(true);
        }else
        {
            timerStaticText.text = "Get It In!";
            timerWarningObject.SetActive(false);
        }

        float timer = 7.5f;
        while(timer > 0)
        {
            if(timer <= 5f)
            {
                timerObject.SetActive(true);
                timerText.text = string.Format("{0:0.0}s",timer);
            }
            timer -= Time.deltaTime;
            yield return null;
        }

        timerObject.SetActive(false);
        DOTween.Sequence()
            .Append(claimBadgeRectTransform.DOAnchorPosX(-leaderboardAnchoredPosOffset, 1f))
            .Join(bannerRectTransform.DOAnchorPosY(bannerFirstAnchoredPosY, 0.2f).SetEase(Ease.Linear))
            .Join(coinSlotRectTransform.DOAnchorPosX((coinSlotRectTransform.sizeDelta.x + 200f), 0.3f))
            .Append(leaderboardParentRectTransform.DOAnchorPosY(0, 1f))
            .Join(bannerShineRectTransform.DOAnchorPosY(bannerShineMaxAnchoredPosY, 1f))
            .Join(particleImageRectTransform.DOAnchorPosY(safeAreaTopPadding, 1f));
    }

    /// <summary>
    /// Every slot is switched on or off together, but the skull of each slot after the first is
    /// always hidden, whatever isActive is. This requires leaderboardSkullRectTransformArray to be
    /// at least as long as leaderboardPositionArray.
    /// </summary>
    public void SetActiveAllLeaderboardPositioItems(bool isActive)
    {
        for (int i = 0; i < leaderboardPositionArray.Length; i++)
        {
            leaderboardPositionArray[i].gameObject.SetActive(isActive);
            if (i != 0) leaderboardSkullRectTransformArray[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides all slots and then shows the first aliveSnakeCount of them at a shared width: 190 for
    /// 5 or fewer snakes, else 126 (8 snakes gives slots 0 to 7 at 126). The height is copied from
    /// slot 0, and the count must not exceed the number of slots.
    /// </summary>
    public void DisableEmptyLeaderboardPosition(int aliveSnakeCount)
    {
        SetActiveAllLeaderboardPositioItems(false);
        float newSizeX = inGameLeaderboardItemMinSizeX;
        if (aliveSnakeCount <= 5)
        {
            newSizeX = inGameLeaderboardItemMaxSizeX;
        }
        tempSizeDelta = leaderboardPositionRectTransformArray[0].sizeDelta;
        tempSizeDelta.x = newSizeX;
        for (int i = 0; i < aliveSnakeCount; i++)
        {
            leaderboardPositionRectTransformArray[i].sizeDelta = tempSizeDelta;
            leaderboardPositionArray[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns each tracked item to the pool; the list itself is cleared the next time the
    /// leaderboard stage runs.
    /// </summary>
    public void DeleteAllLevelCompletedLeaderboardItems()
    {
        for (int i = 0; i < levelCompletedLeaderboardItemList.Count; i++)
        {
            PoolManager.Instance.Despawn(GameManager.LevelCompletedLeaderboardItemPoolName, levelCompletedLeaderboardItemList[i].gameObject);
        }
    }

    /// <summary>
    /// The null check covers calls before any sequence exists; IsActive is false once a sequence
    /// has completed or been killed, so those are left alone.
    /// </summary>
    private void KillPanelSequence()
    {
        if (panelSequence != null && panelSequence.IsActive())
        {
            panelSequence.Kill();
        }
    }

    /// <summary>
    /// Reward is the mode's base coins plus the extra for the first tier whose threshold the result
    /// meets. With placement thresholds [1, 3, 5] and extras [50, 20, 10], placement 2 misses 1,
    /// meets 3, and earns +20. The threshold and extra arrays must be parallel.
    /// </summary>
    private void CheckGainedCoin()
    {
        // Read before AddCoinsToTotalCoins below, so this is the total before the reward.
        tempCoinCount = SaveManager.Instance.GetTotalCoins();
        gainedCoinCount = 0;
        if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE)
        {
            gainedCoinCount += GameManager.Instance.coinParameters.rewardCoinForClassicMode;
            for (int i = 0; i < GameManager.Instance.coinParameters.classicPlacementForExtraCoin.Length; i++)
            {
                if (GameManager.Instance.playerPlacement <= GameManager.Instance.coinParameters.classicPlacementForExtraCoin[i])
                {
                    gainedCoinCount += GameManager.Instance.coinParameters.extraCoinForClassicPlacement[i];
                    break;
                }
            }
            // Each mode also sends its own set of end-of-round events.
            GameManager.Instance.SendDeadEventsForOneLevelMode();
        }
        else if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE)
        {
            gainedCoinCount += GameManager.Instance.coinParameters.rewardCoinForSoloRun;
            for (int i = 0; i < GameManager.Instance.coinParameters.soloPercentageForExtraCoin.Length; i++)
            {
                // Free mode compares the run percentage rather than a placement, against
                // soloPercentageForExtraCoin, using the same first-match rule.
                if (GameManager.Instance.player.totalFreeModePercentage <= GameManager.Instance.coinParameters.soloPercentageForExtraCoin[i])
                {
                    gainedCoinCount += GameManager.Instance.coinParameters.extraCoinForSoloPercentage[i];
                    break;
                }
            }
            GameManager.Instance.SendDeadEventsForSoloMode();
        }
        else if (GameManager.Instance.gameType == GameManager.GameType.CLASSIC)
        {
            gainedCoinCount += GameManager.Instance.coinParameters.rewardCoinForEliminationLevel;
            for (int i = 0; i < GameManager.Instance.coinParameters.eliminationPlacementForExtraCoin.Length; i++)
            {
                if (GameManager.Instance.playerPlacement <= GameManager.Instance.coinParameters.eliminationPlacementForExtraCoin[i])
                {
                    gainedCoinCount += GameManager.Instance.coinParameters.extraCoinForEliminationPlacement[i];
                    break;
                }
            }
            GameManager.Instance.SendDeadEventsForElimination();
        }

        SaveManager.Instance.AddCoinsToTotalCoins(gainedCoinCount);
        // Rewrites the first line as "+N" and keeps everything after the first line break. The
        // current text must contain at least one "\n" for index 1 to exist.
        gainedCoinText.text = string.Format("+{0}\n{1}", gainedCoinCount, gainedCoinText.text.Split(lineSeparator, StringSplitOptions.None)[1]);
    }

    public void UpdateCoinText()
    {
        coinText.text = GameManager.Instance.GetCoinString(SaveManager.Instance.GetTotalCoins());
    }

    /// <summary>
    /// Pulses the coin text three times (0.2 s per loop) and counts the displayed value from coin
    /// up to the saved total over 0.5 s, formatting it on each update. The tween changes the
    /// captured parameter, not any field. Both coin particle cameras turn off after 1.2 s.
    /// </summary>
    public void UpdateCoinTextWithAnim(int coin)
    {
        int totalCoin = SaveManager.Instance.GetTotalCoins();
        DOTween.Sequence()
            .Append(coinText.transform.DOScale(1.1f, 0.1f))
            .Append(coinText.transform.DOScale(1f, 0.1f)).SetLoops(3);

        DOTween.To(() => coin, x => coin = x, totalCoin, 0.5f)
            .OnUpdate(delegate {
                coinText.text = GameManager.Instance.GetCoinString(coin);
            });
        DOVirtual.DelayedCall(1.2f, delegate {
            coinParticleCameraObject.SetActive(false);
            coinGainParticleCameraObject.SetActive(false);
        });
    }

    /// <summary>
    /// Only the first play sends anything. The event depends on the mode and on whether the score
    /// is positive: a score of 0 or less sends the zero-score event with no value, and a positive
    /// score is sent along with its event.
    /// </summary>
    private void SendAnalyticsEvents()
    {
        if (GameManager.Instance.playCount == 1)
        {
            if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE && GameManager.Instance.player.score <= 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_ClassicModeZeroScore");
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "ClassicModeZeroScore");
            }
            else if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE && GameManager.Instance.player.score <= 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_SoloRunZeroScore");
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "SoloRunZeroScore");
            }
            else if (GameManager.Instance.gameType == GameManager.GameType.CLASSIC && GameManager.Instance.player.score <= 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_EliminationZeroScore");
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "EliminationZeroScore");
            }
            else if (GameManager.Instance.gameType == GameManager.GameType.ONE_LEVEL_MODE && GameManager.Instance.player.score > 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_ClassicModeScore",
                    GameManager.Instance.player.score);
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "ClassicModeScore",
                    GameManager.Instance.player.score);
            }
            else if (GameManager.Instance.gameType == GameManager.GameType.FREE_MODE && GameManager.Instance.player.score > 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_SoloRunScore",
                    GameManager.Instance.player.score);
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "SoloRunScore",
                    GameManager.Instance.player.score);
            }
            else if (GameManager.Instance.gameType == GameManager.GameType.CLASSIC && GameManager.Instance.player.score > 0)
            {
                AnalyticUtility.SendEvent("GD_Player_FirstPlay_EliminationScore",
                    GameManager.Instance.player.score);
                AnalyticUtility.LogGD_PlayerEvent("FirstPlay", "EliminationScore",
                    GameManager.Instance.player.score);
            }
        }
    }
}
