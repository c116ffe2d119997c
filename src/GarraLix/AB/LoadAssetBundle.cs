/*
 * Wraps a Unity AssetBundle together with its loaded contents. For ordinary bundles these are the
 * first asset and all assets; for scene bundles, the scene paths plus a set of scene names. The
 * first constructor loads the contents at once or leaves that to a later load() call. The second
 * accepts contents already loaded elsewhere. Scene queries work only after load() has run on a
 * scene bundle or a scene set was passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarraLix.AB
{
    /// <summary>
    /// アセットバンドルデータ保存用クラス
    /// </summary>
    public class LoadAssetBundle
    {
        public AssetBundle m_assetBundle;
        public object m_asset { get; private set; }
        public object[] m_assets { get; private set; }
        /// <summary>
        /// True only once a scene set exists, which load() creates only for streamed-scene bundles.
        /// </summary>
        public bool m_hasScene { get { return m_scenes != null; } }
        /// <summary>
        /// Scene names without folder or extension, compared ignoring case; null until load() fills
        /// it or the second constructor receives it.
        /// </summary>
        private HashSet<string> m_scenes;
        private AssetBundleRequest m_assetBundleRequest;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="assetBundle">Asset本体</param>
        public LoadAssetBundle(AssetBundle assetBundle, bool loadAsset = true)
        {
            if (assetBundle == null)
            {
                throw new ArgumentNullException("assetBundle");
            }

            m_assetBundle = assetBundle;

            if (loadAsset)
            {
                // With loadAsset false, the contents stay unloaded until load() is called.
                load();
            }
        }

        /// <summary>
        /// コンストラクタ2
        /// </summary>
        /// <param name="assetBundle">Asset本体</param>
        public LoadAssetBundle(AssetBundle assetBundle, object obj, object[] objs, HashSet<string> scenes = null)
        {
            if (assetBundle == null)
            {
                throw new ArgumentNullException("assetBundle");
            }
            // obj must be non-null, while objs and scenes may be null; load() later returns obj
            // without reading the bundle.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            m_assetBundle = assetBundle;
            m_asset = obj;
            m_assets = objs;
            m_scenes = scenes;
        }

        /// <summary>
        /// シーン名を持ってるか
        /// </summary>
        /// <param name="name">シーン名</param>
        /// <returns></returns>
        public bool ContainsScene(string name)
        {
            if (m_scenes == null)
            {
                return false;
            }

            return m_scenes.Contains(name);
        }

        /// <summary>
        /// ロード
        /// </summary>
        public object load()
        {
            // A non-null m_asset means the contents are already loaded, so repeat calls return the
            // cached first entry without touching the bundle.
            if (m_asset != null)
            {
                return m_asset;
            }

            if (m_assetBundle.isStreamedSceneAssetBundle)
            {
                var scenes = m_assetBundle.GetAllScenePaths();
                m_asset = scenes == null ? null : scenes[0];
                m_assets = scenes;

                // For example, Assets/Scenes/Title.unity is stored as Title, and
                // ContainsScene("title") also matches because of OrdinalIgnoreCase.
                m_scenes = new HashSet<string>(scenes.Select(Path.GetFileNameWithoutExtension), StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                // Ordinary bundles load every asset at once, and the first one becomes m_asset.
                var assets = m_assetBundle.LoadAllAssets();
                m_asset = assets == null ? null : assets[0];
                m_assets = assets;
            }

            return m_asset;
        }
    }
}
