/*
 * Holds one stage's floor grid, loaded from an asset bundle into the static Instance, as a flat
 * byte array of 60 columns by 50 rows, each cell covering 18 by 10 world units. Static helpers
 * turn world positions into cell indices, with row 0 at the top, and back into cell centres.
 * Instance methods read cell bits, test whether a position lies on a used cell, and keep boss
 * rooms as inclusive index ranges set from boss positions after Load.
 */
using GarraLix.AB;
using UnityEngine;

public partial class StageFloorDB : ScriptableObject
{
  [System.Serializable]
  public struct FloorData
  {
    public int m_stageNo;

    [HideInInspector]
    public byte[] m_floor;
  }

  public static readonly int FLOOR_ONE_WIDTH = 18;
  public static readonly int FLOOR_ONE_HEIGHT = 10;

  public static readonly int FLOOR_WIDTH = 60; // 横の長さ (length of width);
  public static readonly int FLOOR_HEIGHT = 50; // 縦の高さ (height of height);

  [SerializeField] private FloorData m_data = new FloorData();
  /// <summary>
  /// Parallel arrays: entry i of min and max bounds one boss room in cell indices; both stay empty
  /// until SetBossRoomPosition runs.
  /// </summary>
  private Vector2[] m_bossRoomPosMin = new Vector2[0];
  private Vector2[] m_bossRoomPosMax = new Vector2[0];

  /// <summary>データのインスタンス</summary>
  public static StageFloorDB Instance { get; private set; }

  /// <summary>ロードしたステージ番号</summary>
  public int StageNo { get; private set; }

  /// <summary>
  /// Replaces the static Instance on each call; StageNo records which stage it holds.
  /// </summary>
  public static void Load(int stageNo)
  {
    Instance = AssetBundleUtility.AssetBundleLoadStageFloorDB(stageNo, false);
    Instance.StageNo = stageNo;
  }

  /// <summary>
  /// Reads the row-major cell at row h, column w, at index h × 60 + w; for example, (2, 5) reads
  /// element 125. Only the flat index is range-checked, so a column past 59 reads into the next
  /// row, and indices outside the array return 0, an empty cell.
  /// </summary>
  public byte this[int h, int w]
  {
    get
    {
      int value = h * FLOOR_WIDTH + w;

      if (value < 0 || value >= m_data.m_floor.Length)
      {
        return 0;
      }

      return m_data.m_floor[h * FLOOR_WIDTH + w];
    }
  }

  /// <summary>
  /// 足場情報をログに出す
  /// </summary>
  public void ShowFloorLogDebug()
  {
  }

  /// <summary>
  /// X軸の座標をスライスしたX軸の配列情報へ変換する
  /// </summary>
  public static int GetFloorIndexX(float x)
  {
    // Truncates toward zero: x = 40 gives 2, and any x from -17.9 up to 17.9 gives 0.
    return (int)(x / FLOOR_ONE_WIDTH);
  }

  /// <summary>
  /// Y軸の座標をスライスしたY軸の配列情報へ変更する
  /// </summary>
  public static int GetFloorIndexY(float y)
  {
    // Flips Y so row 0 is the top of the grid: y = 25 gives pos_y 2 and row 47, and y = 495 gives
    // row 0.
    int h_wk = FLOOR_HEIGHT - 1;
    int pos_y = (int)(y / FLOOR_ONE_HEIGHT);
    int result = h_wk - pos_y;
    return result;
  }

  /// <summary>
  /// Indexを座標情報へ変更
  /// </summary>
  public static Vector2 GetFloorCentorPosition(int indexY, int indexX)
  {
    // Inverse of the index helpers, using cell centres in integer arithmetic: (47, 2) gives x 36 +
    // 9 = 45 and y 500 - 470 - 5 = 25, matching y = 25 above.
    int posX = indexX * FLOOR_ONE_WIDTH + FLOOR_ONE_WIDTH / 2;
    int posY = FLOOR_ONE_HEIGHT * FLOOR_HEIGHT - indexY * FLOOR_ONE_HEIGHT - FLOOR_ONE_HEIGHT / 2;

    return new Vector2(posX, posY);
  }

  /// <summary>
  /// 同じFloor内にいるのかを判定する
  /// </summary>
  public static bool CheckSameArea(Vector3 posA, Vector3 posB)
  {
    var aIndexX = GetFloorIndexX(posA.x);
    var aIndexY = GetFloorIndexY(posA.y);

    var bIndexX = GetFloorIndexX(posB.x);
    var bIndexY = GetFloorIndexY(posB.y);

    return aIndexX == bIndexX && aIndexY == bIndexY;
  }

