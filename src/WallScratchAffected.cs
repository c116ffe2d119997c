using UnityEngine;

/// <summary>
/// 戦闘用壁生成対象
/// </summary>
public class WallScratchAffected : MonoBehaviour
{
  // Start is called before the first frame update
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
  }
}
