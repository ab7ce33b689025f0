/*
 * Lets the player view and edit the GameManager's config at runtime in RuntimeInspector panels,
 * save it as JSON to a file, and reapply a chosen file after a scene reload. Saving or picking a
 * file stores its path and a flag in PlayerPrefs, then reloads scene 0. On the next Awake the flag
 * causes int, float and bool fields to be copied from the file into the live config, its levels,
 * tutorial level and badge quests. Resetting to defaults clears the flag and reloads, and quitting
 * clears it too.
 */
using RuntimeInspectorNamespace;
using SimpleFileBrowser;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ConfigManager : MonoBehaviour
{
    public static ConfigManager Instance;
    /// <summary>
    /// PlayerPrefs keys: the int flag is 1 when a file should be applied on Awake, and the string
    /// holds that file's path.
    /// </summary>
    private static string IsLoadedPrefKey = "IsLoadedConfig";
    private static string LoadedFilePathPrefKey = "LoadedFilePathConfig";

    public Button showConfigButton;
    public Button hideConfigButton;
    public Button hierarchyButton;
    public Button inspectorButton;
    public Button configsButton;
    public GameObject runtimePanels;
    public RuntimeHierarchy runtimeHierarchy;
    public RuntimeInspector runtimeInspector;
    /// <summary>
    /// tempGameConfig is the parsed file; values are copied from it into gameConfigObject, which is
    /// the GameManager's own config.
    /// </summary>
    GameManager.GameConfigs tempGameConfig;
    GameManager.GameConfigs gameConfigObject;
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Only this component is removed, and the return skips listener setup and file loading
            // for the duplicate.
            Destroy(this);
            return;
        }
        // Needs a GameManager in the scene, or the reference to its config fails here.
        gameConfigObject = FindObjectOfType<GameManager>().gameConfig;
        showConfigButton.onClick.AddListener(delegate { ShowConfigs(); });
        hideConfigButton.onClick.AddListener(delegate { HideConfigs(); });
        // Moving a panel to last sibling draws it above the other runtime panels.
        hierarchyButton.onClick.AddListener(delegate { runtimeHierarchy.GetComponent<RectTransform>().SetAsLastSibling(); });
        inspectorButton.onClick.AddListener(delegate { runtimeInspector.GetComponent<RectTransform>().SetAsLastSibling(); });
        configsButton.onClick.AddListener(delegate {
            runtimeInspector.GetComponent<RectTransform>().SetAsLastSibling();
            runtimeInspector.Inspect(gameConfigObject);
        });
        // This is where a file chosen before the last Restart takes effect.
        CheckLoadedAndSetFile();
    }
    void CheckLoadedAndSetFile()
    {
        if (PlayerPrefs.GetInt(IsLoadedPrefKey, 0) == 1) {
          LoadFromFileComponentFields();
        }
    }
    public void SaveConfigs()
    {
        FileBrowser.OnSuccess onSuccess = SaveComponentFields;
        FileBrowser.OnCancel onCancel = null;
        string initialPath = Application.persistentDataPath;

        FileBrowser.ShowSaveDialog(onSuccess, onCancel, false, initialPath, "Save", "Save");
    }
    public void SaveComponentFields(string filePath)
    {
        // For example, "cfg" becomes "cfg.txt", while "cfg.txt" stays as it is.
        if(!filePath.EndsWith(".txt"))
        {
            filePath += ".txt";
        }
        File.WriteAllText(filePath, JsonUtility.ToJson(gameConfigObject));
        // Saving also selects the new file, so the scene restarts and reapplies what was just
        // written.
        SelectSavedFile(filePath);
    }
    public void LoadConfigs()
    {
        // The chosen file is not read here; its path is stored and the read happens after the
        // restart.
        FileBrowser.OnSuccess onSuccess = SelectSavedFile;
        FileBrowser.OnCancel onCancel = null;
        string initialPath = Application.persistentDataPath;

        FileBrowser.ShowLoadDialog(onSuccess, onCancel, false, initialPath, "Load", "Select");
    }
    public void SelectSavedFile(string filePath)
    {
        PlayerPrefs.SetString(LoadedFilePathPrefKey, filePath);
        PlayerPrefs.SetInt(IsLoadedPrefKey, 1);
        // Prefs are flushed before the scene reload so the next Awake sees the flag and path.
        PlayerPrefs.Save();
        Restart();
    }
    public void LoadFromFileComponentFields()
    {
        // Throws if the stored path no longer points to a readable file.
        tempGameConfig = JsonUtility.FromJson<GameManager.GameConfigs>(File.ReadAllText(PlayerPrefs.GetString(LoadedFilePathPrefKey)));
        System.Type configType = gameConfigObject.GetType();
        FieldInfo[] fieldInfos = configType.GetFields();

        foreach (FieldInfo fieldInfo in fieldInfos)
        {
            // Only int, float and bool fields are copied; fields of any other type keep their
            // current values.
            if (fieldInfo.FieldType == typeof(int) ||
                 fieldInfo.FieldType == typeof(float) ||
                 fieldInfo.FieldType == typeof(bool))
            {
                fieldInfo.SetValue(gameConfigObject, fieldInfo.GetValue(tempGameConfig));
            }
        }
        // Entries are paired by index up to the shorter list. With 5 live levels and 3 in the
        // file, levels 0 to 2 are updated, 3 and 4 keep their values, and extra file entries are
        // ignored.
        for (int i = 0; i < gameConfigObject.levels.Length && i < tempGameConfig.levels.Length; i++)
        {
            System.Type levelConfigType = gameConfigObject.levels[i].GetType();
            FieldInfo[] levelFieldInfos = levelConfigType.GetFields();

            foreach (FieldInfo fieldInfo in levelFieldInfos)
            {
                if (fieldInfo.FieldType == typeof(int) ||
                     fieldInfo.FieldType == typeof(float) ||
                     fieldInfo.FieldType == typeof(bool))
                {
                    fieldInfo.SetValue(gameConfigObject.levels[i], fieldInfo.GetValue(tempGameConfig.levels[i]));
                }
            }
        }
        System.Type tutorialConfigType = gameConfigObject.tutorialLevel.GetType();
        FieldInfo[] tutorialFieldInfos = tutorialConfigType.GetFields();

        foreach (FieldInfo fieldInfo in tutorialFieldInfos)
        {
            if (fieldInfo.FieldType == typeof(int) ||
                 fieldInfo.FieldType == typeof(float) ||
                 fieldInfo.FieldType == typeof(bool))
            {
                fieldInfo.SetValue(gameConfigObject.tutorialLevel, fieldInfo.GetValue(tempGameConfig.tutorialLevel));
            }
        }

        for (int i = 0; i < gameConfigObject.badgeQuestList.Count && i < tempGameConfig.badgeQuestList.Count; i++)
        {
            System.Type badgeQuestType = gameConfigObject.badgeQuestList[i].GetType();
            FieldInfo[] badgeQuestInfos = badgeQuestType.GetFields();

            foreach (FieldInfo fieldInfo in badgeQuestInfos)
            {
                if (fieldInfo.FieldType == typeof(int) ||
                     fieldInfo.FieldType == typeof(float) ||
                     fieldInfo.FieldType == typeof(bool))
                {
                    fieldInfo.SetValue(gameConfigObject.badgeQuestList[i], fieldInfo.GetValue(tempGameConfig.badgeQuestList[i]));
                }
            }
        }
    }
    public void LoadDefaultComponentFields()
    {
        // With the flag at 0, the next Awake skips the file and the scene's own config values stay
        // in place.
        PlayerPrefs.SetInt(IsLoadedPrefKey, 0);
        PlayerPrefs.Save();
        Restart();
    }
    void ShowConfigs()
    {
        showConfigButton.gameObject.SetActive(false);
        hideConfigButton.gameObject.SetActive(true);
        runtimePanels.SetActive(true);
        // The config is inspected only when nothing is inspected yet, so an object the user has
        // already selected stays in view.
        if (runtimeInspector.InspectedObject == null)
            runtimeInspector.Inspect(gameConfigObject);
    }
    void HideConfigs()
    {
        showConfigButton.gameObject.SetActive(true);
        hideConfigButton.gameObject.SetActive(false);
        runtimePanels.SetActive(false);
    }
    public void Restart()
    {
        runtimeHierarchy.ExposeUnityScenes = false;
        HideConfigs();
        // Loads build index 0, which runs Awake again.
        SceneManager.LoadScene(0);
    }
    private void OnApplicationQuit()
    {
        // Clearing the flag on quit means a loaded file is not applied on the next launch.
        PlayerPrefs.SetInt(IsLoadedPrefKey, 0);
        PlayerPrefs.Save();
    }
}
