using System;
using UnityEngine;

/// <summary>
/// The player prefabs "411"/"412" and the enemy prefabs, built as prefab templates (in EngineHost.BuildAssets).
/// </summary>
public static partial class Battle
{
    /// <summary>A child object on a layer, with the given components.</summary>
    static GameObject Child(string name, Transform parent, string layer, params Type[] components)
    {
        var go = SceneBuild.New(name, parent, components);
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>A box on the object.</summary>
    public static BoxCollider2D Box(GameObject go, Vector2 offset, Vector2 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = trigger;
        box.offset = offset;
        box.size = size;
        return box;
    }

    /// <summary>A trigger box on the object.</summary>
    static BoxCollider2D Trigger(GameObject go, Vector2 offset, Vector2 size) { return Box(go, offset, size, true); }

    /// <summary>
    /// The player prefab (player-controller.md §4.5): PlayerController, Rigidbody2D and the body box (feet at the pivot,
    /// 0.6 x 1.6) on the root, layer "Player"; the model under "Player/player" (PlayerAnimation) with
    /// "human/humanModel" (Animator, GroundIK and its foot markers, OutLineColorControl, the sword with
    /// "CenterPosition"/"StartPosition"/"EndPosition" and WhiteColorControl, the wooden bow, arrows and spear) and
    /// "cat/catModel" (Animator); "Player/ShotSpearTarget", "Player/ShotArrowTarget"; the three sword boxes on
    /// "Player/Collider" (ColliderControl, WeaponCollider, layer "PlayerWeapon"), turned with the model; "Weapon"
    /// (MainWeapon) with "Slash/Slash" (TranslateAnimation); "ArrowTarget"; the hidden "FallSun"; the ground sensor
    /// (EdgeCollider2D trigger), the "DamageArea" trigger that enemy weapons hit and the "GimmickSensor" trigger (tag
    /// "Player", layer "BallGimmickPhysics") that murals and tips plates sense.
    /// </summary>
    public static GameObject PlayerPrefab(string name)
    {
        using (EngineHost.BuildAssets())
        {
            var root = Child(name, null, "Player", typeof(Rigidbody2D));
            root.GetComponent<Rigidbody2D>().freezeRotation = true;
            var body = root.AddComponent<BoxCollider2D>();
            body.offset = new Vector2(0f, 0.8f);
            body.size = new Vector2(0.6f, 1.6f);

            var model = Child("Player", root.transform, "Player");
            var player = Child("player", model.transform, "Player");
            var human = Child("humanModel", Child("human", player.transform, "Player").transform, "Player", typeof(Animator));
            var groundIK = human.AddComponent<GroundIK>().Set("m_animator", human.GetComponent<Animator>())
                .Set("m_under", Child("Under", human.transform, "Player").transform)
                .Set("m_underR", Child("UnderR", human.transform, "Player").transform)
                .Set("m_underL", Child("UnderL", human.transform, "Player").transform);
            human.AddComponent<OutLineColorControl>();
            var cat = Child("catModel", Child("cat", player.transform, "Player").transform, "Player", typeof(Animator));
            player.AddComponent<PlayerAnimation>().Set("m_animator", human.GetComponent<Animator>()).Set("m_playerCatAnimator", cat.GetComponent<Animator>());

            var sword = Child("Sword", human.transform, "Player", typeof(MeshRenderer));
            var swordWhite = sword.AddComponent<WhiteColorControl>();
            var center = Child("CenterPosition", sword.transform, "Player");
            center.transform.localPosition = new Vector3(0.5f, 0f, 0f);
            Child("StartPosition", sword.transform, "Player");
            var tip = Child("EndPosition", sword.transform, "Player");
            tip.transform.localPosition = new Vector3(1f, 0f, 0f);
            var bow = Child("Bow", human.transform, "Player");
            var spear = Child("Spear", human.transform, "Player");
            var arrows = new[] { Child("Arrow0", human.transform, "Player"), Child("Arrow1", human.transform, "Player"), Child("Arrow2", human.transform, "Player") };
            foreach (var sub in new[] { bow, spear, arrows[0], arrows[1], arrows[2] }) sub.SetActive(false);
            // The spear and the arrows leave the hand, ahead of the body.
            Child("ShotSpearTarget", model.transform, "Player").transform.localPosition = new Vector3(0.4f, 1.2f, 0f);
            Child("ShotArrowTarget", model.transform, "Player").transform.localPosition = new Vector3(0.4f, 1.2f, 0f);
            Child("ArrowTarget", root.transform, "Player");

            var weaponObject = Child("Weapon", root.transform, "PlayerWeapon");
            var slash = Child("Slash", weaponObject.transform, "PlayerWeapon");
            var slashAnim = Child("Slash", slash.transform, "PlayerWeapon").AddComponent<TranslateAnimation>()
                .Set("m_timer", Timer.create(0.2f)).Set("m_loop", false).Set("m_reverse", false).Set("m_manualMode", true)
                .Set("m_end", new Vector3(1f, 0f, 0f)).Set("m_curve", Linear());
            var weapon = weaponObject.AddComponent<MainWeapon>();
            // Under the model, which setDir turns, so the sword strikes on the side the player faces.
            var swordBoxes = Child("Collider", model.transform, "PlayerWeapon");
            var boxes = new Collider2D[3];
            for (int i = 0; i < boxes.Length; i++)
            {
                var box = Child("Attack" + (i + 1), swordBoxes.transform, "PlayerWeapon");
                boxes[i] = Trigger(box, new Vector2(0.8f, 1f), new Vector2(1.4f, 1.2f));
                boxes[i].enabled = false;
                box.AddComponent<WeaponCollider>().Set("m_weapon", weapon);
            }
            var fallSun = Child("FallSun", root.transform, "PlayerWeapon");
            var fallSunAnim = fallSun.AddComponent<TranslateAnimation>().Set("m_timer", Timer.create(1f)).Set("m_loop", false)
                .Set("m_reverse", false).Set("m_manualMode", true).Set("m_start", new Vector3(0f, 6f, 0f)).Set("m_curve", Linear());
            var sun = fallSun.AddComponent<FallSun>().Set("m_fallTimer", Timer.create(1f, false)).Set("m_destoyTimer", Timer.create(1f, false))
                .Set("m_anim", fallSunAnim).Set("m_effect", Child("Effect", fallSun.transform, "PlayerWeapon").AddComponent<MagicAttackEffect>());
            fallSun.SetActive(false);
            weapon.Set("m_colliderControl", swordBoxes.AddComponent<ColliderControl>().Set("m_Collider", boxes))
                .Set("m_slash", slash).Set("m_slashColliderAnim", slashAnim).Set("m_swordWhiteControl", swordWhite)
                .Set("m_swordCenter", center.transform).Set("m_swordTip", tip.transform)
                .Set("m_hitEffectTargets", new[] { center.transform, tip.transform }).Set("m_fallSun", sun);

            var sensor = Child("FloorCheck", root.transform, "Player").AddComponent<EdgeCollider2D>();
            sensor.isTrigger = true;
            sensor.points = new[] { new Vector2(-0.25f, 0f), new Vector2(0.25f, 0f) };
            var damageArea = Child("DamageArea", root.transform, "Player");
            damageArea.tag = "DamageArea";
            Trigger(damageArea, body.offset, body.size);
            var gimmickSensor = Child("GimmickSensor", root.transform, "BallGimmickPhysics");
            gimmickSensor.tag = "Player";
            Trigger(gimmickSensor, body.offset, body.size);

            root.AddComponent<PlayerController>().Set("m_mainWeaponSword", sword).Set("m_subWeaponBowWood", bow)
                .Set("m_subWeaponArrowWood", arrows).Set("m_subWeaponSpearWood", spear);
            return root;
        }
    }

    /// <summary>
    /// An enemy prefab with the enemy class T on the root (Rigidbody2D and a body box of the given size, feet at the
    /// pivot, layer "Enemy"): "Model" (Animator, EnemyAnimation, FlashControl), "DamageCollider" (EnemyDamageCollider:
    /// trigger tagged "DamageArea", layer "Enemy", which the sword hits), "Weapon" (EnemyWeapon with its trigger and
    /// WeaponCollider, layer "EnemyWeapon", which hits the player's "DamageArea") and "ShotPosition".
    /// </summary>
    public static GameObject EnemyPrefab<T>(string name, Vector2 size) where T : EnemyBase
    {
        using (EngineHost.BuildAssets())
        {
            var root = Child(name, null, "Enemy", typeof(Rigidbody2D));
            root.GetComponent<Rigidbody2D>().freezeRotation = true;
            var body = root.AddComponent<BoxCollider2D>();
            body.offset = new Vector2(0f, size.y / 2f);
            body.size = size;

            var model = Child("Model", root.transform, "Enemy", typeof(Animator), typeof(MeshRenderer));
            var anima = model.AddComponent<EnemyAnimation>().Set("m_animator", model.GetComponent<Animator>());
            var flash = model.AddComponent<FlashControl>().Set("m_render", new Renderer[0]);
            // The root turns to +-90 about y to face (EnemyBase.SetUpArrangementDB), which flattens a 2D box on it to no
            // width: the trigger children are turned back by 90 so that they keep their width either way.
            var damage = Child("DamageCollider", root.transform, "Enemy");
            damage.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            damage.tag = "DamageArea";
            var damageCollider = damage.AddComponent<EnemyDamageCollider>().Set("m_damageCollider", new Collider2D[] { Trigger(damage, body.offset, size) });
            var weaponObject = Child("Weapon", root.transform, "EnemyWeapon");
            weaponObject.transform.localRotation = damage.transform.localRotation;
            var weapon = weaponObject.AddComponent<EnemyWeapon>().Set("m_colliderTrrigers", new Collider2D[] { Trigger(weaponObject, body.offset, size * 0.8f) });
            weaponObject.AddComponent<WeaponCollider>().Set("m_weapon", weapon);
            var shot = Child("ShotPosition", root.transform, "Enemy");
            shot.transform.localPosition = body.offset;

            root.AddComponent<T>().Set("m_model_transform", model.transform).Set("m_damagColliders", damageCollider)
                .Set("m_rigibody", root.GetComponent<Rigidbody2D>()).Set("m_flash", flash).Set("m_anima", anima)
                .Set("m_weapon", weapon).Set("m_shotPosition", shot.transform);
            return root;
        }
    }

    /// <summary>Registers the prefab of enemy id (folder id/10*10, as CharaArrangementDB loads it), built by EnemyPrefab.</summary>
    public static GameObject RegisterEnemy<T>(int id, Vector2 size) where T : EnemyBase
    {
        var prefab = EnemyPrefab<T>(id.ToString(), size);
        EngineHost.RegisterAsset("Chara/Windows/" + (id / 10 * 10) + "/Prefab/" + id, prefab);
        return prefab;
    }
}
