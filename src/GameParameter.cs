using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarraLix;
using GarraLix.Audio;

/// <summary>
/// パラメータ記述クラス(先ずここみる)
/// </summary>
public class GameParameter
{
  /// <summary>
  /// フレーム数からタイムに変換する
  /// </summary>
  public static float FrameToTime(int frame)
  {
    // Returns milliseconds at sixty frames per second, e.g. 3 frames gives about 50.
    return 16.666666f * frame;
  }


  /// <summary>
  /// 切り替え.
  /// </summary>
  /// <returns>The wrap.</returns>
  /// <param name="value">Value.</param>
  /// <param name="min">Minimum.</param>
  /// <param name="max">Max.</param>
  public static int wrap(int value, int min, int max)
  {
    // minとmaxが共に0の場合
    if (min == 0 && max == 0)
    {
      return 0;
    }

    // C# remainder keeps the sign of the dividend, so negative results are shifted up by max.
    // Example: wrap(-1, 0, 4) gives -1 % 4 = -1, then -1 + 4 = 3.
    int wrapValue = (value - min) % (max - min);
    return (wrapValue >= 0) ? wrapValue + min : wrapValue + max;
  }


  /// <summary>
  /// 切り替え.
  /// </summary>
  /// <returns>The wrap.</returns>
  /// <param name="value">Value.</param>
  /// <param name="min">Minimum.</param>
  /// <param name="max">Max.</param>
  public static float wrap(float value, float min, float max)
  {
    // minとmaxが共に0の場合
    if (min == 0 && max == 0)
    {
      return 0;
    }

    // Same sign handling as the int version; equal nonzero min and max divide by zero here.
    float wrapValue = (value - min) % (max - min);
    return (wrapValue >= 0) ? wrapValue + min : wrapValue + max;
  }


  /// <summary>
  /// ２つのベクトルのラジアンを取得
  /// 0  ~  Mathf.PI
  /// </summary>
  public static float getRadBetweenTwoVector(Vector2 a, Vector2 b)
  {
    float dot = Vector2.Dot(a, b);
    // Dot is clamped because Acos outside -1..1 returns NaN; the result is an angle only when both
    // vectors are unit length.
    if (dot < -1.0f)
    {
      dot = -1;
    }
    else if (1.0 < dot)
    {
      dot = 1;
    }

    return Mathf.Acos(dot);
  }


  /// <summary>
  /// ２つのベクトルのデグリーを取得
  /// 0  ~  180
  /// </summary>
  public static float getDegBetweenTwoVector(Vector2 a, Vector2 b)
  {
    return getRadBetweenTwoVector(a, b) * Mathf.Rad2Deg;
  }


  /// <summary>
  /// 上方向ベクトルと指定ベクトルのラジアンを取得
  /// 0  ~  Mathf.PI
  /// </summary>
  public static float getRadBetweenUpAndVector(Vector2 vec)
  {
    return getRadBetweenTwoVector(Vector2.up, vec);
  }


  /// <summary>
  /// 上方向ベクトルと指定ベクトルのデグリーを取得
  /// 0  ~  180
  /// </summary>
  public static float getDegBetweenUpAndVector(Vector2 vec)
  {
    return getRadBetweenUpAndVector(vec) * Mathf.Rad2Deg;
  }


  /// <summary>
  /// ２つのベクトルの外積を求めて返す
  /// </summary>
  public static float cross(Vector2 a, Vector2 b)
  {
    // Z component of the 3D cross product; positive when b lies counterclockwise from a.
    return a.x * b.y - b.x * a.y;
  }


  /// <summary>
  /// ２つのベクトルのラジアンを取得
  /// -PI  ~  PI
  /// </summary>
  public static float getRadBetweenTwoVectorHaveDir(Vector2 a, Vector2 b)
  {
    // A counterclockwise (or collinear) b yields a negative angle, so clockwise turns are
    // positive.
    return (0 <= cross(a, b)) ? -getRadBetweenTwoVector(a, b) : getRadBetweenTwoVector(a, b);
  }


