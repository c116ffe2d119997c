// Stand-in for the Unity engine: AssetBundle. A bundle is a file whose text names the folder of its asset files (relative
// to streamingAssetsPath); its assets are the files under that folder and the objects a host registered
// (EngineHost.RegisterAsset) under paths inside the bundle's own path (relative to streamingAssetsPath, no extension).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly string[] s_extensions = { ".json", ".txt", ".bytes", ".csv", ".prefab", ".png", ".jpg", ".jpeg", ".ogg", ".wav", ".mp3", ".mat", ".shader" };
        // The host's registered assets (EngineHost keeps them private): the bundle lists those under its folder.
        static readonly FieldInfo s_registeredField = typeof(EngineHost).GetField("s_assets", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly Dictionary<string, Type> s_scriptTypes = new Dictionary<string, Type>();

        sealed class Entry
        {
            internal string m_path, m_file;
            internal Object m_registered;
        }

        readonly string m_folder, m_relative;
        readonly Dictionary<string, Object[]> m_loaded = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);

        AssetBundle(string path)
        {
            var file = Path.GetFullPath(path).TrimEnd('/', '\\');
            var root = Path.GetFullPath(Application.streamingAssetsPath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            if (file.StartsWith(root, StringComparison.OrdinalIgnoreCase)) m_relative = file.Substring(root.Length).Replace('\\', '/');
            if (File.Exists(file)) m_folder = Path.Combine(root, File.ReadAllText(file).Trim());
            name = Path.GetFileName(file);
        }

        public static AssetBundle LoadFromFile(string path) { return new AssetBundle(path); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(() => LoadFromFile(path)); }

        public bool isStreamedSceneAssetBundle { get { return ScenePaths().Length > 0; } }
        public string[] GetAllScenePaths() { return ScenePaths(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            foreach (var e in Matches(name))
            {
                var found = Load(e).FirstOrDefault(o => o != null && type.IsInstanceOfType(o));
                if (found != null) return found;
            }
            return null;
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public Object[] LoadAllAssets(Type type) { return Entries().SelectMany(Load).Where(o => o != null && type.IsInstanceOfType(o)).ToArray(); }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(() => { var o = LoadAsset(name, type); return o == null ? new Object[0] : new[] { o }; });
        }
        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return new AssetBundleRequest(() => LoadAllAssets(type)); }

        /// <summary>Unloads the bundle; with true it also destroys the objects made from its files (registered
        /// objects belong to the host and stay).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var kv in m_loaded)
                    if (!kv.Key.StartsWith("?"))
                        foreach (var o in kv.Value) DestroyImmediate(o, true);
            m_loaded.Clear();
            m_destroyed = true;
        }

        // ---- lookup ----

        string[] ScenePaths()
        {
            if (!Directory.Exists(m_folder)) return new string[0];
            return Directory.GetFiles(m_folder, "*.unity", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => "Assets/" + Path.GetRelativePath(m_folder, f).Replace('\\', '/')).ToArray();
        }

        List<Entry> Entries()
        {
            var list = new List<Entry>();
            var registered = (Dictionary<string, Object>)s_registeredField.GetValue(null);
            if (m_relative != null)
            {
                var prefix = m_relative + "/";
                foreach (var kv in registered)
                {
                    var key = kv.Key.Replace('\\', '/');
                    if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && kv.Value != null)
                        list.Add(new Entry { m_path = key.Substring(prefix.Length), m_registered = kv.Value });
                }
            }
            if (!Directory.Exists(m_folder)) return list;
            foreach (var file in Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!s_extensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;
                var rel = Path.GetRelativePath(m_folder, file).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(file).Length);
                if (!list.Any(e => e.m_registered != null && string.Equals(e.m_path, rel, StringComparison.OrdinalIgnoreCase)))
                    list.Add(new Entry { m_path = rel, m_file = file });
            }
            return list;
        }

        /// <summary>The assets a name finds: the exact path first, then the longest paths it ends with, then by file name.</summary>
        IEnumerable<Entry> Matches(string name)
        {
            var n = name.Replace('\\', '/');
            var entries = Entries();
            return entries.Where(e => string.Equals(n, e.m_path, StringComparison.OrdinalIgnoreCase))
                .Concat(entries.Where(e => n.EndsWith("/" + e.m_path, StringComparison.OrdinalIgnoreCase)).OrderByDescending(e => e.m_path.Length))
                .Concat(entries.Where(e => string.Equals(n, Path.GetFileName(e.m_path), StringComparison.OrdinalIgnoreCase)));
        }

        Object[] Load(Entry e)
        {
            var key = e.m_file ?? "?" + e.m_path;
            Object[] objs;
            if (m_loaded.TryGetValue(key, out objs)) return objs;
            objs = e.m_registered != null ? new[] { e.m_registered } : Create(e.m_file);
            m_loaded[key] = objs;
            return objs;
        }

        /// <summary>What a file holds: .json a ScriptableObject of the class named by its "m_Script" (else a TextAsset),
        /// .txt/.bytes/.csv a TextAsset, .prefab a blank prefab, .png/.jpg a Texture2D and its Sprite, .ogg/.wav/.mp3 a
        /// 1-second AudioClip, .mat a Material, .shader a Shader. (.unity files make the bundle a scene bundle.)</summary>
        static Object[] Create(string file)
        {
            var assetName = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                    var json = File.ReadAllText(file);
                    var type = ScriptType(json);
                    if (type == null) return new Object[] { new TextAsset(File.ReadAllBytes(file)) { name = assetName } };
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(json, so);
                    so.name = assetName;
                    return new Object[] { so };
                case ".txt": case ".bytes": case ".csv":
                    return new Object[] { new TextAsset(File.ReadAllBytes(file)) { name = assetName } };
                case ".prefab":
                    using (EngineHost.BuildAssets()) return new Object[] { new GameObject(assetName) };
                case ".png": case ".jpg": case ".jpeg":
                    var texture = new Texture2D(2, 2) { name = assetName };
                    var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = assetName;
                    return new Object[] { texture, sprite };
                case ".ogg": case ".wav": case ".mp3":
                    return new Object[] { new AudioClip { name = assetName } };
                case ".mat":
                    return new Object[] { new Material(Shader.Find("Standard")) { name = assetName } };
                case ".shader":
                    var declared = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                    return new Object[] { Shader.Find(declared.Success ? declared.Groups[1].Value : assetName) };
            }
            return new Object[0];
        }

        /// <summary>The ScriptableObject class named by the JSON's top-level "m_Script", found in the loaded assemblies.</summary>
        static Type ScriptType(string json)
        {
            string script;
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                JsonElement v;
                if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty("m_Script", out v) || v.ValueKind != JsonValueKind.String) return null;
                script = v.GetString();
            }
            Type type;
            if (s_scriptTypes.TryGetValue(script, out type)) return type;
            type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(t => (t.FullName == script || t.Name == script) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.FullName == script ? 0 : 1).FirstOrDefault();
            if (type != null) s_scriptTypes[script] = type;
            else Debug.LogWarning("The script class '" + script + "' of an asset was not found.");
            return type;
        }
    }

    /// <summary>Completes at the end of the frame; reading assetBundle first completes it at once, as in Unity.</summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly Func<AssetBundle> m_load;
        AssetBundle m_bundle;
        internal AssetBundleCreateRequest(Func<AssetBundle> load) { m_load = load; EngineHost.s_endOfFrameOps.Add(Finish); }
        void Finish() { if (m_isDone) return; m_bundle = m_load(); Complete(); }
        public AssetBundle assetBundle { get { Finish(); return m_bundle; } }
    }

    /// <summary>Completes at the end of the frame; reading asset or allAssets first completes it at once, as in Unity.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        readonly Func<Object[]> m_load;
        Object[] m_assets;
        internal AssetBundleRequest(Func<Object[]> load) { m_load = load; EngineHost.s_endOfFrameOps.Add(Finish); }
        void Finish() { if (m_isDone) return; m_assets = m_load(); Complete(); }
        public Object asset { get { Finish(); return m_assets.Length > 0 ? m_assets[0] : null; } }
        public Object[] allAssets { get { Finish(); return m_assets; } }
    }
}
