/*
 * Enumerates controller buttons; Count, placed last, equals the number of buttons, ten.
 */
namespace GarraLix.CommonInput
{
  /// <summary>
  /// ボタンの種別
  /// </summary>
  public enum ButtonType
  {
    A,
    B,
    X,
    Y,
    L,
    R,
    ZL,
    ZR,
    PLUS,
    MINUS,
    Count,
  }
}
