/*
 * Shows a popup for a newly unlocked skin. SetSkin copies the skin's background, title and either
 * its unlock info or a plain banner into the panel. OnEnable starts a star particle and scales the
 * panel in with DOTween, and Update spins the banner shine. The OK button stays disabled until the
 * intro finishes. Pressing it hides the particles and runs GameManager's skin-unlock check.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using DalraVo.TransportLayer;

public class SkinUnlockPanel : Panel
{
    [SerializeField] private float scaleUpAnimTime = 0.2f;
    public Image backgroundImage;
    public Button okButton;
    public GameObject particleImage;
    public GameObject bannerImage;
    public GameObject bannerForInfoImage;
    public GameObject tickImage;
    public RectTransform bannerShineRectTransform;
    public RectTransform parentTransform;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI skinTitleText;

    /// <summary>
    /// Degrees per second for the shine rotation; OnEnable resets it to shineMaxSpeed and tweens it
    /// toward shineMinSpeed, so with defaults the spin slows from -50 to -5.
    /// </summary>
    private float shineSpeed;
    [SerializeField] private float shineMaxSpeed = -50.0f;
    [SerializeField] private float shineMinSpeed = -5.0f;

    void Awake()
    {

        okButton.onClick.AddListener(() =>
            {
                particleImage.SetActive(false);
                
                UIManager.Instance.timeOutPanel.CloseCurrentParticle();
                GameManager.Instance.CheckAndShowSkinUnlocked(GameManager.Instance.lastSkinUnlockIsPopup);
                // The choose-colour objects switched on in SetSkin stay visible only when the
                // current panel is Main.
                if (UIManager.Instance.GetCurrentPanelType() != Type.Main)
                    GameManager.Instance.chooseColorObjects.SetActive(false);

                AnalyticUtility.SendEvent("UI_Button_SkinUnlocked_Continue", AnalyticPlatform.THE_ALL);
                AnalyticUtility.LogUI_ButtonEvent("SkinUnlocked", "Continue");
            }
        );
    }

    void OnEnable()
    {
        // Both start at zero scale so the sequence below grows them from nothing on every enable.
        bannerShineRectTransform.localScale = Vector2.zero;
        parentTransform.localScale = Vector3.zero;

        UIManager.Instance.timeOutPanel.OpenParticle(TimeOutPanel.ParticleType.Star);
        particleImage.SetActive(true);
        tickImage.SetActive(false);

        // Stays locked until the scale-in sequence completes; the tick then appears 0.3 s later in
        // unscaled time.
        okButton.interactable = false;
        DOTween.Sequence().Append(bannerShineRectTransform.DOScale(1.0f, 0.3f)).Join(
                parentTransform.DOScale(1.0f, 0.3f).SetDelay(0.1f)
                )
            .OnComplete(() =>
            {
                okButton.interactable = true;

                DOVirtual.DelayedCall(0.3f, () =>
                {
                    tickImage.SetActive(true);
                }, ignoreTimeScale: true);
                
            });

        shineSpeed = shineMaxSpeed;
        DOTween.Sequence().Append(bannerShineRectTransform.DOScale(1.0f, scaleUpAnimTime * 2.0f).SetDelay(1.0f))
            .Join(DOTween.To(() => shineSpeed, x => shineSpeed = x, shineMinSpeed, 0.3f).SetDelay(0.2f))
            .SetDelay(1.0f / 3.0f);
    }

    void Update()
    {
        // Scaling by deltaTime keeps the spin at shineSpeed degrees per second whatever the frame
        // rate.
        bannerShineRectTransform.RotateAround(bannerShineRectTransform.position, Vector3.forward, shineSpeed * Time.deltaTime);
    }
    public void SetSkin(SkinController skin, bool showQuestText = true)
    {
        backgroundImage.sprite = skin.backgroundImage.sprite;
        backgroundImage.color = skin.backgroundImage.color;
        GameManager.Instance.chooseColorObjects.SetActive(true);
        UIManager.Instance.mainPanel.chooseSkin.SetSnake(skin);
        skinTitleText.SetText(skin.skinTitleText.text);

        // With quest text, the info banner shows skin.unlockedInfo; otherwise only the plain
        // banner is shown.
        if (showQuestText)
        {
            bannerImage.SetActive(false);
            bannerForInfoImage.SetActive(true);
            infoText.gameObject.SetActive(true);
            infoText.SetText(skin.unlockedInfo);
        }
        else
        {
            bannerForInfoImage.SetActive(false);
            bannerImage.SetActive(true);
        }
        
    }
}
