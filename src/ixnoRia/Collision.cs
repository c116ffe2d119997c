/*
 * Static collision helpers: distance tests on one axis, in a plane circle or in a sphere, plus 2D
 * raycasts through Physics2D.RaycastNonAlloc. The raycasts keep only hits on a named layer and,
 * when tagName is not empty, with that tag. Every raycast method except the ref overload of
 * GetRayHitObject shares the eight-entry m_hit buffer, so each query sees at most eight hits. Any
 * array returned from that buffer is overwritten by the next query. DuringExists combines RayCheck
 * and GetRayHitDistance to test for an obstacle between two points.
 */
using UnityEngine;

namespace ixnoRia
{
    /// <summary>
    /// 当たり判定クラス
    /// </summary>
    public class Collision
    {
        /// <summary>
        /// x座標による当たり判定
        /// </summary>
        /// <param name="my">自分の座標</param>
        /// <param name="target">対象の座標</param>
        /// <param name="dis">距離</param>
        public static bool CollisionX(Vector3 my, Vector3 target, float dis)
        {
            // The comparison is strict, so a gap exactly equal to dis is not a hit.
            return Mathf.Abs(target.x - my.x) < dis;
        }
        /// <summary>
        /// y座標による当たり判定
        /// </summary>
        /// <param name="my">自分の座標</param>
        /// <param name="target">対象の座標</param>
        /// <param name="dis">距離</param>
        public static bool CollisionY(Vector3 my, Vector3 target, float dis)
        {
            return Mathf.Abs(target.y - my.y) < dis;
        }
        /// <summary>
        /// 自分の座標を中心とした円の範囲にいるか
        /// </summary>
        /// <param name="my">自分の座標</param>
        /// <param name="target">対象の座標</param>
        /// <param name="dis">距離</param>
        public static bool CircleCollisionXZ(Vector3 my, Vector3 target, float dis)
        {
            // Compares squared distances to skip a square root. For my (0,0,0), target (3,0,4) and
            // dis 5, the sum is 9 + 16 = 25, which is not below 25, so the result is false.
            return (Mathf.Pow(target.x - my.x, 2) + Mathf.Pow(target.z - my.z, 2) < Mathf.Pow(dis, 2));
        }
        public static bool CircleCollisionXY(Vector3 my, Vector3 target, float dis)
        {
            // Same test in the x-y plane, ignoring z.
            return (Mathf.Pow(target.x - my.x, 2) + Mathf.Pow(target.y - my.y, 2) < Mathf.Pow(dis, 2));
        }

        public static bool CircleCollision3D(Vector3 my, Vector3 target, float dis)
        {
            // Sphere version over all three axes, still comparing squared distances.
            return (Mathf.Pow(target.x - my.x, 2) + Mathf.Pow(target.y - my.y, 2) + Mathf.Pow(target.z - my.z, 2) < Mathf.Pow(dis, 2));
        }
        /// <summary>
        /// レイが当たっているか調べる(速度ベクトルを加えている)
        /// </summary>
        /// <param name="pos">レイの起点</param>
        /// <param name="speed">速度ベクトル</param>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        /// <param name="layer_name">レイヤー名</param>
        /// <param name="tagName">タグ</param>
        public static bool RayCheck(Vector3 pos, Vector3 speed, Vector3 vec, float disdance, string layer_name, string tagName = "")
        {
            // Only x moves, by 1.5 times this frame's x displacement; speed.y and speed.z are
            // unused.
            pos.x += speed.x * 1.5f * Time.deltaTime;
            return RayCheck(pos, vec, disdance, layer_name, tagName);
        }

