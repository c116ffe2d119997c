using UnityEngine;

namespace Constants
{
  // ダメージブロック
  public enum DamageGimmick
  {
    BlazingBlock, // 燃え盛るブロック
    Needle,       // 針
    Lava,         // マグマ
    PoisonSwamp,  // 毒の沼
    Count,
  };

  // キャラクタータイプ
  public enum CharacterType : byte
  {
    Non,     // 存在しない
    Enemy,   // 通常の敵
    MediumBoss,  // 中ボス 聖刻,神獣
    Boss,    // ボス
    Player,  // プレイヤー
  };

  /// <summary> キャラクターの配置タイプ </summary>
  [System.Serializable]
  public enum CharacterArrangementType : byte
  {
    Player,    // プレイヤー
    NormalEnemy,    // ノーマルエネミー
    MediumBoss,    // 中ボス 聖刻,神獣
    Boss,       // ボス
    BossRush1,  // ボスラッシュ出現敵 1
    BossRush2,  // ボスラッシュ出現敵 2
    BossRush3,  // ボスラッシュ出現敵 3
    BossRush4,  // ボスラッシュ出現敵 4
    LastBoss,   // 最終ボス
  };


  // 属性
  public enum AttributeType : byte
  {
    Normal,   // なし
    Ice,      // 冷気
    Fire,     // 炎
    Thunder,  // 雷
    God,      // 神威
    Darkness, // 闇
    /// <summary>
    /// Any new attribute goes before Count, which is used as the number of attributes.
    /// </summary>
    NoAttribute, // あらゆる属性を透過し、ダメージは通常通り通る
    Count
  };

  /// <summary>
  /// イベントの動作種別
  /// </summary>
  [System.Serializable]
  public enum EventActionType : byte
  {
    Point,              // 地点
    Effect,             // エフェクト
    Talk,               // 会話
    EndingIntroduction, // エンディング導入
    BossEffect1,        // ボス演出1
    BossEffect2,        // ボス演出2
    BossEffect3,        // ボス演出3
    BossEnemy1,         // ボス敵1
    BossEnemy2,         // ボス敵2
    BossEnemy3,         // ボス敵3
    BossPoint,          // ボス地点
    StartBattle,        // 戦闘開始
    ExitBattle,         // 戦闘終了
    StartBattleSkip,    // 戦闘開始(スキップ)
    BossExitOpen,       // ボス出口の開放
  };

  // ギミック動作方式
  [System.Serializable]
  public enum EventConditions : byte
  {
    Contact,    // 自動作動(接触条件あり)
    Input,      // プレイヤーが接触し、指定のボタンを押したら発動
    Manual,     // 何らかの理由で再生される
    Count
  };

  /// <summary>
  /// ギミックの種類
  /// 順番逆にすると配置の ini の 数字と合わない
  /// </summary>
  public enum GimmickType : byte
  {
    Goal,      // ゴール
    Pot,       // 壺
    Balance,   // 天秤
    Ship,      // 船
    MoveScales, // 動く敵スケール
    FallScales, // 落ちる天秤
    BlazingBlock, // 燃える障害物
    BurnableBlock,  // 燃やせる障害物
    BreakableBlock, // 壊せる障害物
    StageGate,  // ステージ移動のゲート
    SavePoint,  // セーブポイント
    TransformFloor, // 変形する足場
    Orb,  // オーブ
    RunSand, // 下が砂の床
    AntHell, // アリ地獄
    WarpGate,  // ワープゲート
    UnderWorldGate, // 冥界のゲート
    RestartPoint, // たどり着くと構造体P保存＆レベルアップ
    Needle,       // 針
    BossGate,  // ボスゲート
    Torch, // たいまつ
    SwitchDevice, // スイッチ装置
    Pedestal, // 台座
    EndingStatue, // エンディング時の石像
    Ball, // 玉
    BigBall, // 大玉
    EventStatue,  // 石像(スイッチで動く)
    DamageFloor, // 傷付け壁
    WallScratch, // 傷付け壁生成装置
    LampLight, // ランプ
    GravitySensorDoor, // 重力センサー付きの扉
    Treasure, // 宝箱
    TreasureDoor, // 宝箱と共に出現する扉
    CatArea, // 猫の声に反応して崩れる足場
    TipsStonePlate, // Tips用の石の板
    Fountain, // 噴水
    BossGateExit, // ボスゲートの出口(ボスによって変化)
    BossMural, // ボスステージの壁