  /// <summary>
  /// ２つのベクトルのデグリーを取得
  /// -180  ~  180
  /// </summary>
  public static float getDegBetweenTwoVectorHaveDir(Vector2 a, Vector2 b)
  {
    return getRadBetweenTwoVectorHaveDir(a, b) * Mathf.Rad2Deg;
  }


  /// <summary>
  /// 上方向ベクトルと指定ベクトルのラジアンを取得
  /// </summary>
  public static float getRadBetweenUpAndVectorHaveDir(Vector2 vec)
  {
    // Argument order is vec then up, the reverse of the unsigned up variant.
    return getRadBetweenTwoVectorHaveDir(vec, Vector2.up);
  }


  /// <summary>
  /// 上方向ベクトルと指定ベクトルのデグリーを取得
  /// </summary>
  public static float getDegBetweenUpAndVectorHaveDir(Vector2 vec)
  {
    return getRadBetweenUpAndVectorHaveDir(vec) * Mathf.Rad2Deg;
  }


  /// <summary>
  /// ゲームオブジェクトを指定状態に切り替え
  /// ゲームオブジェクトの管理はこの関数を使ってください
  /// </summary>
  public static void activeCheckGameObject(GameObject gameObject, bool active)
  {
    // Skips SetActive when the state already matches.
    if (gameObject.activeSelf != active)
    {
      gameObject.SetActive(active);
    }
  }


  /// <summary>
  /// 特定範囲内に収まっているか
  /// </summary>
  public static bool checkInRange(float value, float min, float max)
  {
    return min <= value && value <= max;
  }


  /// <summary>
  /// 特定範囲内に収まっているか (範囲の値は含まない)
  /// </summary>
  public static bool checkInRangeNotEqual(float value, float largerThan, float lessThan)
  {
    return largerThan < value && value < lessThan;
  }


  /// <summary>
  /// 特定範囲内に収まっているか
  /// </summary>
  public static bool checkInRange(short value, short min, short max)
  {
    return min <= value && value <= max;
  }

  /// <summary>
  /// 特定範囲内に収まっているか (範囲の値は含まない)
  /// </summary>
  public static bool checkInRangeNotEqual(short value, short largerThan, short lessThan)
  {
    return largerThan < value && value < lessThan;
  }


  /// <summary>
  /// 特定範囲内に収まっているか
  /// </summary>
  public static bool checkInRange(int value, int min, int max)
  {
    return min <= value && value <= max;
  }


  /// <summary>
  /// 特定範囲内に収まっているか (範囲の値を含まない
  /// </summary>
  public static bool checkInRangeNotEqual(int value, int largerThan, int lessThan)
  {
    return largerThan < value && value < lessThan;
  }


  /// <summary>
  /// コレクションに要素を追加
  /// 要素が入っていないかを確認してから追加
  /// </summary>
  public static bool addCollectionCheck<T>(ICollection<T> c, T value)
  {
    // Returns false and leaves the collection unchanged for a duplicate.
    if (!c.Contains(value))
    {
      c.Add(value);
      return true;
    }
    return false;
  }


  /// <summary>
  /// コレクションに要素を削除
  /// 要素が入っているかを確認してから削除
  /// </summary>
  public static bool removeCollectionCheck<T>(ICollection<T> c, T value)
  {
    if (c.Contains(value))
    {
      c.Remove(value);
      return true;
    }
    return false;
  }


  /// <summary>
  /// ディクショナリに要素を追加
  /// 要素が入っていないかを確認してから追加
  /// </summary>
  public static bool addDictionaryCheck<T1, T2>(IDictionary<T1, T2> d, KeyValuePair<T1, T2> value)
  {
    if (!d.ContainsKey(value.Key))
    {
      d.Add(value);
      return true;
    }
    return false;
  }

  /// <summary>
  /// ディクショナリに要素を削除
  /// 要素が入っているかを確認してから削除
  /// </summary>
  public static bool removeDictionaryCheck<T1, T2>(IDictionary<T1, T2> d, KeyValuePair<T1, T2> value)
  {
    // Only the key is checked, but Remove(KeyValuePair) also needs the value to match, so this can
    // return true without removing anything.
    if (d.ContainsKey(value.Key))
    {
      d.Remove(value);
      return true;
    }
    return false;
  }

