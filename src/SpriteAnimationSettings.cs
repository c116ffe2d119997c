/*
 * Drives frame-counted sprite swapping for groups of SpriteAnimation objects. Each Settings entry
 * holds a sprite sequence, with a frame count per sprite, and the SpriteAnimation objects linked
 * to it. Start registers the component with SpriteAnimationManager and calls init on every entry.
 * addAnimCheck links matching objects and builds each entry's sorted array, and update advances
 * every entry. With m_frame_wait_sync at zero, all linked objects share one counter and show the
 * same sprite; otherwise each object has its own counter, whose first wait is offset by its sorted
 * position so that the objects run the sequence staggered.
 */
using UnityEngine;
using System.Collections.Generic; 
//スプライトアニメーションをアニメーション単位で管理する
public class SpriteAnimationSettings : MonoBehaviour
{
    /// <summary>
    /// Compared with each candidate's SettingsIndex in addAnimCheck; it is the same for every entry
    /// in m_settings.
    /// </summary>
    [SerializeField] int m_settingsIndex;
    [SerializeField] Settings[] m_settings;

    [System.Serializable]
    public class Settings
    {
        [System.Serializable]
        public class OneSprite
        {
            public Sprite m_sprite;
            public int m_frame_rate = 1; //何フレームに一回更新するか 
        }


        [SerializeField] int m_animIndex;
        [SerializeField] int m_frame_wait_sync = 0; //何フレーム遅らせて同じ動きをするか
        /// <summary>
        /// Multiplies every sprite's m_frame_rate, so a sprite with rate 3 and scale 2 stays for 6
        /// counter steps.
        /// </summary>
        [SerializeField] int m_frame_scale = 1; //フレームレートの倍率
        [SerializeField] OneSprite[] m_sprites;

        /// <summary>
        /// Only grows; each setAnimData call rebuilds the array from every object added so far.
        /// </summary>
        List<SpriteAnimation> m_anims = new List<SpriteAnimation>();

        //更新対象
        int m_spirte_index;
        Counter m_counter;

        /// <summary>
        /// In staggered mode m_counters and m_indexs run parallel to this sorted array, so entry i
        /// of each belongs to the same object.
        /// </summary>
        SpriteAnimation[] m_animArrays;
        Counter[] m_counters;
        int[] m_indexs;

        /// <summary>
        /// Set only in staggered mode, where it is the modulus for the start offsets in
        /// setAnimData; setAnimData therefore needs init to have run first, since i % 0 would
        /// throw.
        /// </summary>
        int m_frameAll; //１サイクル分のフレーム数


        public int AnimIndex { get { return m_animIndex; } }

        /// <summary>
        /// A setting with fewer than two sprites is skipped here and in setAnimData, so update
        /// returns early.
        /// </summary>
        public void init()
        {
            if (m_sprites.Length < 2) //動き無しは登録しない
            {
                return;
            }

            if (m_frame_wait_sync == 0)
            {
                // Starts with the current sprite's frame count times the scale, for example 4 × 1
                // = 4.
                m_counter = Counter.create(m_sprites[m_spirte_index].m_frame_rate * m_frame_scale);
            }
            else
            {
                // Example: rates {2, 2, 2} with scale 1 give 6.
                m_frameAll = 0;
                for (int i = 0; i < m_sprites.Length; i++)
                {
                    m_frameAll += m_sprites[i].m_frame_rate * m_frame_scale;
                }
            }
        }

