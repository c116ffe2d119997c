/*
 * Keeps the current play progress and option settings in static fields, and moves them to and from
 * binary files under the directory that GameResourcesRoot gives. Each data class writes its fields
 * in a fixed order through BinaryWriter and reads them back in the same order. The private Save
 * and Load pick the file name, per slot for play data, and run that serialization. Play time is
 * measured from a UTC starting point, set by PlayLoad or CreateNewSaveData, and folded into the
 * stored hours, minutes and seconds at each PlaySave. Treasure flags exist twice: a saved copy,
 * and an in-stage copy that OverwriteTreasure commits.
 */
using System;
using System.IO;

namespace GarraLix {
    public class SaveData {
        /// <summary>
        /// Base for the two save formats. Each override must read exactly the bytes its Writer
        /// produced, in the same order.
        /// </summary>
        public class SaveDataBase {
            public virtual void Writer(BinaryWriter w) { }
            public virtual void Reader(BinaryReader r) { }
            
        }

        public class PlaySaveData:SaveDataBase {
            /// <summary>
            /// The constructor body runs after the field initializers, so its array sizes are the
            /// ones in effect, for example 5 entries in m_importantItamFlag.
            /// </summary>
            public PlaySaveData() {
                
                m_playHour = 0;
                m_playMinute = 0;
                m_playSecond = 0;
                m_saveYear = 0;
                m_saveMonth = 0;
                m_saveDay = 0;
                m_saveHour = 0;
                m_saveMinute = 0;
                m_clearFlag = false;
                m_difficultyType = 0;
                m_importantItamFlag = new bool[5];
                m_saveStage = 0;
                m_haveOrbFlag = new bool[8];
                m_weapnType = 0;
                m_sex = 1;
                m_playStageNo = new bool[40];
                m_stageGetTreasure = new bool[40];
                m_isOrbitingPlay = false;
                m_bossBeforeEvent = new bool[5];
                m_startEvent = false;
                m_firstOracle = false;
                m_colorType = 1;
                // One byte per floor cell, addressed by SetDisruptSituationStage and
                // GetDisruptSituationStage as y * StageFloorDB.FLOOR_WIDTH + x.
                m_disruptSituationStage = new byte[3000];
                m_tutorialFlag = new bool[16];
    		m_talkEventFlag = new bool[11];
                // In-stage treasure flags. Reader fills them from m_stageGetTreasure, and
                // SetTreasure marks them until OverwriteTreasure copies them back.
                m_stageGetTreasure_tempdata = new bool[40];
            }
            //プレイ時間
            public byte m_playHour;
            public byte m_playMinute;
            public byte m_playSecond;
            //セーブ日時
            public short m_saveYear;
            public byte m_saveMonth;
            public byte m_saveDay;
            public byte m_saveHour;
            public byte m_saveMinute;
            //クリア
            public bool m_clearFlag;
            //難易度
            public byte m_difficultyType;
            //性別
            public byte m_sex = 1;
            //プレイしたステージチェック
            public bool[] m_playStageNo = new bool[40];
            //取得したお宝チェック
            public bool[] m_stageGetTreasure = new bool[40];
            //追加ステージ攻略して出現したラスボス
            public bool m_isOrbitingPlay;
            //前ボスストーリーイベント
            public bool[] m_bossBeforeEvent = new bool[5];
            //オープニングイベントをしたか
            public bool m_startEvent;
            //神官と初めてあったか
            public bool m_firstOracle;
            //カラー設定
            public byte m_colorType = 1;
            //攪乱した状況
            public byte[] m_disruptSituationStage = new byte[3000];
            //チュートリアルのフラグ
            public bool[] m_tutorialFlag = new bool[16];
    	    //会話イベントのフラグ
    	    public bool[] m_talkEventFlag = new bool[11];
            //途中セーブ
            public byte m_saveStage;
            //重要アイテム
            public bool[] m_importantItamFlag = new bool[4];
            //オーブフラグ
            public bool[] m_haveOrbFlag = new bool[8];
            //持ち越しパラメータ:武器タイプ
            public byte m_weapnType;
    	    //リトライ
    	    public bool m_retry;
            //お宝を取得した
            public int m_getTreasureStageNo;
            //途中死亡で貰うお宝フラグ
            public bool m_getTreasureFlag;
            //ステージクリア時間
            public float m_stageClearTime;
            //ステージ中の宝取得チェック
            public bool[] m_stageGetTreasure_tempdata = new bool[40];