    Count
  };

  // ステージ床パラメーター
  public enum StageFloorParam : byte
  {
    UseFloor  = 1,
    RootUp    = 2,
    RootDown  = 4,
    RootLeft  = 8,
    RootRight = 16,
    SavePoint = 32,
    Gate      = 64,
  };

  // トークイベント
  public enum TalkEventType
  {
    StartGame = 0, // 起動時
    MuralBreak,    // 壁崩し
    MuralRestore,  // 修復開始時
    Treasure,      // 宝箱出現時
    ResultSet,     // リザルト初動
    ResultGod,     // リザルト神威取得
    Boss1,         // Boss1会話
    Boss2,         // Boss2会話
    Boss3,         // Boss3会話
    Boss4,         // Boss4会話
    Boss5,         // Boss5会話
    Tips,          // Tips出現時
    End,           // 終了処理
  }

  /// <summary>
  /// チュートリアルの種別
  /// </summary>
  public enum TutorialType : byte
  {
    BasicAction1,  // 基本操作1
    BasicAction2,  // 基本操作2
    Treasure   ,   // 宝箱
    BasicAction3,  // 基本操作3
    IceAction,     // 氷操作
    FireAction,    // 炎操作
    ThunderAction, // 雷操作
    GodAction,     // 神威操作
    Jump,          // 跳躍
    Cat,           // 猫の操作
    Cliff,         // 落ちるか選択の表示
    GodEye,        // 神威の目
    MuralBreak,    // 壁崩し
    MuralRepair,   // 壁修復
    Result,        // リザルト
    Result2,       // リザルト2
    End,           // 終了
  }

  /// <summary>
  /// サブ武器の種別
  /// </summary>
  public enum SubWeaponType : byte
  {
    None,
    WodBow, // 木の弓(虫の針)
    GoldBow, // 金の弓(サギの弓)
    WodSpear,// 木の槍(蠍の槍)
    GoldSpear,//金の槍(雷獣の槍)
  };

  /// <summary>
  /// 難易度の種別
  /// </summary>
  [System.Serializable]
  public enum DifficultyType : byte
  {
    /// <summary>
    /// Count is used as the number of difficulties, so new entries go before it.
    /// </summary>
    Casual, // カジュアル(初級)
    Normal, // ノーマル(中級)
    Pharaoh,// ファラオ
    Count,
  };

  /// <summary>
  /// Hit-stop mode. NOT must stay 0, the value HitStop starts with.
  /// </summary>
  public enum HitStopType : byte
  {
    NOT = 0,  // 止めない
    RECIEVED, // 被弾時に止める
    EFFECT,   // アニメが指定の時点に来たら止める
  };

  /// <summary>
  /// Effect IDs passed to EffectManager.Create; each names a prefab in the common effect bundle.
  /// BurnableOnefire is the one-shot fire BlazingBlock also plays; the others are ids no other
  /// caller uses, set here for these names.
  /// </summary>
  public static class EffectID
  {
    public const int AttackEffectEagle = 1040; // 鷲の攻撃
    public const int BurnableOnefire   = 1076; // 燃えるブロックの単発の炎
    public const int PoisonPool        = 1041; // 毒の沼
    public const int LavaPool          = 1042; // マグマ
    public const int Damage            = 1043; // プレイヤー被弾
    public const int StageTutorial3Up  = 1044; // 降り注ぐ太陽
  }

}

namespace GimmickArrange
{
  /// <summary>
  /// Indices into the arrangement record's parameter arrays.
  /// </summary>
  public static class Parameter
  {
    // m_sParam
    public static class ShortID
    {
      public const int MOVING_WHETHER   = 0; // 自動移動の有無
      public const int MOVING_DIRECTION = 1; // 自動移動の向き
    }

    // m_fParam
    public static class FloatID
    {
      public const int MOVING_X = 0; // 自動移動範囲のX
      public const int MOVING_Y = 1; // 自動移動範囲のY
    }
  }
}
