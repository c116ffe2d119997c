/*
 * Runs scene changes through a queue. The public methods add LoadSceneReservation entries, and
 * Update handles at most one entry per frame: an additive load, an asynchronous additive load, or
 * an unload. m_sceneInfo is the stack of scenes this manager treats as open, and its last entry is
 * the current scene. m_loadingName blocks the queue while an asynchronous load or unload coroutine
 * runs, and those coroutines clear it when they finish. IsOpenScene checks both recorded scenes
 * and pending non-remove reservations, so the same scene cannot be queued for loading twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarraLix.Scene
{
    /// <summary>
    /// シーンの制御を行う
    /// </summary>
    public class SceneManager : SingletonMonoBehaviour<SceneManager>
    {
        /// <summary>
        /// Serializable, so entries of m_sceneInfo can be edited in the Inspector.
        /// </summary>
        [System.Serializable]
        public struct SceneInfo
        {
            public SceneInfo(string sceneName)
            {
                m_sceneName = sceneName;
            }

            public string m_sceneName;
        }

        /// <summary>
        /// Order matters: GetCurrentSceneName and the default PopScene both use the last entry.
        /// Entries are added when a load is dispatched, not when it finishes.
        /// </summary>
        [SerializeField]
        List<SceneInfo> m_sceneInfo = new List<SceneInfo>();

        public enum SceneMode
        {
            Add,
            AddAsync,
            Remove,
        }

        /// <summary>
        /// m_callBack is forwarded only for AddAsync and Remove; the Add branch in Update ignores
        /// it.
        /// </summary>
        public struct LoadSceneReservation
        {
            public LoadSceneReservation(string sceneName, SceneMode mode, Action callback = null)
            {
                m_sceneName = sceneName;
                m_addSceneMode = mode;
                m_callBack = callback;
            }

            public string m_sceneName;
            public SceneMode m_addSceneMode;
            public Action m_callBack;
        }

        /// <summary>
        /// First-in, first-out queue: Update always reads index 0 and removes it only after
        /// dispatching it.
        /// </summary>
        List<LoadSceneReservation> m_loadSceneReservation = new List<LoadSceneReservation>();

        /// <summary>
        /// シーンのロード状態の保存
        /// </summary>
        string m_loadingName = string.Empty;

        #region Unity関数

        void Start()
        {
            
        }

        /// <summary>
        /// Example: with the queue [Remove A, AddAsync B], frame 1 starts unloading A and sets
        /// m_loadingName. Later frames return early until UnLoadScene clears the name, and the next
        /// frame then starts loading B.
        /// </summary>
        private void Update()
        {
            //シーンロード中はリターンする
            if (m_loadingName != string.Empty)
            {
                return;
            }

            //シーンロード要請がなければリターンする
            if (m_loadSceneReservation.Count == 0)
            {
                return;
            }

            LoadSceneReservation lsrData = m_loadSceneReservation[0];

            //追加読込処理
            if (lsrData.m_addSceneMode == SceneMode.Add)
            {
                //てっとり早くSceneが読み込みできたらいいなという考え方
                UnityEngine.SceneManagement.SceneManager.LoadScene(lsrData.m_sceneName,
                    LoadSceneMode.Additive);

                // Add does not set m_loadingName, so the next reservation can be handled on the
                // following frame.
                m_sceneInfo.Add(new SceneInfo(lsrData.m_sceneName));
            }
            //非同期での読込処理
            else if (lsrData.m_addSceneMode == SceneMode.AddAsync)
            {
                //コルーチンに載せて非同期での処理呼び出しを行う
                EventInvoker.Instance.AddCoroutineParallel(LoadSceneAsync(lsrData.m_sceneName),
                    lsrData.m_callBack);

                //ロード中のシーンを保持しておく
                m_sceneInfo.Add(new SceneInfo(lsrData.m_sceneName));
                // Update now returns early until LoadSceneAsync clears this name.
                m_loadingName = lsrData.m_sceneName;
            }
            //読込シーン削除
            else if (lsrData.m_addSceneMode == SceneMode.Remove)
            {
                // The scene info is removed only when the unload finishes, inside UnLoadScene. The
                // name is set first: for a scene already gone the routine clears it at once.
                m_loadingName = lsrData.m_sceneName;
                EventInvoker.Instance.AddCoroutineParallel(UnLoadScene(lsrData.m_sceneName),
                    lsrData.m_callBack);
            }

            // Runs only after a dispatch, so an entry that reaches this point is never handled
            // twice.
            m_loadSceneReservation.RemoveAt(0);

            //リソースを使用していないアセットの削除:根本が重たい
            if (m_loadSceneReservation.Count == 0)
            {
                // Called as soon as the last reservation is dispatched, even if its asynchronous
                // load or unload is still running. A batch queued by ClearAddScene therefore
                // triggers it once.
                Resources.UnloadUnusedAssets();
            }
        }

        #endregion

        #region SceneAdd

        /// <summary>
        /// Sceneの読込
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        public bool AddScene(string sceneName)
        {
            // Rejects names already recorded or already queued for loading.
            if (IsOpenScene(sceneName))
            {
                return false;
            }

            m_loadSceneReservation.Add(new LoadSceneReservation(sceneName, SceneMode.Add));

            return true;
        }
        /// <summary>
        /// Sceneの追加（追加したい以外の他の読込シーンはRemoveして追加）
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        public bool ClearAddScene(string sceneName)
        {
            // This is the same list as m_sceneInfo, not a copy; the loop below only reads it.
            List<SceneInfo> sceneInfo = m_sceneInfo;

            // Walks from the top down, so removals are queued newest first. Example: [Title, Menu]
            // queues Remove Menu, then Remove Title. Each PopScene succeeds because the name is
            // still recorded at this point.
            for (int i = sceneInfo.Count - 1; i >= 0; i--)
            {
                PopScene(null, sceneInfo[i].m_sceneName);
            }

            // The record is cleared before the unloads run, so DeleteSceneInfo later finds nothing
            // and the new scene becomes the only entry. Because IsOpenScene skips Remove
            // reservations, a scene that is being removed can be added again. For example,
            // ClearAddScene("Menu") on [Title, Menu] queues Remove Menu, Remove Title, Add Menu.
            m_sceneInfo.Clear();


            return AddScene(sceneName);
        }

        /// <summary>
        /// Sceneの非同期読込
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        /// <param name="callback">終了時に呼び出す関数</param>
        public bool AddSceneAsync(string sceneName,Action callback = null)
        {
            if (IsOpenScene(sceneName))
            {
                return false;
            }

            m_loadSceneReservation.Add(new LoadSceneReservation(sceneName,
                SceneMode.AddAsync, callback));

            return true;
        }

        /// <summary>
        /// Sceneの追加（追加したい以外の他の読込シーンはRemoveして追加）
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        /// <param name="callback">コールバック</param>
        public bool ClearAddSceneAsync(string sceneName, Action callback = null)
        {
            List<SceneInfo> sceneInfo = m_sceneInfo;

            for (int i = sceneInfo.Count - 1; i >= 0; i--)
            {
                PopScene(null, sceneInfo[i].m_sceneName);
            }

            m_sceneInfo.Clear();


            // Same sequence as ClearAddScene; the callback is attached only to the new load.
            return AddSceneAsync(sceneName, callback);
        }
        #endregion

        #region Scene情報関数

        /// <summary>
        /// 現在のSceneを取得
        /// </summary>
        /// <returns>Sceneの情報</returns>
        public string GetCurrentSceneName()
        {
            // Returns the most recently recorded scene. It may still be loading, because AddAsync
            // records it at dispatch. Returns null when nothing is recorded.
            if (m_sceneInfo.Count > 0)
            {
                return m_sceneInfo[m_sceneInfo.Count - 1].m_sceneName;
            }
            return null;
        }

        /// <summary>
        /// Sceneの情報の削除
        /// </summary>
        /// <param name="name">削除したいシーン名</param>
        private void DeleteSceneInfo(string name)
        {
            // Removes only the first matching entry; if nothing matches, the list is left
            // unchanged.
            for (int i = 0; i < m_sceneInfo.Count; i++)
            {
                if (m_sceneInfo[i].m_sceneName.Equals(name))
                {
                    m_sceneInfo.RemoveAt(i);

                    break;
                }
            }
        }

        /// <summary>
        /// Sceneがロード中/ロード済みか
        /// </summary>
        /// <param name="sceneName">探したいシーン名</param>
        /// <returns>true:ロード中 false:ロードしていない</returns>
        public bool IsOpenScene(string sceneName)
        {
            // String.Equals compares ordinally, so names must match exactly, including case.
            for (int i = 0; i < m_sceneInfo.Count; i++)
            {
                if (m_sceneInfo[i].m_sceneName.Equals(sceneName))
                {
                    return true;
                }
            }

            // Pending Remove entries are skipped, so a scene queued for unloading can still be
            // queued for loading.
            for (int i = 0; i < m_loadSceneReservation.Count; i++)
            {
                if (m_loadSceneReservation[i].m_sceneName.Equals(sceneName))
                {
                    if(m_loadSceneReservation[i].m_addSceneMode != SceneMode.Remove)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region シーンを削除
        /// <summary>
        /// 現在のSceneの削除を行う
        /// </summary>
        /// <param name="callback">終了時に呼び出す関数</param>
        /// <param name="sceneName">消したいシーン名を指定（省略時は現在のシーンが消される）</param>
        public bool PopScene(Action callback = null,string sceneName = "")
        {
            // Precondition: m_sceneInfo must hold at least one entry, because its last element is
            // read before sceneName is checked.
            string removeSceneName = m_sceneInfo[m_sceneInfo.Count - 1].m_sceneName;

            if (sceneName != string.Empty)
            {
                // IsOpenScene also accepts a scene that is only queued for loading. Its Remove is
                // then handled after that load, in queue order.
                if(IsOpenScene(sceneName))
                {
                    removeSceneName = sceneName;
                } else
                {
                    return false;

                }
            }

            // Only queues the removal; the recorded entry stays until UnLoadScene finishes.
            m_loadSceneReservation.Add(new LoadSceneReservation(removeSceneName, SceneMode.Remove, callback));

            return true;
        }

        /// <summary>
        /// Sceneの削除
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        private IEnumerator UnLoadScene(string sceneName)
        {
            //指定されたのシーンを取得
            UnityEngine.SceneManagement.Scene s = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
            // A scene that is not valid skips the wait but still reaches DeleteSceneInfo and the
            // reset of m_loadingName, so the queue is released.
            if (s.IsValid())
            {
                //削除が終わるまで待つ
                AsyncOperation uo = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
                while (!uo.isDone)
                {
                    yield return null;
                }
            }

            //不要になったのでシーン情報を削除
            DeleteSceneInfo(sceneName);

            //ローディング中のシーン名を空にする
            m_loadingName = string.Empty;
            yield return null;
        }

        #endregion

        #region シーン読込
        /// <summary>
        /// シーンを非同期で読み込む
        /// 読み込みが終わるまでは待機し続ける
        /// </summary>
        /// <param name="sceneName">シーン名</param>
        private IEnumerator LoadSceneAsync(string sceneName)
        {

            AsyncOperation uo = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName,
                LoadSceneMode.Additive);
            while (!uo.isDone)
            {
                yield return null;
            }

            // Only unblocks the queue; m_sceneInfo was already updated when the load was
            // dispatched.
            m_loadingName = string.Empty;
        }
        #endregion

        /// <summary>
        /// True only while reservations are still waiting. An asynchronous load or unload already
        /// in progress is not counted, because Update has removed its reservation.
        /// </summary>
        public bool IsChangeScene()
        {
            if (m_loadSceneReservation.Count > 0)
            {

                return true;
            }
            return false;
        }
    }
}
