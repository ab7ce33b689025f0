/*
 * Plays a one-shot reward notice. A filter slides down from above, then either the thanks banner
 * or the not-complete banner slides in from the left, holds for two seconds and slides back out.
 * The filter then slides back up and the object deactivates itself. Every start position is reset
 * before each run, so the animation can be replayed.
 */
using DG.Tweening;
using UnityEngine;

public class RewardedNotificationPanel : Panel {
  public RectTransform filterRectTransform;
  public RectTransform thanksBannerRectTransform;
  public RectTransform notCompleteBannerRectTransform;

  private Vector2 tempAnchoredPos;
  private Sequence panelSequence;

  public new void Show(bool isSuccess) {
    gameObject.SetActive(true);

    // Kill drops the earlier sequence without firing its OnComplete, so a stale run cannot
    // deactivate the object partway through this one.
    if (panelSequence != null && panelSequence.IsActive()) {
      panelSequence.Kill();
    }

    tempAnchoredPos = filterRectTransform.anchoredPosition;
    // Off-screen start points: a filter 400 high is placed at y = 700, and each banner starts its
    // own width plus 300 to the left of x = 0.
    tempAnchoredPos.y = filterRectTransform.sizeDelta.y + 300;
    filterRectTransform.anchoredPosition = tempAnchoredPos;

    tempAnchoredPos = thanksBannerRectTransform.anchoredPosition;
    tempAnchoredPos.x = -thanksBannerRectTransform.sizeDelta.x - 300;
    thanksBannerRectTransform.anchoredPosition = tempAnchoredPos;

    tempAnchoredPos = notCompleteBannerRectTransform.anchoredPosition;
    tempAnchoredPos.x = -notCompleteBannerRectTransform.sizeDelta.x - 300;
    notCompleteBannerRectTransform.anchoredPosition = tempAnchoredPos;

    panelSequence = DOTween.Sequence();

    panelSequence.Append(filterRectTransform.DOAnchorPosY(0, 0.25f));

    // Timing: 0.25 s for the filter, 0.25 s for the banner in, a 2 s delay, 0.25 s for the banner
    // out and 0.25 s for the filter up, so the panel hides after 3 s.
    if (isSuccess) {
      panelSequence.Append(thanksBannerRectTransform.DOAnchorPosX(0, 0.25f))
                   // wait thanksBanner to show
                   .Append(thanksBannerRectTransform.DOAnchorPosX(-thanksBannerRectTransform.sizeDelta.x - 300, 0.25f).SetDelay(2));
    } else {
      panelSequence.Append(notCompleteBannerRectTransform.DOAnchorPosX(0, 0.25f))
                   // wait notCompleteBanner to show
                   .Append(notCompleteBannerRectTransform.DOAnchorPosX(-notCompleteBannerRectTransform.sizeDelta.x - 300, 0.25f).SetDelay(2));
    }

    panelSequence.Append(filterRectTransform.DOAnchorPosY(filterRectTransform.sizeDelta.y + 300, 0.25f)).OnComplete(() => {
      // Set panel to false after all animations complete
      gameObject.SetActive(false);
    });
  }
}
