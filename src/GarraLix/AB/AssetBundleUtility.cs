/*
 * Builds the two paths each asset-bundle load needs and hands them to the AssetBundleManager
 * singleton. The first is a manifest path under StreamingAssets in the form
 * {type}/Windows/{directory}. The second is an asset path inside the bundle, usually
 * {type}/{directory}/... Scene and stage loaders then activate the loaded scene through the
 * SceneManager singleton. The synchronous variants return the loaded object cast to the expected
 * type, or null. The asynchronous variants either return an AssetLoaderRequest or
 * AssetLoadersRequest to poll, or take a callback that runs after loading. Player helpers
 * temporarily switch the manager's m_assetLabelName to PLAYER_ASSET_LABEL and put the previous
 * label back before returning.
 */
using GarraLix.Scene;
using UnityEngine;

namespace GarraLix.AB
{
    /// <summary>
    /// AssetBundle読み込みユーティリティ
    /// </summary>
    public class AssetBundleUtility
    {
        /// <summary>
        /// Platform folder inserted between the type and the directory in every manifest path from
        /// GetAssetBundleManifestPath, giving for example {root}/Chara/Windows/410.
        /// </summary>
        private const string PLATFORM_NAME = "Windows";
        /// <summary>
        /// Written into AssetBundleManager.m_assetLabelName while player assets load, and given to
        /// AllUnloadAssetBundle by AssetBundleLoadPlayer and DestroyPlayerAsset when player bundles
        /// are released.
        /// </summary>
        public const string PLAYER_ASSET_LABEL = "PlayerAsset";

        /// <summary>
        /// 現在のシーンをアンロードして別のシーンをロード
        /// </summary>
        /// <param name="sceneName">ロードするシーン名</param>
        /// <param name="clearAddScene">以前のシーンを終了させるならtrue</param>
        /// <param name="preload">事前ロードフラグ</param>
        /// <param name="isDebug">デバッグフラグ</param>
        /// <returns></returns>
        public static bool AssetBundleLoadScene(string sceneName, bool clearAddScene, bool preload = false, bool isDebug = false)
        {
            // The same string is the top folder of both paths: a scene named Title gives the
            // manifest {root}/Scene/Windows/Title and the asset path Scene/Title/Title.
            var sceneType = "Scene";
            // In debug mode the method returns false before anything is loaded or activated.
            if (isDebug)
            {
                return false;
            }

            //AssetBundleから指定したシーンをロードして突っ込む
            SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadScene(
                GetAssetBundleManifestPath(sceneType, sceneName),
                GetABScenePath(sceneType, sceneName)
                );

            //事前ロードならここで終わり
            if (preload)
            {
                // With preload set, the bundle stays loaded but no scene is added, and the result
                // is false whether or not the load worked.
                return false;
            }

            //読み込んだシーンをアクティブ化する
            if (clearAddScene)
            {
                // The result comes straight from SceneManager: ClearAddScene when earlier added
                // scenes should end, AddScene to stack the new scene on top of them.
                return SingletonMonoBehaviour<SceneManager>.Instance.ClearAddScene(sceneName);
            }
            else
            {
                return SingletonMonoBehaviour<SceneManager>.Instance.AddScene(sceneName);
            }
        }