  /// <summary>
  /// TimeLineのカメラの初期位置算出
  /// </summary>
  public Vector3 GetCameraFirstPos(Vector3 playerPosition)
  {
    // プレイヤーの座標から配列の場所に変換
    var indexX = GetFloorIndexX(playerPosition.x);
    // Uses the same formula as GetFloorCentorPosition but keeps the player's z, so the camera
    // starts centred on the player's cell.
    var indexY = GetFloorIndexY(playerPosition.y);

#region Unityの左下0.0 → 右上 へ変換計算
    // ゲーム座標の中心へ移動可能な値へ変更
    var pos = new Vector3(
        indexX * FLOOR_ONE_WIDTH + FLOOR_ONE_WIDTH / 2,
        FLOOR_ONE_HEIGHT * FLOOR_HEIGHT - indexY * FLOOR_ONE_HEIGHT - FLOOR_ONE_HEIGHT / 2,
        playerPosition.z
    );
#endregion
    
    return pos;
  }
  
  /// <summary>
  /// プレイヤーがステージ内にいるかの判定
  /// </summary>
  public bool InStageArea(Vector3 position)
  {
    // 構造体に含まないのでFalse
    if (position.x < 0)
    {
      return false;
    }

    // Negative coordinates are rejected before conversion because truncation would map small
    // negatives to column 0 or row 49.
    if (position.y < 0)
    {
      return false;
    }

    // プレイヤーの座標から配列の場所に変換
    int indexX = GetFloorIndexX(position.x);
    int indexY = GetFloorIndexY(position.y);

    return InStageArea(indexY, indexX);
  }
  
  /// <summary>
  /// プレイヤーがステージ内にいるかの判定
  /// </summary>
  public bool InStageArea(int y, int x)
  {
    if (!IsContains(y, x))
    {
      return false;
    }

    // A 0 byte, which is also what the indexer returns out of range, means no floor there.
    if (this[y, x] == 0)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// 配列の配置に含むのか確認
  /// </summary>
  private bool IsContains(int y, int x)
  {
    // Checks the static Instance rather than this object, so with nothing loaded every cell counts
    // as outside.
    if (Instance == null)
    {
      return false;
    }

    if (y < 0)
    {
      return false;
    }

    if (x < 0)
    {
      return false;
    }

    if (y >= FLOOR_HEIGHT)
    {
      return false;
    }

    if (x >= FLOOR_WIDTH)
    {
      return false;
    }

    return true;
  }
  
  /// <summary>
  /// 上向きか確認
  /// </summary>
  public static bool UpCircumstances(Vector2 now, Vector2 prev)
  {
    // Returns true when now.y is at or below prev.y, equal heights included.
    if (now.y <= prev.y)
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// プレイヤーがボスの部屋内にいるかの判定.
  /// </summary>
  public bool InBossRoom(Vector3 pos)
  {
    var indexX = GetFloorIndexX(pos.x);
    var indexY = GetFloorIndexY(pos.y);

    for (int i = 0; i < m_bossRoomPosMax.Length; i++)
    {
      var max = m_bossRoomPosMax[i];
      var min = m_bossRoomPosMin[i];

      // Bounds are inclusive and in index space, so the Y range uses the flipped row numbers.
      if (min.x <= indexX && max.x >= indexX && min.y <= indexY && max.y >= indexY)
      {
        return true;
      }
    }
    
    return false;
  }

  /// <summary>
  /// Bossの部屋座標の設定
  /// </summary>
  public void SetBossRoomPosition(Vector2[] bossPos)
  {
    var min = new System.Collections.Generic.List<Vector2>();
    var max = new System.Collections.Generic.List<Vector2>();

    for (int i = 0; i < bossPos.Length; i++)
    {
      var indexMax = Vector2.zero;
      var indexMin = Vector2.zero;
      GetRoomSize(bossPos[i], out indexMin, out indexMax);

      max.Add(indexMax);
      min.Add(indexMin);
    }

    m_bossRoomPosMax = max.ToArray();
    m_bossRoomPosMin = min.ToArray();
  }
  
  /// <summary>
  /// 配列のギミックビット情報を変換(必要でしかない配列だけで)
  /// </summary>
  public System.Byte GetGimmickBit(int y, int x)
  {
    // Keeps only the SavePoint (32) and Gate (64) bits: a cell of 97 (UseFloor, SavePoint, Gate)
    // gives 96.
    System.Byte wk = 0x00;
    var b_array = this[y, x];

    if ((b_array & (System.Byte)Constants.StageFloorParam.SavePoint) != 0) { wk |= (System.Byte)Constants.StageFloorParam.SavePoint; }
    if ((b_array & (System.Byte)Constants.StageFloorParam.Gate)      != 0) { wk |= (System.Byte)Constants.StageFloorParam.Gate; }

    return wk;
  }

  /// <summary>
  /// ボスステージか確認
  /// </summary>
  public bool IsBossStage(int stageNo = 0)
  {
    // 0 selects the loaded StageNo; boss stages are 8, 16, 24, 32 and 40, the last stage of each
    // eight-stage BGM block.
    if (stageNo == 0)
    {
      if (StageNo == 8 || StageNo == 16 || StageNo == 24 || StageNo == 32 || StageNo == 40)
      {
        return true;
      }
    }
    else
    {
      if (stageNo == 8 || stageNo == 16 || stageNo == 24 || stageNo == 32 || stageNo == 40)
      {
        return true;
      }
    }

    return false;
  }
}
