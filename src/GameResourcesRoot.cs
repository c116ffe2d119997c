using UnityEngine;

/// <summary>
/// Roots and name formats of the game's resources: the asset bundle tree, stage and sound numbers,
/// save files, and the kind of a character id.
/// </summary>
public static class GameResourcesRoot
{
    /// <summary>
    /// Root of the asset bundle tree.
    /// </summary>
    public static string GetStreamingAssetsPath()
    {
        return Application.streamingAssetsPath;
    }

    /// <summary>
    /// Stage number in two digits: 3 gives "03".
    /// </summary>
    public static string GetStageNumberString(int stageNo)
    {
        return stageNo.ToString("D2");
    }

    /// <summary>
    /// Stage name, which names both the stage scene and its bundle folder: 3 gives "Stage03".
    /// </summary>
    public static string GetStageNameString(int stageNo)
    {
        return "Stage" + GetStageNumberString(stageNo);
    }

    /// <summary>
    /// BGM number in two digits: 4 gives "04".
    /// </summary>
    public static string GetBgmNumberString(int bgmId)
    {
        return bgmId.ToString("D2");
    }

    /// <summary>
    /// SE number in three digits, since SE ids pass 99: 61 gives "061".
    /// </summary>
    public static string GetSeNumberString(int seId)
    {
        return seId.ToString("D3");
    }

    /// <summary>
    /// Folder of the save files.
    /// </summary>
    public static string GetSaveDataDirectory()
    {
        return Application.persistentDataPath + "/SaveData";
    }

    /// <summary>
    /// File name of the option data.
    /// </summary>
    public static string GetOptionSaveDataName()
    {
        return "option.dat";
    }

    /// <summary>
    /// File name of a play slot: slot 0 gives "save00.dat". A negative slot (not saved yet) has no
    /// file and returns false.
    /// </summary>
    public static bool GetPlaySaveDataName(int slotNumber, ref string fileName)
    {
        if (slotNumber < 0)
        {
            return false;
        }

        fileName = "save" + slotNumber.ToString("D2") + ".dat";
        return true;
    }

    /// <summary>
    /// Kind of a character id. Ids are written type, character, variant (the prefab folder is the
    /// id with its last digit 0), and the hundreds digit is the CharacterType value: 1xx Enemy,
    /// 2xx MediumBoss, 3xx Boss, 4xx Player (411/412, "41" + sex); anything else is Non.
    /// </summary>
    public static Constants.CharacterType GetCharacterType(short id)
    {
        int type = id / 100;
        if (type < (int)Constants.CharacterType.Enemy || type > (int)Constants.CharacterType.Player)
        {
            return Constants.CharacterType.Non;
        }

        return (Constants.CharacterType)type;
    }
}
