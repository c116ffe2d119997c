/*
 * Holds the placement entry of one character placed in the editor, and, because it also runs in
 * edit mode, copies the object's position and flip rotations into that entry every frame. One
 * SetData overload builds a fresh entry from an id, a position and an angle, deriving the floor
 * cell and the arrangement type; the other adopts an existing entry unchanged.
 */
using UnityEngine;

/// <summary>
/// 実行中にインスペクター上のギミックパラメータを操作するスクリプト
/// </summary>
[ExecuteInEditMode]
public class CharaArrangementEditorParam : MonoBehaviour
{
    /// <summary>ギミックデータ</summary>
    public BaseData.CharaArrangementData m_data;

    /// <summary>
    /// データの初期化(生成した時の処理)
    /// </summary>
    public void SetData( short id, Vector3 position, Vector3 angle)
    {
        var data = new BaseData.CharaArrangementData();

        data.m_id = id;
        data.m_posX = position.x;
        data.m_posY = position.y;

        // Exact float equality is used here, while Update uses Mathf.Approximately, so an angle
        // such as 89.9999 is treated differently by the two.
        if(angle.y == 90f)
        {
            data.m_invertedLR = true;
        }
        else
        {
            data.m_invertedLR = false;
        }
        
        if (angle.z == 180f)
        {
            data.m_invertedUD = true;
        }
        else
        {
            data.m_invertedUD = false;
        }


        data.m_firstDropItemID = 0;//それぞれの固有スクリプトから設定を行う

        // The floor cell is fixed at creation time; Update never recomputes it when the object is
        // moved.
        data.m_floorX = StageFloorDB.GetFloorIndexX(position.x);
        data.m_floorY = StageFloorDB.GetFloorIndexY(position.y);

        data.m_eventIds = new int[0];

        // Character types other than the four handled here leave m_arrangementType at its default
        // value.
        var characterType = GameResourcesRoot.GetCharacterType(id);
        
        if(characterType == Constants.CharacterType.Player)
        {
            data.m_arrangementType = Constants.CharacterArrangementType.Player;
        }
        else if(characterType == Constants.CharacterType.Enemy)
        {
            data.m_arrangementType = Constants.CharacterArrangementType.NormalEnemy;
        }
        else if (characterType == Constants.CharacterType.MediumBoss)
        {
            data.m_arrangementType = Constants.CharacterArrangementType.MediumBoss;
        }
        else if (characterType == Constants.CharacterType.Boss)
        {
            data.m_arrangementType = Constants.CharacterArrangementType.Boss;
        }


        //難易度の初期化フラグ
        data.m_difficultyDropFlag = new bool[4] { false,false,false,false };
        // The flag array and the cat area id start cleared; they are set elsewhere.
        data.m_catGimmickAreaId = 0;

        m_data = data;
    }

    public void SetData(BaseData.CharaArrangementData data)
    {
        m_data = data;
    }

    

    /// <summary>
    /// インスペクター操作パラメータをギミックデータに適用する
    /// </summary>
    void Update()
    {

        // Only the position and the two flip flags are refreshed each frame; the id, floor indices
        // and all other fields keep their values.
        m_data.m_posX = transform.position.x;
        m_data.m_posY = transform.position.y;

        

        // Any Y angle other than about 90 clears the flag; a -90 that Unity reads back as 270
        // counts as not inverted.
        if(Mathf.Approximately(transform.eulerAngles.y, 90f))
        {
            m_data.m_invertedLR = true;
        }
        else
        {
            m_data.m_invertedLR = false;
        }

        if (Mathf.Approximately(transform.eulerAngles.z, 180f))
        {
            m_data.m_invertedUD = true;
        }
        else
        {
            m_data.m_invertedUD = false;
        }

    }

}
