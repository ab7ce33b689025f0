/*
 * Drives the game-mode menu. Awake wires each mode button to start its mode through GameManager
 * and send analytics, and caches the buttons' RectTransforms. Each time the panel is enabled,
 * OnEnable fills in the saved records and quest texts. It then shows either the exit button or a
 * sliding rewarded banner, depending on isStartBiggerReady. Finally it moves each mode button into
 * the slot that the game config assigns to it.
 */
using DalraVo.TransportLayer;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectModePanel : Panel {
  public Button exitButton;

  public Button eliminationButton;
  public Button soloRunButton;
  public Button classicButton;

  public TextMeshProUGUI eliminationLevelText;
  public TextMeshProUGUI eliminationBestScoreText;
  public TextMeshProUGUI soloRunBestPercentageText;
  public TextMeshProUGUI classicWinCountText;
  public TextMeshProUGUI soloRunQuestText;
  public TextMeshProUGUI classicQuestText;

  public GameObject rewardedNotification;

  public RectTransform thanksBannerRectTransform;
  public Transform[] buttonParentTransformArray;

  private RectTransform classicButtonRectTransform;
  private RectTransform soloRunButtonRectTransform;
  private RectTransform eliminationButtonRectTransform;
  private Vector2 tempAnchoredPos;

  private void Awake() {
    exitButton.onClick.AddListener(() => {
      UIManager.Instance.ReturnToPreviousPanel();
      AnalyticUtility.SendEvent("UI_Button_SelectMode_Exit", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SelectMode", "Exit");
    });

    // Each mode handler first logs an extra StartBigger event when the bonus is ready. It then
    // starts the mode with its name and index: Elimination 0, SoloRun 1, Classic 2.
    eliminationButton.onClick.AddListener(() => {
      if (GameManager.Instance.isStartBiggerReady) {
        AnalyticUtility.SendEvent("UI_Button_SelectMode_EliminationStartBigger", AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SelectMode", "EliminationStartBigger");
      }

      GameManager.Instance.ClickedPlayButton("Elimination", 0);
      AnalyticUtility.SendEvent("UI_Button_SelectMode_Elimination", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SelectMode", "Elimination");
    });
    soloRunButton.onClick.AddListener(() => {
      if (GameManager.Instance.isStartBiggerReady) {
        AnalyticUtility.SendEvent("UI_Button_SelectMode_SoloRunStartBigger", AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SelectMode", "SoloRunStartBigger");
      }

      GameManager.Instance.ClickedPlayButton("SoloRun", 1);
      AnalyticUtility.SendEvent("UI_Button_SelectMode_SoloRun", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SelectMode", "SoloRun");
    });
    classicButton.onClick.AddListener(() => {
      if (GameManager.Instance.isStartBiggerReady) {
        AnalyticUtility.SendEvent("UI_Button_SelectMode_ClassicStartBigger", AnalyticPlatform.Firebase);
        AnalyticUtility.LogUI_ButtonEvent("SelectMode", "ClassicStartBigger");
      }

      GameManager.Instance.ClickedPlayButton("Classic", 2);
      AnalyticUtility.SendEvent("UI_Button_SelectMode_Classic", AnalyticPlatform.Firebase);
      AnalyticUtility.LogUI_ButtonEvent("SelectMode", "Classic");
    });

    // These are cached here because Awake runs before OnEnable, which repositions the buttons on
    // every enable.
    classicButtonRectTransform = classicButton.GetComponent<RectTransform>();
    soloRunButtonRectTransform = soloRunButton.GetComponent<RectTransform>();
    eliminationButtonRectTransform = eliminationButton.GetComponent<RectTransform>();
  }

  private void OnEnable() {
    eliminationLevelText.text = SaveManager.Instance.state.bestLevel.ToString();
    eliminationBestScoreText.text = GameManager.Instance.ScoreToString(SaveManager.Instance.state.bestScore);
    // The format puts the percent sign first and keeps one decimal, so a saved 87.24 shows as
    // "%87.2".
    soloRunBestPercentageText.text = string.Format("%{0:0.0}", SaveManager.Instance.state.bestFreeModePercentage);
    classicWinCountText.text = SaveManager.Instance.state.totalWinsInClassicMode.ToString();

    // The int cast drops any fractional part of the round time before it is shown.
    soloRunQuestText.text = string.Format("Destroy %100 of the map in {0} secs!", (int)GameManager.Instance.gameConfig.freeModeRoundTime);
    classicQuestText.text = string.Format("Play a match with {0} players!", GameManager.Instance.gameConfig.oneLevelModePlayerCount);

    // When the bonus is ready, the exit button is hidden. The thanks banner is placed its width
    // plus 300 to the left and slides to x = 0 in 0.25 s. Otherwise the exit button comes back and
    // the notice is hidden.
    if (GameManager.Instance.isStartBiggerReady) {
      exitButton.gameObject.SetActive(false);

      rewardedNotification.SetActive(true);
      tempAnchoredPos = thanksBannerRectTransform.anchoredPosition;
      tempAnchoredPos.x = -thanksBannerRectTransform.sizeDelta.x - 300;
      thanksBannerRectTransform.anchoredPosition = tempAnchoredPos;

      thanksBannerRectTransform.DOAnchorPosX(0, 0.25f);
    } else {
      exitButton.gameObject.SetActive(true);
      rewardedNotification.SetActive(false);
    }

    // The config indices choose which slot in buttonParentTransformArray each button goes under,
    // so they must be within the array's bounds. If two indices are equal, two buttons share one
    // slot.
    classicButton.transform.SetParent(buttonParentTransformArray[GameManager.Instance.gameConfig.classicButtonIndex]);
    soloRunButton.transform.SetParent(buttonParentTransformArray[GameManager.Instance.gameConfig.soloRunButtonIndex]);
    eliminationButton.transform.SetParent(buttonParentTransformArray[GameManager.Instance.gameConfig.eliminationButtonIndex]);

    // SetParent keeps the world position, so zeroing anchoredPosition is what puts each button on
    // its new slot's anchor.
    classicButtonRectTransform.anchoredPosition = Vector2.zero;
    soloRunButtonRectTransform.anchoredPosition = Vector2.zero;
    eliminationButtonRectTransform.anchoredPosition = Vector2.zero;
  }
}
