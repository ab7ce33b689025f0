/*
 * Holds the player's progress as one SaveState, kept by the first SaveManager to wake, while any
 * later one destroys its own GameObject. Every setter changes the in-memory state and then
 * rewrites the whole file synchronously, so the change is on disk when the call returns. Record
 * setters keep the larger of the old and new value. Skin lookups go by UUID through the state's
 * skin list. The skin and badge queries also read GameManager.Instance, so they need that instance
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads the saved progress in Awake, before GameManager reads it, and writes it back as JSON
/// under Application.persistentDataPath at each change. Callers read the state's fields directly
/// and change them only through these methods.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static readonly string SaveFileName = "save.json";

    public static SaveManager Instance;

    public SaveState state;

    private string savePath;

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

        savePath = Path.Combine(Application.persistentDataPath, SaveFileName);
        // Fields missing from the file keep the values a new SaveState gives them, because
        // JsonUtility fills only the fields present in the JSON.
        state = File.Exists(savePath) ? JsonUtility.FromJson<SaveState>(File.ReadAllText(savePath)) : new SaveState();
    }

    private void Save()
    {
        // Rewrites the file in full each time; an exception from the write reaches the caller of
        // the setter.
        File.WriteAllText(savePath, JsonUtility.ToJson(state));
    }

    #region Coins

    public int GetTotalCoins()
    {
        return state.totalCoins;
    }

    /// <summary>
    /// Only the total changes; the callers update their coin labels themselves.
    /// </summary>
    public void AddCoinsToTotalCoins(int count)
    {
        state.totalCoins += count;
        Save();
    }

    public void RemoveCoinsToTotalCoins(int count)
    {
        // No floor is applied: from 30 coins, removing 50 stores -20. IsCoinEnough(50) on 30 coins
        // returns false, so it can be asked first.
        state.totalCoins -= count;
        Save();
    }

    public bool IsCoinEnough(int price)
    {
        return state.totalCoins >= price;
    }

    #endregion

    #region Skins

    public void AddSkinStatus(string uuid, bool isLocked)
    {
        // There is no duplicate check, so adding a UUID twice gives two entries, and GetSkinStatus
        // then always finds the first.
        state.skinStatusList.Add(new SaveState.SkinStatus { UUID = uuid, isLocked = isLocked });
        Save();
    }

    public void SetSkinIsLocked(string uuid, bool isLocked)
    {
        // Needs an entry from AddSkinStatus. For an unknown UUID, GetSkinStatus returns null and
        // this line throws a NullReferenceException; the same holds for the other skin setters.
        GetSkinStatus(uuid).isLocked = isLocked;
        Save();
    }

    public void SetSelectedSkinUUID(string uuid)
    {
        state.selectedSkinUUID = uuid;
        Save();
    }

    /// <summary>
    /// A new random pick on each call; null when every skin is unlocked.
    /// </summary>
    public SkinController GetRandomLockedSkinController()
    {
        List<SkinController> lockedSkins = GetLockedSkinControllers();
        // Random.Range with int bounds excludes the upper one, so with, say, 4 locked skins each
        // index from 0 to 3 has an equal chance.
        return lockedSkins.Count > 0 ? lockedSkins[UnityEngine.Random.Range(0, lockedSkins.Count)] : null;
    }

    public bool IsAllSkinsUnlocked()
    {
        return GetLockedSkinControllers().Count == 0;
    }

    public int GetSkinWatchAdCount(string uuid)
    {
        SaveState.SkinStatus skinStatus = GetSkinStatus(uuid);
        // A skin without an entry reads as zero ads watched.
        return skinStatus != null ? skinStatus.watchAdCount : 0;
    }

    public void SetSkinWatchAdCount(string uuid, int count)
    {
        GetSkinStatus(uuid).watchAdCount = count;
        Save();
    }

    /// <summary>
    /// DateTime.MinValue for a skin whose ad was never watched, so its cooldown is long over.
    /// </summary>
    public DateTime GetSkinLastAdTime(string uuid)
    {
        SaveState.SkinStatus skinStatus = GetSkinStatus(uuid);
        return new DateTime(skinStatus != null ? skinStatus.lastAdTimeTicks : 0);
    }

    public void SetSkinLastAdTime(string uuid, DateTime time)
    {
        GetSkinStatus(uuid).lastAdTimeTicks = time.Ticks;
        Save();
    }

    private SaveState.SkinStatus GetSkinStatus(string uuid)
    {
        return state.skinStatusList.Find(s => s.UUID == uuid);
    }

    private List<SkinController> GetLockedSkinControllers()
    {
        // A skin counts as locked only if it has an entry marked locked, so skins never added
        // through AddSkinStatus count as unlocked.
        return GameManager.Instance.skinsList.FindAll(s =>
        {
            SaveState.SkinStatus skinStatus = GetSkinStatus(s.UUID);
            return skinStatus != null && skinStatus.isLocked;
        });
    }

    #endregion

    #region Badges

    /// <summary>
    /// Adds the badge once; badge 0 is passed again on every launch.
    /// </summary>
    public void UnlockedBadge(int index)
    {
        // The Contains check also keeps the count read by IsUnlockedAllBadges free of duplicates.
        if (!state.unlockedBadgeIndexList.Contains(index))
        {
            state.unlockedBadgeIndexList.Add(index);
            Save();
        }
    }

    public void SetEquippedNextBadge(int index)
    {
        state.equippedBadgeIndex = index;
        Save();
    }

    /// <summary>
    /// Moves to the next badge not yet unlocked, wrapping round so a skipped badge comes back.
    /// Badge 0 is never a quest. With every badge unlocked, the index is still a valid one.
    /// </summary>
    public void NextBadgeQuest()
    {
        // Take 5 quests, current index 2, and badges 0 and 3 unlocked: the first step reaches 3,
        // which is unlocked, and the second reaches 4 and stops. With all badges unlocked, the
        // loop makes 5 steps and lands back on 2. With no quests the loop never runs, so the
        // modulo by zero is never reached and the index stays as it was.
        int count = GameManager.Instance.gameConfig.badgeQuestList.Count;
        int index = state.nextBadgeQuestIndex;
        for (int i = 0; i < count; i++)
        {
            index = (index + 1) % count;
            if (index != 0 && !state.unlockedBadgeIndexList.Contains(index))
            {
                break;
            }
        }

        state.nextBadgeQuestIndex = index;
        Save();
    }

    public bool IsUnlockedAllBadges()
    {
        // Compares counts only, so it relies on the list holding no duplicates and no index
        // outside the quest list; badge 0 counts toward the total.
        return state.unlockedBadgeIndexList.Count >= GameManager.Instance.gameConfig.badgeQuestList.Count;
    }

    #endregion

    #region Days opened

    /// <summary>
    /// Negative before the first launch is counted.
    /// </summary>
    public int GetGameOpenedDaysCount()
    {
        return state.gameOpenedDaysCount;
    }

    /// <summary>
    /// The first launch counts as day one.
    /// </summary>
    public void IncreaseGameOpenedDaysCount()
    {
        // Mathf.Max lifts a negative count to zero first: -1 becomes 1, while 3 becomes 4.
        state.gameOpenedDaysCount = Mathf.Max(state.gameOpenedDaysCount, 0) + 1;
        Save();
    }

    public DateTime GetLastGameOpenedDate()
    {
        // A stored value of zero ticks gives DateTime.MinValue.
        return new DateTime(state.lastGameOpenedDateTicks);
    }

    public void SetLastGameOpenedDate(DateTime date)
    {
        state.lastGameOpenedDateTicks = date.Ticks;
        Save();
    }

    #endregion

    #region Records

    public void SetBestLevel(int level)
    {
        // Never lowers the record: with a best of 7, passing 5 keeps 7, yet the file is still
        // rewritten.
        state.bestLevel = Mathf.Max(state.bestLevel, level);
        Save();
    }

    public void SetLastScore(int score)
    {
        state.lastScore = score;
        Save();
    }

    public void SetBestScore(int score)
    {
        state.bestScore = Mathf.Max(state.bestScore, score);
        Save();
    }

    public void SetBestEatenObjectCountInLevel(int count, int levelIndex)
    {
        // Pads with zeros up to the requested index: a list of 2 with levelIndex 4 gets three
        // zeros to reach length 5, then entry 4 keeps the larger count. A negative index skips the
        // loop and makes the indexer throw.
        while (state.bestEatenObjectCountInLevel.Count <= levelIndex)
        {
            state.bestEatenObjectCountInLevel.Add(0);
        }

        state.bestEatenObjectCountInLevel[levelIndex] = Mathf.Max(state.bestEatenObjectCountInLevel[levelIndex], count);
        Save();
    }

    public void SetBestFreeModePercentage(float percentage)
    {
        state.bestFreeModePercentage = Mathf.Max(state.bestFreeModePercentage, percentage);
        Save();
    }

    public void SetLastFreeModePercentage(float percentage)
    {
        // Stored as given, unlike the best percentage above, which only rises.
        state.lastFreeModePercentage = percentage;
        Save();
    }

    public void SetBestWinStreak(int winStreak)
    {
        state.bestWinStreak = Mathf.Max(state.bestWinStreak, winStreak);
        Save();
    }

    public void AddWinToTotalWins()
    {
        state.totalWinsCount++;
        Save();
    }

    public void AddWinInClassicMode()
    {
        state.totalWinsInClassicMode++;
        Save();
    }

    public void AddPlayCountForElimination()
    {
        state.playCountForElimination++;
        Save();
    }

    public void AddPlayCountForClassic()
    {
        state.playCountForClassic++;
        Save();
    }

    public void AddPlayCountForSoloMode()
    {
        state.playCountForSoloMode++;
        Save();
    }

    #endregion

    #region Social and settings

    public void LikeFacebook()
    {
        // Each social flag is only ever set to true here.
        state.facebookLiked = true;
        Save();
    }

    public void FollowTwitter()
    {
        state.twitterFollowed = true;
        Save();
    }

    public void SubscribeYoutube()
    {
        state.youtubeSubscribed = true;
        Save();
    }

    public void FollowInstagram()
    {
        state.instagramFollowed = true;
        Save();
    }

    public void SetActiveVibration(bool isActive)
    {
        state.isActiveVibration = isActive;
        Save();
    }

    public void SetDefaultSkinColor(int colorId)
    {
        state.defaultSkinColorId = colorId;
        Save();
    }

    public void SetTutorialFinished()
    {
        state.isTutorialFinished = true;
        Save();
    }

    #endregion
}
