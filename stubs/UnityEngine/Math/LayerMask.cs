// Stand-in for the Unity engine: LayerMask, as Unity defines it, with the project's layer table and layer collision matrix.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        /// <summary>Layer names by index: Unity's builtin layers, then the game's layers from 8 up.</summary>
        static readonly string[] s_LayerNames = BuildLayerNames();

        static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++) names[i] = "";
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] game = { "Enemy", "Player", "Weapon", "Stage", "BallGimmickPhysics", "PlayerAttackAffectedStage", "StagePhysics", "Bullet",
                "AntHell", "Gimmick", "Item", "Effect", "EnemyWeapon", "PlayerWeapon", "DamageArea", "Event" };
            for (int i = 0; i < game.Length; i++) names[8 + i] = game[i];
            return names;
        }

        /// <summary>
        /// The project's layer collision matrix: the pairs of layers that never meet (Physics2D starts from it). Enemies
        /// hurt the player through their weapon triggers (src/EnemyWeapon.cs) and a clinging cat is held on the player
        /// (src/Cat.cs Hug), so enemy bodies pass through it; dropped items are picked up when the player's rect meets
        /// theirs (src/DropItem.cs pickUpCheck), so the player walks into them.
        /// </summary>
        internal static readonly string[][] s_IgnoredCollisions = { new[] { "Enemy", "Player" }, new[] { "Item", "Player" } };

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_LayerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
