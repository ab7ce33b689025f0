/*
 * Offers one locked skin in return for a rewarded ad. OnEnable picks a locked skin, previews it
 * through SetSkin and animates the panel in, or closes the panel at once when no locked skin is
 * left. The watch button starts the "offerSkin" rewarded ad. Close hides the preview, returns to
 * the previous panel and, outside free mode, lets the time-out panel continue its sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DalraVo.TransportLayer;

public class OfferSkinPanel : Panel
{
    public Button closeButton;
    public Button watchButton;
    public RectTransform shineRectTransform;
    public Transform backgroundTransform;
    public Image skinBackgroundImage;
    public TextMeshProUGUI skinTitleText;

    void Awake()
    {
        closeButton.onClick.AddListener(() =>
        {
            Close();

            AnalyticUtility.SendEvent("UI_Button_OfferSkinPanel_Close", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("OfferSkinPanel", "Close");
        });
        watchButton.onClick.AddListener(() =>
        {
            // Hides the colour-choice preview before the ad plays, but the panel itself stays
            // open; what follows is keyed on the "offerSkin" placement name.
            GameManager.Instance.chooseColorObjects.SetActive(false);
            AdUtility.ShowRewardedAd(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, "offerSkin");

            AnalyticUtility.SendEvent("UI_Button_OfferSkinPanel_Watch", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("OfferSkinPanel", "Watch");
        });
    }

    void OnEnable()
    {
        // With no locked skin left, the panel closes itself straight away, with no open animation
        // or particle.
        if (SaveManager.Instance.GetRandomLockedSkinController() != null)
        {
            SetSkin(SaveManager.Instance.GetRandomLockedSkinController());
        }
        else
        {
            Close();
            return;
        }

        shineRectTransform.localScale = Vector2.zero;
        backgroundTransform.localScale = Vector3.zero;
        UIManager.Instance.timeOutPanel.OpenParticle(TimeOutPanel.ParticleType.Star);
        // The close button stays hidden for the first second after the panel opens.
        closeButton.gameObject.SetActive(false);
        DOVirtual.DelayedCall(1f, () =>
        {
            closeButton.gameObject.SetActive(true);
        });
        // The shine and the background scale up from zero together, but the background's 0.1 s
        // delay makes it finish at 0.4 s, 0.1 s after the shine.
        DOTween.Sequence().Append(shineRectTransform.DOScale(1, 0.3f)).Join(backgroundTransform.DOScale(1, 0.3f).SetDelay(0.1f));
    }

    void Update()
    {
        shineRectTransform.RotateAround(shineRectTransform.position, Vector3.forward, -5f * Time.deltaTime);
    }

    public void SetSkin(SkinController skinController)
    {
        // Records the offered skin on GameManager, then shows it through the main panel's skin
        // preview, which this method switches on.
        GameManager.Instance.lastOfferSkin = skinController;
        skinBackgroundImage.sprite = skinController.backgroundImage.sprite;
        skinBackgroundImage.color = skinController.backgroundImage.color;
        GameManager.Instance.chooseColorObjects.SetActive(true);
        UIManager.Instance.mainPanel.chooseSkin.SetSnake(skinController);
        skinTitleText.SetText(skinController.skinTitleText.text);
    }

    void Close()
    {
        GameManager.Instance.chooseColorObjects.SetActive(false);
        UIManager.Instance.timeOutPanel.CloseCurrentParticle();

        UIManager.Instance.ReturnToPreviousPanel();
        // The flag is cleared only after returning to the previous panel, and in free mode the
        // time-out sequence is not resumed.
        UIManager.Instance.timeOutPanel.isShowingSpecialOfferOrSkinUnlocked = false;
        if (GameManager.Instance.gameType != GameManager.GameType.FREE_MODE)
            UIManager.Instance.timeOutPanel.ContinuePanelSequence();
    }
}
