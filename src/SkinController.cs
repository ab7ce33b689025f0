/*
 * Drives one skin entry in the skins menu. Each time it is enabled, it reads the skin's saved lock
 * state and shows either the locked visuals or the unlocked image, adding the selection marker
 * when its UUID matches the saved selected skin. Selecting writes the UUID to the save data and
 * applies the skin to the player. Unlocking clears the saved lock and hands selection to the skins
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkinController : MonoBehaviour
{
    public bool isDefaultSkin;
    public bool isLocked;
    public bool isFacebookSkin;
    public bool isTwitterSkin;
    public bool isYoutubeSkin;
    public bool isInstagramSkin;

    public string UUID;
    [TextArea] public string description;
    [TextArea] public string unlockedInfo;
    Vector3 nonViewedSkinScale = new Vector3(0.7f, 0.7f, 1f);

    public Image unlockedSkinImage;
    public Image backgroundImage;
    public Transform parentForViewScale;
    public GameObject lockedSkinImage;
    public GameObject selectedImage;
    public GameObject headModel;
    public GameObject lockImage;
    public GameObject backgroundLockFilter;
    public GameObject titleLockFilter;
    public TextMeshProUGUI skinTitleText;
    public Mesh cubeMesh;
    public GameManager.SnakeProperties properties;

    SaveState.SkinStatus skinStatus;

    public int bestLevel;
    public int totalWinsCount;
    public int claimBadgeCount;
    public int gameOpenedDaysCount;
    public int watchAdCount;
    public int watchAdCooldown;
    public int totalWinsInClassicMode;
    public float soloModePercentage;
    public bool canUnlockWithCoin;
    public int coinCountToUnlock;

    private void OnEnable()
    {
        InitializeSkin();
    }

    public void InitializeSkin()
    {
        // Every indicator is hidden first, so the branches below only need to turn on the ones
        // that apply.
        selectedImage.SetActive(false);
        unlockedSkinImage.gameObject.SetActive(false);
        lockedSkinImage.SetActive(false);
        lockImage.SetActive(false);
        backgroundLockFilter.SetActive(false);
        titleLockFilter.SetActive(false);
        // The default skin is always treated as unlocked and is never looked up in the save list.
        if (isDefaultSkin)
        {
            isLocked = false;
        }
        else
        {
            skinStatus = SaveManager.Instance.state.skinStatusList.Find(s => s.UUID == UUID);
            // With no saved entry, one is added through SaveManager, and isLocked keeps its
            // Inspector value for this pass.
            if (skinStatus == null)
            {
                SaveManager.Instance.AddSkinStatus(UUID, true);
            }
            else
            {
                isLocked = skinStatus.isLocked;
            }
        }

        if (isLocked)
        {
            lockedSkinImage.SetActive(true);
            lockImage.SetActive(true);
            backgroundLockFilter.SetActive(true);
            titleLockFilter.SetActive(true);
        }
        else
        {
            if (UUID == SaveManager.Instance.state.selectedSkinUUID)
            {
                unlockedSkinImage.gameObject.SetActive(true);
                selectedImage.SetActive(true);
            }
            else
            {
                unlockedSkinImage.gameObject.SetActive(true);
            }
        }
    }

    public void SelectSkin()
    {
        SaveManager.Instance.SetSelectedSkinUUID(UUID);
        selectedImage.SetActive(true);
        unlockedSkinImage.gameObject.SetActive(true);
        lockedSkinImage.SetActive(false);
        lockImage.SetActive(false);
        backgroundLockFilter.SetActive(false);
        titleLockFilter.SetActive(false);
        // The skin is found again in GameManager's list by the UUID just saved, then passed to the
        // player together with the saved default colour id.
        GameManager.Instance.player.SetSnakeSkin(GameManager.Instance.skinsList.Find(x => x.UUID == SaveManager.Instance.state.selectedSkinUUID), SaveManager.Instance.state.defaultSkinColorId);
    }

    public void DeselectSkin()
    {
        selectedImage.SetActive(false);
    }

    public void UnlockSkin()
    {
        // Unlocking also selects the skin, through the skins panel by UUID.
        SaveManager.Instance.SetSkinIsLocked(UUID, false);
        isLocked = false;
        UIManager.Instance.skinsPanel.SelectSkin(UUID);
    }

    public void ScaleSkinForView()
    {
        parentForViewScale.localScale = Vector3.one;
    }

    /// <summary>
    /// Shrinks the entry to 0.7 on x and y while leaving z at 1; ScaleSkinForView restores full
    /// size.
    /// </summary>
    public void DescaleSkinForNonView()
    {
        parentForViewScale.localScale = nonViewedSkinScale;
    }
}