            /// <summary>
            /// Writes 128 bytes, since BinaryWriter stores each bool and byte as one byte and the
            /// year as two: 3 play-time bytes, the year, 4 date bytes, clear flag, difficulty, sex,
            /// 40 stage flags, 40 treasure flags, the orbiting flag, 5 boss flags, 2 event flags,
            /// colour, 16 tutorial flags and 11 talk flags. The loops run over each array's Length,
            /// so resizing an array changes the file layout. Orb, weapon, important-item, disrupt,
            /// save-stage and retry data are not stored.
            /// </summary>
            public override void Writer(BinaryWriter w) {
                w.Write(m_playHour);
                w.Write(m_playMinute);
                w.Write(m_playSecond);
                w.Write(m_saveYear);
                w.Write(m_saveMonth);
                w.Write(m_saveDay);
                w.Write(m_saveHour);
                w.Write(m_saveMinute);
                w.Write(m_clearFlag);
                w.Write(m_difficultyType);
                w.Write(m_sex);
                //プレイステージ
                for (int i = 0, Length = m_playStageNo.Length; i < Length; ++i) {
                    w.Write(m_playStageNo[i]);
                }
                for (int i = 0, Length = m_stageGetTreasure.Length; i < Length; ++i) {
                    w.Write(m_stageGetTreasure[i]);
                }
                w.Write(m_isOrbitingPlay);
                //前ボスイベント
                for (int i = 0, Length = m_bossBeforeEvent.Length; i < Length; ++i) {
                    w.Write(m_bossBeforeEvent[i]);
                }
                w.Write(m_startEvent);
                w.Write(m_firstOracle);
                w.Write(m_colorType);
                for (int i = 0, Length = m_tutorialFlag.Length; i < Length; ++i) {
            	 w.Write(m_tutorialFlag[i]);
                }
    	        for (int i = 0, Length = m_talkEventFlag.Length; i < Length; ++i) {
            	 w.Write(m_talkEventFlag[i]);
    	        }

            }
            /// <summary>
            /// Must mirror Writer field for field, and it reallocates the arrays at fixed sizes. A
            /// file shorter than 128 bytes ends in an EndOfStreamException, which Load catches as
            /// an IOException. Fields that Writer skips keep the values the new object was
            /// constructed with.
            /// </summary>
            public override void Reader(BinaryReader r) {
                m_playHour= r.ReadByte();
                m_playMinute = r.ReadByte();
                m_playSecond = r.ReadByte();
                m_saveYear = r.ReadInt16();
                m_saveMonth = r.ReadByte();
                m_saveDay = r.ReadByte();
                m_saveHour = r.ReadByte();
                m_saveMinute = r.ReadByte();
                m_clearFlag = r.ReadBoolean();
                m_difficultyType = r.ReadByte();
                m_sex = r.ReadByte();

                m_playStageNo = new bool[40];
                for (int i = 0, Length = m_playStageNo.Length; i < Length; ++i) {
                    m_playStageNo[i] = r.ReadBoolean();
                }
                //お宝取ったステージ
                m_stageGetTreasure = new bool[40];
                for (int i = 0, Length = m_stageGetTreasure.Length; i < Length; ++i) {
                    m_stageGetTreasure[i] = r.ReadBoolean();
                }

                //ステージ中の宝取得チェック
                m_stageGetTreasure_tempdata = new bool[40];
                // Starting the in-stage copy equal to the saved flags lets GeTreasure report
                // treasure that is already owned as taken.
                for (int i = 0, Length = m_stageGetTreasure_tempdata.Length; i < Length; ++i) {
                    m_stageGetTreasure_tempdata[i] = m_stageGetTreasure[i];
                }
                
                m_isOrbitingPlay = r.ReadBoolean();
                //前ボスイベント
                m_bossBeforeEvent = new bool[5];
                for (int i = 0, Length = m_bossBeforeEvent.Length; i < Length; ++i) {
                    m_bossBeforeEvent[i] = r.ReadBoolean();
                }
                m_startEvent = r.ReadBoolean();
                m_firstOracle = r.ReadBoolean();
                m_colorType = r.ReadByte();
    	        m_tutorialFlag = new bool[16];
    	        for (int i = 0, Length = m_tutorialFlag.Length; i < Length; ++i) {
            	 m_tutorialFlag[i] = r.ReadBoolean();
    	        }
    	        m_talkEventFlag = new bool[11];
    	        for (int i = 0, Length = m_talkEventFlag.Length; i < Length; ++i) {
            	 m_talkEventFlag[i] = r.ReadBoolean();
    	        }
            }

