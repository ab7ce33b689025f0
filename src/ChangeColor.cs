/*
 * Cycles the saved default skin colour forward or backward through GameManager's snake properties
 * and refreshes the views that show it. The new index is saved first, because the skins panel, the
 * main panel preview and this component's images all read it back from SaveManager state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeColor : MonoBehaviour
{
    public Button changeColorNextButton, changeColorPreviousButton;
    public Image defaultSnakeImage, defaultSkinBackgroundImage, colorBack, colorFront;

    private void Awake()
    {
        changeColorNextButton.onClick.AddListener(() => ChangeDefaultSkinColor(true));
        changeColorPreviousButton.onClick.AddListener(() => ChangeDefaultSkinColor(false));
    }

    public void ChangeDefaultSkinColor(bool isNext)
    {
        int current = SaveManager.Instance.state.defaultSkinColorId;
        if (isNext)
        {
            current++;
            // Wraps forward: with 5 entries, index 4 becomes 0.
            current %= GameManager.Instance.snakeProperties.Length;
        }
        else
        {
            current--;
            // Wraps backward: with 5 entries, index 0 becomes -1 and then 4.
            if (current < 0)
                current += GameManager.Instance.snakeProperties.Length;
        }

        SaveManager.Instance.SetDefaultSkinColor(current);
        //Also Update current skin because update button
        UIManager.Instance.skinsPanel.SetDefaultSkinSnakeProperties();
        UIManager.Instance.mainPanel.SetChooseSkinSnake(UIManager.Instance.skinsPanel.lastViewedSkin);
        SetChangeColorImage();
        SetDefaultSkin();
    }

    public void SetChangeColorImage()
    {
        // Swatch colours come from the saved index, so this must run after SetDefaultSkinColor.
        colorBack.color = GameManager.Instance.snakeProperties[SaveManager.Instance.state.defaultSkinColorId].leaderboardBottomColor;
        colorFront.color = GameManager.Instance.snakeProperties[SaveManager.Instance.state.defaultSkinColorId].leaderboardFrontColor;
    }

    public void SetDefaultSkin()
    {
        defaultSkinBackgroundImage.color = GameManager.Instance.snakeProperties[SaveManager.Instance.state.defaultSkinColorId].leaderboardFrontColor;
        defaultSnakeImage.sprite = GameManager.Instance.snakeProperties[SaveManager.Instance.state.defaultSkinColorId].skinControllerSprite;
    }
}