        /// <summary>
        /// 非同期でシーンをロードして、完了したシーンをアクティブにするまで行う
        /// </summary>
        /// <param name="sceneName">ロードするシーン名</param>
        /// <param name="clearAddScene">以前のシーンを終了させるならtrue</param>
        /// <param name="callback">成功時に発動</param>
        /// <param name="preload">事前ロードフラグ</param>
        /// <param name="isDebug">デバッグフラグ</param>
        public static void AssetBundleLoadSceneAsync(string sceneName, bool clearAddScene, System.Action callback = null, bool preload = false, bool isDebug = false)
        {
            // Scene activation happens inside the lambda below, which LoadSceneAsync receives as
            // its completion handler, so nothing after the load runs before the bundle is ready.
            var sceneType = "Scene";
            if (isDebug)
            {
                // Debug mode returns at once, and callback is never invoked.
                return;
            }

            //AssetBundleから指定したシーンを非同期的にロードしてシーンを突っ込むまではいつも通り
            SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadSceneAsync(
                GetAssetBundleManifestPath(sceneType, sceneName),
                GetABScenePath(sceneType, sceneName),
                () =>
                {
                    //事前ロードならここでぬける
                    if (preload)
                    {
                        // Preload also stops here, so callback is not invoked; a caller that
                        // passes preload true cannot wait on callback.
                        return;
                    }

                    //シーンをアクティブに設定するまでやる非同期
                    if (clearAddScene)
                    {
                        // callback is only passed on to ClearAddSceneAsync or AddSceneAsync; this
                        // class never invokes it itself.
                        SingletonMonoBehaviour<SceneManager>.Instance.ClearAddSceneAsync(sceneName, callback);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SceneManager>.Instance.AddSceneAsync(sceneName, callback);
                    }
                }
                );
        }

        /// <summary>
        /// 現在ステージをアンロードして別のステージをロード
        /// </summary>
        /// <param name="sceneName">ロードするシーン名</param>
        /// <param name="clearAddScene">以前のシーンを終了させるならtrue</param>
        /// <param name="preload">事前ロードフラグ</param>
        /// <returns></returns>
        public static bool AssetBundleLoadStage(string sceneName, bool clearAddScene, bool preload = false)
        {
            // Stages use the Stage manifest folder and GetABStagePath, which gives the same
            // Stage/name/name layout as GetABScenePath("Stage", name); unlike the scene loaders
            // there is no debug shortcut.
            var sceneType = "Stage";

            //AssetBundleから指定したシーンをロードして突っ込む
            SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadScene(
                GetAssetBundleManifestPath(sceneType, sceneName),
                GetABStagePath(sceneName)
                );

            //事前ロードならここで終わり
            if (preload)
            {
                // As with scenes, preload leaves the stage bundle loaded without adding it and
                // reports false.
                return false;
            }

            //読み込んだシーンをアクティブ化する
            if (clearAddScene)
            {
                return SingletonMonoBehaviour<SceneManager>.Instance.ClearAddScene(sceneName);
            }
            else
            {
                return SingletonMonoBehaviour<SceneManager>.Instance.AddScene(sceneName);
            }
        }

        /// <summary>
        /// 非同期でステージをロードして、完了したシーンをアクティブにするまで行う
        /// </summary>
        /// <param name="sceneName">ロードするシーン名</param>
        /// <param name="clearAddScene">以前のシーンを終了させるならtrue</param>
        /// <param name="callback">成功時に発動</param>
        /// <param name="preload">事前ロードフラグ</param>
        public static void AssetBundleLoadStageAsync(string sceneName, bool clearAddScene, System.Action callback = null, bool preload = false)
        {
            // Same flow as AssetBundleLoadSceneAsync without the debug flag; callback reaches
            // SceneManager only when preload is false.
            var sceneType = "Stage";

            //AssetBundleから指定したシーンを非同期的にロードしてシーンを突っ込むまではいつも通り
            SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadSceneAsync(
                GetAssetBundleManifestPath(sceneType, sceneName),
                GetABStagePath(sceneName),
                () =>
                {
                    //事前ロードならここでぬける
                    if (preload)
                    {
                        return;
                    }

                    //シーンをアクティブに設定するまでやる非同期
                    if (clearAddScene)
                    {
                        SingletonMonoBehaviour<SceneManager>.Instance.ClearAddSceneAsync(sceneName, callback);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SceneManager>.Instance.AddSceneAsync(sceneName, callback);
                    }
                }
                );
        }

