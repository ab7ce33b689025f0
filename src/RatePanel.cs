/*
 * Rate pop-up with two buttons. Each one logs the tap, clears the time-out panel's rate-popup flag
 * and hands off to GameManager: one rates the game, the other closes the pop-up.
 */
using UnityEngine;
using UnityEngine.UI;
using DalraVo.TransportLayer;

public class RatePanel : Panel
{
    public Button rateButton;
    public Button closeButton;

    void Awake()
    {
        rateButton.onClick.AddListener(() =>
        {
            AnalyticUtility.SendEvent("UI_Button_RatePopup_Rate", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("RatePopup", "Rate");
            // Both buttons clear the flag before GameManager acts.
            UIManager.Instance.timeOutPanel.isShowingRatePopup = false;
            GameManager.Instance.RateGame(true);
        });
        closeButton.onClick.AddListener(() =>
        {
            AnalyticUtility.SendEvent("UI_Button_RatePopup_Close", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("RatePopup", "Close");
            UIManager.Instance.timeOutPanel.isShowingRatePopup = false;
            GameManager.Instance.CloseRatePopup();
        });
    }
}
