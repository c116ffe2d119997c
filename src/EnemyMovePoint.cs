/*
 * Builds a list of boss move points from event data and hands them out one at a time.
 * InitMovePoint keeps only BossPoint events. SetNearPoint makes the point closest to a position
 * the current one, and GetNextPoint returns the first point other than the current one and makes
 * it current.
 */
using UnityEngine;
using System.Collections.Generic;
using GarraLix;

/// <summary>
/// エネミー 移動　座標
/// </summary>
public class EnemyMovePoint
{
    /// <summary>
    /// 移動 座標
    /// </summary>
    public struct MovePoint
    {
        public Vector3 m_point;
        /// <summary>
        /// A dir of 0 faces -90 degrees. A dir of 2 is the center point, placed at z 3 and facing
        /// 180. Any other dir faces 90.
        /// </summary>
        public int m_dir;
        public int m_angleY;
    }
    List<MovePoint> m_pointList;

    // 移動先 座標 配列参照先
    int m_nowMovePointIndex;

    public void InitMovePoint(int[] data)
    {
        m_pointList = new List<MovePoint>();
        for (int i = 0; i < data.Length; i++)
        {
            BaseData.EventArrangementData tempData = SingletonMonoBehaviour<EventManager>.Instance.GetEventData(data[i]);
            if (tempData.m_eventType == Constants.EventActionType.BossPoint)
            {
                MovePoint point;
                point = new MovePoint ();
                point.m_point.x = tempData.m_posX;
                // Lowers Y by half the event height. For example, posY 5 with height 2 gives 4.
                point.m_point.y = tempData.m_posY - tempData.m_height / 2.0f;
                point.m_dir = tempData.m_objectIds[0];
                point.m_angleY = point.m_dir == 0 ? -90 : 90;
                if (point.m_dir == 2) { 
                    point.m_point.z = 3.0f;
                    point.m_angleY = 180;
                }
                m_pointList.Add(point);
            }
        }
    }
    public void SetNearPoint(Vector2 pos)
    {
        int targetIndex =0;
        float distance = float.MaxValue;
        for (int i = 0; i < m_pointList.Count; i++)
        {
            // The comparison is in 2D, so the z of a center point is ignored.
            float hitLength = Vector2.Distance(pos, m_pointList[i].m_point);
            if (distance > hitLength) { 
                targetIndex = i;
                distance = hitLength;
            }
        }
        // With an empty list the index stays at 0.
        m_nowMovePointIndex = targetIndex;
    }

    public MovePoint GetCenterPoint()
    {
        // Returns a default MovePoint (zero position, dir 0) if no point has dir 2.
        return m_pointList.Find( a => a.m_dir == 2);
    }


    public MovePoint GetNextPoint(bool includesCenter = false)
    {
        MovePoint target;
        target = new MovePoint();
        // The scan always starts at index 0. With points A, B, C and A current it returns B; with
        // B current it returns A. Repeated calls therefore alternate between the first two
        // eligible points.
        for (int i = 0; i < m_pointList.Count; i++)
        {
            // 現状と違う
            if (i == m_nowMovePointIndex)
            {
                continue;
            }
            if (includesCenter)
            {
                // When includesCenter is true, points with dir 2 are skipped.
                if (m_pointList[i].m_dir == 2)
                {
                    continue;
                }
            }
            target = m_pointList[i];
            m_nowMovePointIndex = i;
            break;
        }
        // If no other point qualifies, a default MovePoint is returned and the index is unchanged.
        return target;
    }
}