        /// <summary>
        /// Shared result buffer for the raycast methods that take no array of their own.
        /// </summary>
        static RaycastHit2D[] m_hit = new RaycastHit2D[8];
        /// <summary>
        /// レイが当たっているか調べる
        /// </summary>
        /// <param name="pos">レイの起点</param>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        /// <param name="layer_name">レイヤー名</param>
        /// <param name="tagName">タグ</param>
        public static bool RayCheck(Vector3 pos, Vector3 vec, float disdance, string layer_name, string tagName = "")
        {
            m_hit.Initialize();

            // Only the first hitCount entries hold this ray's results, and the loop stops there so
            // older entries are never read.
            var hitCount = Physics2D.RaycastNonAlloc(pos, vec, m_hit, disdance);

            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; ++i)
                {
                    // LayerMask.NameToLayer returns -1 for an unknown name, which no GameObject
                    // layer equals, so such a name never matches.
                    if (m_hit[i].collider.gameObject.layer == LayerMask.NameToLayer(layer_name))
                    {
                        if (tagName != string.Empty)
                        {
                            if (!m_hit[i].collider.gameObject.CompareTag(tagName)) continue;
                        }
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// レイが当たっているか調べる(速度ベクトルを加えた)
        /// </summary>
        /// <param name="pos">レイの起点</param>
        /// <param name="speed">速度ベクトル</param>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        public static RaycastHit2D[] GetRayHitObject(Vector3 pos, Vector3 speed, Vector3 vec, float disdance)
        {
            // Shifts x by the full frame displacement, without the 1.5 factor that the speed
            // overload of RayCheck uses.
            pos.x += speed.x * Time.deltaTime;
            return GetRayHitObject(pos, vec, disdance);
        }
        /// <summary>
        /// レイが当たっているか調べる
        /// </summary>
        /// <param name="pos">レイの起点</param>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        public static RaycastHit2D[] GetRayHitObject(Vector3 pos, Vector3 vec, float disdance)
        {
            var hitCount = Physics2D.RaycastNonAlloc(pos, vec, m_hit, disdance);
            System.Array.Clear(m_hit, hitCount, m_hit.Length - hitCount);
            // Returns the shared buffer itself. Entries beyond this call's hit count are
            // cleared, and the next ray query overwrites the contents.
            return m_hit;
        }
        /// <summary>
        /// レイが当たっているか調べる
        /// </summary>
        /// <param name="pos">レイの起点</param>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        public static int GetRayHitObject(ref RaycastHit2D[] hitObj,Vector3 pos, Vector3 vec, float disdance)
        {
            // Fills the caller's array instead of m_hit, so that array's length caps the count and
            // its contents survive later queries; entries past the count are left as they were.
            return Physics2D.RaycastNonAlloc(pos, vec, hitObj, disdance);
        }
        /// <summary>
        /// レイが当たっているオブジェクトのnormal
        /// </summary>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        /// <param name="layer_name">レイヤー名</param>
        /// <param name="tagName">タグ</param>
        public static float GetRayHitAngle(Vector3 pos, Vector3 vec, float disdance, string layer_name, string tagName = "")
        {
            m_hit.Initialize();

            var hitCount = Physics2D.RaycastNonAlloc(pos, vec, m_hit, disdance);
            var distance = 9999f;
            // float.MaxValue is returned when no hit passes the filters.
            var angle = float.MaxValue;

            if (hitCount > 0)
            {
                // Loops over only the hitCount entries filled by this call.
                for (int i = 0; i < hitCount; ++i)
                {
                    if (m_hit[i].collider == null) continue;
                    if (m_hit[i].collider.gameObject == null) continue;
                    if (m_hit[i].collider.gameObject.layer == LayerMask.NameToLayer(layer_name))
                    {
                        if (tagName != string.Empty)
                        {
                            if (!m_hit[i].collider.gameObject.CompareTag(tagName)) continue;
                        }

                        // Skips hits whose fraction is at least disdance. Because distance starts
                        // at 9999, the first hit that gets past this returns its angle at once.
                        if (m_hit[i].fraction >= disdance) continue;
                        if (distance > m_hit[i].fraction)
                        {
                            var deg = GameParameter.getDegBetweenTwoVectorHaveDir(Vector2.up, m_hit[i].normal);
                            distance = m_hit[i].fraction;
                            return angle = deg;
                        }
                    }
                }
            }

            return angle;
        }

        public static float GetRayHitDot(Vector3 pos, Vector3 rayVec, Vector3 vec, float disdance, string layer_name, string tagName = "")
        {
            m_hit.Initialize();

            var hitCount = Physics2D.RaycastNonAlloc(pos, rayVec, m_hit, disdance);
            var distance = 9999f;
            var dot = float.MaxValue;

            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; ++i)
                {
                    if (m_hit[i].collider == null) continue;
                    if (m_hit[i].collider.gameObject == null) continue;
                    if (m_hit[i].collider.gameObject.layer == LayerMask.NameToLayer(layer_name))
                    {
                        if (tagName != string.Empty)
                        {
                            if (!m_hit[i].collider.gameObject.CompareTag(tagName)) continue;
                        }

                        // Unlike GetRayHitAngle, this scans every hit and keeps the one with the
                        // smallest fraction. For example, vec (0,1,0) against normal (0,1) gives
                        // 1.
                        if (distance > m_hit[i].fraction)
                        {
                            dot = Vector3.Dot(vec, m_hit[i].normal);
                            distance = m_hit[i].fraction;
                        }
                    }
                }
            }

            return dot;
        }

