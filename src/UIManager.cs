using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Opens the panels by type: a popup opens over the current panel, any other panel replaces the
/// current one and its popups. The replaced panels are kept in order for ReturnToPreviousPanel.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    public GamePanel gamePanel;
    public TimeOutPanel timeOutPanel;
    public SkinsPanel skinsPanel;
    public MainPanel mainPanel;
    public SkinUnlockPanel skinUnlockPanel;
    public RewardedNotificationPanel rewardedNotificationPanel;
    public VersusPanel versusPanel;
    public TutorialPanel tutorialPanel;
    public RevivePanel revivePanel;
    public OfferSkinPanel offerSkinPanel;

    /// <summary>
    /// Every panel ShowPanel can open, found by its panelType: the panels under this object.
    /// </summary>
    private List<Panel> panels = new List<Panel>();

    private Panel currentPanel;
    private List<Panel> popups = new List<Panel>();
    private List<Panel> previousPanels = new List<Panel>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        panels.AddRange(GetComponentsInChildren<Panel>(true));
    }

    /// <summary>
    /// With noPause false, a running game or tutorial is paused as the panel opens.
    /// </summary>
    public void ShowPanel(Panel.Type type, bool isPopup = false, bool noPause = true)
    {
        Panel panel = panels.Find(p => p.panelType == type);

        if (!noPause)
        {
            GameManager.Instance.PauseGame();
        }

        if (isPopup || panel.isAlwaysPopup)
        {
            if (panel == currentPanel || popups.Contains(panel))
            {
                return;
            }

            popups.Add(panel);
            panel.isCurrentlyPopup = true;
            SetFilter(panel, true);
            panel.gameObject.SetActive(true);
            return;
        }

        CloseAllPopups();

        if (panel == currentPanel)
        {
            return;
        }

        // Going to a panel that is already behind in the history goes back to it, so the
        // history holds each visit once.
        int index = previousPanels.LastIndexOf(panel);
        if (index >= 0)
        {
            previousPanels.RemoveRange(index, previousPanels.Count - index);
        }
        else if (currentPanel != null)
        {
            previousPanels.Add(currentPanel);
        }

        Open(panel);
    }

    /// <summary>
    /// Closes the top popup if there is one, otherwise goes back to the previous panel.
    /// </summary>
    public void ReturnToPreviousPanel()
    {
        if (popups.Count > 0)
        {
            Close(popups[popups.Count - 1]);
            return;
        }

        if (previousPanels.Count > 0)
        {
            Panel previous = previousPanels[previousPanels.Count - 1];
            previousPanels.RemoveAt(previousPanels.Count - 1);
            Open(previous);
        }
    }

    public void ReturnToPreviousPanelWithDelay(float seconds)
    {
        DOVirtual.DelayedCall(seconds, ReturnToPreviousPanel);
    }

    /// <summary>
    /// The panel under the popups.
    /// </summary>
    public Panel.Type GetCurrentPanelType()
    {
        return currentPanel != null ? currentPanel.panelType : Panel.Type.None;
    }

    public Panel.Type GetTopPanelOrPopupType()
    {
        return popups.Count > 0 ? popups[popups.Count - 1].panelType : GetCurrentPanelType();
    }

    private void Open(Panel panel)
    {
        if (currentPanel != null)
        {
            currentPanel.gameObject.SetActive(false);
        }

        currentPanel = panel;
        panel.isCurrentlyPopup = false;
        SetFilter(panel, false);
        panel.gameObject.SetActive(true);
    }

    private void Close(Panel popup)
    {
        popups.Remove(popup);
        popup.isCurrentlyPopup = false;
        SetFilter(popup, false);
        popup.gameObject.SetActive(false);
    }

    private void CloseAllPopups()
    {
        while (popups.Count > 0)
        {
            Close(popups[popups.Count - 1]);
        }
    }

    private void SetFilter(Panel panel, bool isActive)
    {
        if (panel.filterImage != null)
        {
            panel.filterImage.SetActive(isActive);
        }
    }
}
