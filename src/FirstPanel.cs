/*
 * Sets up the start screen. Pressing play starts the tutorial, queues a bottom banner ad and sends
 * two analytics events. Finishing the name field saves the typed name through the game manager.
 */
using DalraVo.TransportLayer;
using static DalraVo.TransportLayer.TransportLayer;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FirstPanel : Panel
{
    public Button playButton;
    public TMP_InputField nameInputField;
    public GameObject title;
    private void Awake()
    {
        playButton.onClick.AddListener(() =>
        {
            GameManager.Instance.StartTutorial();

            // The delayed call is not tied to this panel, so the banner is created eight seconds
            // after the click even if the panel has been hidden by then.
            DOVirtual.DelayedCall(8, () =>
            {
                AdManager.CreateBanner(MoPubAdManagerConfig.BannerAdUnits[0].id, AdPosition.BottomCenter, BannerType.Size320x50);
            });
            AnalyticUtility.SendEvent("UI_Button_FirstMenu_Play", new AnalyticPlatform[1]);
            AnalyticUtility.LogUI_ButtonEvent("FirstMenu","Play");
        });

        nameInputField.onEndEdit.AddListener(value =>
        {
            GameManager.Instance.SavePlayerName(nameInputField.text);
        });
    }
}
