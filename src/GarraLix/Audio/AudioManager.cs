/*
 * Plays background music on one AudioSource and sound effects on a pool of AudioSources found on a
 * second object. Clips are loaded from asset bundles through AssetBundleUtility on first use and
 * cached by id until ClearAudioCache. Each successful PlaySe takes the first free channel and
 * returns its index, which callers pass back to IsPlaySe or StopSe. Update runs once per frame: it
 * resets the list that stops an effect id from starting twice in one frame, and it fires a pending
 * end-of-effect callback. Volumes arrive on a 0 to 100 scale from the save data and are written to
 * the AudioSources directly.
 */
using System;
using UnityEngine;
using System.Collections.Generic; // Require!! Dictionary用
using UnityEngine.Audio;
using GarraLix.AB;

namespace GarraLix.Audio
{
    /// <summary>
    /// オーディオに関するマネージャー
    /// </summary>
    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
        /// <summary>
        /// Bounds of the 0 to 100 volume scale; ConvertMixerVolume clamps to them.
        /// </summary>
        public static byte MAX_VOLUME = 100;
        public static byte MIN_VOLUME = 0;

        /// <summary>
        /// Starting volumes on the same 0 to 100 scale.
        /// </summary>
        public static byte DEFAULT_MASTER_VOLUME = 80;
        public static byte DEFAULT_BGM_VOLUME = 80;
        public static byte DEFAULT_SE_VOLUME = 80;

        /// <summary>
        /// オーディオグループ
        /// </summary>
        private enum AudioGroup
        {
            Master,
            Bgm,
            Se,
        }

        /// <summary>
        /// オーディオアセットを一元管理するクラス（インスタンスを生成して使う）
        /// </summary>
        public class AudioData
        {
            /// <summary>
            /// オーディオクリップの実体
            /// </summary>
            public AudioClip m_audioClip;

            /// <summary>
            /// アセットを一意に区別するためのIDです
            /// </summary>
            public int m_audioId;

            public AudioData(AudioClip clip)
            {
                m_audioClip = clip;
            }
        }

        /// <summary>
        /// BGM用のオーディオゲームオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject m_bgmObject;

        /// <summary>
        /// SE用のオーディオゲームオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject m_seObject;

        /// <summary>
        /// ミキサーAudio
        /// </summary>
        [SerializeField]
        private AudioMixer m_mixer;

        /// <summary>
        /// バックグラウンドミュージックのオーディオソース
        /// </summary>
        private AudioSource m_bgm;

        /// <summary>
        /// 効果音のオーディオソース
        /// </summary>
        private AudioSource[] m_se;

        /// <summary>
        /// 現在再生中のBGM
        /// </summary>
        private int m_playBgmId;

        /// <summary>
        /// 前に再生したBGMを記憶する
        /// </summary>
        private int m_prevBgmId;

        /// <summary>
        /// Lowest mixer value used by ConvertMixerVolume; a volume of 100 maps to 0.
        /// </summary>
        private readonly float MIN_MIXER_VOL = -80.0f;

        /// <summary>
        /// 使用するBGMデータ
        /// </summary>
        private Dictionary<int, AudioData> m_bgmData = new Dictionary<int, AudioData>();

        /// <summary>
        /// 使用するSEデータ
        /// </summary>
        private Dictionary<int, AudioData> m_seData = new Dictionary<int, AudioData>();

        /// <summary>
        /// SEの数を返す
        /// </summary>
        private int SeMax
        {
            get
            {
                // Zero until Awake has collected the sources.
                return m_se == null ? 0 : m_se.Length;
            }
        }

        //フレームごとに発生したSEIdを連続発生させないためリストに入れて対処する
        private List<int> m_oneFrameSeId = new List<int>();

        //SE再生終了後に呼ぶコールバック
        private Action m_seCallback;

        //SE再生終了を確認する
        private AudioSource m_seCallbackAudioSource;

        private void Awake()
        {
            // The number of SE channels is the number of AudioSource components on m_seObject;
            // every later loop and index check uses m_se.Length.
            m_bgm = m_bgmObject.GetComponent<AudioSource>();
            m_se = m_seObject.GetComponents<AudioSource>();

            //1フレームで再生するSEの最大数を決める
            m_oneFrameSeId.Capacity = 64;
        }

        /// <summary>
        /// 現在の音量セーブデータを適用する
        /// </summary>
        public void Init()
        {
            // Applies the saved BGM and SE volumes; the master volume is not touched here.
            SetBgmVol(SaveData.m_optionSaveData.m_bgmVolume);
            SetSeVol(SaveData.m_optionSaveData.m_seVolume);
        }

