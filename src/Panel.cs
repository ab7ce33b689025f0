/*
 * Base component for UI panels. Each panel carries a Type tag, a setting to always open as a
 * popup, a runtime-only popup flag and a filter image object.
 */
using UnityEngine;

public class Panel : MonoBehaviour {
    
    /// <summary>
    /// Unity stores panelType as the enum's integer, so renumbering a member changes which panel
    /// existing scene data refers to.
    /// </summary>
    public enum Type
    {
        None = 0,
        Game = 10,
        TimeOut = 20,
        Objective = 30,
        Main = 40,
        Tutorial = 50,
        Rate = 60,
        Settings = 70,
        Revive = 80,
        Screenshot = 90,
        Skins = 100,
        SkinUnlock = 110,
        ConnectionLost = 120,
        LevelUp = 130,
        WatchSkinAdPanel = 140,
        TrySkinPanel = 150,
        LockUI = 160,
        Empty = 170,
        First = 180,
        OfferSkin = 190,
        SelectMode = 200,
        RewardedNotification = 220,
        Versus = 230
    }
    
    public Type panelType;
    public bool isAlwaysPopup;
    
    [HideInInspector]
    public bool isCurrentlyPopup;
    
    public GameObject filterImage;
}
