/*
 * Builds one bar of the level-completed leaderboard for a snake and animates it in. OnEnable puts
 * the bar back to its start state: zero height, score label at 330 and player indicator hidden.
 * SetProperties then colours and labels the bar and works out its height from the snake's
 * placement and score. It then grows the bar and slides it and the score label into place over one
 * second while the score text counts up. Eliminated snakes get a skull pop-in after the bar
 * settles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class LevelCompletedLeaderboardItem : MonoBehaviour {

    public RectTransform barRectTransform;
    public RectTransform scoreRectTransform;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI nameShadowText;
    public TextMeshProUGUI scoreText;

    public Image barFrontImage;
    public Image barBottomImage;

    public GameObject playerIndicatorObject;

    [HideInInspector]
    public int snakeId;

    private RectTransform thisRectTransform;
    private RectTransform playerIndicatorRectTransform;
    private RectTransform skullIconRectTransform;
    private Image skullImage;
    private int maxScoreFontSize = 62;
    private int minScoreFontSize = 42;
    private int maxNameFontSize = 40;
    private int minNameFontSize = 26;
    private int realPlacementId = 0;
    private float animTime = 1f;
    private float playerIndicatorOffsetForSkull = 110f;
    private float playerIndicatorOffsetForCrown = 40f;
    private Vector2 barScale = Vector2.one;
    private Vector2 barAnchoredPos = Vector2.zero;
    private Color tempColor;
    private Vector2 lastItemAnchoredPos = new Vector2(0f, 330f);
    private Vector2 scoreAnchoredPos = Vector2.zero;

    private void Awake() {
        thisRectTransform = GetComponent<RectTransform>();
        playerIndicatorRectTransform = playerIndicatorObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Bar scale y of zero hides the bar until SetProperties grows it to full height.
    /// </summary>
    private void OnEnable() {
        barScale.y = 0f;
        barRectTransform.localScale = barScale;

        scoreAnchoredPos.y = 330f;
        scoreRectTransform.anchoredPosition = scoreAnchoredPos;

        barAnchoredPos.y = 0f;
        barRectTransform.anchoredPosition = barAnchoredPos;

        thisRectTransform.offsetMin = Vector2.zero;
        thisRectTransform.offsetMax = Vector2.zero;

        SetActivePlayerIndicator(false);

        transform.SetAsFirstSibling();

        transform.localScale = Vector3.one;
    }

    public void SetProperties(Snake snake, int placementId, bool eliminated) {
        realPlacementId = placementId;

        snakeId = snake.id;

        if (snake.equippedSkin.isDefaultSkin) {
            barFrontImage.color = GameManager.Instance.snakeProperties[snake.defaultSkinPropertyIndex].leaderboardFrontColor;
            barBottomImage.color = GameManager.Instance.snakeProperties[snake.defaultSkinPropertyIndex].leaderboardBottomColor;
        } else {
            barFrontImage.color = snake.equippedSkin.properties.leaderboardFrontColor;
            barBottomImage.color = snake.equippedSkin.properties.leaderboardBottomColor;
        }

        string tempStr = snake.snakeName;

        // Names longer than 7 characters are cut to 7 with a trailing dot, so "Snakington" becomes
        // "Snaking.".
        if (tempStr.Length > 7) {
            tempStr = string.Format("{0}.", tempStr.Substring(0, 7));
        }

        nameText.text = tempStr;
        nameShadowText.text = tempStr;

        SetScoreText(snake.score);

        // The winner's indicator sits 40 above its bar, leaving room for the crown.
        if (placementId == 0) {
            barAnchoredPos = Vector2.zero;
            playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForCrown);
        } else if (placementId == GameManager.Instance.snakeList.Count - 1) {
            // Last place sits at 330, or at 165 once the level count reaches the number of
            // configured levels.
            if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.levelConfigList.Count) {
                barAnchoredPos.y = lastItemAnchoredPos.y / 2f;
            } else {
                barAnchoredPos.y = lastItemAnchoredPos.y;
            }

            // An eliminated snake's indicator is raised 110 to clear the skull.
            if (eliminated) {
                playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForSkull);
            } else {
                playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y);
            }
        } else {
            if (snake.score <= 0) {
                barAnchoredPos = lastItemAnchoredPos;
            } else {
                // Bar height grows with the gap to the top score. With top 100 and last 20, a
                // score of 60 gives 330 / 80 * 40 = 165.
                barAnchoredPos.y = lastItemAnchoredPos.y / (GameManager.Instance.listedScores[0] - GameManager.Instance.listedScores[GameManager.Instance.listedScores.Count - 1]) * (GameManager.Instance.listedScores[0] - snake.score);
            }

            if (eliminated) {
                playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForSkull);
            } else {
                playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y);
            }
        }

        scoreAnchoredPos.y = barAnchoredPos.y / 2f;

        // The skull for this slot is placed at the bar height now, but it stays hidden until the
        // bar animation ends.
        if (placementId != 0) {

            skullIconRectTransform = UIManager.Instance.timeOutPanel.leaderboardSkullRectTransformArray[placementId];
            skullImage = skullIconRectTransform.GetComponent<Image>();
            skullIconRectTransform.anchoredPosition = barAnchoredPos;
        }

        // Score font goes from 62 to 42 and name font from 40 to 26, both linearly by placement
        // across the listed ids.
        scoreText.fontSize = maxScoreFontSize - (maxScoreFontSize - minScoreFontSize) / (float)(GameManager.Instance.listedIds.Count - 1) * realPlacementId;
        nameText.fontSize = maxNameFontSize - (maxNameFontSize - minNameFontSize) / (float)(GameManager.Instance.listedIds.Count - 1) * realPlacementId;
        nameShadowText.fontSize = nameText.fontSize;

        // tempScore counts from 0 to the final score over animTime. OnUpdate writes it each tick,
        // so the score text counts up while the bar grows.
        int tempScore = 0;
        DOTween.To(() => tempScore, x => tempScore = x, snake.score, animTime);
        DOTween.Sequence()
            .Append(barRectTransform.DOScaleY(1f, animTime))
            .Join(barRectTransform.DOAnchorPos(barAnchoredPos, animTime))
            .Join(scoreRectTransform.DOAnchorPos(scoreAnchoredPos, animTime))
            .OnUpdate(() => { SetScoreText(tempScore); })
            .OnComplete(() => {
                // The skull starts invisible at zero scale. After 0.2 seconds it swells to 1.5
                // while fading in, then settles back to 1.
                if (eliminated) {
                    tempColor = skullImage.color;
                    tempColor.a = 0f;
                    skullImage.color = tempColor;
                    skullIconRectTransform.localScale = Vector3.zero;
                    skullIconRectTransform.gameObject.SetActive(true);
                    DOTween.Sequence()
                        .Append(skullIconRectTransform.DOScale(1.5f, 0.2f).SetDelay(0.2f))
                        .Join(skullImage.DOFade(1f, 0.1f))
                        .Append(skullIconRectTransform.DOScale(1f, 0.1f));
                }
            });
    }

    public void SetActivePlayerIndicator(bool isActive) {
        playerIndicatorObject.SetActive(isActive);
    }

    private void SetScoreText(int score) {
        scoreText.text = GameManager.Instance.ScoreToString(score);
    }
}