        private void Update()
        {
            //１フレームごとに再生するSE情報をクリア
            m_oneFrameSeId.Clear();

            // Fires the pending callback on the first frame its channel is no longer playing,
            // whether the clip ended or was stopped by StopSe, StopSeAll or PauseSeAll; both
            // fields are then cleared, so it fires once.
            if (m_seCallbackAudioSource != null && m_seCallbackAudioSource.isPlaying == false)
            {
                m_seCallback?.Invoke();
                m_seCallback = null;
                m_seCallbackAudioSource = null;
            }
        }

        /// <summary>
        /// 効果音を再生中かどうかを調べる
        /// </summary>
        /// <param name="seIndex">効果音のインデックス</param>
        /// <returns></returns>
        public bool IsPlaySe(int seIndex)
        {
            // Out-of-range indices, including the -1 a failed PlaySe returns, report false instead
            // of throwing.
            if (seIndex < 0 || seIndex >= m_se.Length)
            {
                return false;
            }

            return m_se[seIndex].isPlaying;
        }

        /// <summary>
        /// BGMがなっているかどうか確認する
        /// </summary>
        /// <returns>Trueは再生中</returns>
        public bool IsPlayBgm()
        {
            return m_bgm.isPlaying;
        }

        /// <summary>
        /// 効果音を再生
        /// </summary>
        /// <param name="seId">効果音ID</param>
        /// <returns>再生されなかった場合は-1を返す</returns>
        public int PlaySe(int seId, bool loop = false)
        {
            //同じフレームですでに再生しているならSEを返さない
            if (m_oneFrameSeId.Contains(seId))
            {
                // Another request for the same id in the same frame is dropped until Update clears
                // the list.
                return -1;
            }

            AudioClip clip = null;
            // Clips are cached per id; the first request for an id loads it from the Audio/Se
            // bundle synchronously.
            if (m_seData.ContainsKey(seId))
            {
                clip = m_seData[seId].m_audioClip;
            }
            else
            {
                clip = AssetBundleUtility.AssetBundleLoadSe(AssetBundleUtility.GetAssetBundleSePath(seId));
                // The entry is added even when the load returned null, so a missing effect is not
                // tried again before ClearAudioCache and later calls for that id return -1.
                m_seData.Add(seId, new AudioData(clip));
            }

            if (clip != null)
            {
                // Channels are scanned from index 0. A channel is free if it has no clip, or is
                // neither playing nor looping, so a looping channel stays taken, even while
                // paused, until StopSe or StopSeAll clears its clip.
                for (int i = 0; i < m_se.Length; i++)
                {
                    //クリップ解放してなかった場合は今しかないので再生する
                    //または再生中ではないか、初期化時もしくはループではない
                    if (m_se[i].clip == null || (m_se[i].isPlaying == false && m_se[i].loop == false))
                    {
                        m_se[i].clip = clip;
                        m_se[i].Play();
                        // The loop flag stays on the source for later scans, which is what keeps
                        // looping channels taken.
                        m_se[i].loop = loop;

                        //SEは１フレーム辺りで同じもの発生を防ぐリストに入れる
                        m_oneFrameSeId.Add(seId);
                        // The returned index identifies the channel for IsPlaySe and StopSe.
                        return i;
                    }
                }
            }

            //再生されなかった
            return -1;
        }

        /// <summary>
        /// 効果音終了後コールバックを持つ版
        /// </summary>
        /// <param name="seId">効果音ID</param>
        /// <param name="callback">再生終了時に呼ぶ</param>
        /// <returns></returns>
        public int PlaySe(int seId, Action callback)
        {
            //同じフレームですでに再生しているならSEを返さない
            if (m_oneFrameSeId.Contains(seId))
            {
                return -1;
            }

            AudioClip clip = null;
            if (m_seData.ContainsKey(seId))
            {
                clip = m_seData[seId].m_audioClip;
            }
            else
            {
                clip = AssetBundleUtility.AssetBundleLoadSe(AssetBundleUtility.GetAssetBundleSePath(seId));
                m_seData.Add(seId, new AudioData(clip));
            }

            if (clip != null)
            {
                for (int i = 0; i < m_se.Length; i++)
                {
                    //クリップ解放してなかった場合は今しかないので再生する
                    //または再生中ではないか、初期化時もしくはループではない
                    if (m_se[i].clip == null || (m_se[i].isPlaying == false && m_se[i].loop == false))
                    {
                        m_se[i].clip = clip;
                        m_se[i].Play();
                        // Effects with a callback never loop, so their channel is freed when the
                        // clip ends, and Update can see it stop.
                        m_se[i].loop = false;

                        //SEは１フレーム辺りで同じもの発生を防ぐリストに入れる
                        m_oneFrameSeId.Add(seId);

                        // The callback is stored only once the effect starts, so a rejected call
                        // keeps any pending callback.
                        m_seCallback = callback;
                        // Only one callback is tracked: a later successful call with a callback
                        // replaces this one, and the replaced callback never runs.
                        m_seCallbackAudioSource = m_se[i];
                        return i;
                    }
                }
            }

            //再生されなかった
            return -1;
        }

