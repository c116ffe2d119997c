/// <summary>
/// ギミックの配置初期化用インターフェース
/// </summary>
public interface IGimmickArrangement
{

  /// <summary>
  /// 配置情報の初期化
  /// </summary>
  void SetUp(BaseData.GimmickArrangementData param);
}
