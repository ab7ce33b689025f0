using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// The tutorial panel, In this panel are the controls information, skip tutorial button and some texts file
/// </summary>
public class TutorialPanel : Panel
{

    #region Variables

    [Header("Animations")]
    public CanvasGroup controlsAnimationCanvasGroup;
    public CanvasGroup controlsAnimationCanvasGroupWeb;

    [Header("Helpers")]
    [SerializeField] private Color tempColor;

    [Header("References")]
    public Button skipTutorialButton;
    public TextMeshProUGUI tutorialEatText;
    public Transform tutorialFinishText;
    private GameObject controlsInfo;
    private Sequence tutorialTextCloseSequence;

    #endregion

    #region Properties

    private CanvasGroup ControlsAnimationCanvasGroup
    {
        get { return controlsAnimationCanvasGroup; }
    }

    #endregion

    #region Unity Methods

    private void Awake()
    {
        //Skip tutorial button onclick method
        skipTutorialButton.onClick.AddListener(() => { GameManager.Instance.tutorialLines.FinishTutorial(skip: true); });

        //Control info gameobject
        controlsInfo = ControlsAnimationCanvasGroup.gameObject;
    }

    #endregion

    #region Tutorial Methods

    /// <summary>
    /// Opening animation for "Eat small snakes" text
    /// </summary>
    public void TutorialTextOpenAnim()
    {
        // Alpha and scale are zeroed before activation so the text never shows at full size for a
        // frame, and each call fades and grows in from nothing. A close still running is killed, so
        // it cannot hide the text again.
        if (tutorialTextCloseSequence != null && tutorialTextCloseSequence.IsActive())
        {
            tutorialTextCloseSequence.Kill();
        }

        tempColor = tutorialEatText.color;
        tempColor.a = 0;
        tutorialEatText.color = tempColor;
        tutorialEatText.transform.localScale = Vector3.zero;

        tutorialEatText.gameObject.SetActive(true);

        DOTween.Sequence()
             .Append(tutorialEatText.transform.DOScale(1, .2f))
             .Join(tutorialEatText.DOFade(1, .2f));
    }

    /// <summary>
    /// Closing animation for "Eat small snakes" text
    /// </summary>
    public void TutorialTextCloseAnim()
    {
        // The text is deactivated only after the 0.2 second shrink and fade finish.
        tutorialTextCloseSequence = DOTween.Sequence()
           .Append(tutorialEatText.transform.DOScale(0, .2f))
           .Join(tutorialEatText.DOFade(0, .2f))
           .OnComplete(() => { tutorialEatText.gameObject.SetActive(false); });
    }

    /// <summary>
    ///  "Well Done!.." this text animation method
    /// </summary>
    public void ShowTutorialFinishText()
    {
        // Resetting scale first makes the 0.5 second pop-in replay from zero on every call.
        tutorialFinishText.localScale = Vector3.zero;
        tutorialFinishText.gameObject.SetActive(true);
        tutorialFinishText.DOScale(1, .5f);
    }

    /// <summary>
    /// Closing animation for "Well Done!.." text
    /// </summary>
    public void HideTutorialFinishText()
    {
        // This hides the text at once, with no tween.
        tutorialFinishText.gameObject.SetActive(false);
    }

    #endregion

    #region Control Info Methods

    /// <summary>
    /// OPening animation of "Control Info"
    /// </summary>
    public void OpenControlsInfo()
    {
        // Alpha is reset before the object is enabled so the fade always starts from transparent,
        // even after an earlier close.
        controlsAnimationCanvasGroup.alpha = 0;
        controlsInfo.SetActive(true);

        DOTween.Sequence()
             .Append(DOTween.To(() => controlsAnimationCanvasGroup.alpha, x => controlsAnimationCanvasGroup.alpha = x, 1, 0.2f));
    }

    /// <summary>
    /// Closing animation of "Control Info"
    /// </summary>
    public void CloseControlsInfo()
    {
        DOTween.Sequence()
           .Append(DOTween.To(() => controlsAnimationCanvasGroup.alpha, x => controlsAnimationCanvasGroup.alpha = x, 0, 0.2f)
           .OnComplete(() => { controlsInfo.SetActive(false); }));
    }

    #endregion
}