        //スプライト更新
        public void update()
        {
            if (m_animArrays == null) //動き対象無し
            {
                return;
            }

            if (m_frame_wait_sync == 0)
            {
                if (m_counter.update())
                {
                    // The next index comes from GameParameter.wrap with bounds 0 and the sprite
                    // count, and the counter is reloaded with that sprite's own frame count.
                    m_spirte_index = GameParameter.wrap(m_spirte_index + 1, 0, m_sprites.Length);
                    m_counter.set(m_sprites[m_spirte_index].m_frame_rate * m_frame_scale);
                }

                // The sprite is pushed to every object each frame, not just when it changes, so
                // all linked objects always match.
                Sprite sprite = m_sprites[m_spirte_index].m_sprite;
                for (int i = 0; i < m_animArrays.Length; i++)
                {
                    m_animArrays[i].setSprite(sprite);
                }
            }
            else //フレーム毎にずらして処理
            {
                // Each object advances on its own counter and receives a new sprite only when that
                // counter fires, so until its first switch it keeps the sprite it already had.
                for (int i = 0; i < m_animArrays.Length; i++)
                {
                    Counter counter = m_counters[i];

                    if (counter.update())
                    {
                        int next_index = GameParameter.wrap(m_indexs[i] + 1, 0, m_sprites.Length);
                        m_indexs[i] = next_index;
                        counter.set(m_sprites[next_index].m_frame_rate * m_frame_scale);
                        m_animArrays[i].setSprite(m_sprites[next_index].m_sprite);
                    }
                }
            }
        }

        //メッシュ情報との紐づけ
        public void addAnim(SpriteAnimation anim)
        {
            m_anims.Add(anim);
        }

        public void setAnimData()
        {
            if (m_sprites.Length < 2) //動き無しは登録しない
            {
                return;
            }

            // Sorting by ArrayIndex fixes each object's position i, which sets its stagger offset
            // below, so the offsets follow ArrayIndex and not the order of linking.
            m_animArrays = m_anims.ToArray();
            System.Array.Sort(m_animArrays, (a, b) => { return a.ArrayIndex - b.ArrayIndex; });

            if (m_frame_wait_sync != 0) //みだれありの場合は全て生成時に登録
            {
                int num = m_animArrays.Length;
                m_indexs = new int[num];
                m_counters = new Counter[num];
                for (int i = 0; i < num; i++)
                {
                    m_indexs[i] = 0;
                    m_counters[i] = Counter.create(0);
                    // The first wait is the first sprite's frames plus (i % m_frameAll) ×
                    // m_frame_wait_sync. With frame rates {2, 2, 2}, scale 1 (so m_frameAll is 6)
                    // and wait 3, object 0 waits 2, object 1 waits 5, and object 7 waits 2 + 1 × 3
                    // = 5.
                    m_counters[i].set(m_sprites[m_indexs[i]].m_frame_rate * m_frame_scale + (i % m_frameAll * m_frame_wait_sync));
                }
            }
        }
    }

    public int SettingsIndex { get { return m_settingsIndex; } }


    //キャラクリ用スプライトを登録テスト
    public List<SpriteAnimation> addAnimCheck(List<SpriteAnimation> linkAnims , List<SpriteAnimation> checkAnims)
    {
        // Collects the objects linked by this call and returns them, so the caller can pass them
        // back later as linkAnims and keep them from being linked again.
        List<SpriteAnimation> tmp = new List<SpriteAnimation>();

        SpriteAnimation[] array = checkAnims.ToArray();

        for (int i = 0; i < m_settings.Length; i++)
        {
            bool flag = false;
            for (int j = 0; j < array.Length; j++)
            {
                //設定と同じならばアニメ対象スプライトに登録する
                if (array[j].SettingsIndex == m_settingsIndex &&
                    array[j].AnimIndex == m_settings[i].AnimIndex &&
                    !linkAnims.Contains(array[j])
                    )
                {
                    // An object matching several entries with the same AnimIndex is linked to each
                    // of them and appears once in tmp for each match.
                    m_settings[i].addAnim(array[j]);
                    tmp.Add(array[j]);
                    flag = true;
                }
            }

            if (flag)
            {
                // Runs only for entries that gained an object in this call; the array is rebuilt
                // from every object the entry has collected so far.
                m_settings[i].setAnimData();
            }
        }
        return tmp;
    }

    void Start()
    {
        // Registered before the entries are initialised; the per-frame update below does nothing
        // until addAnimCheck has built the arrays.
        SingletonMonoBehaviour<SpriteAnimationManager>.Instance.addSettings(this);

        for (int i = 0; i < m_settings.Length; i++)
        {
            m_settings[i].init();
        }
    }

    //全設定のスプライト更新
    public void update()
    {
        for (int i = 0; i < m_settings.Length; i++)
        {
            m_settings[i].update();
        }
    }


}
