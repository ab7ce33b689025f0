using System.Collections.Generic;

/// <summary>
/// The player's saved progress, written as JSON by SaveManager. Dates are kept as ticks, since the
/// JSON serializer keeps no DateTime.
/// </summary>
[System.Serializable]
public class SaveState
{
    [System.Serializable]
    public class SkinStatus
    {
        public string UUID;
        public bool isLocked;
        public int watchAdCount;
        public long lastAdTimeTicks;
    }

    public int totalCoins;

    public List<SkinStatus> skinStatusList = new List<SkinStatus>();
    public string selectedSkinUUID = "";
    public int defaultSkinColorId;

    // Badge 0 is claimed on every launch and worn from the start, so the first quest is badge 1.
    public List<int> unlockedBadgeIndexList = new List<int>();
    public int equippedBadgeIndex;
    public int nextBadgeQuestIndex = 1;

    public int bestLevel;
    public int lastScore;
    public int bestScore;
    public List<int> bestEatenObjectCountInLevel = new List<int>();
    public float bestFreeModePercentage;
    public float lastFreeModePercentage;
    public int bestWinStreak;
    public int totalWinsCount;
    public int totalWinsInClassicMode;

    public int playCountForElimination;
    public int playCountForClassic;
    public int playCountForSoloMode;

    // Negative until the first launch has been counted.
    public int gameOpenedDaysCount = -1;
    public long lastGameOpenedDateTicks;

    public bool facebookLiked;
    public bool twitterFollowed;
    public bool youtubeSubscribed;
    public bool instagramFollowed;

    public bool isActiveVibration = true;
    public bool isTutorialFinished;
}
