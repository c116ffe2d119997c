/*
 * Holds the outcome of an asynchronous load so callers can poll it: the loader calls Exit with the
 * loaded object or objects, which sets the done flag and the result together.
 */
using UnityEngine;

namespace GarraLix.AB
{
    /// <summary>
    /// 非同期読み込みの要求を行うクラス
    /// </summary>
    public class AssetLoaderRequest
    {
        public bool m_isDone { get; private set; }
        public object m_asset { get; private set; }

        public AssetLoaderRequest()
        {
            m_isDone = false;
            m_asset = null;
        }

        /// <summary>
        /// 完了処理
        /// </summary>
        /// <param name="asset">ロードされたオブジェクト</param>
        public void Exit(object asset)
        {
            // Both are set in one call, so callers should read m_asset only after m_isDone is
            // true.
            m_isDone = true;
            m_asset = asset;
        }
    }

    /// <summary>
    /// 複数アセットを見る非同期読み込みの要求を行うクラス
    /// </summary>
    public class AssetLoadersRequest
    {
        public bool m_isDone { get; private set; }
        public object[] m_assets { get; private set; }
        public bool m_isSuccess { get; private set; }

        public AssetLoadersRequest()
        {
            m_isDone = false;
            // Starts with an empty array rather than null, and m_isSuccess stays false until Exit
            // reports otherwise.
            m_assets = new object[0];
        }

        /// <summary>
        /// 完了処理
        /// </summary>
        /// <param name="asset">ロードされたオブジェクト</param>
        public void Exit(object[] asset, bool success)
        {
            m_isDone = true;
            m_assets = asset;
            m_isSuccess = success;
        }
    }
}