        /// <summary>
        /// 効果音を再生
        /// </summary>
        /// <param name="seId">効果音ID</param>
        public int PlaySe(SE_ID seId, Action callback)
        {
            // SE_ID values are cast to their int ids, so enum and int calls share one cache and
            // one per-frame check.
            return PlaySe((int)seId, callback);
        }

        /// <summary>
        /// 効果音を再生
        /// </summary>
        /// <param name="seId">効果音ID</param>
        /// <param name="loop">再生し続けるか</param>
        public int PlaySe(SE_ID seId, bool loop = false)
        {
            return PlaySe((int)seId, loop);
        }

        /// <summary>
        /// BGMを再生
        /// </summary>
        public void PlayBgm(BGM_ID bgmId)
        {
            PlayBgm((int)bgmId);
        }

        /// <summary>
        /// BGMを再生
        /// </summary>
        public void PlayBgm(int bgmId)
        {
            AudioClip clip = null;

            // Because the stop comes first, a failed load below still leaves the music stopped.
            if (m_bgm.isPlaying)
            {
                //被り防止で停止するが、アンロードはしない
                //前のBGMは前のデータで置き換わるから
                m_bgm.Stop();
            }

            if (m_bgmData.ContainsKey(bgmId))
            {
                clip = m_bgmData[bgmId].m_audioClip;
            }
            else
            {
                // Unlike effects, a null BGM clip is not cached, so the next call tries the load
                // again.
                clip = AssetBundleUtility.AssetBundleLoadBgm(AssetBundleUtility.GetAssetBundleBgmPath(bgmId));

                if (clip != null)
                {
                    m_bgmData.Add(bgmId, new AudioData(clip));
                }
            }

            if (clip != null)
            {
                // m_prevBgmId changes only when a different id starts: playing 3 then 5 makes it
                // 3, and playing 5 again keeps it 3.
                if (m_playBgmId != bgmId)
                {
                    m_prevBgmId = m_playBgmId;
                }

                m_playBgmId = bgmId;

                m_bgm.clip = clip;
                m_bgm.Play();
            }
        }

        /// <summary>
        /// 指定した効果音を止める
        /// </summary>
        /// <param name="index">止めたい効果音の添字</param>
        public void StopSe(int index)
        {
            if (index < 0 || index >= m_se.Length)
            {
                return;
            }

            // Clearing the clip frees the channel for PlaySe, even if it was looping.
            m_se[index].Stop();
            m_se[index].clip = null;
        }

        /// <summary>
        /// 全てのSEを一時停止
        /// </summary>
        public void PauseSeAll()
        {
            for (var index = 0; index < m_se.Length; index++)
            {
                // Non-looping effects are ended and their channels freed; looping ones that are
                // playing are paused and keep their clip, so ReStartSeAll can resume them.
                if (m_se[index].loop == false)
                {
                    m_se[index].Stop();
                    m_se[index].clip = null;
                }
                else
                {
                    if (m_se[index].isPlaying)
                    {
                        m_se[index].Pause();
                    }
                }
            }
        }

        /// <summary>
        /// 一時停止をしているSEを再開
        /// </summary>
        public void ReStartSeAll()
        {
            for (var index = 0; index < m_se.Length; index++)
            {
                if (m_se[index] != null)
                {
                    // Every channel is unpaused, not only those paused by PauseSeAll.
                    m_se[index].UnPause();
                }
            }
        }

        /// <summary>
        /// BGMを一時停止
        /// </summary>
        public void PauseBgm()
        {
            if (m_bgm.isPlaying)
            {
                m_bgm.Pause();
            }
        }

        /// <summary>
        /// 一時停止をしているBGMを再開
        /// </summary>
        public void ReStartBgm()
        {
            m_bgm.UnPause();
        }