        /// <summary>
        /// レイが当たっているオブジェクトまでの距離
        /// </summary>
        /// <param name="rayVec">ベクトル</param>
        /// <param name="disdance">距離</param>
        /// <param name="layer_name">レイヤー名</param>
        /// <param name="tagName">タグ</param>
        public static float GetRayHitDistance(Vector3 pos, Vector3 rayVec, float disdance, string layer_name, string tagName = "")
        {
            m_hit.Initialize();

            var hitCount = Physics2D.RaycastNonAlloc(pos, rayVec, m_hit, disdance);
            // Returns 9999 when nothing matches. A hit returns its distance in world units.
            var distance = 9999f;

            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; ++i)
                {
                    if (m_hit[i].collider == null) continue;
                    if (m_hit[i].collider.gameObject == null) continue;
                    if (m_hit[i].collider.gameObject.layer == LayerMask.NameToLayer(layer_name))
                    {
                        if (tagName != string.Empty)
                        {
                            if (!m_hit[i].collider.gameObject.CompareTag(tagName)) continue;
                        }

                        // Any real hit is closer than 9999, so the first qualifying hit in buffer
                        // order is returned.
                        if (distance > m_hit[i].distance)
                        {
                            return m_hit[i].distance;
                        }
                    }
                }
            }

            return distance;
        }

        /// <summary>
        /// レイが当たったポジション
        /// </summary>
        /// <param name="vec">ベクトル</param>
        /// <param name="disdance">距離</param>
        /// <param name="layer_name">レイヤー名</param>
        /// <param name="tagName">タグ</param>
        public static Vector3 GetRayHitPos(Vector3 pos, Vector3 vec, float disdance, string layer_name, string tagName = "")
        {
            m_hit.Initialize();

            var hitCount = Physics2D.RaycastNonAlloc(pos, vec, m_hit, disdance);
            var hitPos = Vector3.zero;

            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; ++i)
                {
                    if (m_hit[i].collider == null) continue;
                    if (m_hit[i].collider.gameObject.layer == LayerMask.NameToLayer(layer_name))
                    {
                        if (tagName != string.Empty)
                        {
                            if (!m_hit[i].collider.gameObject.CompareTag(tagName)) continue;
                        }

                        // Returns the first qualifying hit point. Vector3.zero comes back both
                        // when nothing matches and for a hit exactly at the origin.
                        return m_hit[i].point;
                    }
                }
            }

            return hitPos;
        }

        /// <summary>
        /// 対象が指定した障害物があるかどうか調べる
        /// </summary>
        /// <param name="target">対象の位置</param>
        /// <param name="layer_name">レイヤー名</param> 
        public static bool DuringExists(Vector3 pos, Vector3 target, string layer_name, string tagName = "")
        {
            // pos and target are copies, so zeroing z affects only this call. The ray then spans
            // exactly the 2D distance between the points.
            pos.z = target.z = 0;

            var dis = Vector2.Distance(target, pos);
            var vec = target - pos;

            var isRayCheck = RayCheck(pos, vec, dis, layer_name, tagName);
            // GetRayHitDistance returns a world distance or 9999, compared here against the
            // ray length.
            var isRayHitDisCheck = GetRayHitDistance(pos, vec, dis, layer_name, tagName) <= dis;

            // True only when both queries find a hit with the layer and tag within that distance.
            bool returnFlag = isRayCheck && isRayHitDisCheck;

            return returnFlag;
        }
    }
}
