/*
 * Drives one bar of the in-game leaderboard for one snake. While the game state is GAME, each
 * frame it shows the snake's score, finds its rank as its index in GameManager.listedIds and works
 * out target heights for the bar and the score label. It eases both toward those targets, and when
 * the rank changes it moves the item under the matching leaderboard slot and tweens it into place.
 * SetSnake must run before the first Update, since Update reads mySnake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class InGameLeaderboardItem : MonoBehaviour {

    public RectTransform barRectTransform;
    public RectTransform scoreRectTransform;

    public TextMeshProUGUI scoreShadowText;
    public TextMeshProUGUI scoreText;

    public Image barFrontImage;
    public Image barBottomImage;
    public Image hiddenBarImage;

    public GameObject playerIndicatorObject;

    [HideInInspector]
    public Snake mySnake;

    private Transform thisTransform;
    private RectTransform thisRectTransform;
    private RectTransform skullIconRectTransform;
    private int maxFontSize = 62;
    private int minFontSize = 42;
    private int lastPlacementId = -1;
    private int placementId = 0;
    private int realPlacementId = 0;
    private float positionAnimTime = 0.5f;
    private Vector2 barAnchoredPos = Vector2.zero;
    private Vector2 lastItemAnchoredPos = new Vector2(0f, 220f);
    private Vector2 firstItemAnchoredPos = new Vector2(0f, 30f);
    private Vector2 scoreAnchoredPos = new Vector2(-8f, 0f);
    private Sequence positionSequence;

    private void Awake() {
        thisTransform = transform;
        thisRectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable() {
        lastPlacementId = -1;
        placementId = 0;
        realPlacementId = 0;
        // Since lastPlacementId is reset to -1, this delayed call sees a change and parents the
        // item to a slot at once, with zero animation time. The delay ignores the time scale.
        DOVirtual.DelayedCall(0.01f, () => { CheckAndSetForNewParent(0f); }, true);
    }

    private void Update() {
        if (GameManager.Instance.gameState == GameManager.GameState.GAME) {
            scoreText.text = GameManager.Instance.ScoreToString(mySnake.score);

            scoreShadowText.text = scoreText.text;

            placementId = GameManager.Instance.listedIds.IndexOf(mySnake.id);

            realPlacementId = placementId;

            // First place sits at a fixed height of 30. Last place sits at 220, or at half that
            // (110) once the level count reaches the number of configured levels. Other places are
            // placed by score.
            if (placementId == 0) {
                barAnchoredPos = firstItemAnchoredPos;
                scoreAnchoredPos.y = 0f;
            } else if (placementId == GameManager.Instance.snakeList.Count - 1) {
                if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.levelConfigList.Count) {
                    barAnchoredPos.y = lastItemAnchoredPos.y / 2f;
                    scoreAnchoredPos.y = 72.5f;
                } else {
                    barAnchoredPos.y = lastItemAnchoredPos.y;
                    scoreAnchoredPos.y = 145f;
                }
            } else {
                // A middle snake with no score drops to the bottom height.
                if (mySnake.score <= 0) {
                    barAnchoredPos = lastItemAnchoredPos;
                    scoreAnchoredPos.y = 145f;
                } else {
                    // Middle places are spread linearly by score between the top and bottom
                    // scores. With scores 100 and 20, a score of 60 gives 190 / 80 * 40 + 30 =
                    // 125. With every score tied, the bar sits at the top.
                    barAnchoredPos.y = (lastItemAnchoredPos.y - firstItemAnchoredPos.y) / Mathf.Max(1, GameManager.Instance.listedScores[0] - GameManager.Instance.listedScores[GameManager.Instance.listedScores.Count - 1]) * (GameManager.Instance.listedScores[0] - mySnake.score) + firstItemAnchoredPos.y;
                    scoreAnchoredPos.y = barAnchoredPos.y / 2f;
                }
            }

            // The Lerp factor of deltaTime times 5 closes a share of the gap each frame, about 8
            // percent at 60 fps. This gives smooth easing rather than a jump.
            barRectTransform.anchoredPosition = Vector2.Lerp(barRectTransform.anchoredPosition, barAnchoredPos, Time.deltaTime * 5f);
            scoreRectTransform.anchoredPosition = Vector2.Lerp(scoreRectTransform.anchoredPosition, scoreAnchoredPos, Time.deltaTime * 5f);

            // Only non-first places have a skull slot, so only they move a skull, which follows
            // the bar's target height.
            if (placementId != 0 && skullIconRectTransform != null) {
                skullIconRectTransform.anchoredPosition = Vector2.Lerp(skullIconRectTransform.anchoredPosition, barAnchoredPos, Time.deltaTime * 5f);
            }

            CheckAndSetForNewParent(positionAnimTime);
        }
    }

    /// <summary>
    /// Takes bar colours from the shared snake properties table for a default skin, or from the
    /// equipped skin otherwise. The player indicator is shown only when this snake is the player's.
    /// </summary>
    public void SetSnake(Snake snake) {
        mySnake = snake;

        if (snake.equippedSkin.isDefaultSkin) {
            barFrontImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardFrontColor;
            barBottomImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardBottomColor;
            hiddenBarImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardFrontColor;
        } else {
            barFrontImage.color = mySnake.equippedSkin.properties.leaderboardFrontColor;
            barBottomImage.color = mySnake.equippedSkin.properties.leaderboardBottomColor;
            hiddenBarImage.color = mySnake.equippedSkin.properties.leaderboardFrontColor;
        }

        if (mySnake.id == GameManager.Instance.player.id) {
            playerIndicatorObject.SetActive(true);
        } else {
            playerIndicatorObject.SetActive(false);
        }
    }

    /// <summary>
    /// Repeats the colour step of SetSnake without touching the player indicator.
    /// </summary>
    public void UpdateBar() {
        if (mySnake.equippedSkin.isDefaultSkin) {
            barFrontImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardFrontColor;
            barBottomImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardBottomColor;
            hiddenBarImage.color = GameManager.Instance.snakeProperties[mySnake.defaultSkinPropertyIndex].leaderboardFrontColor;
        } else {
            barFrontImage.color = mySnake.equippedSkin.properties.leaderboardFrontColor;
            barBottomImage.color = mySnake.equippedSkin.properties.leaderboardBottomColor;
            hiddenBarImage.color = mySnake.equippedSkin.properties.leaderboardFrontColor;
        }
    }

    public void CheckAndSetForNewParent(float animTime) {
        // Runs only when the rank has changed, so the tween is not restarted every frame.
        if (lastPlacementId != placementId) {
            lastPlacementId = placementId;

            thisTransform.SetParent(UIManager.Instance.gamePanel.leaderboardPositionArray[placementId]);
            // Putting the item first among its siblings makes it draw beneath the slot's other
            // children.
            thisTransform.SetAsFirstSibling();

            if (placementId != 0) {
                skullIconRectTransform = UIManager.Instance.gamePanel.leaderboardSkullRectTransformArray[placementId];
            }

            // Font size shrinks linearly from 62 at first place to 42 at last. With 5 listed ids,
            // place 2 gives 62 - 20 / 4 * 2 = 52.
            scoreText.fontSize = maxFontSize - (maxFontSize - minFontSize) / (float)(GameManager.Instance.listedIds.Count - 1) * realPlacementId;
            scoreShadowText.fontSize = scoreText.fontSize;

            // Killing the old sequence keeps two tweens from writing the offsets at once.
            if (positionSequence != null) {
                positionSequence.Kill();
            }

            // Tweening both offsets to zero over animTime brings the item's edges onto its anchors
            // inside the new parent.
            positionSequence = DOTween.Sequence()
                .Append(DOTween.To(() => thisRectTransform.offsetMin, x => thisRectTransform.offsetMin = x, Vector2.zero, animTime))
                .Join(DOTween.To(() => thisRectTransform.offsetMax, x => thisRectTransform.offsetMax = x, Vector2.zero, animTime));
        }
    }

    /// <summary>
    /// Parks the item in the idle container and snaps its offsets to zero without a tween.
    /// </summary>
    public void SetParentToIdleLeaderboard() {
        thisTransform.SetParent(UIManager.Instance.gamePanel.idleLeaderboardItems);

        thisRectTransform.offsetMin = Vector2.zero;
        thisRectTransform.offsetMax = Vector2.zero;
    }
}
