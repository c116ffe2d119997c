/*
 * Builds the attack data that the damage code reads. Each subclass fills the shared m_attackData
 * in its constructor with an owner type, a power, an attribute, an invincibility-pierce flag and a
 * zero position, and later calls can change the attribute or the position. PlayerAttack also keeps
 * per-attribute multipliers from PlayerDB, so GetMagicAttack can scale its stored power by the
 * element in use.
 */
namespace Attak
{
    public class AttackBase
    {
        protected AttackData m_attackData;
        public AttackData AttackData
        {
            get
            {
                return m_attackData;
            }
        }
        /// <summary>
        /// Writes straight into the stored data, so the next read of AttackData sees the new
        /// attribute.
        /// </summary>
        public void ChangeAttribute(Constants.AttributeType attributeType)
        {
            m_attackData.m_attributeType = attributeType;
        }

        public void ChangePosition(UnityEngine.Vector3 position)
        {
            m_attackData.m_attackPosition = position;
        }
    }

    public class EnemyAttack : AttackBase
    {
        public EnemyAttack(int atk, Constants.AttributeType attributeType)
        {
            m_attackData.m_isPierceInvincible = false;
            m_attackData.m_attackPosition = UnityEngine.Vector3.zero;
            m_attackData.m_attributeType = attributeType;
            m_attackData.m_atk = atk;
            m_attackData.m_attackPersonOwnerType = AttackData.AttackPersonOwner.Enemy;
        }
    }
    public class GimickAttack : AttackBase
    {
        public GimickAttack(int atk)
        {
            // Gimmick hits always pierce invincibility and carry no attribute, so only the power
            // differs between instances.
            m_attackData.m_isPierceInvincible = true;
            m_attackData.m_attributeType = Constants.AttributeType.NoAttribute;
            m_attackData.m_atk = atk;
            m_attackData.m_attackPosition = UnityEngine.Vector3.zero;
            m_attackData.m_attackPersonOwnerType = AttackData.AttackPersonOwner.Gimmick;
        }
    }
    public class BulletAttack : AttackBase
    {
        public BulletAttack(int atk, Constants.AttributeType attributeType, bool isPierceInvincible)
        {
            // Of the attack kinds here, only bullets take the pierce flag from the caller.
            m_attackData.m_isPierceInvincible = isPierceInvincible;
            m_attackData.m_attributeType = attributeType;
            m_attackData.m_atk = atk;
            m_attackData.m_attackPosition = UnityEngine.Vector3.zero;
            m_attackData.m_attackPersonOwnerType = AttackData.AttackPersonOwner.Bullet;
        }
    }
    public class PlayerAttack : AttackBase
    {
        short m_iceMagicMagnification;
        short m_flameMagicMagnification;
        short m_thunderMagicMagnification;
        short m_godMagicMagnification;

        short m_baseAtak;

        public PlayerAttack(PlayerDB db)
        {
            m_attackData.m_isPierceInvincible = false;
            m_attackData.m_attributeType = Constants.AttributeType.NoAttribute;
            m_attackData.m_atk = db.BaseAtk;
            m_baseAtak = db.BaseAtk;
            m_attackData.m_attackPosition = UnityEngine.Vector3.zero;
            m_attackData.m_attackPersonOwnerType = AttackData.AttackPersonOwner.Player;

            m_iceMagicMagnification = db.IceMagicMagnification;
            m_flameMagicMagnification = db.FlameMagicMagnification;
            m_thunderMagicMagnification = db.ThunderMagicMagnification;
            m_godMagicMagnification = db.GodMagicMagnification;
        }
        /// <summary>
        /// Starts from the stored power and multiplies it by the multiplier for Fire, Ice, Thunder
        /// or God. Any other attribute returns the power unchanged. For example, power 10 with a
        /// flame multiplier of 3 gives 30 for Fire and 10 for Normal. The method uses its argument,
        /// not the attribute stored in the attack data.
        /// </summary>
        public int GetMagicAttack(Constants.AttributeType nowType)
        {
            int value = m_attackData.m_atk;
            switch (nowType)
            {
                case Constants.AttributeType.Fire: value *= m_flameMagicMagnification; break;
                case Constants.AttributeType.Ice: value *= m_iceMagicMagnification; break;
                case Constants.AttributeType.Thunder: value *= m_thunderMagicMagnification; break;
                case Constants.AttributeType.God: value *= m_godMagicMagnification; break;
            }
            return value;
        }
    }
}