  static byte getOffsetLimitLv()
  {
      return SaveData.m_playSaveData.m_isOrbitingPlay ? (byte)0 : (byte)1;
  }

	/// <summary>
  /// SE再生
	/// </summary>
  /// <param name="seId">SEID</param>
  /// <returns>各SEのインデックス</returns>
  public static int playSe(int seId, bool loop = false)
	{
    // Without an AudioManager instance nothing plays and -1 is returned.
    if (AudioManager.IsInstance) {
      return AudioManager.Instance.PlaySe(seId, loop);
    }
    return -1;
  }


  /// <summary>
  /// SE再生
  /// </summary>
  /// <param name="seId">SEID</param>
  /// <param name="loop">ループ再生 ON : true / OFF : false</param>
  /// <returns>各SEのインデックス</returns>
  public static int playSe(SE_ID seId, bool loop = false)
  {
    if (AudioManager.IsInstance)
    {
      return AudioManager.Instance.PlaySe(seId, loop);
    }
    return -1;
  }


  /// <summary>
  /// SE停止
  /// </summary>
  public static void stopSe(int index)
  {
    if (AudioManager.IsInstance) {
      AudioManager.Instance.StopSe(index);
    }
  }


  /// <summary>
  /// SE全て停止
  /// </summary>
  public static void stopSeAll()
  {
    if (AudioManager.IsInstance)
    {
      AudioManager.Instance.StopSeAll();
    }
	}

  /// <summary>
  /// SE全て一時停止
  /// </summary>
  public static void pauseSeAll() {
    if (AudioManager.IsInstance) {
      AudioManager.Instance.PauseSeAll();
    }
  }


  public static void reStartSeAll() {
    if (AudioManager.IsInstance) {
      AudioManager.Instance.ReStartSeAll();
    }
  }


  /// <summary>
  /// bgm再生
  /// </summary>
  /// <param name="bgmId">bgmのid</param>
  public static void playBgm(int bgmId)
  {
    if (AudioManager.IsInstance)
    {
      AudioManager.Instance.PlayBgm(bgmId);
    }
  }


  /// <summary>
  /// 再生中のbgmのidを取得
  /// </summary>
  public static int getPlayBgmId()
  {
    if (AudioManager.IsInstance)
    {
      return AudioManager.Instance.GetPlayBgmId();
    }
    return -1;
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 0(初期位置) 0.5 1 0.5 0 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeOffsetZeroRate(float radRate)
  {
    return getCosPositiveNormalizeOffsetZeroRad(radRate * Mathf.PI * 2);
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 0(初期位置) 0.5 1 0.5 0 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeOffsetZeroDeg(float deg)
  {
    return getCosPositiveNormalizeOffsetZeroRad(deg * Mathf.Deg2Rad);
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 0(初期位置) 0.5 1 0.5 0 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeOffsetZeroRad(float rad)
  {
    // Shifting by PI makes the curve start at 0 instead of 1.
    return getCosPositiveNormalizeRad(rad + Mathf.PI);
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 1(初期位置) 0.5 0 0.5 1 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeRate(float radRate)
  {
    return getCosPositiveNormalizeRad(radRate * Mathf.PI * 2);
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 1(初期位置) 0.5 0 0.5 1 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeDeg(float deg)
  {
    return getCosPositiveNormalizeRad(deg * Mathf.Deg2Rad);
  }


  /// <summary>
  /// cosの位置が正規化されたかと切り替わっているもの
  /// 引数に値に比例して戻り値は 1(初期位置) 0.5 0 0.5 1 ... に変化する
  /// </summary>
  public static float getCosPositiveNormalizeRad(float rad)
  {
    // Maps cos from -1..1 into 0..1; 0 rad gives 1, PI gives 0.
    return (Mathf.Cos(rad) + 1) / 2;
  }
}
