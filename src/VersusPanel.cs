/*
 * Plays the intro shown before a versus match: two banners fill, a versus icon shrinks and fades
 * in, then both snakes' portraits and name/win panels slide in from opposite sides. Awake records
 * the layout positions as end points and derives start points from each element's width. Each
 * enable kills any running animation, resets everything to the hidden state and starts the intro.
 * Two seconds after the intro ends, the close animation reverses everything in one stage and then
 * starts the classic game timer on the game manager. Snake sprites, names, win counts and text
 * colors are filled in by SetTopAndBottomSnake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// The panel which open at the beginning of each versus game
/// In this panel, there are snake sprites, snake names, wins counts and vs text
/// </summary>
public class VersusPanel : Panel
{
    #region Variables

    [Header("Images")]
    public Image bannerLeftImage;
    public Image bannerRightImage;
    public Image topSnakeImage;
    public Image bottomSnakeImage;
    public Image versusIconImage;

    [Header("Texts")]
    public TextMeshProUGUI topInfoNameText;
    public TextMeshProUGUI topInfoWinsText;
    public TextMeshProUGUI bottomInfoNameText;
    public TextMeshProUGUI bottomInfoWinsText;

    [Header("Rect Transforms")]
    public RectTransform topInfoRectTransform;
    public RectTransform bottomInfoRectTransform;
    private RectTransform topSnakeRectTransform;
    private RectTransform bottomSnakeRectTransform;

    [Header("Animation Properties")]
    [SerializeField] private float animTime = .25f;

    [Header("Helpers")]
    private Vector2 tempAnchoredPos;
    private Color tempColor;
    /// <summary>
    /// Start x values are derived in Awake; the last values are the layout positions captured
    /// there.
    /// </summary>
    private float topInfoFirstAnchoredPosX;
    private float bottomInfoFirstAnchoredPosX;
    private float topSnakeFirstAnchoredPosX;
    private float bottomSnakeFirstAnchoredPosX;
    private float topInfoLastAnchoredPosX;
    private float bottomInfoLastAnchoredPosX;
    private float topSnakeLastAnchoredPosX;
    private float bottomSnakeLastAnchoredPosX;
    /// <summary>
    /// Holds whichever of the intro or close sequence was started last, so OnEnable can kill either
    /// one.
    /// </summary>
    private Sequence panelSequence;
    /// <summary>
    /// Pending two-second wait between intro and close, kept so a re-enable can cancel it before it
    /// fires.
    /// </summary>
    private Tween closeDelayedCall;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        //Getting references
        topSnakeRectTransform = topSnakeImage.GetComponent<RectTransform>();
        bottomSnakeRectTransform = bottomSnakeImage.GetComponent<RectTransform>();

        //Last (final) position values
        topInfoLastAnchoredPosX = topInfoRectTransform.anchoredPosition.x;
        bottomInfoLastAnchoredPosX = bottomInfoRectTransform.anchoredPosition.x;
        topSnakeLastAnchoredPosX = topSnakeRectTransform.anchoredPosition.x;
        bottomSnakeLastAnchoredPosX = bottomSnakeRectTransform.anchoredPosition.x;

        //First (start) position values
        topInfoFirstAnchoredPosX = -topInfoRectTransform.sizeDelta.x - 200;
        bottomInfoFirstAnchoredPosX = bottomInfoRectTransform.sizeDelta.x + 200;
        topSnakeFirstAnchoredPosX = topSnakeRectTransform.sizeDelta.x + 200;
        bottomSnakeFirstAnchoredPosX = -bottomSnakeRectTransform.sizeDelta.x - 200;
    }

    private void OnEnable()
    {
        // The reset has to come first so every re-enable replays the intro from the hidden state. An
        // intro or close still running from an earlier enable is killed with its delayed close.
        if (panelSequence != null && panelSequence.IsActive())
        {
            panelSequence.Kill();
        }

        if (closeDelayedCall != null && closeDelayedCall.IsActive())
        {
            closeDelayedCall.Kill();
        }

        // ResetValues must come before OpenPanel, since the intro tweens from whatever state the
        // elements are in.
        ResetValues();
        OpenPanel();
    }

    #endregion

    #region Helpers Methods
    /// <summary>
    /// Reset panel objects for re-open for new game
    /// </summary>
    private void ResetValues()
    {
        //First positions
        tempAnchoredPos = topInfoRectTransform.anchoredPosition;
        // Only x changes; y keeps its layout value.
        tempAnchoredPos.x = topInfoFirstAnchoredPosX;
        topInfoRectTransform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = bottomInfoRectTransform.anchoredPosition;
        tempAnchoredPos.x = bottomInfoFirstAnchoredPosX;
        bottomInfoRectTransform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = topSnakeRectTransform.anchoredPosition;
        tempAnchoredPos.x = topSnakeFirstAnchoredPosX;
        topSnakeRectTransform.anchoredPosition = tempAnchoredPos;

        tempAnchoredPos = bottomSnakeRectTransform.anchoredPosition;
        tempAnchoredPos.x = bottomSnakeFirstAnchoredPosX;
        bottomSnakeRectTransform.anchoredPosition = tempAnchoredPos;

        //Opacity
        tempColor = topInfoNameText.color;
        // Alpha is zeroed while RGB is kept. The wins text also takes the name text's RGB.
        tempColor.a = 0;

        topInfoNameText.color = tempColor;
        topInfoWinsText.color = tempColor;

        tempColor = bottomInfoNameText.color;
        tempColor.a = 0;

        bottomInfoNameText.color = tempColor;
        bottomInfoWinsText.color = tempColor;

        tempColor = versusIconImage.color;
        tempColor.a = 0;

        versusIconImage.color = tempColor;
        // The icon starts at scale 3 before shrinking to 1.
        versusIconImage.transform.localScale = Vector3.one * 3;

        bannerLeftImage.fillAmount = 0;
        bannerRightImage.fillAmount = 0;
    }

    /// <summary>
    /// Opening animation for panel
    /// </summary>
    private void OpenPanel()
    {
        // Timing at animTime 0.25: the banners fill from 0 to 0.25 s, and the icon shrinks and
        // fades in from 0.25 s. The slide stage runs from 0.5 to 0.75 s, and the name texts fade
        // only in its second half because of their delay.
        panelSequence = DOTween.Sequence()
            .Append(bannerLeftImage.DOFillAmount(1, animTime))
            .Join(bannerRightImage.DOFillAmount(1, animTime))
            .Append(versusIconImage.transform.DOScale(1, animTime))
            .Join(versusIconImage.DOFade(1, animTime / 2))
            .Append(topInfoRectTransform.DOAnchorPosX(topInfoLastAnchoredPosX, animTime))
            .Join(topSnakeRectTransform.DOAnchorPosX(topSnakeLastAnchoredPosX, animTime))
            .Join(topInfoNameText.DOFade(1, animTime / 2).SetDelay(animTime / 2))
            .Join(topInfoWinsText.DOFade(1, animTime))
            .Join(bottomInfoRectTransform.DOAnchorPosX(bottomInfoLastAnchoredPosX, animTime))
            .Join(bottomSnakeRectTransform.DOAnchorPosX(bottomSnakeLastAnchoredPosX, animTime))
            .Join(bottomInfoNameText.DOFade(1, animTime / 2).SetDelay(animTime / 2))
            .Join(bottomInfoWinsText.DOFade(1, animTime))
            .OnComplete(() =>
            {
                // The two-second hold starts only once the whole intro finishes.
                closeDelayedCall = DOVirtual.DelayedCall(2, () =>
                {
                    ClosePanel();
                });
            });
    }

    /// <summary>
    /// Closing animation for panel
    /// </summary>
    private void ClosePanel()
    {
        // All parts run together, ending at the start positions, icon scale 3 and alpha 0. The
        // timer coroutine runs on the GameManager instance, so disabling this panel does not stop
        // it.
        panelSequence = DOTween.Sequence()
             .Append(bannerLeftImage.DOFillAmount(0, animTime))
             .Join(bannerRightImage.DOFillAmount(0, animTime))
             .Join(versusIconImage.transform.DOScale(3, animTime))
             .Join(versusIconImage.DOFade(0, animTime / 2))
             .Join(topInfoRectTransform.DOAnchorPosX(topInfoFirstAnchoredPosX, animTime))
             .Join(topSnakeRectTransform.DOAnchorPosX(topSnakeFirstAnchoredPosX, animTime))
             .Join(topInfoNameText.DOFade(0, animTime / 2))
             .Join(topInfoWinsText.DOFade(0, animTime))
             .Join(bottomInfoRectTransform.DOAnchorPosX(bottomInfoFirstAnchoredPosX, animTime))
             .Join(bottomSnakeRectTransform.DOAnchorPosX(bottomSnakeFirstAnchoredPosX, animTime))
             .Join(bottomInfoNameText.DOFade(0, animTime / 2))
             .Join(bottomInfoWinsText.DOFade(0, animTime))
             .OnComplete(() => { GameManager.Instance.StartCoroutine(GameManager.Instance.StartGameTimerForClassic()); });
    }

    /// <summary>
    /// Set top and bottom snakes at the beginning of each game
    /// </summary>
    /// <param name="topSnake">The snake who chose the "Versus" together with the user. The snake displayed on the top side</param>
    /// <param name="bottomSnake">The user snake. The snake displayed on the bottom side</param>
    /// <param name="topSnakeWinsCount">The last wins count of top snake</param>
    /// <param name="bottomSnakeWinsCount">The last wins count of bottom snake</param>
    public void SetTopAndBottomSnake(Snake topSnake, Snake bottomSnake, int topSnakeWinsCount, int bottomSnakeWinsCount)
    {
        //Snakes images
        topSnakeImage.sprite = topSnake.equippedSkin.unlockedSkinImage.sprite;
        bottomSnakeImage.sprite = bottomSnake.equippedSkin.unlockedSkinImage.sprite;

        //Snake names
        topInfoNameText.text = topSnake.snakeName;
        topInfoWinsText.text = string.Format("Wins : {0}", topSnakeWinsCount);
        bottomInfoNameText.text = bottomSnake.snakeName;
        bottomInfoWinsText.text = string.Format("Wins : {0}", bottomSnakeWinsCount);

        //Name and wins text colors
        if (topSnake.equippedSkin.isDefaultSkin)
        {
            // Default skins take their color from the shared snakeProperties list at the snake's
            // index; other skins carry their own properties. ResetValues later keeps this RGB and
            // only zeroes alpha, so calling this before the panel is enabled makes the intro fade
            // in these colors.
            topInfoNameText.color = GameManager.Instance.snakeProperties[topSnake.defaultSkinPropertyIndex].explosionDarkParticle;
            topInfoWinsText.color = topInfoNameText.color;
        }
        else
        {
            topInfoNameText.color = topSnake.equippedSkin.properties.explosionDarkParticle;
            topInfoWinsText.color = topInfoNameText.color;
        }

        if (bottomSnake.equippedSkin.isDefaultSkin)
        {
            bottomInfoNameText.color = GameManager.Instance.snakeProperties[bottomSnake.defaultSkinPropertyIndex].explosionDarkParticle;
            bottomInfoWinsText.color = bottomInfoNameText.color;
        }
        else
        {
            bottomInfoNameText.color = bottomSnake.equippedSkin.properties.explosionDarkParticle;
            bottomInfoWinsText.color = bottomInfoNameText.color;
        }
    }

    #endregion
}