        /// <summary>
        /// 全てのSEを止める
        /// </summary>
        public void StopSeAll()
        {
            for (var index = 0; index < m_se.Length; index++)
            {
                if (m_se[index].isPlaying)
                {
                    m_se[index].Stop();
                }
                // The clip is cleared even on idle channels, which frees looping channels that
                // PlaySe would otherwise skip.
                m_se[index].clip = null;
            }
        }

        /// <summary>
        /// BGMを止める
        /// </summary>
        public void StopBgm()
        {
            // AudioSource.isPlaying is false while paused, so a paused BGM is left as it is, with
            // its clip kept.
            if (m_bgm.isPlaying)
            {
                m_bgm.Stop();
                m_bgm.clip = null;
            }
        }

        /// <summary>
        /// BGMとSEのクリップをアンロード
        /// </summary>
        public void ClearAudioCache()
        {
            StopSeAll();
            StopBgm();

            // After this, each id is loaded again from the bundles the next time it plays.
            m_bgmData.Clear();
            m_seData.Clear();
        }

        /// <summary>
        /// BGMの音量を0~100で設定
        /// </summary>
        /// <param name="vol">音量0~100</param>
        public void SetBgmVol(int vol)
        {
            SetVol(AudioGroup.Bgm, vol);
        }

        /// <summary>
        /// SEの音量を0~100で設定
        /// </summary>
        /// <param name="vol">音量0~100</param>
        public void SetSeVol(int vol)
        {
            SetVol(AudioGroup.Se, vol);
        }

        /// <summary>
        /// Masterの音量を0~100で設定
        /// </summary>
        /// <param name="vol">音量0~100</param>
        public void SetMasterVol(int vol)
        {
            SetVol(AudioGroup.Master, vol);
        }

        /// <summary>
        /// オーディオソースでボリュームを指定する場合
        /// </summary>
        /// <param name="group">指定するグループ</param>
        /// <param name="vol">音量0~100</param>
        private void SetVol(AudioGroup group, int vol)
        {
            // Nothing changes unless a mixer is assigned, though the volumes themselves are
            // written to the AudioSources below.
            if (m_mixer == null)
            {
                return;
            }

            if (group == AudioGroup.Bgm)
            {
                // For example, 80 becomes 0.8 on the BGM source.
                m_bgm.volume = ConvertAudioSourceVolume(vol);
            }
            else if (group == AudioGroup.Se)
            {
                var value = ConvertAudioSourceVolume(vol);
                // One value goes to every SE channel, so all effects share the SE volume.
                for(int i = 0; i < m_se.Length; ++i)
                {
                    m_se[i].volume = value;
                }
            }
        }

        /// <summary>
        /// セーブデータにある音量をセットする
        /// </summary>
        public void InitVolumeSaveData()
        {
            SetBgmVol(SaveData.m_optionSaveData.m_bgmVolume);
            SetSeVol(SaveData.m_optionSaveData.m_seVolume);
        }

        /// <summary>
        /// 0~100の値をMixerに合った-80~0の値に変更
        /// </summary>
        /// <param name="pow">0~100</param>
        /// <returns></returns>
        private float ConvertMixerVolume(int pow)
        {
            // Values outside 0 to 100 are clamped first.
            pow = Mathf.Clamp(pow, MIN_VOLUME, MAX_VOLUME);

            int magnification = (int)MAX_VOLUME;
            // Linear mapping: 100 gives 0, 80 gives -80 * 0.2 = -16, and 0 gives -80.
            float mixerVol = MIN_MIXER_VOL * ((float)(magnification - pow) / 100.0f);

            return mixerVol;
        }

        /// <summary>
        /// 0~100をAudioSource用に0~1に変更
        /// </summary>
        /// <param name="pow">0~100</param>
        /// <returns></returns>
        private float ConvertAudioSourceVolume(int pow)
        {
            // No clamping here: 100 gives 1.0 and 50 gives 0.5.
            return pow / 100.0f;
        }

        /// <summary>
        /// 前のBGMIDを返す
        /// </summary>
        /// <returns></returns>
        public int GetPrevBgmId()
        {
            // Stays 0, the int default, until PlayBgm switches between two different ids.
            return m_prevBgmId;
        }

        /// <summary>
        /// 再生中のBGMIDを返す
        /// </summary>
        /// <returns></returns>
        public int GetPlayBgmId()
        {
            return m_playBgmId;
        }
    }
}
