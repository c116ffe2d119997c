using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GarraLix.AB
{
    /// <summary>
    /// Opens asset bundles by their manifest path, keeps each open once, and loads assets and scenes
    /// from them. Every bundle carries the label in force when it was opened, so a group can be
    /// unloaded together.
    /// </summary>
    public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
    {
        /// <summary>
        /// Label stamped on bundles opened while it is set: "StageAB" during a stage load,
        /// "PlayerAsset" during a player load, "" otherwise.
        /// </summary>
        public string m_assetLabelName = string.Empty;

        /// <summary>
        /// An open bundle and its label.
        /// </summary>
        private class LabeledBundle
        {
            public LoadAssetBundle m_bundle;
            public string m_label;
        }

        private Dictionary<string, LabeledBundle> m_bundles = new Dictionary<string, LabeledBundle>();

        /// <summary>
        /// Bundles being opened asynchronously, so a second request for one waits for the first.
        /// </summary>
        private Dictionary<string, AssetBundleCreateRequest> m_opening = new Dictionary<string, AssetBundleCreateRequest>();

        /// <summary>
        /// Opens the scene bundle, after which its scene loads by name.
        /// </summary>
        public void LoadScene(string manifestPath, string scenePath)
        {
            open(manifestPath);
        }

        /// <summary>
        /// Opens the scene bundle asynchronously, then calls onLoaded (also when the bundle is
        /// missing, so the caller's chain goes on and the scene load itself reports the fault).
        /// </summary>
        public void LoadSceneAsync(string manifestPath, string scenePath, Action onLoaded)
        {
            StartCoroutine(loadSceneAsync(manifestPath, onLoaded));
        }

        /// <summary>
        /// One asset by path; null when the bundle or the asset is missing.
        /// </summary>
        public object LoadAb(string manifestPath, string assetPath)
        {
            var bundle = open(manifestPath);
            return bundle == null ? null : bundle.m_assetBundle.LoadAsset(assetPath);
        }

        /// <summary>
        /// Same as LoadAb. Each bundle here holds what it depends on, so the dependency type and
        /// stage open nothing more.
        /// </summary>
        public object LoadAb(string manifestPath, string assetPath, DependenciesType dependencies, int stageNo)
        {
            return LoadAb(manifestPath, assetPath);
        }

        /// <summary>
        /// One asset by path, asynchronously; the request ends with the asset or null.
        /// </summary>
        public AssetLoaderRequest LoadAbAsync(string manifestPath, string assetPath)
        {
            var request = new AssetLoaderRequest();
            StartCoroutine(loadAbAsync(manifestPath, assetPath, request));
            return request;
        }

        /// <summary>
        /// Same as LoadAbAsync; see LoadAb for the dependency arguments.
        /// </summary>
        public AssetLoaderRequest LoadAbAsync(string manifestPath, string assetPath, DependenciesType dependencies, int stageNo)
        {
            return LoadAbAsync(manifestPath, assetPath);
        }

        /// <summary>
        /// Every asset of the bundle at manifestDir; not successful when the bundle is missing.
        /// </summary>
        public AssetLoadersRequest LoadCommonPrefabAsync(string manifestDir)
        {
            var request = new AssetLoadersRequest();
            StartCoroutine(loadCommonPrefabAsync(manifestDir, request));
            return request;
        }

        /// <summary>
        /// One asset of the common bundle at manifestDir. bundleName names the asset's own bundle
        /// in a build with one bundle per asset; here the common assets share one bundle.
        /// </summary>
        public AssetLoaderRequest LoadCommonOnePrefabAsync(string manifestDir, string bundleName, string assetName)
        {
            return LoadAbAsync(manifestDir, assetName);
        }

        /// <summary>
        /// Unloads every bundle carrying label; unloadObjects also destroys the assets loaded from
        /// them.
        /// </summary>
        public void AllUnloadAssetBundle(string label, bool unloadObjects = false)
        {
            var paths = new List<string>();
            foreach (var pair in m_bundles)
            {
                if (pair.Value.m_label == label)
                {
                    pair.Value.m_bundle.m_assetBundle.Unload(unloadObjects);
                    paths.Add(pair.Key);
                }
            }

            for (int i = 0; i < paths.Count; i++)
            {
                m_bundles.Remove(paths[i]);
            }
        }

        /// <summary>
        /// Re-binds the materials of every renderer under obj to the shader of the same name in
        /// this build.
        /// </summary>
        public static void FindShader(GameObject obj)
        {
            foreach (var renderer in obj.GetComponentsInChildren<Renderer>(true))
            {
                findShader(renderer.sharedMaterials);
            }
        }

        /// <summary>
        /// Same as FindShader for the renderers of particle systems only.
        /// </summary>
        public static void FindParticleShader(GameObject obj)
        {
            foreach (var particle in obj.GetComponentsInChildren<ParticleSystem>(true))
            {
                findShader(particle.GetComponent<Renderer>().sharedMaterials);
            }
        }

        /// <summary>
        /// Same as FindShader for UI graphics (images, texts).
        /// </summary>
        public static void FindCanvasShader(GameObject obj)
        {
            foreach (var graphic in obj.GetComponentsInChildren<Graphic>(true))
            {
                findShader(graphic.material);
            }
        }

        /// <summary>
        /// Same as FindShader for UI images.
        /// </summary>
        public static void FindImageShader(GameObject obj)
        {
            foreach (var image in obj.GetComponentsInChildren<Image>(true))
            {
                findShader(image.material);
            }
        }

        private static void findShader(Material[] materials)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                findShader(materials[i]);
            }
        }

        private static void findShader(Material material)
        {
            if (material == null || material.shader == null)
            {
                return;
            }

            var shader = Shader.Find(material.shader.name);
            if (shader != null)
            {
                material.shader = shader;
            }
        }

        /// <summary>
        /// The open bundle at path, opening it now if needed; null when there is no such bundle.
        /// </summary>
        private LoadAssetBundle open(string path)
        {
            LabeledBundle opened;
            if (m_bundles.TryGetValue(path, out opened))
            {
                return opened.m_bundle;
            }

            // Reading assetBundle of a running request finishes it at once.
            AssetBundleCreateRequest request;
            var bundle = m_opening.TryGetValue(path, out request) ? request.assetBundle : AssetBundle.LoadFromFile(path);
            return add(path, bundle, m_assetLabelName);
        }

        /// <summary>
        /// Opens the bundle at path unless it is open; the label is the one in force when asked.
        /// </summary>
        private IEnumerator openAsync(string path)
        {
            if (m_bundles.ContainsKey(path))
            {
                yield break;
            }

            var label = m_assetLabelName;
            AssetBundleCreateRequest request;
            if (!m_opening.TryGetValue(path, out request))
            {
                request = AssetBundle.LoadFromFileAsync(path);
                m_opening.Add(path, request);
            }

            while (!request.isDone)
            {
                yield return null;
            }

            m_opening.Remove(path);
            add(path, request.assetBundle, label);
        }

        /// <summary>
        /// Keeps bundle as the one at path (the first one kept wins); scene bundles list their
        /// scenes at once.
        /// </summary>
        private LoadAssetBundle add(string path, AssetBundle bundle, string label)
        {
            LabeledBundle opened;
            if (m_bundles.TryGetValue(path, out opened))
            {
                return opened.m_bundle;
            }

            if (bundle == null)
            {
                return null;
            }

            opened = new LabeledBundle();
            opened.m_bundle = new LoadAssetBundle(bundle, bundle.isStreamedSceneAssetBundle);
            opened.m_label = label;
            m_bundles.Add(path, opened);
            return opened.m_bundle;
        }

        private IEnumerator loadSceneAsync(string manifestPath, Action onLoaded)
        {
            yield return StartCoroutine(openAsync(manifestPath));

            if (onLoaded != null)
            {
                onLoaded();
            }
        }

        private IEnumerator loadAbAsync(string manifestPath, string assetPath, AssetLoaderRequest request)
        {
            yield return StartCoroutine(openAsync(manifestPath));

            LabeledBundle opened;
            if (!m_bundles.TryGetValue(manifestPath, out opened))
            {
                request.Exit(null);
                yield break;
            }

            var assetRequest = opened.m_bundle.m_assetBundle.LoadAssetAsync(assetPath);
            while (!assetRequest.isDone)
            {
                yield return null;
            }

            request.Exit(assetRequest.asset);
        }

        private IEnumerator loadCommonPrefabAsync(string manifestDir, AssetLoadersRequest request)
        {
            yield return StartCoroutine(openAsync(manifestDir));

            LabeledBundle opened;
            if (!m_bundles.TryGetValue(manifestDir, out opened))
            {
                request.Exit(new object[0], false);
                yield break;
            }

            var assetRequest = opened.m_bundle.m_assetBundle.LoadAllAssetsAsync();
            while (!assetRequest.isDone)
            {
                yield return null;
            }

            request.Exit(assetRequest.allAssets, true);
        }
    }
}
