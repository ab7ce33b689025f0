using UnityEngine;

/// <summary>
/// One remote settings entry: the key it is read under and the default used while the key is
/// missing or empty. The value and the default are plain JSON; the defaults ship in Resources.
/// </summary>
public class RemoteConfig : MonoBehaviour
{
    public string remoteSettingsKey;
    [TextArea] public string defaultSettings;
}

public class RemoteGameConfig : RemoteConfig
{
}

public class RemoteAIConfig : RemoteConfig
{
}

public class RemoteAIVersusConfig : RemoteConfig
{
}

public class RemoteLevelConfig : RemoteConfig
{
}

public class RemoteAdGoalParametersConfig : RemoteConfig
{
}