        /// <summary>
        /// AssetBundleをロードして
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <param name="directoryName">ディレクトリ名</param>
        /// <param name="prefabName">プレハブ名</param>
        /// <returns>見つからなければnullを返す</returns>
        public static GameObject AssetBundleLoadPrefab(AssetBundleType type, string directoryName, string prefabName)
        {
            // type.ToString() gives the enum member name, so the manifest is
            // {root}/{type}/Windows/{directoryName} and the asset
            // {type}/{directoryName}/Prefab/{prefabName}; the as cast yields null when the loaded
            // object is not a GameObject.
            return
               SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                    GetAssetBundleManifestPath(type.ToString(), directoryName),
                    GetAssetBundlePrefabPath(type, directoryName, prefabName)
                    ) as GameObject;
        }

        /// <summary>
        /// 非同期AssetBundleをロードしてプレハブを渡す
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <param name="directoryName">ディレクトリ名</param>
        /// <param name="prefabName">プレハブ名</param>
        /// <returns>見つからなければm_asset=nullのまま返す</returns>
        public static AssetLoaderRequest AssetBundleLoadPrefabAsync(AssetBundleType type, string directoryName, string prefabName)
        {
            // Returns the request object straight away; callers poll m_isDone and then cast
            // m_asset themselves.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAbAsync(
                GetAssetBundleManifestPath(type.ToString(), directoryName),
                GetAssetBundlePrefabPath(type, directoryName, prefabName)
                );
        }

        /// <summary>
        /// [プレイヤー専用]AssetBundleをロードする
        /// </summary>
        public static GameObject AssetBundleLoadPlayer(byte sex, bool unload = true)
        {
            // When unload is true, every bundle under PLAYER_ASSET_LABEL is released before the
            // new load, so earlier player assets are dropped first.
            if (unload)
            {
                SingletonMonoBehaviour<AssetBundleManager>.Instance.AllUnloadAssetBundle(PLAYER_ASSET_LABEL);
            }

            // The current label is saved so it can be put back after the load, which itself runs
            // with PLAYER_ASSET_LABEL set.
            var orgLabel = SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName;
            SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName = PLAYER_ASSET_LABEL;

            var abType = AssetBundleType.Chara;
            // Players always come from the Chara/410 bundle; only the prefab name changes with
            // sex.
            var directoryName = "410";

            //プレイヤーの性別によりプレイヤー名が変わる
            var prefabName = GetPlayerPrefabName(sex);

            // Worked paths for sex 1: manifest {root}/Chara/Windows/410 and asset
            // Chara/410/Prefab/411.
            var player = SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetAssetBundlePrefabPath(abType, directoryName, prefabName)
                ) as GameObject;


            // Restored before returning, whether or not a GameObject was found.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName = orgLabel;

            return player;
        }

        /// <summary>
        /// [プレイヤー専用]アセットバンドルからテクスチャを色に合わせて読み込んで適用する
        /// </summary>
        /// <param name="target">対象のGameObject</param>
        /// <param name="sex">性別</param>
        /// <param name="colorType">色</param>
        /// <param name="unloadBaseTexture">テクスチャをアンロードするか</param>
        public static void AdaptationColorTex(GameObject target, byte sex, byte colorType, bool unloadBaseTexture = true)
        {
            //ラベルを初期化
            var orgLabel = SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName;
            // Same label switch as in AssetBundleLoadPlayer, undone at the end of this method.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName = PLAYER_ASSET_LABEL;

            var basePath = "Chara/410/human/";
            // Only sex 1 selects female; every other value, including 0, selects male.
            basePath += (sex == 1 ? "female" : "male");

            // D2 pads the colour number to two digits, so colorType 3 becomes tex/color03 and 12
            // becomes tex/color12.
            var colorPath = "tex/" + "color" + colorType.ToString("D2");

            //プレイヤーのテクスチャを色に加工する
            AssetBundleType abType = AssetBundleType.Chara;
            // Called without includeInactive, so renderers on inactive children are not
            // recoloured.
            var renders = target.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < renders.Length; i++)
            {
                // Renderer.materials returns this renderer's own material instances, so the
                // texture change below affects only this object and not the shared material asset.
                var mats = renders[i].materials;
                for (var j = 0; j < mats.Length; j++)
                {
                    //マテリアルの名前　素体やアクセサリだったらbodyとかfaceとかacc_earringとかそんな感じ
                    var matName = mats[j].name;
                    //マテリアルにセットされているテクスチャ名を取得
                    var texName = mats[j].mainTexture != null ? mats[j].mainTexture.name : string.Empty;
                    //指定する色のテクスチャファイル名は素体か顔、目とか_colorの名前がつくので
                    if (texName != string.Empty && texName.Contains("_color"))
                    {
                        // Only textures whose name contains _color are swapped, for one with the
                        // same name in the colour folder: body_color with sex 1 and colour 3
                        // becomes Chara/410/human/female/tex/color03/body_color.
                        var fullpathTexName = basePath + "/" + colorPath + "/" + texName;
                        // Every texture comes through the same manifest, {root}/Chara/Windows/410.
                        var abManifestPath = GetAssetBundleManifestPath(abType.ToString(), "410");
                        object tex = SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(abManifestPath, fullpathTexName);
                        // A missing colour texture leaves the material's current texture in place.
                        if (tex != null)
                        {
                            mats[j].mainTexture = tex as Texture;
                        }
                    }
                }
            }


            // Puts back the label saved at the start of the method.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.m_assetLabelName = orgLabel;
        }

        /// <summary>
        /// [プレイヤー専用]非同期AssetBundleをロードしてプレハブを渡す
        /// </summary>
        public static AssetLoaderRequest AssetBundleLoadPlayerAsync(byte sex, byte colorType)
        {
            //プレイヤーの性別によりプレイヤー名が変わる
            AssetBundleType abType = AssetBundleType.Chara;
            // Unlike AssetBundleLoadPlayer, this neither unloads earlier player bundles nor
            // switches m_assetLabelName to PLAYER_ASSET_LABEL.
            var directoryName = "410";
            var prefabName = GetPlayerPrefabName(sex);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAbAsync(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetAssetBundlePrefabPath(abType, directoryName, prefabName)
                );
        }

        /// <summary>
        /// プレイヤーに関連する情報を破棄する
        /// </summary>
        public static void DestroyPlayerAsset()
        {
            // Checks IsInstance first, while every other method here goes straight to Instance.
            if (SingletonMonoBehaviour<AssetBundleManager>.IsInstance)
            {
                SingletonMonoBehaviour<AssetBundleManager>.Instance.AllUnloadAssetBundle(PLAYER_ASSET_LABEL);
            }
        }

        /// <summary>
        /// ギミックアセットバンドルからプレハブをロード
        /// </summary>
        /// <param name="gimmickType">ギミックの種類</param>
        /// <param name="stageNo">ステージ番号</param>
        /// <returns>見つからなければnullを返す</returns>
        public static GameObject AssetBundleLoadGimmic(Constants.GimmickType gimmickType, int stageNo)
        {
            AssetBundleType abType = AssetBundleType.Gimmick;
            // The gimmick type's enum name is both the directory and the prefab name, so a type
            // named N loads Gimmick/N/Prefab/N through the manifest {root}/Gimmick/Windows/N.
            var directoryName = gimmickType.ToString();
            // DependenciesType.Stage and stageNo go to the manager unchanged, alongside the two
            // paths.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetAssetBundlePrefabPath(abType, directoryName, directoryName),
                DependenciesType.Stage, stageNo
                ) as GameObject;
        }

        /// <summary>
        /// 非同期でギミックアセットバンドルからプレハブをロード
        /// </summary>
        /// <param name="gimmickType">ギミックの種類</param>
        /// <param name="stageNo">ステージ番号</param>
        /// <returns></returns>
        public static AssetLoaderRequest AssetBundleLoadGimmicAsync(Constants.GimmickType gimmickType, int stageNo)
        {
            AssetBundleType abType = AssetBundleType.Gimmick;
            var directoryName = gimmickType.ToString();

            // Asynchronous version of AssetBundleLoadGimmic, with the same paths and stage
            // arguments.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAbAsync(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetAssetBundlePrefabPath(abType, directoryName, directoryName),
                DependenciesType.Stage, stageNo
                );
        }

        /// <summary>
        /// Common内のAssetBundleのバイナリをロードして
        /// </summary>
        public static AssetLoadersRequest AssetBundleLoadCommonEffect()
        {
            AssetBundleType abType = AssetBundleType.Effect;
            var directoryName = "Common";

            // Only the manifest {root}/Effect/Windows/Common is given, and the manager chooses
            // which prefabs to load; the result reports them in m_assets with m_isSuccess.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadCommonPrefabAsync(
                GetAssetBundleManifestPath(abType.ToString(), directoryName)
                );
        }

        /// <summary>
        /// Common内のAssetBundleを単体ロード
        /// </summary>
        /// <param name="effectIds">ロードするエフェクトID</param>
        /// <returns></returns>
        public static AssetLoaderRequest AssetBundleLoadCommonOneEffect(int effectIds)
        {
            AssetBundleType abType = AssetBundleType.Effect;
            var directoryName = "Common";

            // For effectIds 25 the bundle name is Effect/Common/25 and the asset path Prefab/25,
            // while the manifest stays {root}/Effect/Windows/Common.
            var manifestName = abType.ToString() + "/" + directoryName + "/" + effectIds;
            var prefabName = "Prefab/" + effectIds;

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadCommonOnePrefabAsync(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                manifestName,
                prefabName
                );
        }

        /// <summary>
        /// Common内のAssetBundleの全弾丸をロードして
        /// </summary>
        /// <returns></returns>
        public static AssetLoadersRequest AssetBundleLoadCommonBullet()
        {
            AssetBundleType abType = AssetBundleType.Bullet;
            var directoryName = "Common";

            // Same as AssetBundleLoadCommonEffect but under the Bullet type, using
            // {root}/Bullet/Windows/Common.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadCommonPrefabAsync(
                GetAssetBundleManifestPath(abType.ToString(), directoryName)
                );
        }

        /// <summary>
        /// AssetBundleをロードしてBGMクリップを渡す
        /// </summary>
        /// <param name="bgmPath">BGMのファイルパス</param>
        /// <returns>見つからなければnullを返す</returns>
        public static AudioClip AssetBundleLoadBgm(string bgmPath)
        {
            AssetBundleType abType = AssetBundleType.Audio;
            var directoryName = "Bgm";

            // bgmPath is used unchanged; AudioManager.PlayBgm builds it with
            // GetAssetBundleBgmPath, and the as cast yields null when the object is not an
            // AudioClip.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                bgmPath
                ) as AudioClip;
        }

        /// <summary>
        /// AssetBundleをロードしてSEクリップを渡す
        /// </summary>
        /// <param name="sePath">SEのファイルパス</param>
        /// <returns>見つからなければnullを返す</returns>
        public static AudioClip AssetBundleLoadSe(string sePath)
        {
            AssetBundleType abType = AssetBundleType.Audio;
            var directoryName = "Se";

            // Same pattern with the Se folder; AudioManager.PlaySe builds sePath with
            // GetAssetBundleSePath.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                sePath
                ) as AudioClip;
        }

        //*********************************************************
        //                         DB系
        //*********************************************************

        /// <summary>
        /// AssetBundleからLocalizeDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static LocalizeManager AssetBundleLoadLocalizeDB(bool editMode = false)
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Text";
            var localizeDbName = string.Empty;
            // The file name is fixed, so the asset path is DB/Text/LocalizeDB_STEAM inside
            // {root}/DB/Windows/Text.
            localizeDbName = "LocalizeDB_STEAM";

            var localizeDbPath = GetLocalizeDBPath(localizeDbName);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                localizeDbPath
                ) as LocalizeManager;
        }

        /// <summary>
        /// AssetBundleからPlayerDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static PlayerDB AssetBundleLoadPlayerDB()
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Player";

            // Each DB loader pairs {root}/DB/Windows/{folder} with DB/{folder}/{name}, here
            // DB/Player/PlayerDB, and returns null when the object is not of the expected type.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetPlayerDBPath()
                ) as PlayerDB;
        }

        /// <summary>
        /// AssetBundleからEnemyDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static EnemyDB AssetBundleLoadEnemyDB()
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Enemy";

            // Enemy data: manifest {root}/DB/Windows/Enemy, asset DB/Enemy/EnemyDB.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetEnemyDBPath()
                ) as EnemyDB;
        }

        /// <summary>
        /// AssetBundleからGimmickDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static GimmickDB AssetBundleLoadGimmickDB()
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Gimmick";

            // Gimmick data: manifest {root}/DB/Windows/Gimmick, asset DB/Gimmick/GimmickDB.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetGimmickDBPath()
                ) as GimmickDB;
        }

        /// <summary>
        /// AssetBundleからItemDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static ItemDB AssetBundleLoadItemDB()
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Item";

            // Item data: manifest {root}/DB/Windows/Item, asset DB/Item/ItemDB.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetItemDBPath()
                ) as ItemDB;
        }

        /// <summary>
        /// AssetBundleからOpeningDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static SentenceManager AssetBundleLoadOpeningDB()
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Sentence";

            // Opening and epilogue texts share the Sentence bundle; only the file name inside it
            // differs.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetOpeningDBPath()
                ) as SentenceManager;
        }

        /// <summary>
        /// AssetBundleからEpilogueDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static SentenceManager AssetBundleLoadEpilogueDB(string filename)
        {
            AssetBundleType abType = AssetBundleType.DB;
            var directoryName = "Sentence";

            // The epilogue file name comes from the caller, so filename X loads DB/Sentence/X.
            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                GetEpilogueDBPath(filename)
                ) as SentenceManager;
        }

        /// <summary>
        /// AssetBundleからStageCharactorDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static CharaArrangementDB AssetBundleLoadStageCharactorDB(int stageNo, bool isCopy = true, bool editMode = false)
        {
            var dbName = GetStageCharactorDBPath(stageNo);

            AssetBundleType abType = AssetBundleType.Stage;
            // Each stage has its own bundle: for the string n from GetStageNumberString, the
            // manifest is {root}/Stage/Windows/Stagen and the asset
            // Stage/Stagen/Data/CharaArrangementDB_n.
            var directoryName = "Stage" + GameResourcesRoot.GetStageNumberString(stageNo);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                dbName
                ) as CharaArrangementDB;
        }

        /// <summary>
        /// AssetBundleからStageGimmickDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static GimmickArrangementDB AssetBundleLoadStageGimmickDB(int stageNo, bool isCopy = true, bool editMode = false)
        {
            var dbName = GetStageGimmickDBPath(stageNo);

            AssetBundleType abType = AssetBundleType.Stage;
            // Same per-stage bundle as the character data; the asset is
            // Stage/Stagen/Data/GimmickArrangementDB_n.
            var directoryName = "Stage" + GameResourcesRoot.GetStageNumberString(stageNo);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                dbName
                ) as GimmickArrangementDB;
        }

        /// <summary>
        /// AssetBundleからStageFloorDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static StageFloorDB AssetBundleLoadStageFloorDB(int stageNo, bool editMode = false)
        {
            var dbName = GetStageFloorDBPath(stageNo);

            AssetBundleType abType = AssetBundleType.Stage;
            // Same per-stage bundle; the asset is Stage/Stagen/Data/FloorArrangementDB_n.
            var directoryName = "Stage" + GameResourcesRoot.GetStageNumberString(stageNo);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                dbName
                ) as StageFloorDB;
        }

        /// <summary>
        /// AssetBundleからStageEventDBをロードして渡す
        /// </summary>
        /// <returns></returns>
        public static EventArrangementDB AssetBundleLoadStageEventDB(int stageNo, bool isCopy = true, bool editMode = false)
        {
            var dbName = GetStageEventDBPath(stageNo);

            AssetBundleType abType = AssetBundleType.Stage;
            // Same per-stage bundle; the asset is Stage/Stagen/Data/EventArrangementDB_n.
            var directoryName = "Stage" + GameResourcesRoot.GetStageNumberString(stageNo);

            return SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAb(
                GetAssetBundleManifestPath(abType.ToString(), directoryName),
                dbName
                ) as EventArrangementDB;
        }

        //*********************************************************
        //                       パスを返す
        //*********************************************************

        /// <summary>
        /// AssetBundleのManifestファイルのフルパスを獲得
        /// </summary>
        /// <param name="path">タイプ</param>
        /// <param name="name">ディレクトリ名</param>
        /// <returns></returns>
        public static string GetAssetBundleManifestPath(string path, string name)
        {
            // Every manifest path starts at GameResourcesRoot.GetStreamingAssetsPath() and puts
            // PLATFORM_NAME after the type: ("Audio", "Se") gives {root}/Audio/Windows/Se.
            return GameResourcesRoot.GetStreamingAssetsPath() + "/" + path + "/" + PLATFORM_NAME + "/" + name;
        }

        /// <summary>
        /// シーンのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="path">タイプ</param>
        /// <param name="name">ディレクトリ名</param>
        /// <returns></returns>
        public static string GetABScenePath(string path, string name)
        {
            // The name appears twice, as folder and as file: ("Scene", "Title") gives
            // Scene/Title/Title.
            return path + "/" + name + "/" + name;
        }

        /// <summary>
        /// ステージのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="name">ディレクトリ名</param>
        /// <returns></returns>
        public static string GetABStagePath(string name)
        {
            return "Stage" + "/" + name + "/" + name;
        }

        /// <summary>
        /// プレハブのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <param name="sceneName">ディレクトリ名</param>
        /// <param name="prefabName">プレハブ名</param>
        /// <returns></returns>
        public static string GetAssetBundlePrefabPath(AssetBundleType type, string sceneName, string prefabName)
        {
            // type is joined through its enum name, so (Chara, "410", "411") gives
            // Chara/410/Prefab/411.
            return type + "/" + sceneName + "/" + "Prefab" + "/" + prefabName;
        }

        /// <summary>
        /// BGMのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="bgmId">BGMのID</param>
        /// <returns></returns>
        public static string GetAssetBundleBgmPath(int bgmId)
        {
            // The id text comes from GameResourcesRoot.GetBgmNumberString, so the path is
            // Audio/Bgm/BGM followed by that string; its directory matches AssetBundleLoadBgm's
            // Bgm manifest.
            return "Audio" + "/Bgm/" + "BGM" + GameResourcesRoot.GetBgmNumberString(bgmId);
        }

        /// <summary>
        /// SEのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="seId">SEのID</param>
        /// <returns></returns>
        public static string GetAssetBundleSePath(int seId)
        {
            // Same layout for effects: Audio/Se/SE followed by
            // GameResourcesRoot.GetSeNumberString(seId).
            return "Audio" + "/Se/" + "SE" + GameResourcesRoot.GetSeNumberString(seId);
        }

        /// <summary>
        /// LocalizeDBのAssetBundle用のパスを返す
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns></returns>
        public static string GetLocalizeDBPath(string name)
        {
            return "DB" + "/" + "Text" + "/" + name;
        }

        /// <summary>
        /// プレイヤーDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetPlayerDBPath()
        {
            return "DB" + "/" + "Player" + "/" + "PlayerDB";
        }

        /// <summary>
        /// 敵DBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetEnemyDBPath()
        {
            return "DB" + "/" + "Enemy" + "/" + "EnemyDB";
        }

        /// <summary>
        /// ギミックDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetGimmickDBPath()
        {
            return "DB" + "/" + "Gimmick" + "/" + "GimmickDB";
        }

        /// <summary>
        /// アイテムDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetItemDBPath()
        {
            return "DB" + "/" + "Item" + "/" + "ItemDB";
        }

        /// <summary>
        /// オープニングDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetOpeningDBPath()
        {
            return "DB" + "/" + "Sentence" + "/" + "OpeningDB";
        }

        /// <summary>
        /// エピローグDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetEpilogueDBPath(string name)
        {
            return "DB" + "/" + "Sentence" + "/" + name;
        }

        /// <summary>
        /// プレイヤープレハブ名を返す
        /// </summary>
        /// <param name="sex"></param>
        /// <returns></returns>
        private static string GetPlayerPrefabName(byte sex)
        {
            // The sex value is appended to 41 as decimal text: 0 gives 410 and 1 gives 411, and
            // any other byte value is accepted the same way.
            return "41" + sex.ToString();
        }

        /// <summary>
        /// ステージキャラDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetStageCharactorDBPath(int stageNo)
        {
            var stageNoStr = GameResourcesRoot.GetStageNumberString(stageNo);

            // Stage number string n is used twice, in the folder and in the file name suffix.
            return "Stage/Stage" + stageNoStr + "/Data/CharaArrangementDB_" + stageNoStr;
        }

        /// <summary>
        /// ステージギミックDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetStageGimmickDBPath(int stageNo)
        {
            var stageNoStr = GameResourcesRoot.GetStageNumberString(stageNo);

            return "Stage/Stage" + stageNoStr + "/Data/GimmickArrangementDB_" + stageNoStr;
        }

        /// <summary>
        /// ステージイベントDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetStageEventDBPath(int stageNo)
        {
            var stageNoStr = GameResourcesRoot.GetStageNumberString(stageNo);

            return "Stage/Stage" + stageNoStr + "/Data/EventArrangementDB_" + stageNoStr;
        }

        /// <summary>
        /// ステージフロアDBのAssetBundle用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetStageFloorDBPath(int stageNo)
        {
            var stageNoStr = GameResourcesRoot.GetStageNumberString(stageNo);

            return "Stage/Stage" + stageNoStr + "/Data/FloorArrangementDB_" + stageNoStr;
        }

        /// <summary>
        /// 共通エフェクトのAB用のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetAssetBundleCommonEffectPath(string id)
        {
            // The id is both folder and file under a Prefabs folder: id 25 gives
            // Effect/Common/25/Prefabs/25.
            return AssetBundleType.Effect + "/Common/" + id + "/Prefabs/" + id;
        }

        /// <summary>
        /// ディレクトリからファイル名を検索
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <param name="searchPattern">検索ワード</param>
        /// <param name="searchOption">読み込み条件</param>
        /// <returns></returns>
        public static string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption)
        {
            var result = new string[0];
            // Directory.GetFiles throws for a missing or invalid directory rather than returning
            // the empty array assigned above.
            result = System.IO.Directory.GetFiles(path, searchPattern, searchOption);

            //パスをUnity用に変換
            for (int i = 0; i < result.Length; i++)
            {
                // Windows separators become forward slashes, so a\b\c.txt becomes a/b/c.txt,
                // matching the slash-separated paths built elsewhere in this class.
                result[i] = result[i].Replace('\\', '/');
            }

            return result;
        }
    }
}
