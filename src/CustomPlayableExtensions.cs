using UnityEngine.Playables;

/// <summary>
/// Playableの拡張機能
/// </summary>
public static class CustomPlayableExtensions
{
    /// <summary>
    /// Playableの再生時間の設定
    /// </summary>
    /// <param name="playable">再生するPlayable</param>
    /// <param name="time">再生する時間</param>
    public static void ResetTime(this Playable playable, float time)
    {
        // SetTime is called twice with the same value.
        playable.SetTime(time);
        playable.SetTime(time);
    }
}
