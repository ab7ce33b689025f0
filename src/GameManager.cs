/*
 * Runs the snake game's session flow as a scene-wide singleton. Awake loads saved flags, picks
 * remote or default config strings, registers skins and caches each map's spawn points, targets
 * and derived speed, zoom and growth steps. StartGame builds a round for the elimination ladder,
 * solo free mode, one-level mode or a head-to-head rival round: it spawns pooled computer snakes,
 * hands out skins, colors and fail rounds, then runs a countdown coroutine that moves gameState
 * from PAUSED to GAME. Update ticks the round timer and re-ranks every snake each frame through
 * PrintScores. That ranking's listedIds list, best first and worst last, is what round ends,
 * revives, eliminations, crowns and skulls read. Ad results are queued back onto the main thread
 * and continue the flow, and GameOver resets every map and despawns pooled UI before returning to
 * the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DalraVo.TransportLayer;
using DalraVo;
using Firebase.Analytics;

/// <summary>
/// Many [HideInInspector] public fields are runtime state that the methods below rewrite every
/// round, so the values visible in the inspector are not necessarily the ones in play.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Keys passed to PoolManager.Spawn and Despawn; a despawn must use the same name as the spawn
    /// that produced the object, as GameOver does for arrow indicators and in-game leaderboard
    /// items.
    /// </summary>
    public static readonly string BodyPartPoolName = "BodyPart";
    public static readonly string SnakePoolName = "Snake";
    public static readonly string GainScoreTextPoolName = "GainScoreText";
    public static readonly string SnakeArrowIndicatorPoolName = "SnakeArrowIndicator";
    public static readonly string JoinedTextPoolName = "JoinedText";
    public static readonly string InGameLeaderboardItemPoolName = "InGameLeaderboardItem";
    public static readonly string LevelCompletedLeaderboardItemPoolName = "LevelCompletedLeaderboardItem";
    public static readonly string TargetParticlePoolName = "TargetParticle";

    /// <summary>
    /// Set by the first instance whose Awake runs; a later instance removes its own component
    /// instead of replacing this reference.
    /// </summary>
    public static GameManager Instance;
    public LayerMask snakeLayer;
    public LayerMask snakeBodyLayer;
    public LayerMask targetLayer;
    public Camera gameCamera;
    public Camera firstSceneCamera;
    public RectTransform canvasRectTransform;
    public GameObject gdprCanvas;
    public GameObject chooseColorObjects;
    public RemoteGameConfig remoteGameConfig;
    public RemoteAIConfig remoteAIConfig;
    public RemoteAIVersusConfig remoteAIVersusConfig;
    public RemoteLevelConfig remoteLevelConfig;
    public RemoteAdGoalParametersConfig remoteAdGoalParametersConfig;
    public Sprite tryAndroidSprite;
    public Sprite watchAdAndroidSprite;
    public Sprite watchAndroidSprite;

    /// <summary>
    /// Static, so the config strings assigned in Awake and on each RemoteSettings update live on
    /// the class rather than on a scene object; parsed values are read back through its
    /// gameConfigData, AIConfigData, AIVersusConfigData, levelConfigData and
    /// adGoalParametersConfigData members.
    /// </summary>
    public static RemoteConfigManager remoteConfigManager = new RemoteConfigManager();

    [Header("Configs")]
    public GameConfigs gameConfig;
    [System.Serializable]
    public class GameConfigs
    {
        public float freeModeRoundTime = 70f;
        public float freeModeExtraTime = 30f;
        public float versusModeRoundTime = 50f;
        public float oneLevelModeRoundTime = 70f;
        /// <summary>
        /// One entry per round of the elimination ladder, in order: round n (currentLevelCount,
        /// counted from 1) reads entry n - 1 for its round time, and the difference between
        /// neighbouring playerCount values is how many snakes drop out after a round.
        /// </summary>
        public List<LevelConfig> levelConfigList;

        public float cameraLerpFactor;
        public float rotationSpeedFactorMin;
        public float rotationSpeedFactorMax;
        public float meshFadeOutTime;
        public float respawnCooldown;
        public float bodyGainRatioFactor;
        public float multipleTargetsCountFactor;
        public float multipleTargetingAreaFactor;
        public float multipleTargetingStartTime;
        public float maxJoystickSize;

        public Level[] levels;
        public Level[] freeModeLevels;
        public Level tutorialLevel;

        /// <summary>
        /// Ranges for the per-snake loserAIScoreFactor, winnerAIScoreFactor and betterAIScoreFactor
        /// rolled by StartGame for ladder rounds; the oneLevel* ranges below take their place in
        /// one-level mode.
        /// </summary>
        public float betterAIMinFactor = 1.8f;
        public float betterAIMaxFactor = 2.2f;
        public float winnerAIMinFactor = 1.25f;
        public float winnerAIMaxFactor = 1.75f;
        public float loserAIMinFactor = 0.6f;
        public float loserAIMaxFactor = 0.9f;
        public float AIRandomScoreMinFactor = 0.5f;
        public float AIRandomScoreMaxFactor = 1f;
        public float AIRandomScoreIntervalMinFactor = 0.1f;
        public float AIRandomScoreIntervalMaxFactor = 0.3f;
        public float AIReviveScoreRate = 0.3f;
        public float AIReviveChance = 0.6f;
        public float loserAIRandomScoreFactor = 0.75f;

        /// <summary>
        /// Bounds that widen the head-to-head rival's betterAIScoreFactor from round
        /// versusAIIncreaseStartLevel onward, reaching the Max values after
        /// totalVersusLevelToReachMaxAI more rounds; the head-to-head branch of StartGame has a
        /// worked value.
        /// </summary>
        public float versusAILowLimitMin = 1.6f;
        public float versusAILowLimitMax = 1.85f;
        public float versusAIHighLimitMin = 2.1f;
        public float versusAIHighLimitMax = 2.6f;

        /// <summary>
        /// Rates and limits for the head-to-head rival's starting score, derived from
        /// lastScoreDifference; tier 1 applies while currentLevelCount is at most
        /// adjustScoreTier1MaxLevel and tier 2 after that.
        /// </summary>
        public float adjustScoreTier1Rate = 0.75f;
        public float adjustScoreTier2Rate = 0.4f;

        public float oneLevelBetterAIMinFactor = 1.8f;
        public float oneLevelBetterAIMaxFactor = 2.2f;
        public float oneLevelWinnerAIMinFactor = 1.25f;
        public float oneLevelWinnerAIMaxFactor = 1.75f;
        public float oneLevelLoserAIMinFactor = 0.6f;
        public float oneLevelLoserAIMaxFactor = 0.9f;

        public int ratePopupShowLevel = 5;
        public int ratePopupShowPlayCount = 5;
        public int totalVersusLevelToReachMaxAI = 15;

        public int versusAIIncreaseStartLevel = 20;

        public int adjustScoreTier1MaxLevel = 20;
        public int adjustScoreTier1Limit = 5000;
        public int adjustScoreTier1Score = -5000;
        public int adjustScoreTier2Limit = 10000;
        public int adjustScoreTier2MinScore = -5000;
        public int adjustScoreTier2MaxScore = 5000;
        public int nonAdjustScoreMin = -5000;
        public int nonAdjustScoreMax = 5000;
        public int oneLevelModePlayerCount = 8;

        /// <summary>
        /// Replaced from remote data on every RemoteSettings update through
        /// UpdateGameTypeForAfterTutorial.
        /// </summary>
        public StartGameType gameTypeAfterTutorial = StartGameType.ONE_LEVEL;
        public int soloAndClassicModeSpecialOfferGap = 3;

        /// <summary>
        /// Number of extra parts passed to the player's LevelUp right after a play start when the
        /// start-bigger reward is pending.
        /// </summary>
        public int startBiggerExtraPart = 7;

        public bool adjustScoreInVersusMode = true;

        public bool isVersusModeEnabled = true;

        /// <summary>
        /// Mode button positions, replaced from remote data on every RemoteSettings update by
        /// UpdateModeButtons.
        /// </summary>
        public int classicButtonIndex = 2;
        public int soloRunButtonIndex = 1;
        public int eliminationButtonIndex = 0;

        public bool isActiveRateMainMenu;
        public string[] tipTextArray;

        public List<BadgeQuest> badgeQuestList;

        /// <summary>
        /// One ratio per growth checkpoint; InitializeLevels turns each entry into a
        /// BodyGainRatioPoint spread between a map's startLevel and maxLevel, so this array's
        /// length sets how many checkpoints every map gets.
        /// </summary>
        public float[] bodyGainRatioArray;

        public List<int> specialOfferLevelIdList;

        public float snakeEatAccelerationFactor = 1.6f;
        public float snakeMinEatSpeedTime = 0.5f;
        public float snakeMaxEatSpeedTime = 2.5f;
        public float snakeAccelerationTime = 0.05f;
        public int maxEatenObjectCountForAcceleration = 5;
    }
    [Space]
    public Snake player;
    [System.Serializable]
    public class CoinParameters
    {
        public int rewardCoinForEliminationLevel = 100;
        public int rewardCoinForSoloRun = 200;
        public int rewardCoinForClassicMode = 200;
        public int[] eliminationPlacementForExtraCoin = { 3 };
        public int[] extraCoinForEliminationPlacement = {100 };
        public int[] soloPercentageForExtraCoin = { 70 };
        public int[] extraCoinForSoloPercentage = { 100 };
        public int[] classicPlacementForExtraCoin = { 3 };
        public int[] extraCoinForClassicPlacement = { 100 };
    }
    public CoinParameters coinParameters;
    public AppTrackingAnalyticUtility.AdGoalParameters appTrackingAdGoalParameters;

    [HideInInspector]
    public PlayerController playerController;

    [HideInInspector]
    public float roundTimer;
    [HideInInspector]
    public float respawnTimer;

    private GameObject tempObject;
    private int nextId;
    /// <summary>
    /// 1-based rank of the player, rewritten by each PrintScores call and copied into
    /// playerPlacement when a round ends.
    /// </summary>
    private int playerRank;
    /// <summary>
    /// Index into levels or freeModeLevels for the map in play; it is clamped and sometimes drawn
    /// at random, so it does not move in step with currentLevelCount.
    /// </summary>
    private int currentlevelId;
    /// <summary>
    /// Makes StartGame copy remote values into gameConfig only on its first call in this instance.
    /// </summary>
    private bool isFirstStartGame = true;

    /// <summary>
    /// Copy of each computer snake's failLevelId, indexed like snakeList before the player is put
    /// at its front.
    /// </summary>
    public int[] failLevelIds;

    [HideInInspector]
    public bool lastSkinUnlockIsPopup = true;

    public CameraController cameraController;
    public SnakeProperties[] snakeProperties;
    /// <summary>
    /// Color indexes into snakeProperties still free for computer snakes wearing the default skin;
    /// built by StartGame and given back or taken by UnlockSkin.
    /// </summary>
    private List<int> avaliableSnakePropertiesIndexList;

    [HideInInspector]
    public List<SkinController> skinsList;
    [HideInInspector]
    public List<SkinController> adSkinsList;
    /// <summary>
    /// Shuffled pool of skins not yet handed to a computer snake this run; snakes take from the
    /// front as they spawn.
    /// </summary>
    private List<SkinController> avaliableSkinList;
    /// <summary>
    /// Every snake of the round; in ladder and one-level runs the player sits at index 0.
    /// PrintScores reads it each frame to build the ranking.
    /// </summary>
    [HideInInspector]
    public List<Snake> snakeList;

    [HideInInspector]
    public List<SnakeArrowIndicator> snakeArrowIndicatorList = new List<SnakeArrowIndicator>();
    [HideInInspector]
    public List<InGameLeaderboardItem> leaderboardItemList = new List<InGameLeaderboardItem>();

    [HideInInspector]
    public int playerPlacement;

    public enum GameState
    {
        MENU,
        TUTORIAL,
        GAME,
        TIME_OUT,
        PAUSED
    }

    public GameState gameState;

    public enum GameType
    {
        CLASSIC,
        FREE_MODE,
        ONE_LEVEL_MODE,
        FinishFirstToSixtyThousand,
    }

    public GameType gameType;

    public enum BetterAISetting
    {
        NONE,
        SINGLE,
        DOUBLE,
    }

    /// <summary>
    /// One entry per ladder round, rolled by StartGame so that no two neighbouring rounds get the
    /// same value.
    /// </summary>
    public BetterAISetting[] betterAISettingsOfLevels;

    [HideInInspector]
    public int lastEarnedBadgeIndex;
    /// <summary>
    /// 1-based round number of the current run: set to 1 by a new ladder or one-level start, raised
    /// by NextLevel and by the elimination revive, and above levelConfigList.Count once
    /// head-to-head rounds begin.
    /// </summary>
    [HideInInspector]
    public int currentLevelCount;
    [HideInInspector]
    public int tempWinStreak;
    [HideInInspector]
    public int playCount;
    /// <summary>
    /// Player score minus the score of the snake last ended by CheckEliminatedSnake; read when the
    /// next head-to-head rival's score is set.
    /// </summary>
    [HideInInspector]
    public int lastScoreDifference;
    [HideInInspector]
    public int equipChanceTotalValue;
    /// <summary>
    /// How many bottom-ranked snakes drop out when the round ends; it decides the skulls in
    /// PrintScores, who advances in Update and which snakes CheckEliminatedSnake ends.
    /// </summary>
    [HideInInspector]
    public int eliminatedSnakeCount;

    [HideInInspector]
    public bool canShowClaimReward;

    [HideInInspector]
    public bool canShowEarnedBadge;

    [HideInInspector]
    public bool isRated;

    [HideInInspector]
    public bool isFirstPlayForClassicMode;

    [HideInInspector]
    public bool isFirstPlayForSoloRun;

    [HideInInspector]
    public bool isFirstPlayForElimination;

    [HideInInspector]
    public bool isInTrySkinMode;

    /// <summary>
    /// Set by the startBigger rewarded-ad result and cleared by the next play start, which then
    /// grows the player.
    /// </summary>
    [HideInInspector]
    public bool isStartBiggerReady;

    [HideInInspector]
    public SkinController defaultSkin;
    [HideInInspector]
    public SkinController trySkin;

    [HideInInspector]
    public SkinController lastOfferSkin;

    /// <summary>
    /// Filled from the nickNames text resource in Start and sampled for computer snake names; Start
    /// adds to it without creating it, so it relies on the serialized list instance.
    /// </summary>
    [HideInInspector]
    public List<string> pNames;

    public Shader transparentShader;

    public TutorialLines tutorialLines;
    public TutorialControls tutorialControls;

    /// <summary>
    /// Counts up from 0 after a first Escape press; while it is below backButtonCooldown a second
    /// press quits.
    /// </summary>
    private float backButtonTimer;
    /// <summary>
    /// Countdown to the next refresh of the lowest-ranked name shown beside the round timer; it
    /// starts at 5.5 seconds per round and then repeats every 0.5 seconds.
    /// </summary>
    private float nameUpdateTimer;
    public WaitForSeconds pieceSlideWFS;
    public WaitForSeconds reflectCooldownWFS;

    public Transform skinsParent;
    public Transform firstSpawnTransformForClassic;
    public Transform firstSpawnTransformForElimination;
    public Transform firstSpawnTransformForSoloRun;

    private bool backButtonPressed;
    private bool isNotificationPermissionShown;
    /// <summary>
    /// Latched by the tier-2 head-to-head score rule once the scaled score gap is no longer above
    /// adjustScoreTier2Limit; afterwards rivals get a random offset. Cleared by each new ladder or
    /// one-level start.
    /// </summary>
    private bool randomScoreDiffEnabled;
    /// <summary>
    /// Index into currentLevel.spawnPoints where the player starts; SetRandomPositionAndRotation
    /// places the other snakes relative to it.
    /// </summary>
    private int playerSpawnIndex;
    public string closeToastText;
    public float backButtonCooldown;

    /// <summary>
    /// Map used by the round in play; GetRandomCameraMenuPos also overwrites it when the menu
    /// camera point is chosen.
    /// </summary>
    private Level currentLevel;
    /// <summary>
    /// Scratch fields shared by several methods; each holds whatever its last writer set, so read
    /// them only right after assigning them.
    /// </summary>
    private SkinController tempSkinController;
    private Snake tempSnake;
    private Vector3 spawnPosition;
    private Quaternion spawnRotation;
    private SnakeArrowIndicator tempSnakeArrowIndicator;
    private InGameLeaderboardItem tempLeaderboardItem;
    private string scoreString;
    private string coinString;
    /// <summary>
    /// Scratch values for the selection sort in PrintScores.
    /// </summary>
    private int max;
    private int maxIndex;
    private int tempScore;
    private int tempId;
    private string tempName;

    /// <summary>
    /// Android Java handles, rebuilt on every ShowToast call.
    /// </summary>
    private AndroidJavaObject currentActivity;
    private AndroidJavaObject context;
    private AndroidJavaObject javaString;
    private AndroidJavaObject toast;
    private AndroidJavaClass UnityPlayer;
    private AndroidJavaClass Toast;

    /// <summary>
    /// Ad callbacks are queued onto Unity's main thread through the dispatcher, so the handler can
    /// touch UI and scene objects; it runs later on the main thread, not inside this call.
    /// </summary>
    void AdManager_OnRewardedAdResultCall(string unitId, string from, AdResult result)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            OnRewardedVideoShowEvent_Handler(unitId, from, result);
        });
    }
    
    void OnInterstitialShowEventCall(string unitId, AdResult result)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            OnInterstitialShowEvent_Handler(unitId, result);
        });
    }

    /// <summary>
    /// Sets up the singleton, frame rate, saved flags, remote config strings, ad subscriptions,
    /// skins and the cached map data. It runs before Start, which needs skinsList, defaultSkin and
    /// the map caches to be ready.
    /// </summary>
    private void Awake()
    {
        // Only the first instance stays. A later one destroys this component, not its GameObject,
        // and returns before any subscription, so it never receives ad events.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }

        // Turning vSync off lets the 60 frames-per-second target take effect, since Unity ignores
        // targetFrameRate while vSync is on.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        // Reserves DOTween room for 500 tweeners and 312 sequences up front, so the tween pools do
        // not have to grow during play.
        DOTween.SetTweensCapacity(500, 312);
        MoreMountains.NiceVibrations.MMVibrationManager.iOSInitializeHaptics();

        // The controller is cached once; every start, stop and revive path goes through it to stop
        // movement or to enable or disable input.
        playerController = player.GetComponent<PlayerController>();

        // Each first-play flag reads 0 until a start path stores 1, so all are true on a fresh
        // install; StartGame uses the fixed first spawn point only when playCount is also 0.
        playCount = PlayerPrefs.GetInt("PlayCount", 0);
        isFirstPlayForClassicMode = (PlayerPrefs.GetInt("IsFirstPlayForClassicMode", 0) == 0);
        isFirstPlayForSoloRun = (PlayerPrefs.GetInt("isFirstPlayForSoloRun", 0) == 0);
        isFirstPlayForElimination = (PlayerPrefs.GetInt("isFirstPlayForElimination", 0) == 0);
        isNotificationPermissionShown = PlayerPrefs.GetInt("IsNotificationPermissionShown", 0) != 0;

        // A saved badge quest index at or past the end of badgeQuestList is handed to
        // NextBadgeQuest before anything reads it.
        if (SaveManager.Instance.state.nextBadgeQuestIndex >= gameConfig.badgeQuestList.Count)
        {
            SaveManager.Instance.NextBadgeQuest();
        }

        // The interstitial handler stays subscribed for this instance's lifetime and is removed in
        // OnDestroy.
        TransportLayer.AdManager.OnInterstitialShowEvent += OnInterstitialShowEventCall;
        TransportLayer.SocialPlatformManager.AuthenticateCallback += SocialPlatformUtility.SocialPlatformManager_AuthenticateCallback;

        // All five remote strings follow the same rule: the remote value is used when its key
        // exists and is non-empty, otherwise the config asset's defaultSettings.
        if (!RemoteSettings.HasKey(remoteGameConfig.remoteSettingsKey) || String.IsNullOrEmpty(RemoteSettings.GetString(remoteGameConfig.remoteSettingsKey)))
        {
            remoteConfigManager.GameConfigEncryptedString = remoteGameConfig.defaultSettings;
        }
        else
        {
            remoteConfigManager.GameConfigEncryptedString = RemoteSettings.GetString(remoteGameConfig.remoteSettingsKey);
        }

        if (!RemoteSettings.HasKey(remoteAIConfig.remoteSettingsKey) || String.IsNullOrEmpty(RemoteSettings.GetString(remoteAIConfig.remoteSettingsKey)))
        {
            remoteConfigManager.AIConfigEncryptedString = remoteAIConfig.defaultSettings;
        }
        else
        {
            remoteConfigManager.AIConfigEncryptedString = RemoteSettings.GetString(remoteAIConfig.remoteSettingsKey);
        }

        if (!RemoteSettings.HasKey(remoteAIVersusConfig.remoteSettingsKey) || String.IsNullOrEmpty(RemoteSettings.GetString(remoteAIVersusConfig.remoteSettingsKey)))
        {
            remoteConfigManager.AIVersusConfigEncryptedString = remoteAIVersusConfig.defaultSettings;
        }
        else
        {
            remoteConfigManager.AIVersusConfigEncryptedString = RemoteSettings.GetString(remoteAIVersusConfig.remoteSettingsKey);
        }

        if (!RemoteSettings.HasKey(remoteLevelConfig.remoteSettingsKey) || String.IsNullOrEmpty(RemoteSettings.GetString(remoteLevelConfig.remoteSettingsKey)))
        {
            remoteConfigManager.LevelConfigEncryptedString = remoteLevelConfig.defaultSettings;
        }
        else
        {
            remoteConfigManager.LevelConfigEncryptedString = RemoteSettings.GetString(remoteLevelConfig.remoteSettingsKey);
        }

        if (!RemoteSettings.HasKey(remoteAdGoalParametersConfig.remoteSettingsKey) || String.IsNullOrEmpty(RemoteSettings.GetString(remoteAdGoalParametersConfig.remoteSettingsKey)))
        {
            remoteConfigManager.AdGoalParametersConfigEncryptedString = remoteAdGoalParametersConfig.defaultSettings;
        }
        else
        {
            remoteConfigManager.AdGoalParametersConfigEncryptedString = RemoteSettings.GetString(remoteAdGoalParametersConfig.remoteSettingsKey);
        }

        // On every later remote update the five strings are reassigned straight from
        // RemoteSettings, without the empty-string fallback, and the rate button, mode button
        // indexes, after-tutorial game type and ad goal parameters are refreshed. The map and AI
        // values copied by UpdateRemoteConfig are not refreshed here; they are read only on the
        // first StartGame.
        RemoteSettings.Updated += () =>
        {
            remoteConfigManager.GameConfigEncryptedString = RemoteSettings.GetString(remoteGameConfig.remoteSettingsKey);
            remoteConfigManager.AIConfigEncryptedString = RemoteSettings.GetString(remoteAIConfig.remoteSettingsKey);
            remoteConfigManager.AIVersusConfigEncryptedString = RemoteSettings.GetString(remoteAIVersusConfig.remoteSettingsKey);
            remoteConfigManager.LevelConfigEncryptedString = RemoteSettings.GetString(remoteLevelConfig.remoteSettingsKey);
            remoteConfigManager.AdGoalParametersConfigEncryptedString = RemoteSettings.GetString(remoteAdGoalParametersConfig.remoteSettingsKey);
            UpdateRateButtonFromRemote();
            UpdateModeButtons();
            UpdateGameTypeForAfterTutorial();
            UpdateAdGoalParameters();
        };

        UIManager.Instance.skinsPanel.watchAdButton.image.sprite = watchAdAndroidSprite;
        UIManager.Instance.skinsPanel.tryButton.image.sprite = tryAndroidSprite;
        UIManager.Instance.offerSkinPanel.watchButton.image.sprite = watchAndroidSprite;
        UIManager.Instance.revivePanel.okButton.image.sprite = watchAndroidSprite;

        skinsList = new List<SkinController>();
        adSkinsList = new List<SkinController>();

        // Each child of skinsParent becomes one skin in child order, so skinsList[i] is the skin
        // just added. A skin without a saved status gets a new one, with true passed for every
        // skin except the default. An existing status is copied into the skin's isLocked, after
        // SetSkinIsLocked(false) for the default skin.
        for (int i = 0; i < skinsParent.childCount; i++)
        {
            SkinController skinController = skinsParent.GetChild(i).GetComponent<SkinController>();                              
            skinsList.Add(skinController);

            SaveState.SkinStatus tempSkinStatus = SaveManager.Instance.state.skinStatusList.Find(s => s.UUID == skinsList[i].UUID);
            if (tempSkinStatus == null)
            {
                if (skinsList[i].isDefaultSkin)
                {
                    SaveManager.Instance.AddSkinStatus(skinsList[i].UUID, false);
                }
                else
                {
                    SaveManager.Instance.AddSkinStatus(skinsList[i].UUID, true);
                }
            }
            else
            {
                if (skinsList[i].isDefaultSkin)
                {
                    SaveManager.Instance.SetSkinIsLocked(skinsList[i].UUID, false);
                }

                skinsList[i].isLocked = tempSkinStatus.isLocked;
            }

            // Skins with a watch-ad requirement are also collected in adSkinsList.
            if (skinsList[i].watchAdCount > 0)
            {
                adSkinsList.Add(skinsList[i]);
            }
        }

        // A negative opened-days count marks a save that has never recorded a launch. Otherwise
        // the count rises at most once per calendar day: last opened yesterday and opened today
        // adds one, while a second launch today changes nothing.
        if (SaveManager.Instance.GetGameOpenedDaysCount() < 0)
        {
            SaveManager.Instance.IncreaseGameOpenedDaysCount();
            SaveManager.Instance.SetLastGameOpenedDate(System.DateTime.Today);
        }
        else
        {
            if (SaveManager.Instance.GetLastGameOpenedDate().Date < System.DateTime.Today)
            {
                SaveManager.Instance.IncreaseGameOpenedDaysCount();
                SaveManager.Instance.SetLastGameOpenedDate(System.DateTime.Today);
            }
        }

        //Claim first badge
        SaveManager.Instance.UnlockedBadge(0);

        // defaultSkin is the first skin flagged isDefaultSkin; it becomes the selected skin when
        // the save has none, so at least one child must carry that flag.
        defaultSkin = skinsList.Find(s => s.isDefaultSkin);

        if (String.IsNullOrEmpty(SaveManager.Instance.state.selectedSkinUUID))
        {
            SaveManager.Instance.SetSelectedSkinUUID(defaultSkin.UUID);
        }

        // Map caches are built last; Start and StartGame read the spawn points, targets, colliders
        // and derived values it fills.
        InitializeLevels();
    }

    /// <summary>
    /// Replaces the whole ad goal parameter object with the parsed remote data; called on the first
    /// StartGame and on every remote update.
    /// </summary>
    private void UpdateAdGoalParameters()
    {
        appTrackingAdGoalParameters = remoteConfigManager.adGoalParametersConfigData;
    }

    /// <summary>
    /// Copies the remote rate-button flag into gameConfig and shows or hides the main menu rate
    /// button to match.
    /// </summary>
    private void UpdateRateButtonFromRemote()
    {
        gameConfig.isActiveRateMainMenu = remoteConfigManager.gameConfigData.isActiveRateMainMenu;
        UIManager.Instance.mainPanel.SetActiveRateButton(gameConfig.isActiveRateMainMenu);
    }

    private void UpdateModeButtons()
    {
        gameConfig.classicButtonIndex = remoteConfigManager.gameConfigData.classicButtonIndex;
        gameConfig.soloRunButtonIndex = remoteConfigManager.gameConfigData.soloRunButtonIndex;
        gameConfig.eliminationButtonIndex = remoteConfigManager.gameConfigData.eliminationButtonIndex;
    }

    private void UpdateGameTypeForAfterTutorial()
    {
        gameConfig.gameTypeAfterTutorial = remoteConfigManager.gameConfigData.gameTypeAfterTutorial;
    }

    /// <summary>
    /// Copies remote ladder entries, round times, offer settings, AI factors and versus
    /// score-adjustment values over the inspector defaults. StartGame calls it only on its first
    /// call, so a remote update later in the session does not reach these fields.
    /// </summary>
    private void UpdateRemoteConfig()
    {
        gameConfig.levelConfigList = remoteConfigManager.levelConfigData.levelConfigList;

        gameConfig.ratePopupShowLevel = remoteConfigManager.gameConfigData.ratePopupShowLevel;
        gameConfig.ratePopupShowPlayCount = remoteConfigManager.gameConfigData.ratePopupShowPlayCount;
        gameConfig.specialOfferLevelIdList = remoteConfigManager.gameConfigData.specialOfferLevelIdList;

        gameConfig.isVersusModeEnabled = remoteConfigManager.gameConfigData.isVersusModeEnabled;
        gameConfig.versusModeRoundTime = remoteConfigManager.gameConfigData.versusModeRoundTime;
        gameConfig.oneLevelModePlayerCount = remoteConfigManager.gameConfigData.oneLevelModePlayerCount;
        gameConfig.oneLevelModeRoundTime = remoteConfigManager.gameConfigData.oneLevelModeRoundTime;

        gameConfig.freeModeRoundTime = remoteConfigManager.gameConfigData.freeModeRoundTime;
        gameConfig.freeModeExtraTime = remoteConfigManager.gameConfigData.freeModeExtraTime;
        
        gameConfig.soloAndClassicModeSpecialOfferGap = remoteConfigManager.gameConfigData.soloAndClassicModeSpecialOfferGap;

        gameConfig.startBiggerExtraPart = remoteConfigManager.gameConfigData.startBiggerExtraPart;

        gameConfig.betterAIMinFactor = remoteConfigManager.AIConfigData.beAIMiFa;
        gameConfig.betterAIMaxFactor = remoteConfigManager.AIConfigData.beAIMaFa;
        gameConfig.winnerAIMinFactor = remoteConfigManager.AIConfigData.wiAIMiFa;
        gameConfig.winnerAIMaxFactor = remoteConfigManager.AIConfigData.wiAIMaFa;
        gameConfig.loserAIMinFactor = remoteConfigManager.AIConfigData.losAIMiFa;
        gameConfig.loserAIMaxFactor = remoteConfigManager.AIConfigData.losAIMaFa;
        gameConfig.AIRandomScoreMinFactor = remoteConfigManager.AIConfigData.AIRnScMiFa;
        gameConfig.AIRandomScoreMaxFactor = remoteConfigManager.AIConfigData.AIRnScMaFa;
        gameConfig.AIRandomScoreIntervalMinFactor = remoteConfigManager.AIConfigData.AIRnScIntMiFa;
        gameConfig.AIRandomScoreIntervalMaxFactor = remoteConfigManager.AIConfigData.AIRnScIntMaFa;
        gameConfig.loserAIRandomScoreFactor = remoteConfigManager.AIConfigData.loAIRnScFa;

        gameConfig.oneLevelBetterAIMinFactor = remoteConfigManager.AIConfigData.OLBeAIMiFa;
        gameConfig.oneLevelBetterAIMaxFactor = remoteConfigManager.AIConfigData.OLBeAIMaFa;
        gameConfig.oneLevelWinnerAIMinFactor = remoteConfigManager.AIConfigData.OLWiAIMiFa;
        gameConfig.oneLevelWinnerAIMaxFactor = remoteConfigManager.AIConfigData.OLWiAIMaFa;
        gameConfig.oneLevelLoserAIMinFactor = remoteConfigManager.AIConfigData.OLLosAIMiFa;
        gameConfig.oneLevelLoserAIMaxFactor = remoteConfigManager.AIConfigData.OLLosAIMaFa;

        gameConfig.versusAILowLimitMin = remoteConfigManager.AIVersusConfigData.vsAILowLiMi;
        gameConfig.versusAILowLimitMax = remoteConfigManager.AIVersusConfigData.vsAILowLiMa;
        gameConfig.versusAIHighLimitMin = remoteConfigManager.AIVersusConfigData.vsAIHiLiMi;
        gameConfig.versusAIHighLimitMax = remoteConfigManager.AIVersusConfigData.vsAIHiLiMa;
        gameConfig.totalVersusLevelToReachMaxAI = remoteConfigManager.AIVersusConfigData.toVsLeToReMaAI;
        gameConfig.versusAIIncreaseStartLevel = remoteConfigManager.AIVersusConfigData.vsAIIncStLe;

        gameConfig.adjustScoreInVersusMode = remoteConfigManager.AIVersusConfigData.ASInVsMo;
        gameConfig.adjustScoreTier1Rate = remoteConfigManager.AIVersusConfigData.ASTi1Ra;
        gameConfig.adjustScoreTier2Rate = remoteConfigManager.AIVersusConfigData.ASTi2Ra;
        gameConfig.adjustScoreTier1MaxLevel = remoteConfigManager.AIVersusConfigData.ASTi1MaLe;
        gameConfig.adjustScoreTier1Limit = remoteConfigManager.AIVersusConfigData.ASTi1Li;
        gameConfig.adjustScoreTier1Score = remoteConfigManager.AIVersusConfigData.ASTi1Sc;
        gameConfig.adjustScoreTier2Limit = remoteConfigManager.AIVersusConfigData.ASTi2Li;
        gameConfig.adjustScoreTier2MinScore = remoteConfigManager.AIVersusConfigData.ASTi2MiSc;
        gameConfig.adjustScoreTier2MaxScore = remoteConfigManager.AIVersusConfigData.ASTi2MaSc;
        gameConfig.nonAdjustScoreMin = remoteConfigManager.AIVersusConfigData.noASMi;
        gameConfig.nonAdjustScoreMax = remoteConfigManager.AIVersusConfigData.noASMa;
    }

    /// <summary>
    /// Returns how many computer snakes a ladder or one-level start spawns, not counting the
    /// player. One-level mode uses oneLevelModePlayerCount - 1, e.g. 8 gives 7. Otherwise the first
    /// ladder round's playerCount is clamped: above 8 gives 7, below 2 gives 1, else playerCount -
    /// 1, e.g. 6 gives 5. Setup code calls it many times, so its inputs must not change mid-setup.
    /// </summary>
    public int GetSpawnHumanCount()
    {
        if (gameType == GameType.ONE_LEVEL_MODE)
        {
            return gameConfig.oneLevelModePlayerCount - 1;
        }

        if (gameConfig.levelConfigList[0].playerCount > 8)
        {
            return 7;
        }
        else if (gameConfig.levelConfigList[0].playerCount < 2)
        {
            return 1;
        }

        return gameConfig.levelConfigList[0].playerCount - 1;
    }

    /// <summary>
    /// Fills every map's runtime caches from its scene hierarchy and derives per-step values.
    /// spawnPoints and cameraMenuPositions follow child order, which is what lets StartGame turn a
    /// transform's sibling index into a spawn index.
    /// </summary>
    private void InitializeLevels()
    {
        for (int i = 0; i < gameConfig.levels.Length; i++)
        {
            gameConfig.levels[i].spawnPoints = new Transform[gameConfig.levels[i].spawnPointParent.childCount];

            for (int j = 0; j < gameConfig.levels[i].spawnPoints.Length; j++)
            {
                gameConfig.levels[i].spawnPoints[j] = gameConfig.levels[i].spawnPointParent.GetChild(j);
            }

            gameConfig.levels[i].cameraMenuPositions = new Transform[gameConfig.levels[i].cameraMenuPositionParent.childCount];

            for (int j = 0; j < gameConfig.levels[i].cameraMenuPositions.Length; j++)
            {
                gameConfig.levels[i].cameraMenuPositions[j] = gameConfig.levels[i].cameraMenuPositionParent.GetChild(j);
            }

            // Targets are collected once from levelParent; their eatScore values are summed, and
            // the mean is taken with float division.
            gameConfig.levels[i].targetArray = gameConfig.levels[i].levelParent.GetComponentsInChildren<Target>();

            for (int j = 0; j < gameConfig.levels[i].targetArray.Length; j++)
            {
                gameConfig.levels[i].totalTargetEatScore += gameConfig.levels[i].targetArray[j].eatScore;
            }

            gameConfig.levels[i].targetEatScoreMean = gameConfig.levels[i].totalTargetEatScore / gameConfig.levels[i].targetArray.Length;

            // Per-step differences between first and last values. Example: firstSpeed 10,
            // lastSpeed 6, maxLevel 5 gives (10 - 6) / 4 = 1 per level. Zoom divides by maxLevel -
            // startLevel instead, e.g. zoom 10 to 20 over levels 1 to 11 gives 1 per level.
            gameConfig.levels[i].movementSpeedDifference = (gameConfig.levels[i].firstSpeed - gameConfig.levels[i].lastSpeed) / (gameConfig.levels[i].maxLevel - 1);
            gameConfig.levels[i].cameraOffsetFactorIncrease = (gameConfig.levels[i].maxZoom - gameConfig.levels[i].minZoom) / (gameConfig.levels[i].maxLevel - gameConfig.levels[i].startLevel);
            gameConfig.levels[i].snakeBodyScaleDifference = (gameConfig.levels[i].firstScale - gameConfig.levels[i].lastScale) / (gameConfig.levels[i].maxLevel - 1);

            // Spreads the bodyGainRatioArray entries over the map's level range. The step
            // (maxLevel - startLevel) / (count - 1) uses integer division, and the first point
            // sits one step above startLevel. Example: startLevel 1, maxLevel 20 and four ratios
            // give a step of 19 / 3 = 6 and points at 7, 13 and 19, with the last pinned to 20.
            // With a single ratio the last-entry check matches first, so the count - 1 divisor is
            // never reached.
            gameConfig.levels[i].bodyGainRatioPoints = new BodyGainRatioPoint[gameConfig.bodyGainRatioArray.Length];
            for (int j = 0; j < gameConfig.levels[i].bodyGainRatioPoints.Length; j++)
            {
                gameConfig.levels[i].bodyGainRatioPoints[j] = new BodyGainRatioPoint();

                if (j == gameConfig.levels[i].bodyGainRatioPoints.Length - 1)
                {
                    gameConfig.levels[i].bodyGainRatioPoints[j].level = gameConfig.levels[i].maxLevel;
                }
                else
                {
                    gameConfig.levels[i].bodyGainRatioPoints[j].level = gameConfig.levels[i].startLevel + (gameConfig.levels[i].maxLevel - gameConfig.levels[i].startLevel) / (gameConfig.levels[i].bodyGainRatioPoints.Length - 1) * (j + 1);
                }

                gameConfig.levels[i].bodyGainRatioPoints[j].ratio = gameConfig.bodyGainRatioArray[j];
            }

            // Static object colliders start disabled on every map; StartGame enables them only for
            // the map in play and ClearCurrentLevel turns them off again.
            gameConfig.levels[i].staticObjectsColliderArray = gameConfig.levels[i].levelStaticObjectsParent.GetComponentsInChildren<Collider>();

            for (int j = 0; j < gameConfig.levels[i].staticObjectsColliderArray.Length; j++)
            {
                gameConfig.levels[i].staticObjectsColliderArray[j].enabled = false;
            }

            // Mesh renderers of the hidden objects and their children are gathered here; start
            // paths and GameOver turn them on, and the countdown coroutines turn them off once a
            // round is running.
            for (int j = 0; j < gameConfig.levels[i].hiddenObjectArray.Length; j++)
            {
                gameConfig.levels[i].hiddenMeshRendererList.AddRange(gameConfig.levels[i].hiddenObjectArray[j].GetComponents<MeshRenderer>());
                gameConfig.levels[i].hiddenMeshRendererList.AddRange(gameConfig.levels[i].hiddenObjectArray[j].GetComponentsInChildren<MeshRenderer>());
            }

            gameConfig.levels[i].targetIconArray = gameConfig.levels[i].levelParent.GetComponentsInChildren<TargetIcon>();
        }

        // Free-mode maps get the same caches, except that no eat-score total or mean is computed
        // for them.
        for (int i = 0; i < gameConfig.freeModeLevels.Length; i++)
        {
            gameConfig.freeModeLevels[i].spawnPoints = new Transform[gameConfig.freeModeLevels[i].spawnPointParent.childCount];

            for (int j = 0; j < gameConfig.freeModeLevels[i].spawnPoints.Length; j++)
            {
                gameConfig.freeModeLevels[i].spawnPoints[j] = gameConfig.freeModeLevels[i].spawnPointParent.GetChild(j);
            }

            gameConfig.freeModeLevels[i].cameraMenuPositions = new Transform[gameConfig.freeModeLevels[i].cameraMenuPositionParent.childCount];

            for (int j = 0; j < gameConfig.freeModeLevels[i].cameraMenuPositions.Length; j++)
            {
                gameConfig.freeModeLevels[i].cameraMenuPositions[j] = gameConfig.freeModeLevels[i].cameraMenuPositionParent.GetChild(j);
            }

            gameConfig.freeModeLevels[i].targetArray = gameConfig.freeModeLevels[i].levelParent.GetComponentsInChildren<Target>();

            gameConfig.freeModeLevels[i].movementSpeedDifference = (gameConfig.freeModeLevels[i].firstSpeed - gameConfig.freeModeLevels[i].lastSpeed) / (gameConfig.freeModeLevels[i].maxLevel - 1);
            gameConfig.freeModeLevels[i].cameraOffsetFactorIncrease = (gameConfig.freeModeLevels[i].maxZoom - gameConfig.freeModeLevels[i].minZoom) / (gameConfig.freeModeLevels[i].maxLevel - gameConfig.freeModeLevels[i].startLevel);
            gameConfig.freeModeLevels[i].snakeBodyScaleDifference = (gameConfig.freeModeLevels[i].firstScale - gameConfig.freeModeLevels[i].lastScale) / (gameConfig.freeModeLevels[i].maxLevel - 1);

            gameConfig.freeModeLevels[i].bodyGainRatioPoints = new BodyGainRatioPoint[gameConfig.bodyGainRatioArray.Length];
            for (int j = 0; j < gameConfig.freeModeLevels[i].bodyGainRatioPoints.Length; j++)
            {
                gameConfig.freeModeLevels[i].bodyGainRatioPoints[j] = new BodyGainRatioPoint();

                if (j == gameConfig.freeModeLevels[i].bodyGainRatioPoints.Length - 1)
                {
                    gameConfig.freeModeLevels[i].bodyGainRatioPoints[j].level = gameConfig.freeModeLevels[i].maxLevel;
                }
                else
                {
                    gameConfig.freeModeLevels[i].bodyGainRatioPoints[j].level = gameConfig.freeModeLevels[i].startLevel + (gameConfig.freeModeLevels[i].maxLevel - gameConfig.freeModeLevels[i].startLevel) / (gameConfig.freeModeLevels[i].bodyGainRatioPoints.Length - 1) * (j + 1);
                }

                gameConfig.freeModeLevels[i].bodyGainRatioPoints[j].ratio = gameConfig.bodyGainRatioArray[j];
            }

            gameConfig.freeModeLevels[i].staticObjectsColliderArray = gameConfig.freeModeLevels[i].levelStaticObjectsParent.GetComponentsInChildren<Collider>();

            for (int j = 0; j < gameConfig.freeModeLevels[i].staticObjectsColliderArray.Length; j++)
            {
                gameConfig.freeModeLevels[i].staticObjectsColliderArray[j].enabled = false;
            }

            for (int j = 0; j < gameConfig.freeModeLevels[i].hiddenObjectArray.Length; j++)
            {
                gameConfig.freeModeLevels[i].hiddenMeshRendererList.AddRange(gameConfig.freeModeLevels[i].hiddenObjectArray[j].GetComponents<MeshRenderer>());
                gameConfig.freeModeLevels[i].hiddenMeshRendererList.AddRange(gameConfig.freeModeLevels[i].hiddenObjectArray[j].GetComponentsInChildren<MeshRenderer>());
            }

            gameConfig.freeModeLevels[i].targetIconArray = gameConfig.freeModeLevels[i].levelParent.GetComponentsInChildren<TargetIcon>();
        }

        // The tutorial map only gets the derived speed, zoom, scale and growth values; no spawn,
        // camera, target or collider caches are built for it here.
        gameConfig.tutorialLevel.movementSpeedDifference = (gameConfig.tutorialLevel.firstSpeed - gameConfig.tutorialLevel.lastSpeed) / (gameConfig.tutorialLevel.maxLevel - 1);
        gameConfig.tutorialLevel.cameraOffsetFactorIncrease = (gameConfig.tutorialLevel.maxZoom - gameConfig.tutorialLevel.minZoom) / (gameConfig.tutorialLevel.maxLevel - gameConfig.tutorialLevel.startLevel);
        gameConfig.tutorialLevel.snakeBodyScaleDifference = (gameConfig.tutorialLevel.firstScale - gameConfig.tutorialLevel.lastScale) / (gameConfig.tutorialLevel.maxLevel - 1);

        gameConfig.tutorialLevel.bodyGainRatioPoints = new BodyGainRatioPoint[gameConfig.bodyGainRatioArray.Length];
        for (int j = 0; j < gameConfig.tutorialLevel.bodyGainRatioPoints.Length; j++)
        {
            gameConfig.tutorialLevel.bodyGainRatioPoints[j] = new BodyGainRatioPoint();

            if (j == gameConfig.tutorialLevel.bodyGainRatioPoints.Length - 1)
            {
                gameConfig.tutorialLevel.bodyGainRatioPoints[j].level = gameConfig.tutorialLevel.maxLevel;
            }
            else
            {
                gameConfig.tutorialLevel.bodyGainRatioPoints[j].level = gameConfig.tutorialLevel.startLevel + (gameConfig.tutorialLevel.maxLevel - gameConfig.tutorialLevel.startLevel) / (gameConfig.tutorialLevel.bodyGainRatioPoints.Length - 1) * (j + 1);
            }

            gameConfig.tutorialLevel.bodyGainRatioPoints[j].ratio = gameConfig.bodyGainRatioArray[j];
        }
    }

    /// <summary>
    /// Returns the tutorial map until the tutorial is saved as finished, then the free-mode or
    /// regular map for currentlevelId. An out-of-range id is clamped to the last index and the
    /// clamp is stored back, e.g. id 9 with 5 maps becomes 4.
    /// </summary>
    public Level GetCurrentLevel()
    {
        if (!SaveManager.Instance.state.isTutorialFinished)
        {
            return gameConfig.tutorialLevel;
        }

        if (gameType == GameType.FREE_MODE)
        {
            if (currentlevelId >= gameConfig.freeModeLevels.Length)
            {
                currentlevelId = gameConfig.freeModeLevels.Length - 1;
            }

            return gameConfig.freeModeLevels[currentlevelId];
        }

        if (currentlevelId >= gameConfig.levels.Length)
        {
            currentlevelId = gameConfig.levels.Length - 1;
        }

        return gameConfig.levels[currentlevelId];
    }

    public int GetCurrentLevelId()
    {
        return currentlevelId;
    }

    public void OnEnable()
    {
        // The rewarded handler is subscribed only while enabled. The interstitial handler is
        // subscribed once in Awake and removed when this instance is destroyed.
        TransportLayer.AdManager.OnRewardedVideoShowEvent += AdManager_OnRewardedAdResultCall;
    }

    /// <summary>
    /// Removes the rewarded-video handler added in OnEnable, so a disabled manager gets no rewarded
    /// results.
    /// </summary>
    public void OnDisable()
    {
        TransportLayer.AdManager.OnRewardedVideoShowEvent -= AdManager_OnRewardedAdResultCall;
    }

    private void OnDestroy()
    {
        TransportLayer.AdManager.OnInterstitialShowEvent -= OnInterstitialShowEventCall;
    }

    /// <summary>
    /// Pairs a level number with a body gain ratio; built only by InitializeLevels and not
    /// serialized by Unity, since the class is not marked Serializable.
    /// </summary>
    public class BodyGainRatioPoint
    {
        public int level;
        public float ratio;
    }

    [System.Serializable]
    public class Level
    {
        public string levelName;

        public int startLevel;
        public int maxLevel;

        public float firstSpeed;
        public float lastSpeed;

        public float cameraMenuZoom;
        public float minZoom;
        public float maxZoom;
        public float levelUpZoom;

        public float snakeBodyGap;
        public float firstScale;
        public float lastScale;

        public float scoreFactor;
        public float targetParticleFactor;

        public float limitScoreForLoserAI;

        [HideInInspector]
        public float movementSpeedDifference;
        [HideInInspector]
        public float cameraOffsetFactorIncrease;
        [HideInInspector]
        public float snakeBodyScaleDifference;
        [HideInInspector]
        public float targetEatScoreMean;
        [HideInInspector]
        public float totalTargetEatScore;

        public GameObject levelParent;
        public GameObject levelStaticObjectsParent;

        public Transform spawnPointParent;
        public Transform cameraMenuPositionParent;

        [HideInInspector]
        public Transform[] spawnPoints;
        [HideInInspector]
        public Transform[] cameraMenuPositions;
        [HideInInspector]
        public Target[] targetArray;
        [HideInInspector]
        public Collider[] staticObjectsColliderArray;

        public BodyGainRatioPoint[] bodyGainRatioPoints;

        public GameObject[] hiddenObjectArray;
        [HideInInspector]
        public List<MeshRenderer> hiddenMeshRendererList;
        [HideInInspector]
        public TargetIcon[] targetIconArray;
    }

    [System.Serializable]
    public class BadgeQuest
    {
        public string badgeName;
        public Sprite badgeUISprite;
        public Sprite badgeInGameSprite;
    }

    /// <summary>
    /// One ladder round as delivered by remote level data; only playerCount and roundTime are read
    /// in this class.
    /// </summary>
    [System.Serializable]
    public class LevelConfig
    {
        public int playerCount;
        public int limitScoreForLoserAI;
        public float roundTime;
    }

    [System.Serializable]
    public class SnakeProperties
    {
        public Sprite skinControllerSprite;
        public Material snakeMaterial;
        public Material meshColliderMaterial;
        public Material targetEatMaterial;
        public Color leaderboardFrontColor;
        public Color leaderboardBottomColor;
        public Color explosionLightParticle;
        public Color explosionDarkParticle;
    }

    /// <summary>
    /// Applies the name to the player snake and saves it at once; StartGame reads the same
    /// PlayerName key on every start.
    /// </summary>
    public void SavePlayerName(string name)
    {
        player.SetName(name);
        PlayerPrefs.SetString("PlayerName", name);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Switches from the intro camera to the game camera, places the player at the tutorial spawn
    /// with the saved skin and color, hides its name, score and badge, and opens the tutorial
    /// panel. TUTORIAL is also a state PauseGame accepts.
    /// </summary>
    public void StartTutorial()
    {
        firstSceneCamera.gameObject.SetActive(false);
        gameCamera.gameObject.SetActive(true);
        gameState = GameState.TUTORIAL;
        player.SetSnakeSkin(skinsList.Find(x => x.UUID == SaveManager.Instance.state.selectedSkinUUID), SaveManager.Instance.state.defaultSkinColorId);
        player.transform.parent.position = tutorialLines.spawnPoint.position;
        player.transform.parent.gameObject.SetActive(true);

        player.nameText.gameObject.SetActive(false);
        player.scoreText.gameObject.SetActive(false);
        player.badgeSpriteRenderer.gameObject.SetActive(false);

        tutorialLines.CustomStart();
        tutorialLines.transform.parent.gameObject.SetActive(true);
        UIManager.Instance.ShowPanel(Panel.Type.Tutorial);
    }

    /// <summary>
    /// playMode 1 starts solo free mode, 2 one-level mode, and any other value the elimination
    /// ladder (StartGameType.CLASSIC). The pending start-bigger reward is applied after StartGame
    /// so LevelUp acts on the freshly set-up player, and it is consumed once.
    /// </summary>
    public void ClickedPlayButton(string from, int playMode)
    {
        if (playMode == 1)
        {
            StartGame(0, StartGameType.FREE_MODE);
        }
        else if (playMode == 2)
        {
            StartGame(0, StartGameType.ONE_LEVEL);
        }
        else
        {
            StartGame(0, StartGameType.CLASSIC);
        }

        if (isStartBiggerReady)
        {
            isStartBiggerReady = false;
            player.LevelUp(gameConfig.startBiggerExtraPart);
        }
    }

    /// <summary>
    /// Maps mode names to start types: "Classic" is one-level mode, "SoloRun" free mode and
    /// "Elimination" the CLASSIC ladder, while "NextLevel" continues from the time-out panel. Any
    /// other string starts nothing, although the start-bigger block below still runs.
    /// </summary>
    public void StartGame(string webModeFromString)
    {
        if (webModeFromString == "Classic")
        {
            StartGame(0, StartGameType.ONE_LEVEL);
        }
        else if (webModeFromString == "SoloRun")
        {
            StartGame(0, StartGameType.FREE_MODE);
        }
        else if (webModeFromString == "Elimination")
        {
            StartGame(0, StartGameType.CLASSIC);
        }
        else if (webModeFromString == "NextLevel")
        {
            CloseTimeOutPanelForNextLevel();
        }

        if (isStartBiggerReady)
        {
            isStartBiggerReady = false;
            player.LevelUp(gameConfig.startBiggerExtraPart);
        }
    }

    /// <summary>
    /// CLASSIC starts a new elimination ladder; FOR_NEXT_LEVEL and FOR_REVIVE continue one with the
    /// snakes already in snakeList; HEAD_TO_HEAD spawns a single rival after the ladder; FREE_MODE
    /// and ONE_LEVEL start the other two modes.
    /// </summary>
    public enum StartGameType
    {
        CLASSIC,
        FOR_NEXT_LEVEL,
        FOR_REVIVE,
        HEAD_TO_HEAD,
        FREE_MODE,
        ONE_LEVEL,
    }

    /// <summary>
    /// Builds and starts a round. While gameState is GAME nothing beyond the delayed ad requests
    /// happens. Otherwise the state goes to PAUSED, the map is chosen and reset, snakes are spawned
    /// or repositioned, and a countdown coroutine (or the versus panel, for HEAD_TO_HEAD) later
    /// leads to GAME.
    /// </summary>
    public void StartGame(int levelId, StartGameType startGameType)
    {
        if (isFirstStartGame)
        {
            isFirstStartGame = false;
            UpdateRemoteConfig();
            UpdateAdGoalParameters();
        }

        // Ad requests are made three seconds after every call, even when the call does nothing
        // else because a round is running.
        DOVirtual.DelayedCall(3f, () =>
        {
            TransportLayer.AdManager.RequestInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
            TransportLayer.AdManager.RequestRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id);
        });

        if (gameState != GameState.GAME)
        {
            // PAUSED is set directly rather than through PauseGame, so the countdown's
            // ResumeGame(GameState.GAME) later finds the state it requires.
            gameState = GameState.PAUSED;
            UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();

            // Number of bottom-ranked snakes that drop out when this round ends. A new ladder uses
            // the drop from round 1 to round 2, e.g. playerCount 8 then 6 gives 2, so the ladder
            // needs at least two entries.
            if (startGameType == StartGameType.CLASSIC)
            {
                eliminatedSnakeCount = gameConfig.levelConfigList[0].playerCount - gameConfig.levelConfigList[1].playerCount;
            }
            else if (startGameType == StartGameType.FOR_NEXT_LEVEL || startGameType == StartGameType.FOR_REVIVE)
            {
                //Next level after head to head
                if (currentLevelCount >= gameConfig.levelConfigList.Count)
                {
                    if (gameConfig.isVersusModeEnabled)
                    {
                        eliminatedSnakeCount = 1;
                    }
                    else
                    {
                        eliminatedSnakeCount = 0;
                    }
                }
                else
                {
                    // currentLevelCount is already the new 1-based round, so entry
                    // currentLevelCount - 1 is this round and entry currentLevelCount the next.
                    // Example: counts 8, 6, 4, 2 in round 2 give 6 - 4 = 2. From the last ladder
                    // round on, one snake drops out when versus mode is enabled and none
                    // otherwise.
                    eliminatedSnakeCount = gameConfig.levelConfigList[currentLevelCount - 1].playerCount - gameConfig.levelConfigList[currentLevelCount].playerCount;
                }
            }
            else if (startGameType == StartGameType.HEAD_TO_HEAD)
            {
                if (gameConfig.isVersusModeEnabled)
                {
                    eliminatedSnakeCount = 1;
                }
                else
                {
                    eliminatedSnakeCount = 0;
                }
            }
            else if (startGameType == StartGameType.ONE_LEVEL)
            {
                eliminatedSnakeCount = 0;
            }

            // Existing in-game leaderboard bars are refreshed before anything is respawned.
            for (int i = 0; i < leaderboardItemList.Count; i++)
            {
                leaderboardItemList[i].UpdateBar();
            }

            if (startGameType == StartGameType.HEAD_TO_HEAD)
            {
                gameType = GameType.CLASSIC;

                // Head-to-head maps are drawn from indexes 0 to 4 only and never repeat the one
                // just played. The id is clamped to 4 first, e.g. id 7 becomes 4 and the new map
                // is one of 0 to 3.
                if (currentlevelId > 4)
                {
                    currentlevelId = 4;
                }

                int rnd = UnityEngine.Random.Range(0, 5);

                while (rnd == currentlevelId)
                {
                    rnd = UnityEngine.Random.Range(0, 5);
                }

                currentlevelId = rnd;

                currentLevel = gameConfig.levels[currentlevelId];

                // Every map's targets are reset and its hidden renderers shown, not only the new
                // map's.
                for (int j = 0; j < gameConfig.levels.Length; j++)
                {
                    for (int i = 0; i < gameConfig.levels[j].targetArray.Length; i++)
                    {
                        gameConfig.levels[j].targetArray[i].OnGameEnded();
                    }

                    for (int i = 0; i < gameConfig.levels[j].hiddenMeshRendererList.Count; i++)
                    {
                        gameConfig.levels[j].hiddenMeshRendererList[i].enabled = true;
                    }
                }
            }
            else if (startGameType == StartGameType.FREE_MODE)
            {
                gameType = GameType.FREE_MODE;

                // Free mode picks any free-mode map at random; free-mode targets are reset by
                // GameOver and RetryFreeMode rather than here.
                currentlevelId = UnityEngine.Random.Range(0, gameConfig.freeModeLevels.Length);

                currentLevel = gameConfig.freeModeLevels[currentlevelId];
            }
            else if (startGameType == StartGameType.ONE_LEVEL)
            {
                gameType = GameType.ONE_LEVEL_MODE;
                // One-level mode always plays levels[4] and resets only that map.
                currentlevelId = 4;

                currentLevel = gameConfig.levels[currentlevelId];

                for (int j = 0; j < gameConfig.levels[currentlevelId].targetArray.Length; j++)
                {
                    gameConfig.levels[currentlevelId].targetArray[j].OnGameEnded();
                }

                for (int j = 0; j < gameConfig.levels[currentlevelId].hiddenMeshRendererList.Count; j++)
                {
                    gameConfig.levels[currentlevelId].hiddenMeshRendererList[j].enabled = true;
                }
            }
            else
            {
                gameType = GameType.CLASSIC;

                // Ladder starts and continuations clamp levelId to the last map, so rounds past
                // the end of levels replay it.
                if (levelId >= gameConfig.levels.Length)
                {
                    currentlevelId = gameConfig.levels.Length - 1;
                }
                else
                {
                    currentlevelId = levelId;
                }

                currentLevel = gameConfig.levels[currentlevelId];

                for (int j = 0; j < gameConfig.levels.Length; j++)
                {
                    for (int i = 0; i < gameConfig.levels[j].targetArray.Length; i++)
                    {
                        gameConfig.levels[j].targetArray[i].OnGameEnded();
                    }

                    for (int i = 0; i < gameConfig.levels[j].hiddenMeshRendererList.Count; i++)
                    {
                        gameConfig.levels[j].hiddenMeshRendererList[i].enabled = true;
                    }
                }
            }

            // Target and static colliders are enabled only on the chosen map; other maps keep what
            // InitializeLevels or ClearCurrentLevel left.
            for (int i = 0; i < currentLevel.targetArray.Length; i++)
            {
                currentLevel.targetArray[i].ActivateColliders();
            }

            for (int i = 0; i < currentLevel.staticObjectsColliderArray.Length; i++)
            {
                currentLevel.staticObjectsColliderArray[i].enabled = true;
            }

            // The player takes id 0 and each computer snake spawned below takes the next number;
            // PrintScores, the leaderboard and round-end code tell snakes apart by these ids.
            nextId = 0;
            player.id = nextId;

            // A try-skin run wears the trial skin with color 0 instead of the saved selection;
            // GameOver clears the mode.
            if (isInTrySkinMode)
            {
                player.SetSnakeSkin(trySkin, 0);
            }
            else
            {
                player.SetSnakeSkin(skinsList.Find(x => x.UUID == SaveManager.Instance.state.selectedSkinUUID), SaveManager.Instance.state.defaultSkinColorId);
            }

            // A missing or empty saved name is replaced by a fixed fallback, which is saved so
            // later starts read it back.
            if (!PlayerPrefs.HasKey("PlayerName") || String.IsNullOrEmpty(PlayerPrefs.GetString("PlayerName")))
            {
                player.SetName("boas.io");
                PlayerPrefs.SetString("PlayerName", player.name);
                PlayerPrefs.Save();
            }
            else
            {
                player.SetName(PlayerPrefs.GetString("PlayerName"));
            }

            player.nameText.gameObject.SetActive(true);
            player.scoreText.gameObject.SetActive(true);
            nextId++;

            // A random spawn index comes first; the first-play branches below may replace it and
            // place the player again.
            playerSpawnIndex = UnityEngine.Random.Range(0, currentLevel.spawnPoints.Length);
            player.transform.parent.position = currentLevel.spawnPoints[playerSpawnIndex].position;
            player.headParent.rotation = currentLevel.spawnPoints[playerSpawnIndex].rotation;

            if (startGameType == StartGameType.FREE_MODE)
            {
                if (isFirstPlayForSoloRun && playCount == 0)
                {
                    isFirstPlayForSoloRun = false;
                    PlayerPrefs.SetInt("isFirstPlayForSoloRun", 1);
                    // The configured first-spawn transform's sibling index is used as a spawn
                    // index. That works because InitializeLevels fills spawnPoints in child order,
                    // so the transform must be a child of this map's spawn point parent.
                    playerSpawnIndex = firstSpawnTransformForSoloRun.GetSiblingIndex();
                    player.transform.parent.position = currentLevel.spawnPoints[playerSpawnIndex].position;
                    player.headParent.rotation = currentLevel.spawnPoints[playerSpawnIndex].rotation;
                }

                player.transform.parent.gameObject.SetActive(true);
                SetRandomPositionAndRotation(playerSpawnIndex, 0);

                // Each solo start counts as a play, both in PlayerPrefs and in the save's solo
                // counter.
                playCount++;
                PlayerPrefs.SetInt("PlayCount", playCount);

                SaveManager.Instance.AddPlayCountForSoloMode();

                snakeList.Insert(0, player); //For leaderboard

                playerController.Stop();
                playerController.DisableInput();

                PauseGame();

                UIManager.Instance.gamePanel.CloseInGameUI();
                // The camera starts at the map's level-up zoom, tweens sideways and zooms for the
                // player's current level before the countdown coroutine starts.
                cameraController.SetOffsetFactor(gameConfig.freeModeLevels[currentlevelId].levelUpZoom);
                cameraController.TweenHorizontalMovement();
                cameraController.ChangeZoom(player.currentLevel);
                StartCoroutine(StartGameTimerForFreeMode());
            }
            else
            {
                if (startGameType == StartGameType.ONE_LEVEL)
                {
                    // On the very first play of one-level or elimination mode a fixed spawn point
                    // is used; the saved flag makes this happen once per install.
                    if (isFirstPlayForClassicMode && playCount == 0)
                    {
                        isFirstPlayForClassicMode = false;
                        PlayerPrefs.SetInt("IsFirstPlayForClassicMode", 1);
                        playerSpawnIndex = firstSpawnTransformForClassic.GetSiblingIndex();
                    }
                }
                else if (startGameType == StartGameType.CLASSIC)
                {
                    if (isFirstPlayForElimination && playCount == 0)
                    {
                        isFirstPlayForElimination = false;
                        PlayerPrefs.SetInt("isFirstPlayForElimination", 1);
                        playerSpawnIndex = firstSpawnTransformForElimination.GetSiblingIndex();
                    }
                }

                // Placement is repeated because the first-play branches may have changed
                // playerSpawnIndex.
                player.transform.parent.position = currentLevel.spawnPoints[playerSpawnIndex].position;
                player.headParent.rotation = currentLevel.spawnPoints[playerSpawnIndex].rotation;

                player.transform.parent.gameObject.SetActive(true);

                // A single pooled rival is spawned beside the player and takes the next id.
                if (startGameType == StartGameType.HEAD_TO_HEAD)
                {
                    SetRandomPositionAndRotation(playerSpawnIndex, 0);

                    tempObject = PoolManager.Instance.Spawn(SnakePoolName, spawnPosition, spawnRotation);
                    tempSnake = tempObject.GetComponentInChildren<Snake>();

                    tempSnake.id = nextId;

                    // The rival's score is set from the player's. Tier 1 example:
                    // lastScoreDifference 10000 at rate 0.75 gives 7500, above the 5000 limit, so
                    // the rival starts 7500 below the player; a difference of 4000 gives 3000, so
                    // the fixed tier-1 score (-5000 by default) is added instead. The scaled value
                    // is not made positive, so a negative difference always takes the fixed
                    // branch.
                    if (gameConfig.adjustScoreInVersusMode)
                    {
                        if (currentLevelCount <= gameConfig.adjustScoreTier1MaxLevel)
                        {
                            int absScoreDif = (int)(lastScoreDifference * gameConfig.adjustScoreTier1Rate);

                            if (absScoreDif > gameConfig.adjustScoreTier1Limit)
                            {
                                tempSnake.score = player.score - absScoreDif;
                            }
                            else
                            {
                                tempSnake.score = player.score + gameConfig.adjustScoreTier1Score;
                            }
                        }
                        else
                        {
                            // Tier 2 subtracts the scaled gap while it exceeds
                            // adjustScoreTier2Limit. The first time it does not,
                            // randomScoreDiffEnabled latches, and that rival and every later one
                            // in the run get a random offset in [adjustScoreTier2MinScore,
                            // adjustScoreTier2MaxScore), since the integer Range excludes its
                            // maximum.
                            if (!randomScoreDiffEnabled)
                            {
                                int absScoreDif = (int)(lastScoreDifference * gameConfig.adjustScoreTier2Rate);

                                if (absScoreDif > gameConfig.adjustScoreTier2Limit)
                                {
                                    tempSnake.score = player.score - absScoreDif;
                                }
                                else
                                {
                                    randomScoreDiffEnabled = true;
                                }
                            }

                            if (randomScoreDiffEnabled)
                            {
                                tempSnake.score = player.score + UnityEngine.Random.Range(gameConfig.adjustScoreTier2MinScore, gameConfig.adjustScoreTier2MaxScore);
                            }
                        }
                    }
                    else
                    {
                        // Without adjustment the offset is random in [nonAdjustScoreMin,
                        // nonAdjustScoreMax), e.g. -5000 to 4999 with the defaults.
                        tempSnake.score = player.score + UnityEngine.Random.Range(gameConfig.nonAdjustScoreMin, gameConfig.nonAdjustScoreMax);
                    }

                    tempSnake.UpdateScoreText();
                    tempSnake.SetName(pNames[UnityEngine.Random.Range(0, pNames.Count)]);

                    // The rival's skin pool leaves out the player's equipped non-default skin and
                    // the default skin; the draw is repeated while it matches the saved selected
                    // skin.
                    avaliableSkinList = new List<SkinController>(skinsList);

                    if (!player.equippedSkin.isDefaultSkin)
                    {
                        avaliableSkinList.Remove(player.equippedSkin);
                    }

                    if (avaliableSkinList.Contains(defaultSkin))
                    {
                        avaliableSkinList.Remove(defaultSkin);
                    }

                    tempSkinController = avaliableSkinList[UnityEngine.Random.Range(0, avaliableSkinList.Count)];
                    while (tempSkinController.UUID == SaveManager.Instance.state.selectedSkinUUID)
                    {
                        tempSkinController = avaliableSkinList[UnityEngine.Random.Range(0, avaliableSkinList.Count)];
                    }

                    tempSnake.SetSnakeSkin(tempSkinController, 0);

                    tempSnake.enemyBrain.failLevelId = 10000000;

                    // From round versusAIIncreaseStartLevel the rival's factor range widens
                    // linearly. With defaults, round 26 gives step 6 of 15: low 1.6 + 0.25 / 15 *
                    // 6 = 1.7 and high 2.1 + 0.5 / 15 * 6 = 2.3, and the factor is drawn between
                    // them. Step is clamped, so round 35 and later stay at 1.85 to 2.6. Earlier
                    // rounds use versusAILowLimitMin.
                    if (currentLevelCount >= gameConfig.versusAIIncreaseStartLevel)
                    {
                        int versusLevelStep = Mathf.Clamp(currentLevelCount - gameConfig.versusAIIncreaseStartLevel, 0, gameConfig.totalVersusLevelToReachMaxAI);
                        float lowLim = gameConfig.versusAILowLimitMin + ((gameConfig.versusAILowLimitMax - gameConfig.versusAILowLimitMin) / gameConfig.totalVersusLevelToReachMaxAI) * versusLevelStep;
                        float highLim = gameConfig.versusAIHighLimitMin + ((gameConfig.versusAIHighLimitMax - gameConfig.versusAIHighLimitMin) / gameConfig.totalVersusLevelToReachMaxAI) * versusLevelStep;
                        tempSnake.enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(lowLim, highLim);
                    }
                    else
                    {
                        tempSnake.enemyBrain.betterAIScoreFactor = gameConfig.versusAILowLimitMin;
                    }

                    snakeList.Add(tempSnake);

                    // The rival gets an arrow indicator and the first leaderboard slot.
                    CreateSnakeArrowIndicator(tempSnake);
                    CreateInGameLeaderboardItem(tempSnake, 0);
                }
                else if (startGameType == StartGameType.CLASSIC || startGameType == StartGameType.ONE_LEVEL)
                {
                    // Builds the pools computer snakes draw from: every skin except the player's
                    // and the default, and every color index except the player's own when the
                    // player wears the default skin.
                    avaliableSkinList = new List<SkinController>(skinsList);

                    if (!player.equippedSkin.isDefaultSkin)
                    {
                        avaliableSkinList.Remove(player.equippedSkin);
                    }

                    avaliableSkinList.Remove(defaultSkin);

                    avaliableSnakePropertiesIndexList = new List<int>();

                    for (int i = 0; i < snakeProperties.Length; i++)
                    {
                        avaliableSnakePropertiesIndexList.Add(i);
                    }

                    if (player.equippedSkin.isDefaultSkin)
                    {
                        avaliableSnakePropertiesIndexList.Remove(SaveManager.Instance.state.defaultSkinColorId);
                    }

                    // Fisher-Yates shuffle: the integer Range(i, Count) picks from i to Count - 1,
                    // so every order is equally likely. The color list is shuffled the same way.
                    for (int i = 0; i < avaliableSkinList.Count; i++)
                    {
                        tempSkinController = avaliableSkinList[i];
                        int rnd = UnityEngine.Random.Range(i, avaliableSkinList.Count);
                        avaliableSkinList[i] = avaliableSkinList[rnd];
                        avaliableSkinList[rnd] = tempSkinController;
                    }

                    for (int i = 0; i < avaliableSnakePropertiesIndexList.Count; i++)
                    {
                        int elem = avaliableSnakePropertiesIndexList[i];
                        int rnd = UnityEngine.Random.Range(i, avaliableSnakePropertiesIndexList.Count);
                        avaliableSnakePropertiesIndexList[i] = avaliableSnakePropertiesIndexList[rnd];
                        avaliableSnakePropertiesIndexList[rnd] = elem;
                    }


                    // A new ladder or one-level start counts as a play and resets the per-run
                    // state: the score latch, win streak, round count and the snake list.
                    playCount++;
                    PlayerPrefs.SetInt("PlayCount", playCount);

                    if (startGameType == StartGameType.CLASSIC)
                    {
                        SaveManager.Instance.AddPlayCountForElimination();
                    }
                    else if (startGameType == StartGameType.ONE_LEVEL)
                    {
                        SaveManager.Instance.AddPlayCountForClassic();
                    }

                    randomScoreDiffEnabled = false;
                    tempWinStreak = 0;
                    currentLevelCount = 1;

                    snakeList.Clear();

                    // Spawns the computer snakes from the pool at points arranged relative to the
                    // player's spawn index.
                    for (int i = 0; i < GetSpawnHumanCount(); i++)
                    {
                            SetRandomPositionAndRotation(playerSpawnIndex, i);

                            tempObject = PoolManager.Instance.Spawn(SnakePoolName, spawnPosition, spawnRotation);
                            tempSnake = tempObject.GetComponentInChildren<Snake>();

                            tempSnake.id = nextId;

                            // Multiple-targeting chance rises with id: ids 1 and 2 draw from 0 to
                            // 0.3, ids 3 to 8 from 0.3 to 0.7, higher ids from 0.7 to 1. Ids above
                            // 8 need more than eight computer snakes, which only one-level mode
                            // can ask for, since the ladder count is capped at 7.
                            if (nextId <= 2)
                            {
                                tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(0f, 0.3f);
                            }
                            else if (nextId <= 8)
                            {
                                tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(0.3f, 0.7f);
                            }
                            else
                            {
                                tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(0.7f, 1f);
                            }

                            tempSnake.SetName(pNames[UnityEngine.Random.Range(0, pNames.Count)]);
                            nextId++;

                            //%25
                            int rnd = UnityEngine.Random.Range(0, 100);
                            // About a quarter of snakes (rnd 0 to 24 out of 0 to 99) wear the
                            // default skin with the next free color; the rest take the next
                            // shuffled skin and fall back to the default skin once that pool is
                            // empty. The last color is never removed, so when colors run out
                            // further default-skin snakes share it.
                            if (rnd < 25)
                            {
                                tempSnake.SetSnakeSkin(defaultSkin, avaliableSnakePropertiesIndexList[0]);

                                if (avaliableSnakePropertiesIndexList.Count > 1)
                                {
                                    avaliableSnakePropertiesIndexList.RemoveAt(0);
                                }
                            }
                            else
                            {
                                if (avaliableSkinList.Count > 0)
                                {
                                    tempSnake.SetSnakeSkin(avaliableSkinList[0], 0);
                                    avaliableSkinList.RemoveAt(0);
                                }
                                else
                                {
                                    tempSnake.SetSnakeSkin(defaultSkin, avaliableSnakePropertiesIndexList[0]);

                                    if (avaliableSnakePropertiesIndexList.Count > 1)
                                    {
                                        avaliableSnakePropertiesIndexList.RemoveAt(0);
                                    }
                                }
                            }


                            snakeList.Add(tempSnake);

                            CreateSnakeArrowIndicator(tempSnake);
                            CreateInGameLeaderboardItem(tempSnake, i);
                    }

                    // snakeList is shuffled after spawning, so the position-based roles given
                    // below (better snakes at the end, early fail rounds at the front) are not
                    // tied to ids or spawn points.
                    for (int i = 0; i < snakeList.Count; i++)
                    {
                        tempSnake = snakeList[i];
                        int rnd = UnityEngine.Random.Range(i, snakeList.Count);
                        snakeList[i] = snakeList[rnd];
                        snakeList[rnd] = tempSnake;
                    }

                    if (startGameType == StartGameType.CLASSIC)
                    {
                        // Only computer snakes are in snakeList at this point, because the player
                        // is inserted after the AI setup below. Its size matches this array.
                        failLevelIds = new int[GetSpawnHumanCount()];
                        // One better-AI setting per ladder round.
                        betterAISettingsOfLevels = new BetterAISetting[gameConfig.levelConfigList.Count];

                        if (GetSpawnHumanCount() > 0)
                        {
                            // doubleCount snakes last to the end of the ladder and singleCount
                            // snakes fail in earlier rounds. Normally doubleCount is random from 2
                            // to (count + 1) / 2; in the first three sessions it is the snake
                            // count minus the number of ladder rounds. Example: 7 snakes and 4
                            // rounds give 2 to 4, or 3 early on, leaving 4 to fail early.
                            int doubleCount = UnityEngine.Random.Range(2, ((GetSpawnHumanCount() + 1) / 2) + 1);
                            if (SessionCounter.SessionCount <= 3)
                            {
                                doubleCount = GetSpawnHumanCount() - gameConfig.levelConfigList.Count;
                            }
                            int singleCount = GetSpawnHumanCount() - doubleCount;

                            // Each round gets NONE, SINGLE or DOUBLE at random; a repeat of the
                            // previous round's value is bumped to the next one, wrapping DOUBLE to
                            // NONE.
                            for (int i = 0; i < gameConfig.levelConfigList.Count; i++)
                            {
                                betterAISettingsOfLevels[i] = (BetterAISetting)UnityEngine.Random.Range(0, 3);

                                if (i > 0 && betterAISettingsOfLevels[i] == betterAISettingsOfLevels[i - 1])
                                {
                                    betterAISettingsOfLevels[i] = (BetterAISetting)(((int)betterAISettingsOfLevels[i] + 1) % 3);
                                }
                            }

                            // After the shuffle, the last snake is marked first-better and the one
                            // before it second-better.
                            if (GetSpawnHumanCount() > 0)
                            {
                                snakeList[snakeList.Count - 1].enemyBrain.isFirstBetter = true;
                            }

                            if (GetSpawnHumanCount() > 1)
                            {
                                snakeList[snakeList.Count - 2].enemyBrain.isSecondBetter = true;
                            }

                            // Fail rounds are assigned from the front of snakeList, only up to
                            // index failLevelIdAfterLastBetween (singleCount - 1). Rounds 0 and 1,
                            // and every round in the first three sessions, fail exactly one snake;
                            // later rounds fail 0 to betterAiDivideFactor + 1, as rangeCount stays
                            // 0. Example: 7 snakes, 4 rounds, doubleCount 2: singleCount 5, factor
                            // 5 / 3 = 1; rounds 0 and 1 take snakes 0 and 1, a roll of 2 in round
                            // 2 takes 2 and 3, and round 3 takes snake 4 before the index limit
                            // stops it.
                            int snakeIndex = 0;

                            int failLevelIdAfterLastBetween = singleCount - 1;
                            int rangeCount = 0;
                            int betterAiDivideFactor = singleCount;
                            if (gameConfig.levelConfigList.Count > 1)
                            {
                                betterAiDivideFactor = (singleCount) / (gameConfig.levelConfigList.Count - 1);
                            }
                            int betterAiDivideMax = betterAiDivideFactor + 1;

                            int levelIndex = 0;
                            for (; levelIndex < gameConfig.levelConfigList.Count; levelIndex++)
                            {
                                int minRange;
                                int maxRange;
                                
                                if(SessionCounter.SessionCount <= 3 || levelIndex < 2)
                                {
                                    minRange = 1;
                                    maxRange = 1;
                                }
                                else
                                {
                                    minRange = rangeCount;
                                    maxRange = betterAiDivideMax;
                                }

                                int howManyFailInThisLevel = UnityEngine.Random.Range(minRange, maxRange + 1);

                                if (howManyFailInThisLevel > 0)
                                {
                                    int lastSnakeIndex = snakeIndex + howManyFailInThisLevel - 1;
                                    for (int j = snakeIndex; j <= lastSnakeIndex; j++)
                                    {
                                        if (j <= failLevelIdAfterLastBetween && snakeIndex < snakeList.Count)
                                        {
                                            snakeList[snakeIndex].enemyBrain.failLevelId = levelIndex;
                                            snakeIndex++;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // singleCount drops by the rolled amount even when the index
                                    // limit cut the assignment short, so it can go below zero.
                                    singleCount -= howManyFailInThisLevel;
                                }
                            }

                            // Snakes up to the limit still without a fail round get failVal. The
                            // loop above leaves levelIndex equal to the number of ladder rounds,
                            // which is larger than that count minus 2, so failVal ends up equal to
                            // the round count.
                            if (singleCount > 0)
                            {
                                for (int i = snakeIndex; i <= failLevelIdAfterLastBetween; i++)
                                {
                                    int failVal = gameConfig.levelConfigList.Count - 2;
                                    if (failVal < levelIndex)
                                    {
                                        failVal = levelIndex;
                                    }

                                    if (i < snakeList.Count)
                                    {
                                        snakeList[i].enemyBrain.failLevelId = failVal;
                                    }

                                    snakeIndex++;
                                }
                            }

                            // The remaining snakes, the doubleCount ones at the end of the list,
                            // get failLevelId equal to the number of ladder rounds.
                            for (int i = snakeIndex; i < snakeList.Count; i++)
                            {
                                snakeList[i].enemyBrain.failLevelId = gameConfig.levelConfigList.Count;
                            }

                            // failLevelIds mirrors the final fail rounds, and every computer snake
                            // gets fresh loser, winner and better score factors from the ladder
                            // ranges.
                            for (int i = 0; i < snakeList.Count; i++)
                            {
                                failLevelIds[i] = snakeList[i].enemyBrain.failLevelId;
                                snakeList[i].enemyBrain.loserAIScoreFactor = UnityEngine.Random.Range(gameConfig.loserAIMinFactor, gameConfig.loserAIMaxFactor);
                                snakeList[i].enemyBrain.winnerAIScoreFactor = UnityEngine.Random.Range(gameConfig.winnerAIMinFactor, gameConfig.winnerAIMaxFactor);
                                snakeList[i].enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(gameConfig.betterAIMinFactor, gameConfig.betterAIMaxFactor);
                            }
                        }
                    }
                    //One Level Mode
                    else if (startGameType == StartGameType.ONE_LEVEL)
                    {
                        // One-level mode: every computer snake first gets the same large fail
                        // value, one setting is rolled for the single round, and SINGLE or DOUBLE
                        // marks the first one or two snakes as better.
                        failLevelIds = new int[GetSpawnHumanCount()];
                        betterAISettingsOfLevels = new BetterAISetting[1];

                        for (int i = 0; i < snakeList.Count; i++)
                        {
                            snakeList[i].enemyBrain.failLevelId = 1000000;
                        }

                        int betterCount = 0;

                        betterAISettingsOfLevels[0] = (BetterAISetting)UnityEngine.Random.Range(0, 3);

                        if (GetSpawnHumanCount() > 0 && betterAISettingsOfLevels[0] != BetterAISetting.NONE)
                        {
                            snakeList[0].enemyBrain.isFirstBetter = true;
                            betterCount++;
                        }

                        if (GetSpawnHumanCount() > 1 && betterAISettingsOfLevels[0] == BetterAISetting.DOUBLE)
                        {
                            snakeList[1].enemyBrain.isSecondBetter = true;
                            betterCount++;
                        }

                        // The one snake right after the better ones gets fail round 0. Example:
                        // DOUBLE marks snakes 0 and 1, so snake 2 fails at round 0; with NONE it
                        // is snake 0.
                        int failLevelIdAfterLastBetween = 1;

                        for (int i = betterCount; i < betterCount + failLevelIdAfterLastBetween; i++)
                        {
                            if (i < snakeList.Count)
                            {
                                snakeList[i].enemyBrain.failLevelId = 0;
                            }
                        }

                        // Factors come from the one-level ranges here instead of the ladder ones.
                        for (int i = 0; i < snakeList.Count; i++)
                        {
                            failLevelIds[i] = snakeList[i].enemyBrain.failLevelId;
                            snakeList[i].enemyBrain.loserAIScoreFactor = UnityEngine.Random.Range(gameConfig.oneLevelLoserAIMinFactor, gameConfig.oneLevelLoserAIMaxFactor);
                            snakeList[i].enemyBrain.winnerAIScoreFactor = UnityEngine.Random.Range(gameConfig.oneLevelWinnerAIMinFactor, gameConfig.oneLevelWinnerAIMaxFactor);
                            snakeList[i].enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(gameConfig.oneLevelBetterAIMinFactor, gameConfig.oneLevelBetterAIMaxFactor);
                        }
                    }


                    // The player joins at index 0 only after the AI setup, and takes the last
                    // leaderboard slot.
                    snakeList.Insert(0, player);
                    CreateInGameLeaderboardItem(player, UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1);
                }
                else
                {
                    // Continuing a ladder reuses the snakes in snakeList: the player and
                    // eliminated snakes are skipped, and the others get new score factors, are
                    // moved to new spawn points (as local positions under their parent) and are
                    // reactivated.
                    for (int i = 0; i < snakeList.Count; i++)
                    {
                        if (snakeList[i].id == player.id || snakeList[i].dieReason == Snake.DieReason.ELIMINATED)
                        {
                            continue;
                        }

                        snakeList[i].enemyBrain.loserAIScoreFactor = UnityEngine.Random.Range(gameConfig.loserAIMinFactor, gameConfig.loserAIMaxFactor);
                        snakeList[i].enemyBrain.winnerAIScoreFactor = UnityEngine.Random.Range(gameConfig.winnerAIMinFactor, gameConfig.winnerAIMaxFactor);
                        snakeList[i].enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(gameConfig.betterAIMinFactor, gameConfig.betterAIMaxFactor);
                        SetRandomPositionAndRotation(playerSpawnIndex, i);
                        snakeList[i].transform.parent.localPosition = spawnPosition;
                        snakeList[i].transform.parent.localRotation = spawnRotation;
                        snakeList[i].transform.parent.gameObject.SetActive(true);
                    }
                }

                // Leaderboard items move back to their idle parents, and positions beyond the
                // snake count are disabled.
                for (int i = 0; i < leaderboardItemList.Count; i++)
                {
                    leaderboardItemList[i].SetParentToIdleLeaderboard();
                }
                
                UIManager.Instance.gamePanel.DisableEmptyLeaderboardPosition(snakeList.Count);

                playerController.Stop();
                playerController.DisableInput();

                PauseGame();

                UIManager.Instance.gamePanel.CloseInGameUI();
                // The camera starts at the map's level-up zoom and tweens sideways; tutorial lines
                // are hidden only when that tween completes.
                cameraController.SetOffsetFactor(gameConfig.levels[currentlevelId].levelUpZoom);
                cameraController.TweenHorizontalMovement(() =>
                {
                    tutorialLines.transform.parent.gameObject.SetActive(false);
                });

                // Round analytics go out with the 1-based round number for ladder and head-to-head
                // rounds, not for one-level mode.
                if (startGameType != StartGameType.ONE_LEVEL)
                {
                    AnalyticUtility.SendEvent($"GD_Player_Level{currentLevelCount}", default(AnalyticPlatform));
                    AnalyticUtility.LogGD_PlayerEvent($"Level{currentLevelCount}");
                    AppTrackingAnalyticUtility.LevelEvent(currentLevelCount);
                }

                cameraController.ChangeZoom(player.currentLevel);

                // Head-to-head rounds do not start the countdown here; the versus panel opens
                // instead.
                if (startGameType != StartGameType.HEAD_TO_HEAD)
                {
                    StartCoroutine(StartGameTimerForClassic());
                }
                else
                {
                    // The second entry of snakeList fills the versus panel's other slot. The
                    // opponent's win count shown is generated, not stored: with more than 10 saved
                    // wins it is wins + Range(-5, 15), e.g. 12 gives 7 to 26; otherwise it is 5 to
                    // 19.
                    UIManager.Instance.versusPanel.SetTopAndBottomSnake(player, snakeList[1],SaveManager.Instance.state.totalWinsCount,
                        SaveManager.Instance.state.totalWinsCount > 10 ? SaveManager.Instance.state.totalWinsCount + UnityEngine.Random.Range(-5,15): UnityEngine.Random.Range(5,20));
                    UIManager.Instance.ShowPanel(Panel.Type.Versus);
                }
            }
        }
    }

    /// <summary>
    /// True once the round count has passed the ladder, e.g. round 5 with 4 entries. Unlike
    /// IsVersusMode it does not check gameType.
    /// </summary>
    public bool IsInEliminationVersusMode()
    {
        return currentLevelCount > gameConfig.levelConfigList.Count;
    }

    /// <summary>
    /// Spawns a pooled arrow indicator under the game panel, sets its scale to one and keeps it in
    /// snakeArrowIndicatorList so GameOver can return it to the pool.
    /// </summary>
    private void CreateSnakeArrowIndicator(Snake snake)
    {
        tempObject = PoolManager.Instance.Spawn(SnakeArrowIndicatorPoolName, UIManager.Instance.gamePanel.snakeArrowIndicators);
        tempObject.transform.localScale = Vector3.one;
        tempSnakeArrowIndicator = tempObject.GetComponent<SnakeArrowIndicator>();
        snakeArrowIndicatorList.Add(tempSnakeArrowIndicator);
        tempSnakeArrowIndicator.SetSnake(snake);
    }

    /// <summary>
    /// Same pattern for in-game leaderboard items, parented to leaderboardPositionArray[index];
    /// index must be inside that array.
    /// </summary>
    private void CreateInGameLeaderboardItem(Snake snake, int index)
    {
        tempObject = PoolManager.Instance.Spawn(InGameLeaderboardItemPoolName, UIManager.Instance.gamePanel.leaderboardPositionArray[index]);
        tempObject.transform.localScale = Vector3.one;
        tempLeaderboardItem = tempObject.GetComponent<InGameLeaderboardItem>();
        leaderboardItemList.Add(tempLeaderboardItem);
        tempLeaderboardItem.SetSnake(snake);
    }

    /// <summary>
    /// Writes the spawn point for computer snake number iteration into spawnPosition and
    /// spawnRotation, arranged relative to the player's point. Player at 0: snake k uses k + 1.
    /// Player at the last point: snake 0 uses the second-to-last, snake k uses k - 1. Player index
    /// at or above the computer-snake count: snake 0 uses index - 1, snake 1 index + 1, snake k
    /// uses k - 2. Otherwise points below the player's are used as is and the rest shift up one,
    /// e.g. player at 3 gives 0, 1, 2, 4, 5, 6, 7.
    /// </summary>
    private void SetRandomPositionAndRotation(int index, int iteration)
    {
        if (index == 0)
        {
            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[1].position;
                spawnRotation = currentLevel.spawnPoints[1].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration + 1].position;
                spawnRotation = currentLevel.spawnPoints[iteration + 1].rotation;
            }
        }
        else if (index == currentLevel.spawnPoints.Length - 1)
        {
            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[currentLevel.spawnPoints.Length - 2].position;
                spawnRotation = currentLevel.spawnPoints[currentLevel.spawnPoints.Length - 2].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration - 1].position;
                spawnRotation = currentLevel.spawnPoints[iteration - 1].rotation;
            }
        }
        else if (index >= GetSpawnHumanCount())
        {
            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[index - 1].position;
                spawnRotation = currentLevel.spawnPoints[index - 1].rotation;
            }
            else if (iteration == 1)
            {
                spawnPosition = currentLevel.spawnPoints[index + 1].position;
                spawnRotation = currentLevel.spawnPoints[index + 1].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration - 2].position;
                spawnRotation = currentLevel.spawnPoints[iteration - 2].rotation;
            }
        }
        else if (iteration < index)
        {
            spawnPosition = currentLevel.spawnPoints[iteration].position;
            spawnRotation = currentLevel.spawnPoints[iteration].rotation;
        }
        else
        {
            spawnPosition = currentLevel.spawnPoints[iteration + 1].position;
            spawnRotation = currentLevel.spawnPoints[iteration + 1].rotation;
        }
    }

    /// <summary>
    /// Free and one-level modes use their fixed times, versus rounds versusModeRoundTime, and
    /// ladder rounds the entry for the 1-based round, e.g. round 2 reads
    /// levelConfigList[1].roundTime. The mode checks come before IsVersusMode, so they win over it.
    /// </summary>
    public float GetCurrentLevelRoundTime()
    {
        float tempCurrentLevelRoundTime;

        if (gameType == GameType.FREE_MODE)
        {
            tempCurrentLevelRoundTime = gameConfig.freeModeRoundTime;
        }
        else if (gameType == GameType.ONE_LEVEL_MODE)
        {
            tempCurrentLevelRoundTime = gameConfig.oneLevelModeRoundTime;
        }
        else if (IsVersusMode())
        {
            tempCurrentLevelRoundTime = gameConfig.versusModeRoundTime;
        }
        else
        {
            tempCurrentLevelRoundTime = gameConfig.levelConfigList[currentLevelCount - 1].roundTime;
        }

        return tempCurrentLevelRoundTime;
    }

    /// <summary>
    /// True for CLASSIC-type rounds past the ladder; head-to-head starts set gameType to CLASSIC,
    /// so they count.
    /// </summary>
    public bool IsVersusMode()
    {
        if (gameType == GameType.CLASSIC)
        {
            return currentLevelCount > gameConfig.levelConfigList.Count;
        }

        return false;
    }

    /// <summary>
    /// Countdown before a ladder or one-level round. The round time is set first, but Update only
    /// runs it down in GAME, so the respawnCooldown wait does not eat into it. Afterwards input
    /// opens, every map's target icons are deactivated, the state moves from PAUSED to GAME, and
    /// the map's hidden renderers are turned off.
    /// </summary>
    public IEnumerator StartGameTimerForClassic()
    {
        roundTimer = GetCurrentLevelRoundTime();
        nameUpdateTimer = 5.5f;

        UIManager.Instance.ShowPanel(Panel.Type.Game);

        UIManager.Instance.gamePanel.OpenControlsInfo();
        UIManager.Instance.gamePanel.SetRespawnTimerText(gameConfig.respawnCooldown);
        UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        respawnTimer = gameConfig.respawnCooldown;

        while (respawnTimer > 0)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;
            // The text is updated after each yield with the value left by the subtraction, so the
            // last frame can show a value at or just below zero.
            UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
        }


        UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);



        UIManager.Instance.gamePanel.CloseControlsInfo();
        UIManager.Instance.gamePanel.OpenInGameUI();
        playerController.EnableInput();
        player.isSkippedLevel = false;

        for (int i = 0; i < gameConfig.levels.Length; i++)
        {
            for (int j = 0; j < gameConfig.levels[i].targetIconArray.Length; j++)
            {
                gameConfig.levels[i].targetIconArray[j].Deactivate(3);
            }
        }

        ResumeGame(GameState.GAME);
        for (int i = 0; i < currentLevel.hiddenMeshRendererList.Count; i++)
        {
            currentLevel.hiddenMeshRendererList[i].enabled = false;
        }
    }

    /// <summary>
    /// Same sequence for free mode, with the full freeModeRoundTime and only the current free-mode
    /// map's icons and renderers.
    /// </summary>
    public IEnumerator StartGameTimerForFreeMode()
    {
        roundTimer = gameConfig.freeModeRoundTime;

        UIManager.Instance.ShowPanel(Panel.Type.Game);

        UIManager.Instance.gamePanel.OpenControlsInfo();
        UIManager.Instance.gamePanel.SetRespawnTimerText(gameConfig.respawnCooldown);
        UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        respawnTimer = gameConfig.respawnCooldown;

        while (respawnTimer > 0)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;
            UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
        }


        UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);


        UIManager.Instance.gamePanel.CloseControlsInfo();
        UIManager.Instance.gamePanel.OpenInGameUI();
        playerController.EnableInput();
        player.isSkippedLevel = false;

        for (int i = 0; i < gameConfig.freeModeLevels[currentlevelId].targetIconArray.Length; i++)
        {
            gameConfig.freeModeLevels[currentlevelId].targetIconArray[i].Deactivate(3);
        }

        ResumeGame(GameState.GAME);

        for (int i = 0; i < gameConfig.freeModeLevels[currentlevelId].hiddenMeshRendererList.Count; i++)
        {
            gameConfig.freeModeLevels[currentlevelId].hiddenMeshRendererList[i].enabled = false;
        }
    }

    /// <summary>
    /// Free-mode revive: after the countdown the round continues with freeModeExtraTime rather than
    /// the full time, and isStartingFromRevive keeps StopGame from offering another revive.
    /// </summary>
    IEnumerator ReviveForFreeModeStarter()
    {
        player.isStartingFromRevive = true;

        UIManager.Instance.gamePanel.CloseInGameUI();

        roundTimer = gameConfig.freeModeExtraTime;

        UIManager.Instance.ShowPanel(Panel.Type.Game);

        UIManager.Instance.gamePanel.OpenControlsInfo();
        UIManager.Instance.gamePanel.SetRespawnTimerText(gameConfig.respawnCooldown);
        UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        respawnTimer = gameConfig.respawnCooldown;

        while (respawnTimer > 0)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;
            UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
        }


        UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);


        UIManager.Instance.gamePanel.CloseControlsInfo();
        UIManager.Instance.gamePanel.OpenInGameUI();
        playerController.EnableInput();
        playerController.GoForward();
        player.isSkippedLevel = false;

        ResumeGame(GameState.GAME);
    }

    private int AlivePlayerCount()
    {
        int count = 0;

        for (int i = 0; i < snakeList.Count; i++)
        {
            if (!snakeList[i].isDead)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Sets currentLevel to levels[level] as a side effect and returns one of its menu camera
    /// points at random, or Vector3.zero when it has none; the integer Range(0, 0) returns 0, so
    /// drawing the index before the length check does not fail.
    /// </summary>
    public Vector3 GetRandomCameraMenuPos(int level)
    {
        currentLevel = gameConfig.levels[level];
        int rndPos = UnityEngine.Random.Range(0, gameConfig.levels[level].cameraMenuPositions.Length);

        if (currentLevel.cameraMenuPositions.Length > 0)
        {
            return currentLevel.cameraMenuPositions[rndPos].position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Draws any spawn point of the map in play, from freeModeLevels in free mode and levels
    /// otherwise; it does not avoid other snakes' points.
    /// </summary>
    public Transform GetRandomSpawnPointFromCurrentLevel()
    {
        if (gameType == GameType.FREE_MODE)
        {
            return gameConfig.freeModeLevels[currentlevelId].spawnPoints[UnityEngine.Random.Range(0, gameConfig.freeModeLevels[currentlevelId].spawnPoints.Length)];
        }
        else
        {
            return gameConfig.levels[currentlevelId].spawnPoints[UnityEngine.Random.Range(0, gameConfig.levels[currentlevelId].spawnPoints.Length)];
        }
    }

    /// <summary>
    /// Reports the round reached and the player's score at death, both as per-round event names and
    /// as valued events.
    /// </summary>
    public void SendDeadEventsForElimination()
    {
        AnalyticUtility.SendEvent($"GD_Player_Dead_Level{currentLevelCount}");
        AnalyticUtility.SendEvent("GD_Player_Dead_Level", currentLevelCount);

        AnalyticUtility.LogGD_PlayerEvent("Dead", "Level", currentLevelCount);

        AnalyticUtility.SendEvent("GD_Player_Dead_Score", player.score);
        AnalyticUtility.LogGD_PlayerEvent("Dead", "Score", player.score);
    }

    /// <summary>
    /// Uses playerRank from the most recent PrintScores call.
    /// </summary>
    public void SendDeadEventsForOneLevelMode()
    {
        AnalyticUtility.SendEvent("GD_Player_Classic_Rank", playerRank);
        AnalyticUtility.LogGD_PlayerEvent("Classic", "Rank", playerRank);

        AnalyticUtility.SendEvent("GD_Player_Classic_Score", player.score);
        AnalyticUtility.LogGD_PlayerEvent("Classic", "Score", player.score);
    }

    /// <summary>
    /// The solo percentage is truncated to an int before sending.
    /// </summary>
    public void SendDeadEventsForSoloMode()
    {
        AnalyticUtility.SendEvent("GD_Player_Solo_Score", (int)player.totalFreeModePercentage);
        AnalyticUtility.LogGD_PlayerEvent("Solo", "Score", (int)player.totalFreeModePercentage);
    }

    /// <summary>
    /// Saves the rated flag, which Start reads back as isRated; with the native popup the previous
    /// panel is shown again.
    /// </summary>
    public void RateGame(bool showNativePopup)
    {
        TransportLayer.RatingSystem.Rate(showNativePopup);
        PlayerPrefs.SetInt("GameRated", 1);
        isRated = true;

        if (showNativePopup)
        {
            UIManager.Instance.ReturnToPreviousPanel();
        }
    }

    public void CloseRatePopup()
    {
        isRated = false;
        UIManager.Instance.ReturnToPreviousPanel();
    }

    /// <summary>
    /// Looks for one locked skin whose condition is now met. If found, the unlock panel opens
    /// (unless already on top), the skin is unlocked and the menu and skins panel refresh. If not,
    /// the offer/unlock step ends: an open unlock panel is closed, the time-out panel's sequence
    /// continues outside free mode, and with no panel left a ladder goes to NextLevel while other
    /// modes end in GameOver without an interstitial.
    /// </summary>
    public void CheckAndShowSkinUnlocked(bool isPopup)
    {
        SkinController unlockedSkin = GetUnlockedSkin();
        if (unlockedSkin)
        {
            UIManager.Instance.skinUnlockPanel.SetSkin(unlockedSkin, showQuestText: true);

            if (UIManager.Instance.GetTopPanelOrPopupType() != Panel.Type.SkinUnlock)
            {
                UIManager.Instance.ShowPanel(Panel.Type.SkinUnlock, isPopup);
            }

            UnlockSkin(unlockedSkin);
            UIManager.Instance.mainPanel.SetChooseSkinSnake(unlockedSkin);
            UIManager.Instance.skinsPanel.SetSelectedSkinOnUI();
        }
        else
        {
            UIManager.Instance.timeOutPanel.isShowingSpecialOfferOrSkinUnlocked = false;

            if (UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.SkinUnlock)
            {
                UIManager.Instance.ReturnToPreviousPanel();
            }

            if (UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.TimeOut && gameType != GameType.FREE_MODE)
            {
                UIManager.Instance.timeOutPanel.ContinuePanelSequence();
            }
            else if(UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.Empty)
            {
                if (gameType == GameType.CLASSIC)
                {
                    NextLevel();
                    
                }
                else
                {
                    GameOver(true, canShowInterstitial: false);
                }
            }
        }

        lastSkinUnlockIsPopup = isPopup;
    }

    /// <summary>
    /// Keeps the computer-snake pools in step with an unlock: the player's current skin or default
    /// color goes back into its pool, the newly unlocked skin leaves the skin pool, and the skin is
    /// then unlocked.
    /// </summary>
    private void UnlockSkin(SkinController skinController)
    {
        if (player.equippedSkin != null)
        {
            if (player.equippedSkin.isDefaultSkin)
            {
                if (avaliableSnakePropertiesIndexList != null && !avaliableSnakePropertiesIndexList.Contains(SaveManager.Instance.state.defaultSkinColorId))
                {
                    avaliableSnakePropertiesIndexList.Add(SaveManager.Instance.state.defaultSkinColorId);
                }
            }
            else
            {
                if (avaliableSkinList != null && !avaliableSkinList.Contains(player.equippedSkin))
                {
                    avaliableSkinList.Add(player.equippedSkin);
                }
            }
        }

        if (avaliableSkinList != null)
        {
            if (avaliableSkinList.Contains(skinController))
            {
                avaliableSkinList.Remove(skinController);
            }
            else
            {
                // If a snake in snakeList wears the skin being unlocked, it switches to the next
                // pooled skin, or to the default skin with the next color when the skin pool is
                // empty.
                tempSnake = snakeList.Find(x => x.equippedSkin.UUID == skinController.UUID);
                if (tempSnake != null)
                {
                    if (avaliableSkinList.Count == 0)
                    {
                        tempSnake.SetSnakeSkin(defaultSkin, avaliableSnakePropertiesIndexList[0]);
                        avaliableSnakePropertiesIndexList.RemoveAt(0);
                    }
                    else
                    {
                        tempSnake.SetSnakeSkin(avaliableSkinList[0], 0);
                        avaliableSkinList.RemoveAt(0);
                    }
                }
            }
        }

        skinController.UnlockSkin();
    }

    /// <summary>
    /// Shows the unlock panel as a popup, runs the same pool bookkeeping as other unlocks and
    /// refreshes the skins panel selection.
    /// </summary>
    public void UnlockSkinWithCoin(SkinController skinController)
    {
        UIManager.Instance.skinUnlockPanel.SetSkin(skinController);
        UIManager.Instance.ShowPanel(Panel.Type.SkinUnlock, true);
        UnlockSkin(skinController);
        UIManager.Instance.skinsPanel.SetSelectedSkinOnUI();
    }

    /// <summary>
    /// Waits 1.5 seconds, then runs the popup form of the unlock check; StopAllCoroutines in
    /// StopGame also cancels a pending check.
    /// </summary>
    IEnumerator CheckAndShowSkinUnlockedCoroutine()
    {
        yield return new WaitForSeconds(1.5f);
        CheckAndShowSkinUnlocked(true);
    }

    /// <summary>
    /// Used after the social-page actions below, so their saved flags are set before
    /// GetUnlockedSkin reads them.
    /// </summary>
    public void CheckAndShowSkinUnlockedWithLatency()
    {
        StartCoroutine(CheckAndShowSkinUnlockedCoroutine());
    }

    /// <summary>
    /// Ends a round the player survived. Past the ladder (e.g. round 5 of 4) it counts as a
    /// head-to-head win: total wins rise, the streak grows and is passed to SetBestWinStreak. Every
    /// snake is stopped; the lowest-ranked one in listedIds is ended as ELIMINATED and the rest,
    /// the player included, as NEXT_LEVEL, then the time-out panel opens.
    /// </summary>
    public void PrepareNextLevel()
    {
        gameState = GameState.PAUSED;

        //get the win after head to head. first level after head to head is 5
        if (currentLevelCount > gameConfig.levelConfigList.Count)
        {
            tempWinStreak++;
            SaveManager.Instance.AddWinToTotalWins();
            SaveManager.Instance.SetBestWinStreak(tempWinStreak);
        }

        for (int i = snakeList.Count - 1; i >= 0; i--)
        {
            snakeList[i].OnGameStopped();

            if (snakeList[i].id == player.id)
            {
                player.OnGameEnded(dieReason: Snake.DieReason.NEXT_LEVEL);
            }
            else if (snakeList[i].id == listedIds[listedIds.Count - 1])
            {
                snakeList[i].OnGameEnded(dieReason: Snake.DieReason.ELIMINATED);
            }
            else
            {
                snakeList[i].OnGameEnded(dieReason: Snake.DieReason.NEXT_LEVEL);
            }
        }

        UIManager.Instance.ShowPanel(Panel.Type.TimeOut);
    }

    /// <summary>
    /// Turns off the old map's colliders and moves to the next round. Within the ladder the map
    /// index also advances (StartGame clamps it), and the last ladder round clears
    /// isStartingFromRevive so StopGame can offer a revive again. Past the ladder every round is a
    /// new head-to-head.
    /// </summary>
    public void NextLevel()
    {
        ClearCurrentLevel();

        currentLevelCount++;
        if (currentLevelCount <= gameConfig.levelConfigList.Count)
        {
            if (currentLevelCount == gameConfig.levelConfigList.Count)
            {
                player.isStartingFromRevive = false;
            }

            currentlevelId++;
            StartGame(currentlevelId, StartGameType.FOR_NEXT_LEVEL);
        }
        else
        {
            StartGame(0, StartGameType.HEAD_TO_HEAD);
        }
    }

    /// <summary>
    /// Only static object colliders are turned off; target colliders are left as they are.
    /// </summary>
    private void ClearCurrentLevel()
    {
        for (int i = 0; i < currentLevel.staticObjectsColliderArray.Length; i++)
        {
            currentLevel.staticObjectsColliderArray[i].enabled = false;
        }
    }

    /// <summary>
    /// Resets every free-mode map and ends the player, then restarts free mode. When an
    /// interstitial is ready it is shown instead, and OnInterstitialShowEvent_Handler restarts free
    /// mode once it ends while the time-out panel is current.
    /// </summary>
    public void RetryFreeMode()
    {
        player.transform.localRotation = Quaternion.identity;
        for (int j = 0; j < gameConfig.freeModeLevels.Length; j++)
        {
            for (int i = 0; i < gameConfig.freeModeLevels[j].targetArray.Length; i++)
            {
                gameConfig.freeModeLevels[j].targetArray[i].OnGameEnded();
            }

            for (int i = 0; i < gameConfig.freeModeLevels[j].hiddenMeshRendererList.Count; i++)
            {
                gameConfig.freeModeLevels[j].hiddenMeshRendererList[i].enabled = true;
            }
        }

        player.OnGameEnded(true, Snake.DieReason.GAME_FINISHED);

        if (TransportLayer.AdManager.IsInterstitialReady(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id))
        {
            AdUtility.ShowInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
        }
        else
        {
            StartGame(0, StartGameType.FREE_MODE);
        }
    }

    /// <summary>
    /// Returns to the main menu from any mode: resets targets and hidden renderers on every map,
    /// ends every snake, returns pooled indicators and leaderboard items, clears try-skin mode and
    /// shows the main panel.
    /// </summary>
    public void GameOver(bool resetZoom, bool canShowInterstitial = true)
    {
        gameState = GameState.MENU;
        player.transform.localRotation = Quaternion.identity;

        isInTrySkinMode = false;

        for (int j = 0; j < gameConfig.freeModeLevels.Length; j++)
        {
            for (int i = 0; i < gameConfig.freeModeLevels[j].targetArray.Length; i++)
            {
                gameConfig.freeModeLevels[j].targetArray[i].OnGameEnded();
            }

            for (int i = 0; i < gameConfig.freeModeLevels[j].hiddenMeshRendererList.Count; i++)
            {
                gameConfig.freeModeLevels[j].hiddenMeshRendererList[i].enabled = true;
            }
        }

        for (int j = 0; j < gameConfig.levels.Length; j++)
        {
            for (int i = 0; i < gameConfig.levels[j].targetArray.Length; i++)
            {
                gameConfig.levels[j].targetArray[i].OnGameEnded();
            }

            for (int i = 0; i < gameConfig.levels[j].hiddenMeshRendererList.Count; i++)
            {
                gameConfig.levels[j].hiddenMeshRendererList[i].enabled = true;
            }
        }

        // Every snake is ended from the back of the list with GAME_FINISHED.
        for (int i = snakeList.Count - 1; i >= 0; i--)
        {
            snakeList[i].OnGameEnded(resetZoom, Snake.DieReason.GAME_FINISHED);
        }

        for (int i = 0; i < snakeArrowIndicatorList.Count; i++)
        {
            PoolManager.Instance.Despawn(SnakeArrowIndicatorPoolName, snakeArrowIndicatorList[i].gameObject);
        }

        snakeArrowIndicatorList.Clear();

        for (int i = 0; i < leaderboardItemList.Count; i++)
        {
            PoolManager.Instance.Despawn(InGameLeaderboardItemPoolName, leaderboardItemList[i].gameObject);
        }

        leaderboardItemList.Clear();

        UIManager.Instance.ShowPanel(Panel.Type.Main);
        UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();
        
        // When an interstitial is shown the UI is locked and the previous panel restored after one
        // second; the notification check then runs from the interstitial handler instead.
        if (TransportLayer.AdManager.IsInterstitialReady(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id) && canShowInterstitial)
        {
            UIManager.Instance.ShowPanel(Panel.Type.LockUI);
            AdUtility.ShowInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
            UIManager.Instance.ReturnToPreviousPanelWithDelay(1f);
        }
        else
        {
            CheckAndInitializeNotification();
        }
    }

    /// <summary>
    /// Asks for notification setup once, after at least two plays, and saves that it did.
    /// </summary>
    private void CheckAndInitializeNotification()
    {
        if (!isNotificationPermissionShown && playCount >= 2)
        {
            TransportLayer.Instance.InitializeNotificationManager();
            isNotificationPermissionShown = true;
            PlayerPrefs.SetInt("IsNotificationPermissionShown", 1);
        }
    }

    /// <summary>
    /// Runs after Awake: loads nicknames, places the menu camera target, restores the rated flag,
    /// and shows either the main menu or the first-launch intro.
    /// </summary>
    private void Start()
    {
        // Notification setup also runs at launch after two plays while the flag is unset; only
        // CheckAndInitializeNotification saves the flag.
        if (playCount >= 2 && !isNotificationPermissionShown)
        {
            TransportLayer.Instance.InitializeNotificationManager();
        }

        DOVirtual.DelayedCall(3f, () =>
        {
            TransportLayer.AdManager.RequestInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
            TransportLayer.AdManager.RequestRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id);
        });

        // Nicknames are one per line; splitting on both CR and LF with empty entries removed
        // handles either line ending.
        TextAsset textAsset = Resources.Load<TextAsset>("nickNames");
        var nickNames = textAsset.text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < nickNames.Length; i++)
        {
            pNames.Add(nickNames[i]);
        }

        // The player is placed at a random camera point of levels[4] and the camera zoom reset for
        // the same map.
        int menuLevelId = 4;
        player.transform.position = GetRandomCameraMenuPos(menuLevelId);

        cameraController.ResetZoom(menuLevelId);

        isRated = PlayerPrefs.GetInt("GameRated", 0) != 0;

        UIManager.Instance.skinsPanel.SetDefaultSkinSnakeProperties();

        gameState = GameState.MENU;

        // Returning players get the main panel and, eight seconds later, a bottom banner;
        // first-time players see the intro camera move over 200 seconds with the first panel.
        if (SaveManager.Instance.state.isTutorialFinished)
        {
            UIManager.Instance.ShowPanel(Panel.Type.Main, noPause: false);

            DOVirtual.DelayedCall(8f, () =>
            {
                TransportLayer.AdManager.CreateBanner(TransportLayer.MoPubAdManagerConfig.BannerAdUnits[0].id, AdPosition.BottomCenter, BannerType.Size320x50);
            });
        }
        else
        {
            gameCamera.gameObject.SetActive(false);
            firstSceneCamera.gameObject.SetActive(true);
            firstSceneCamera.transform.DOMove(new Vector3(3625, 13, -108), 200f).SetEase(Ease.Linear);
            UIManager.Instance.ShowPanel(Panel.Type.First, noPause: false);
        }

        // A skin whose condition is already met is shown at launch as a popup.
        CheckAndShowSkinUnlocked(true);
        // backButtonTimer starts at the cooldown, so no quit window is open until Escape is
        // pressed.
        backButtonTimer = backButtonCooldown;
    }

    /// <summary>
    /// Runs on the main thread after an interstitial finishes. A new one is requested; if the
    /// time-out panel is current, the flow that showed the ad continues: free mode restarts and the
    /// ladder goes to NextLevel, which is how RetryFreeMode and CloseTimeOutPanelForNextLevel carry
    /// on. Otherwise the notification check skipped by GameOver runs here.
    /// </summary>
    void OnInterstitialShowEvent_Handler(string adUnitId, AdResult adResult)
    {
        TransportLayer.AdManager.RequestInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
        UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();
        
        if (UIManager.Instance.GetCurrentPanelType() == Panel.Type.TimeOut)
        {
            if (gameType == GameType.FREE_MODE)
            {
                StartGame(0, StartGameType.FREE_MODE);
            }
            else
            {
                NextLevel();
            }
        }
        else
        {
            CheckAndInitializeNotification();
        }
    }

    void Update()
    {
        // Rankings are rebuilt every frame in GAME and also while PAUSED, so crowns and skulls
        // stay current during countdowns and panels.
        if (gameState == GameState.GAME || gameState == GameState.PAUSED)
        {
            PrintScores();
        }

        // The round timer only runs in GAME. When it reaches 0 it is clamped and the mode's
        // round-end branch runs once, because the roundTimer > 0 guard skips it on later frames.
        if (gameState == GameState.GAME && roundTimer > 0)
        {
            roundTimer -= Time.deltaTime;

            if (gameType == GameType.FREE_MODE)
            {
                if (roundTimer <= 0)
                {
                    roundTimer = 0;
                    player.SaveFreeModePlayerValues();
                    player.isSkippedLevel = false;
                    StopGame();
                    SendSocialPlatformEventsForSoloMode();
                    Vibrate();
                }

                UIManager.Instance.gamePanel.SetClassicTimerText(roundTimer);
            }
            else if (gameType == GameType.ONE_LEVEL_MODE)
            {
                if (roundTimer <= 0)
                {
                    roundTimer = 0;

                    // A one-level win is counted when the player is first in listedIds.
                    playerPlacement = playerRank;

                    if (player.id == listedIds[0])
                    {
                        SaveManager.Instance.AddWinInClassicMode();
                    }

                    player.isSkippedLevel = false;
                    StopGame();
                    SendSocialPlatformEventsForClassicMode();
                    Vibrate();
                }

                UIManager.Instance.gamePanel.SetClassicTimerText(roundTimer);
            }
            else
            {
                if (roundTimer <= 0)
                {
                    roundTimer = 0;
                    playerPlacement = playerRank;
                    player.SaveClassicModePlayerValues(currentLevelCount);

                    // The player advances when ranked within the survivors: with 8 snakes and 2
                    // eliminated, rank 6 goes on and rank 7 stops the game.
                    if (playerPlacement <= (listedIds.Count - eliminatedSnakeCount))
                    {
                        player.isSkippedLevel = true;
                        PrepareNextLevel();
                    }
                    else
                    {
                        player.isSkippedLevel = false;
                        StopGame();
                    }

                    SendSocialPlatformEventsForElimination();
                    Vibrate();
                }

                // After the first 5.5 seconds the lowest-ranked snake's name and color are pushed
                // to the timer every 0.5 seconds, falling back to the player when no snake
                // matches.
                nameUpdateTimer -= Time.deltaTime;
                if (nameUpdateTimer <= 0)
                {
                    nameUpdateTimer = 0.5f;
                    tempSnake = snakeList.Find(x => x.id == listedIds[listedIds.Count - 1]);
                    if (tempSnake == null)
                    {
                        tempSnake = player;
                    }

                    UIManager.Instance.gamePanel.SetClassicTimerNameTextAndColor(tempSnake.snakeName, tempSnake.nameText.color, tempSnake.id);
                }
            }

            UIManager.Instance.gamePanel.SetTimerText(roundTimer);
        }

        // Double press to quit: the first Escape shows a toast and opens a window of
        // backButtonCooldown seconds, and a second press inside it quits. Example: with a cooldown
        // of 2, presses at 0 s and 1.5 s quit, while a press at 2.5 s only shows the toast again.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (backButtonPressed)
            {
                Application.Quit();
            }
            else
            {
                backButtonPressed = true;
                backButtonTimer = 0;
                ShowToast(closeToastText);
            }
        }

        if (backButtonTimer < backButtonCooldown)
        {
            backButtonTimer += Time.deltaTime;

            if (backButtonTimer >= backButtonCooldown)
            {
                backButtonTimer = backButtonCooldown;
                backButtonPressed = false;
            }
        }
    }

    private void SendSocialPlatformEventsForElimination()
    {
        TransportLayer.SocialPlatformManager.ReportScore(player.score, SocialPlatformUtility.ScoreLeaderboardID);
        TransportLayer.SocialPlatformManager.ReportScore(SaveManager.Instance.state.bestLevel, SocialPlatformUtility.MaxLevelLeaderboardID);
        TransportLayer.SocialPlatformManager.ReportScore(SaveManager.Instance.state.totalWinsCount, SocialPlatformUtility.VersusWinsLeaderboardID);
    }

    private void SendSocialPlatformEventsForSoloMode()
    {
        // The stored percentage is multiplied by 100 and truncated to a long, e.g. 87.25 is
        // reported as 8725.
        TransportLayer.SocialPlatformManager.ReportScore((long)(SaveManager.Instance.state.bestFreeModePercentage * 100), SocialPlatformUtility.SoloPercentageLeaderboardID);
    }

    private void SendSocialPlatformEventsForClassicMode()
    {
        TransportLayer.SocialPlatformManager.ReportScore(SaveManager.Instance.state.totalWinsInClassicMode, SocialPlatformUtility.ClassicWinsLeaderboardID);
    }

    /// <summary>
    /// Only GAME and TUTORIAL move to PAUSED; other states are left unchanged.
    /// </summary>
    public void PauseGame()
    {
        if (gameState == GameState.GAME || gameState == GameState.TUTORIAL)
        {
            gameState = GameState.PAUSED;
        }
    }

    /// <summary>
    /// Moves to the given state only from PAUSED, so a resume after the game has stopped or reached
    /// the menu does nothing.
    /// </summary>
    public void ResumeGame(GameState gameStateType)
    {
        if (gameState == GameState.PAUSED)
        {
            gameState = gameStateType;
        }
    }

    /// <summary>
    /// Ends a round the player lost or a timed-out one-level or solo round. It does nothing in MENU
    /// and cancels running coroutines such as countdowns. Free mode only freezes the player; other
    /// modes end every snake, the lowest-ranked as ELIMINATED, and move to TIME_OUT.
    /// </summary>
    public void StopGame()
    {
        if (gameState == GameState.MENU)
        {
            return;
        }
        StopAllCoroutines();

        if (gameType == GameType.FREE_MODE)
        {
            gameState = GameState.PAUSED;
            playerController.Stop();
            playerController.DisableInput();
        }
        else
        {
            for (int i = snakeList.Count - 1; i >= 0; i--)
            {
                if (snakeList[i].id == listedIds[listedIds.Count - 1])
                {
                    snakeList[i].OnGameEnded(dieReason: Snake.DieReason.ELIMINATED);
                }
                else
                {
                    snakeList[i].OnGameEnded(dieReason: Snake.DieReason.NEXT_LEVEL);
                }
            }

            for (int i = 0; i < snakeList.Count; i++)
            {
                snakeList[i].OnGameStopped();
            }

            gameState = GameState.TIME_OUT;
        }

        // A revive is offered only when the player is not already in a revived run, a rewarded
        // video is loaded and the mode is not one-level; from the last ladder round on it also
        // needs versus mode enabled. Otherwise the time-out panel opens.
        if (!player.isStartingFromRevive && TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id) && gameType != GameType.ONE_LEVEL_MODE)
        {
            if (currentLevelCount < gameConfig.levelConfigList.Count)
            {
                UIManager.Instance.ShowPanel(Panel.Type.Revive);
            }
            else
            {
                if (gameConfig.isVersusModeEnabled)
                {
                    UIManager.Instance.ShowPanel(Panel.Type.Revive);
                }
                else
                {
                    UIManager.Instance.ShowPanel(Panel.Type.TimeOut);

                }
            }
        }
        else
        {
            UIManager.Instance.ShowPanel(Panel.Type.TimeOut);
        }
    }

    /// <summary>
    /// Runs on the main thread after a rewarded video. A new one is requested, then the from tag
    /// picks the continuation: a reward grants the revive, badge, trial skin, ad skin, offered skin
    /// or start-bigger bonus, while any other result takes the matching fallback path.
    /// </summary>
    private void OnRewardedVideoShowEvent_Handler(string adUnitId, string from, AdResult adResult)
    {
        TransportLayer.AdManager.RequestRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id);

        if (adResult == AdResult.REWARD)
        {
            // The reward notice is shown for every source except startBigger, which goes straight
            // to mode selection.
            if (from != "startBigger")
            {
                UIManager.Instance.rewardedNotificationPanel.Show(true);
            }

            if (from == "revive")
            {
                ReviveForEliminationMode();
            }
            else if (from == "claimBadge")
            {
                EarnBadge();
            }
            else if (from == "freeModeRevive")
            {
                StartCoroutine(ReviveForFreeModeStarter());
            }
            else if (from == "trySkin")
            {
                isInTrySkinMode = true;
                UIManager.Instance.ReturnToPreviousPanel();
                StartGame(0, StartGameType.ONE_LEVEL);
            }
            else if (from == "watchAdSkin")
            {
                UIManager.Instance.skinsPanel.WatchAd_Handler();
            }
            else if (from == "offerSkin")
            {
                UIManager.Instance.ReturnToPreviousPanel();
                UIManager.Instance.skinUnlockPanel.SetSkin(lastOfferSkin);
                UnlockSkin(lastOfferSkin);
                UIManager.Instance.ShowPanel(Panel.Type.SkinUnlock, true);
            }
            else if (from == "startBigger")
            {
                isStartBiggerReady = true;
                UIManager.Instance.ShowPanel(Panel.Type.SelectMode);
            }
        }
        else
        {
            
            // Failed or skipped ads show the failure notice; a lost badge claim still advances a
            // ladder through NextLevel, while other modes end in GameOver.
            UIManager.Instance.rewardedNotificationPanel.Show(false);

            if (from == "revive")
            {
                CloseRevive();
            }
            else if (from == "claimBadge")
            {
                if (gameType == GameType.CLASSIC)
                {
                    NextLevel();
                }
                else
                {
                    GameOver(resetZoom: true);
                }
            }
            else if (from == "freeModeRevive")
            {
                CloseRevive();
            }
            else if (from == "trySkin")
            {
                UIManager.Instance.ReturnToPreviousPanel();
            }
            else if (from == "watchAdSkin")
            {
                UIManager.Instance.ReturnToPreviousPanel();
            }
            else if (from == "offerSkin")
            {
                UIManager.Instance.ReturnToPreviousPanel();
                UIManager.Instance.timeOutPanel.isShowingSpecialOfferOrSkinUnlocked = false;
                UIManager.Instance.timeOutPanel.ContinuePanelSequence();
            }
            else if (from == "startBigger")
            {
                UIManager.Instance.ReturnToPreviousPanel();
            }
            
        }
    }

    /// <summary>
    /// Records the claimed badge for display, unlocks and equips it, moves to the next quest, then
    /// checks for a skin whose condition the new badge count meets.
    /// </summary>
    private void EarnBadge()
    {
        canShowEarnedBadge = true;
        lastEarnedBadgeIndex = SaveManager.Instance.state.nextBadgeQuestIndex;
        SaveManager.Instance.UnlockedBadge(SaveManager.Instance.state.nextBadgeQuestIndex);
        SaveManager.Instance.SetEquippedNextBadge(SaveManager.Instance.state.nextBadgeQuestIndex);
        SaveManager.Instance.NextBadgeQuest();
        canShowClaimReward = false;

        //check new unlocked skin popup
        CheckAndShowSkinUnlocked(false);
    }

    public void SkipBadgeQuest()
    {
        SaveManager.Instance.NextBadgeQuest();
    }

    /// <summary>
    /// With an interstitial ready the ad is shown and OnInterstitialShowEvent_Handler calls
    /// NextLevel when it ends; otherwise NextLevel runs now.
    /// </summary>
    public void CloseTimeOutPanelForNextLevel()
    {
        if (TransportLayer.AdManager.IsInterstitialReady(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id))
        {
            AdUtility.ShowInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
        }
        else
        {
            NextLevel();
        }
    }

    /// <summary>
    /// Elimination revive: the bottom-ranked snakes are removed, the round and map index advance,
    /// the player restarts as a revive, and one more lowest-ranked snake (the second-lowest when
    /// the player is last) is ended. Past the ladder every other snake is ended and a head-to-head
    /// starts.
    /// </summary>
    private void ReviveForEliminationMode()
    {
        player.isStartingFromRevive = true;
        CheckEliminatedSnake();

        canShowClaimReward = false;

        ClearCurrentLevel();

        currentlevelId++;
        currentLevelCount++;

        player.OnGameEnded(false, Snake.DieReason.REVIVE);
        if (listedIds[listedIds.Count - 1] != player.id)
        {
            snakeList.Find(x => x.id == listedIds[listedIds.Count - 1]).OnGameEnded(false, Snake.DieReason.GAME_FINISHED);

        }
        else
        {
            snakeList.Find(x => x.id == listedIds[listedIds.Count - 2]).OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
        }

        if (currentLevelCount <= gameConfig.levelConfigList.Count)
        {
            StartGame(currentlevelId, StartGameType.FOR_REVIVE);
        }
        else
        {
            for (int i = snakeList.Count - 1; i >= 0; i--)
            {
                if (snakeList[i].id != player.id)
                {
                    snakeList[i].OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
                }
            }

            StartGame(currentlevelId, StartGameType.HEAD_TO_HEAD);
        }
    }

    public void CloseRevive()
    {
        UIManager.Instance.ShowPanel(Panel.Type.TimeOut);
    }

    /// <summary>
    /// Ends the bottom eliminatedSnakeCount snakes in listedIds that are not player-controlled.
    /// Within the ladder a round with no eliminations still removes one, ended with REVIVE instead
    /// of GAME_FINISHED. Example: 2 eliminated and listedIds 0, 3, 1, 5, 2 checks id 5 and then id
    /// 2, so lastScoreDifference ends as the player's lead over id 2.
    /// </summary>
    public void CheckEliminatedSnake()
    {
        bool revive = false;

        if (eliminatedSnakeCount == 0 && currentLevelCount < gameConfig.levelConfigList.Count)
        {
            eliminatedSnakeCount = 1;
            revive = true;
        }

        for (int i = eliminatedSnakeCount - 1; i >= 0; i--)
        {
            tempSnake = snakeList.Find(x => x.id == listedIds[listedIds.Count - 1 - i]);
            if (tempSnake != null)
            {
                if (tempSnake.pController == null)
                {
                    lastScoreDifference = player.score - tempSnake.score;

                    if (revive)
                    {
                        tempSnake.OnGameEnded(false, Snake.DieReason.REVIVE);
                    }
                    else
                    {
                        tempSnake.OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
                    }
                }
            }
        }
    }

    #region ScoreCalculation

    /// <summary>
    /// Shortens scores to three to five significant digits without rounding: 1234 gives 1.23k,
    /// 12345 gives 12.3k, 123456 gives 123.4k, 1234567 gives 1.234M and 12345678 gives 12.345M;
    /// three digits or fewer, or nine or more, come back unchanged. Truncation means 1299 shows as
    /// 1.29k.
    /// </summary>
    public string ScoreToString(int score)
    {
        scoreString = score.ToString();

        if (scoreString.Length == 4)
        {
            scoreString = scoreString.Substring(0, 3); //123x -> 123
            scoreString = scoreString.Insert(1, ".") + "k"; //1.23k
        }
        else if (scoreString.Length == 5)
        {
            scoreString = scoreString.Substring(0, 3);
            scoreString = scoreString.Insert(2, ".") + "k";
        }
        else if (scoreString.Length == 6)
        {
            scoreString = scoreString.Substring(0, 4);
            scoreString = scoreString.Insert(3, ".") + "k";
        }
        else if (scoreString.Length == 7)
        {
            scoreString = scoreString.Substring(0, 4);
            scoreString = scoreString.Insert(1, ".") + "M";
        }
        else if (scoreString.Length == 8)
        {
            scoreString = scoreString.Substring(0, 5);
            scoreString = scoreString.Insert(2, ".") + "M";
        }

        return scoreString;
    }

    #endregion

    /// <summary>
    /// Pushes the current coin value to every panel that displays it.
    /// </summary>
    public void UpdateCoinTexts()
    {
        UIManager.Instance.mainPanel.UpdateCoinText();
        UIManager.Instance.skinsPanel.UpdateCoinText();
        UIManager.Instance.timeOutPanel.UpdateCoinText();
    }

    /// <summary>
    /// Adds dot thousands separators for 4 to 8 digits: 1234 gives 1.234, 123456 gives 123.456 and
    /// 12345678 gives 12.345.678 (the right-hand dot is inserted first so the left index is
    /// unaffected). Other lengths come back unchanged.
    /// </summary>
    public string GetCoinString(int coin)
    {
        coinString = coin.ToString();

        if (coinString.Length == 4)
        {
            coinString = coinString.Insert(1, ".");
        }
        else if (coinString.Length == 5)
        {
            coinString = coinString.Insert(2, ".");
        }
        else if (coinString.Length == 6)
        {
            coinString = coinString.Insert(3, ".");
        }
        else if (coinString.Length == 7)
        {
            coinString = coinString.Insert(4, ".");
            coinString = coinString.Insert(1, ".");
        }
        else if (coinString.Length == 8)
        {
            coinString = coinString.Insert(5, ".");
            coinString = coinString.Insert(2, ".");
        }

        return coinString;
    }

    /// <summary>
    /// Returns the first locked skin in skinsList order whose condition is met, or null. Each skin
    /// is judged only by the first condition it sets, in this order: best level, versus wins,
    /// one-level wins, solo percentage, badges, opened days, ads watched, then the four social-page
    /// flags. The badge count leaves out one entry, so 4 unlocked badges satisfy a claimBadgeCount
    /// of 3.
    /// </summary>
    public SkinController GetUnlockedSkin()
    {
        for (int i = 0; i < skinsList.Count; i++)
        {
            if (skinsList[i].isLocked)
            {
                bool isUnlocked = false;

                if (skinsList[i].bestLevel > 0)
                {
                    if (SaveManager.Instance.state.bestLevel >= skinsList[i].bestLevel)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].totalWinsCount > 0)
                {
                    if (SaveManager.Instance.state.totalWinsCount >= skinsList[i].totalWinsCount)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].totalWinsInClassicMode > 0)
                {
                    if (SaveManager.Instance.state.totalWinsInClassicMode >= skinsList[i].totalWinsInClassicMode)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].soloModePercentage > 0)
                {
                    if (SaveManager.Instance.state.bestFreeModePercentage >= skinsList[i].soloModePercentage)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].claimBadgeCount > 0)
                {
                    if (SaveManager.Instance.state.unlockedBadgeIndexList.Count - 1 >= skinsList[i].claimBadgeCount)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].gameOpenedDaysCount > 0)
                {
                    if (SaveManager.Instance.GetGameOpenedDaysCount() >= skinsList[i].gameOpenedDaysCount)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].watchAdCount > 0)
                {
                    if (SaveManager.Instance.GetSkinWatchAdCount(skinsList[i].UUID) >= skinsList[i].watchAdCount)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].isFacebookSkin)
                {
                    if (SaveManager.Instance.state.facebookLiked)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].isTwitterSkin)
                {
                    if (SaveManager.Instance.state.twitterFollowed)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].isYoutubeSkin)
                {
                    if (SaveManager.Instance.state.youtubeSubscribed)
                    {
                        isUnlocked = true;
                    }
                }
                else if (skinsList[i].isInstagramSkin)
                {
                    if (SaveManager.Instance.state.instagramFollowed)
                    {
                        isUnlocked = true;
                    }
                }

                if (isUnlocked)
                {
                    return skinsList[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Each social-page action saves its flag, opens the page, and checks 1.5 seconds later for a
    /// skin it unlocked.
    /// </summary>
    public void LikeFacebook()
    {
        SaveManager.Instance.LikeFacebook();
        Utils.Instance.OpenFacebookPage();
        CheckAndShowSkinUnlockedWithLatency();
    }

    public void FollowTwitter()
    {
        SaveManager.Instance.FollowTwitter();
        Utils.Instance.OpenTwitterPage();
        CheckAndShowSkinUnlockedWithLatency();
    }

    public void SubscribeYoutube()
    {
        SaveManager.Instance.SubscribeYoutube();
        Utils.Instance.OpenYoutubePage();
        CheckAndShowSkinUnlockedWithLatency();
    }

    public void FollowInstagram()
    {
        SaveManager.Instance.FollowInstagram();
        Utils.Instance.OpenInstagramPage();
        CheckAndShowSkinUnlockedWithLatency();
    }


    #region ScoreController

    /// <summary>
    /// Parallel lists rebuilt by PrintScores in best-first order; index i of each describes the
    /// same snake, and the last index of listedIds is the lowest rank read by round-end, revive and
    /// elimination code.
    /// </summary>
    [HideInInspector]
    public List<int> listedScores = new List<int>();
    [HideInInspector]
    public List<int> listedIds = new List<int>();
    [HideInInspector]
    public List<string> listedNames = new List<string>();

    [HideInInspector]
    public List<string> scoreStringList = new List<string>();

    /// <summary>
    /// Rebuilds the ranking from snakeList with a selection sort that swaps scores, ids and names
    /// together and records playerRank. On equal scores the player is moved ahead: ranks [700
    /// computer, 700 player] become [player, computer], while two tied computer snakes keep their
    /// list order.
    /// </summary>
    public void PrintScores()
    {
        listedIds.Clear();
        listedScores.Clear();
        listedNames.Clear();

        for (int i = 0; i < snakeList.Count; i++)
        {
            listedScores.Add(snakeList[i].score);
            listedIds.Add(snakeList[i].id);
            listedNames.Add(snakeList[i].snakeName);
        }

        for (int i = 0; i < listedScores.Count; i++)
        {
            max = listedScores[i];
            maxIndex = i;

            for (int j = i; j < listedScores.Count; j++)
            {
                if (listedScores[j] > max)
                {
                    max = listedScores[j];
                    maxIndex = j;
                }
                else if (listedScores[j] == max)
                {
                    if (listedIds[j] == player.id)
                    {
                        max = player.score;
                        maxIndex = j;
                    }
                }
            }

            tempScore = listedScores[i];
            listedScores[i] = listedScores[maxIndex];
            listedScores[maxIndex] = tempScore;

            tempId = listedIds[i];
            listedIds[i] = listedIds[maxIndex];
            listedIds[maxIndex] = tempId;

            tempName = listedNames[i];
            listedNames[i] = listedNames[maxIndex];
            listedNames[maxIndex] = tempName;

            if (listedIds[i] == player.id)
            {
                playerRank = i + 1;
            }
        }

        // Score strings get dot groups counted from the right: for 1234567, j runs 2 then 1,
        // inserting at 7 - 6 = 1 for 1.234567 and then at 8 - 3 = 5 for 1.234.567; measuring from
        // the end keeps the positions right as the string grows.
        scoreStringList.Clear();

        for (int i = 0; i < listedScores.Count; i++)
        {
            scoreStringList.Add(listedScores[i].ToString());

            for (int j = (scoreStringList[i].Length - 1) / 3; j >= 1; j--)
            {
                scoreStringList[i] = scoreStringList[i].Insert(scoreStringList[i].Length - (j * 3), ".");
            }
        }

        // Outside free mode the bottom eliminatedSnakeCount snakes get a skull, the top three
        // snakes otherwise get crowns 1 to 3, and every other snake has both cleared. listedIds
        // needs at least three entries for these checks.
        if (gameType != GameType.FREE_MODE)
        {
            for (int i = 0; i < snakeList.Count; i++)
            {
                bool activationFailed = true;

                for (int j = 0; j < eliminatedSnakeCount; j++)
                {
                    if (snakeList[i].id == listedIds[listedIds.Count - 1 - j])
                    {
                        snakeList[i].ActivateSkull();
                        activationFailed = false;
                        break;
                    }
                }

                if (activationFailed)
                {
                    if (snakeList[i].id == listedIds[0]) //crown1
                    {
                        snakeList[i].ActivateCrown(1);
                    }
                    else if (snakeList[i].id == listedIds[1]) //crown2
                    {
                        snakeList[i].ActivateCrown(2);
                    }
                    else if (snakeList[i].id == listedIds[2]) //crown3
                    {
                        snakeList[i].ActivateCrown(3);
                    }
                    else
                    {
                        snakeList[i].DisableCrown();
                        snakeList[i].DisableSkull();
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Both overloads do nothing when vibration is turned off in the save.
    /// </summary>
    public void Vibrate()
    {
        if (SaveManager.Instance.state.isActiveVibration)
        {
            MoreMountains.NiceVibrations.MMVibrationManager.Vibrate();
        }
    }
    public void Vibrate(MoreMountains.NiceVibrations.HapticTypes hapticType)
    {
        if (SaveManager.Instance.state.isActiveVibration)
        {
            MoreMountains.NiceVibrations.MMVibrationManager.Haptic(hapticType);
        }
    }

    /// <summary>
    /// Shows a short Android toast with the given text, going through the current activity's
    /// application context.
    /// </summary>
    private void ShowToast(string toastText)
    {
        UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

        Toast = new AndroidJavaClass("android.widget.Toast");
        javaString = new AndroidJavaObject("java.lang.String", toastText);
        toast = Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, Toast.GetStatic<int>("LENGTH_SHORT"));
        toast.Call("show");
    }
}