            /// <summary>
            /// 持っていないオーブを持っていることにしてtrueを返す
            /// すべてを持っている場合はfalse
            /// </summary>
            /// <returns>The have orb.</returns>
            public bool CheckGetHaveOrb() {
                // Grants the lowest-indexed missing orb: with flags false, true, false it sets
                // index 0 and returns true. Once all 8 are set, it returns false and changes
                // nothing.
                for (int i = 0; i < m_haveOrbFlag.Length; i++) {
                    if (!m_haveOrbFlag[i]) {
                        m_haveOrbFlag[i] = true;
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// All true?
            /// </summary>
            /// <returns><c>true</c>, if all have orb was checked, <c>false</c> otherwise.</returns>
            public bool CheckAllHaveOrb(int orbMax) {
                // Counts held orbs against orbMax, so an orbMax of 0 always passes and an orbMax
                // above 8 never does.
                var num = 0;
                for (int i = 0; i < m_haveOrbFlag.Length; i++) {
                    if (m_haveOrbFlag[i]) {
                        num++;
                    }
                }
                return (num >= orbMax) ? true : false;
            }

            /// <summary>
            /// プレイしたステージかチェック
            /// </summary>
            /// <returns><c>true</c>, if play stage no was checked, <c>false</c> otherwise.</returns>
            /// <param name="stageNo">Stage no.</param>
            public bool CheckPlayStageNo(int stageNo) {
                // Stage numbers are 1-based, so stage 1 is index 0. Stage 0, or any number past
                // 40, returns false.
                stageNo--;
                if (stageNo < 0 || stageNo >= m_playStageNo.Length) {
                    return false;
                }
                return m_playStageNo[stageNo];
            }

            /// <summary>
            /// プレイしたステージとして登録
            /// </summary>
            /// <param name="stageNo">Stage no.</param>
            public void SetPlayStageNo(int stageNo) {
                // Out-of-range stage numbers are ignored, with the same 1-based mapping.
                stageNo--;
                if (stageNo < 0 || stageNo >= m_playStageNo.Length) {
                    return;
                }
                m_playStageNo[stageNo] = true;
            }

            // セーブデータ上で未取得かどうか
            public bool GeTreasure(int stageNo) {
                // Reads the in-stage copy, so a treasure taken during the current stage shows here
                // before OverwriteTreasure commits it.
                stageNo--;
                if (stageNo < 0 || stageNo >= m_stageGetTreasure_tempdata.Length) {
                    return false;
                }
                return m_stageGetTreasure_tempdata[stageNo];
            }

            //　セーブデータ上で取得したかどうか
            public bool GetSaveDataTreasure(int stageNo) {
                // Reads the committed flags, the ones Writer stores.
                stageNo--;
                if (stageNo < 0 || stageNo >= m_stageGetTreasure.Length) {
                    return false;
                }
                return m_stageGetTreasure[stageNo];
            }
            public void SetTreasure(int stageNo) {
                stageNo--;
                if (stageNo < 0 || stageNo >= m_stageGetTreasure_tempdata.Length) {
                    return;
                }
                m_stageGetTreasure_tempdata[stageNo] = true;
            }
    	    public void OverwriteTreasure(){
        		// Copies each in-stage flag over the saved one; both arrays are 40 long.
        		for (int i = 0; i < m_stageGetTreasure.Length; i++) {
        		  m_stageGetTreasure[i] = m_stageGetTreasure_tempdata[i];
        		}
    	    }

            /// <summary>
            /// Counts only committed treasure, so treasure taken in the current stage is not
            /// included until OverwriteTreasure runs.
            /// </summary>
            public int GetTreasureNum() {
                var num = 0;
                for (int i = 0; i < m_stageGetTreasure.Length; i++) {
                    if (m_stageGetTreasure[i]) {
                        num++;
                    }
                }
                return num;
            }

            /// <summary>
            /// Uses the same 1-based mapping as the stage checks, over the 5 boss event flags.
            /// </summary>
            public bool CheckBossBeforeEvent(int stageNo) {
                //ステージナンバーをインデックスに変更
                stageNo--;
                if (stageNo < 0 || stageNo >= m_bossBeforeEvent.Length) {
                    return false;
                }
                return m_bossBeforeEvent[stageNo];
            }

            public void SetBossBeforeEvent(int stageNo) {
                //ステージナンバーをインデックスに変更
                stageNo--;
                if (stageNo < 0 || stageNo >= m_bossBeforeEvent.Length) {
                    return;
                }
                m_bossBeforeEvent[stageNo] = true;
            }

            public void SetDisruptSituationStage(int x, int y, byte num) {
                // Writes that land outside the 3000-entry array are ignored. Only the combined
                // index is checked, so an x at or beyond the row width addresses a cell in a later
                // row.
                int index = y * StageFloorDB.FLOOR_WIDTH + x;
                if (index < 0 || index >= m_disruptSituationStage.Length) {
                    return;
                }
                m_disruptSituationStage[index] = num;
            }
            public byte GetDisruptSituationStage(int x, int y) {
                // Unset cells and out-of-range cells both read as 0.
                int index = y * StageFloorDB.FLOOR_WIDTH + x;
                if (index < 0 || index >= m_disruptSituationStage.Length) {
                    return 0;
                }
                return m_disruptSituationStage[index];
            }

    	    public bool CheckTutorial(byte type) {
                // type is a byte, so only the upper bound can fail; an index of 16 or more is
                // reported as true.
                if(type < 0 || type >= m_tutorialFlag.Length){
             	  return true;
                }
                return m_tutorialFlag[type];
    	    }
    	    /// <summary>
    	    /// Returns true while any of the 16 tutorial flags is still false, and false once all
    	    /// of them are set.
    	    /// </summary>
    	    public bool CheckTutorialAll() {
                for (int i = 0; i < m_tutorialFlag.Length; i++) {
                    if(!m_tutorialFlag[i]){
            		  return true;
                    }
                }
                return false;
    	    } 
    	
    	    public void SetTutorial(byte type) {
                if(type < 0 || type >= m_tutorialFlag.Length){
             	  return;
                }
                m_tutorialFlag[type] = true;
            }

    	    public bool CheckTalkEvent(byte type) {
                // As in CheckTutorial, an out-of-range index of 11 or more reads as true.
                if(type < 0 || type >= m_talkEventFlag.Length){
             	  return true;
                	}
                return m_talkEventFlag[type];
    	    }

    	    public void SetTalkEvent(byte type) {
                if(type < 0 || type >= m_talkEventFlag.Length){
             	  return;
                }
                m_talkEventFlag[type] = true;
            }
        }

        /// <summary>
        /// Stored as three bytes on disk: BGM volume, SE volume and the unlock flag.
        /// </summary>
        public class OptionSaveData:SaveDataBase {
            public OptionSaveData() {
                // Volumes start from the AudioManager defaults, and OptionLoad keeps these values
                // when no option file can be read.
                m_bgmVolume = Audio.AudioManager.DEFAULT_BGM_VOLUME;
                m_seVolume = Audio.AudioManager.DEFAULT_SE_VOLUME;
                m_unlockPharaoh = false;
            }
            public byte m_bgmVolume;
            public byte m_seVolume;
            public bool m_unlockPharaoh;

            public override void Writer(BinaryWriter w) {
                w.Write(m_bgmVolume);
                w.Write(m_seVolume);
                w.Write(m_unlockPharaoh);
            }

            public override void Reader(BinaryReader r) {
                m_bgmVolume = r.ReadByte();
                m_seVolume = r.ReadByte();
                m_unlockPharaoh = r.ReadBoolean();
            }
        }

        private enum SaveType {
            PlayData,
            OptionData,
        }
        /// <summary>
        /// Instant from which SetPlayTime measures elapsed play. It stays at DateTime.MinValue
        /// until PlayLoad or CreateNewSaveData sets it.
        /// </summary>
        private static DateTime m_utcLoadTime;

        /// <summary>
        /// Starts at -1, the slot number that PlaySave refuses to write.
        /// </summary>
        public static int m_slotNumber = -1;
        /// <summary>
        /// Shared current play data. PlayLoad, ResetPlaySaveData and CreateNewSaveData replace the
        /// object, so a caller holding the old reference does not see later changes.
        /// </summary>
        public static PlaySaveData m_playSaveData = new PlaySaveData();
        public static OptionSaveData m_optionSaveData = new OptionSaveData();

        /// <summary>
        /// Set only by Initialize, which Save and Load call on first use.
        /// </summary>
        static bool m_isInitialize = false;
        static void Initialize() {
            m_isInitialize = true;
        }
        public static void ResetPlaySaveData() {
            m_playSaveData = new PlaySaveData();
        }

        public static void ResetOptionSaveData() {
            m_optionSaveData = new OptionSaveData();
        }

        //セーブデータフォルダのマウント
        static void Mount(string mountPath) {
        }

        //セーブデータフォルダのアンマウント
        static void UnMount(string mountPath) {
        }

        /// <summary>
        /// Play data needs a file name for the slot from GameResourcesRoot.GetPlaySaveDataName, and
        /// nothing is written when that call fails. The data is serialized fully into memory first;
        /// then the directory is created if needed, and File.Create replaces any existing file. An
        /// IOException inside the try is ignored, so the caller gets no result to check.
        /// </summary>
        static void Save(SaveType type, int slotNumber = 0) {
            if (!m_isInitialize) Initialize();
            string filePath = string.Empty;
            string mountPath = string.Empty;

            if (type == SaveType.PlayData) {
                if (GameResourcesRoot.GetPlaySaveDataName(slotNumber, ref filePath) == false) {
                    return;
                }
            } else if(type == SaveType.OptionData){
                filePath = GameResourcesRoot.GetOptionSaveDataName();
            }
            
            try {
                using (var stream = new MemoryStream()) {
                    using (var writer = new BinaryWriter(stream)) {
                        if (type == SaveType.PlayData) {
                            m_playSaveData.Writer(writer);
                        } else if (type == SaveType.OptionData) {
                            m_optionSaveData.Writer(writer);
                        }
                        
                        byte[] data = stream.ToArray();
                        int size = data.Length;
                        mountPath = GameResourcesRoot.GetSaveDataDirectory() + "/" + filePath;
                        string directory = Path.GetDirectoryName(mountPath);
                        if (!Directory.Exists(directory)) {
                            Directory.CreateDirectory(directory);
                        }
                        using (var fileStream = File.Create(mountPath)) {
                            fileStream.Write(data, 0, data.Length);
                        }
                    }
                }
            } catch (IOException) {

            }
        }

        /// <summary>
        /// Returns a new object and leaves the static fields alone. A null result means the slot
        /// has no file name, the file is absent, or reading it raised an IOException. Any type
        /// other than PlayData takes the else branch and loads option data.
        /// </summary>
        static SaveDataBase Load(SaveType type, int slotNumber = 0) {
            if (!m_isInitialize) Initialize();
            string filePath = string.Empty;
            string mountPath = string.Empty;
            SaveDataBase data;

            if (type == SaveType.PlayData) {
                data = new PlaySaveData();
                if (GameResourcesRoot.GetPlaySaveDataName(slotNumber, ref filePath) == false) {
                    return null;
                }
            } else {
                data = new OptionSaveData();
                filePath = GameResourcesRoot.GetOptionSaveDataName();
            }

            // ファイルから読み込む
            byte[] bytes = new byte[0];
            mountPath = GameResourcesRoot.GetSaveDataDirectory() + "/" + filePath;
            if (File.Exists(mountPath) == false) {
                return null;
            }
            bytes = File.ReadAllBytes(mountPath);
            if (bytes != null) {
                try {
                    using (var stream = new MemoryStream(bytes)) {
                        using (var reader = new BinaryReader(stream)) {
                            data.Reader(reader);
                            stream.Close();
                        }
                    }
                } catch (IOException) {
                    return null;
                }
            }
            return data;
        }

        /// <summary>
        /// Builds "name:/name"; for example, "save" gives "save:/save".
        /// </summary>
        public static string GetFileMountPath(string path) {
            return string.Format("{0}:/{1}", path, path);
        }

        /// <summary>
        /// Only a successful load replaces m_playSaveData and restarts the play-time clock, so a
        /// missing file keeps the earlier data and starting point.
        /// </summary>
        public static void PlayLoad(int slotNumber) {
            var data = Load(SaveType.PlayData, slotNumber) as PlaySaveData;

            if(data == null) {
                return;
            }
            m_playSaveData = data;
            SetTimeStartingPoint();
        }

        static void SetTimeStartingPoint() {
            m_utcLoadTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Writes a play time that includes the time since the starting point, then puts the stored
        /// hours, minutes and seconds back. The starting point is not reset, so the next save again
        /// adds all time since load to the same base instead of counting it twice.
        /// </summary>
        public static void PlaySave(int slotNumber) {
            if (slotNumber == -1) {
                return;
            }
            var h = m_playSaveData.m_playHour;
            var m = m_playSaveData.m_playMinute;
            var s = m_playSaveData.m_playSecond;
            m_playSaveData.m_saveStage = 0;
            SetPlayTime();
            SetSaveTime();
            Save(SaveType.PlayData, slotNumber);
            m_playSaveData.m_playHour = h;
            m_playSaveData.m_playMinute = m;
            m_playSaveData.m_playSecond = s;
        }

        /// <summary>
        /// Reads a slot into a separate object, without changing the current data or the play-time
        /// clock.
        /// </summary>
        public static PlaySaveData SlotLoad(int slotNumber) {
            return Load(SaveType.PlayData, slotNumber) as PlaySaveData;
        }

        /// <summary>
        /// When the option file is missing or unreadable, the values already held, the defaults or
        /// an earlier load, stay in place.
        /// </summary>
        public static void OptionLoad() {
            var data = Load(SaveType.OptionData) as OptionSaveData;
            if (data == null) {
                return;
            }
            m_optionSaveData = data;
        }

        public static void OptionSave() {
            Save(SaveType.OptionData);
        }

        /// <summary>
        /// Adds the time elapsed since m_utcLoadTime to the stored play time one unit at a time,
        /// using the seconds, minutes and hours parts of the TimeSpan; whole days in the span are
        /// not counted. Example: stored 10:58:50 with 1 min 20 s elapsed gives s = 70, so seconds
        /// become 0 and minutes 59. Then m = 60, so minutes become 0 and hours 11, giving 11:00:00.
        /// Hours are capped at 99, and near the cap, minutes and seconds are pinned to 59.
        /// </summary>
        public static void SetPlayTime() {
            var maxHour = 99;
            var maxMinute = 59;
            var maxSecond = 59;
            int h = 0;
            int m = 0;
            int s = 0;
            TimeSpan diff = DateTime.UtcNow - m_utcLoadTime;

            s = m_playSaveData.m_playSecond + diff.Seconds;
            if (s > maxSecond) {
                s = 0;
                m_playSaveData.m_playMinute++;
                if (m_playSaveData.m_playHour >= maxHour && m_playSaveData.m_playMinute >= maxMinute) {
                    s = maxSecond;
                }
            }

            m = m_playSaveData.m_playMinute + diff.Minutes;
            if (m > maxMinute) {
                m = 0;
                m_playSaveData.m_playHour++;
                if (m_playSaveData.m_playHour >= maxHour) {
                    m = maxMinute;
                }
            }

            h = m_playSaveData.m_playHour + diff.Hours;
            if (h >= maxHour) {
                h = maxHour;
            }

            // Each value fits in a byte, because the checks above keep hours at or below 99 and
            // minutes and seconds at or below 59.
            m_playSaveData.m_playHour = (byte)h;
            m_playSaveData.m_playMinute = (byte)m;
            m_playSaveData.m_playSecond = (byte)s;
        }

        /// <summary>
        /// Uses local time, unlike the UTC play-time clock; the year is stored as a short and the
        /// other parts as bytes.
        /// </summary>
        public static void SetSaveTime() {
            DateTime nowTime = System.DateTime.Now;
            m_playSaveData.m_saveYear = (short)nowTime.Year;
            m_playSaveData.m_saveMonth = (byte)nowTime.Month;
            m_playSaveData.m_saveDay = (byte)nowTime.Day;
            m_playSaveData.m_saveHour = (byte)nowTime.Hour;
            m_playSaveData.m_saveMinute = (byte)nowTime.Minute;
        }

        /// <summary>
        /// はじめからの場合のデータ生成
        /// </summary>
        public static void CreateNewSaveData() {
            // Starts the play-time clock at the current moment and replaces the current data with
            // constructor defaults.
            SetTimeStartingPoint();
            ResetPlaySaveData();
        }

        /// <summary>
        /// Clears the per-run state that does not carry over: weapon type, important items, orbs,
        /// the treasure reward and the stage clear time.
        /// </summary>
        public static void NotCarryOverDataInitialize() {
            m_playSaveData.m_weapnType = 0;
            for (int i = 0; i < m_playSaveData.m_importantItamFlag.Length; i++) {
                m_playSaveData.m_importantItamFlag[i] = false;
            }
            for (int i = 0; i < m_playSaveData.m_haveOrbFlag.Length; i++) {
                m_playSaveData.m_haveOrbFlag[i] = false;
            }
            m_playSaveData.m_getTreasureFlag = false;
            m_playSaveData.m_getTreasureStageNo = 0;

            //リトライの場合、途中セーブを元に戻す

            if(m_playSaveData.m_retry){
              m_playSaveData.m_retry = false;
             	// A retry is owed the current stage's treasure when the in-stage flag is set but
             	// the saved flag is not. For example, stage 3 with the in-stage flag true and the
             	// saved flag false sets m_getTreasureFlag and records 3 in m_getTreasureStageNo.
             	if( StageFloorDB.Instance != null && StageFloorDB.Instance.StageNo != 0 && m_playSaveData.GeTreasure(StageFloorDB.Instance.StageNo) && !m_playSaveData.GetSaveDataTreasure(StageFloorDB.Instance.StageNo)){
            	  m_playSaveData.m_getTreasureFlag = true;
            	  m_playSaveData.m_getTreasureStageNo = StageFloorDB.Instance.StageNo;
             	}
    	      }
          m_playSaveData.m_stageClearTime = 0;
        }
    }
}
