using System;
using System.Collections.Generic;
using UnityEngine;
using DalraVo;

/// <summary>
/// Parses the remote settings strings into their data as soon as each is set. The strings are
/// plain JSON. An empty string, as from a key the remote settings lack, keeps the data it had.
/// </summary>
public class RemoteConfigManager
{
    [Serializable]
    public class GameSettings
    {
        public bool isActiveRateMainMenu;
        public bool isVersusModeEnabled;
        public int classicButtonIndex;
        public int soloRunButtonIndex;
        public int eliminationButtonIndex;
        public int ratePopupShowLevel;
        public int ratePopupShowPlayCount;
        public int oneLevelModePlayerCount;
        public int soloAndClassicModeSpecialOfferGap;
        public int startBiggerExtraPart;
        public GameManager.StartGameType gameTypeAfterTutorial;
        public List<int> specialOfferLevelIdList;
        public float versusModeRoundTime;
        public float oneLevelModeRoundTime;
        public float freeModeRoundTime;
        public float freeModeExtraTime;
    }

    /// <summary>
    /// The short names stand for the GameConfigs fields they fill, e.g. beAIMiFa for
    /// betterAIMinFactor and OLBeAIMiFa for oneLevelBetterAIMinFactor.
    /// </summary>
    [Serializable]
    public class AISettings
    {
        public float beAIMiFa;
        public float beAIMaFa;
        public float wiAIMiFa;
        public float wiAIMaFa;
        public float losAIMiFa;
        public float losAIMaFa;
        public float AIRnScMiFa;
        public float AIRnScMaFa;
        public float AIRnScIntMiFa;
        public float AIRnScIntMaFa;
        public float loAIRnScFa;
        public float OLBeAIMiFa;
        public float OLBeAIMaFa;
        public float OLWiAIMiFa;
        public float OLWiAIMaFa;
        public float OLLosAIMiFa;
        public float OLLosAIMaFa;
    }

    /// <summary>
    /// The short names stand for the GameConfigs fields they fill, e.g. vsAILowLiMi for
    /// versusAILowLimitMin and ASTi1Ra for adjustScoreTier1Rate.
    /// </summary>
    [Serializable]
    public class AIVersusSettings
    {
        public float vsAILowLiMi;
        public float vsAILowLiMa;
        public float vsAIHiLiMi;
        public float vsAIHiLiMa;
        public int toVsLeToReMaAI;
        public int vsAIIncStLe;
        public bool ASInVsMo;
        public float ASTi1Ra;
        public float ASTi2Ra;
        public int ASTi1MaLe;
        public int ASTi1Li;
        public int ASTi1Sc;
        public int ASTi2Li;
        public int ASTi2MiSc;
        public int ASTi2MaSc;
        public int noASMi;
        public int noASMa;
    }

    [Serializable]
    public class LevelSettings
    {
        public List<GameManager.LevelConfig> levelConfigList;
    }

    public GameSettings gameConfigData;
    public AISettings AIConfigData;
    public AIVersusSettings AIVersusConfigData;
    public LevelSettings levelConfigData;
    public AppTrackingAnalyticUtility.AdGoalParameters adGoalParametersConfigData;

    public string GameConfigEncryptedString
    {
        set { Parse(value, ref gameConfigData); }
    }

    public string AIConfigEncryptedString
    {
        set { Parse(value, ref AIConfigData); }
    }

    public string AIVersusConfigEncryptedString
    {
        set { Parse(value, ref AIVersusConfigData); }
    }

    public string LevelConfigEncryptedString
    {
        set { Parse(value, ref levelConfigData); }
    }

    public string AdGoalParametersConfigEncryptedString
    {
        set { Parse(value, ref adGoalParametersConfigData); }
    }

    private static void Parse<T>(string json, ref T data)
    {
        if (!String.IsNullOrEmpty(json))
        {
            data = JsonUtility.FromJson<T>(json);
        }
    }
}
