namespace GarraLix.AB
{
  /// <summary>
  /// アセットバンドルの種別
  /// </summary>
  public enum AssetBundleType
  {
    /// <summary>
    /// The order fixes the underlying integer values, so insert new types only at the end.
    /// </summary>
    Scene,
    Chara,
    Stage,
    Audio,
    DB,
    Effect,
    Gimmick,
    Bullet,
  }

  /// <summary>
  /// 依存関係の種別
  /// </summary>
  public enum DependenciesType
  {
    Language,
    Stage,
  }
}
