using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the player's jobs meet beyond the battle fixture: the scenes it opens, reduced to what their screens read
/// ("GameOver" on death, "PauseWindow" on PLUS), and the prefabs of the gimmicks it uses.
/// </summary>
public static class PlayerStage
{
    public static void RegisterScenes()
    {
        EngineHost.RegisterScene("GameOver", GameOver);
        EngineHost.RegisterScene("PauseWindow", PauseWindow);
    }

    static void RegisterGimmick(Constants.GimmickType type, GameObject prefab)
    {
        EngineHost.RegisterAsset("Gimmick/Windows/" + type + "/Prefab/" + type, prefab);
    }

    static BoxCollider2D Trigger(GameObject go, Vector2 size) { return Battle.Box(go, new Vector2(0f, size.y / 2f), size, true); }

    /// <summary>The stage gate: a door 2 wide and 3 high standing on its pivot, its trigger, and the door that opens in 0.5 s.</summary>
    public static void RegisterStageGate()
    {
        using (EngineHost.BuildAssets())
        {
            var root = SceneBuild.New("StageGate");
            root.layer = LayerMask.NameToLayer("Gimmick");
            Trigger(root, new Vector2(2f, 3f));
            var area = SceneBuild.New("EnableArea", root.transform);
            area.transform.localScale = new Vector3(2f, 3f, 1f);
            var gate = root.AddComponent<GateAction>().Set("m_enableArea", area.transform).Set("m_door", SceneBuild.New("Door", root.transform).transform)
                .Set("m_openDoorTimer", Timer.create(0.5f, false));
            root.AddComponent<StageGate>().Set("m_gate", gate);
            RegisterGimmick(Constants.GimmickType.StageGate, root);
        }
    }

    /// <summary>The transform floor: its two end points (point 1 on the pivot, point 2 from the arrangement) and one passage piece.</summary>
    public static void RegisterTransformFloor()
    {
        using (EngineHost.BuildAssets())
        {
            var root = SceneBuild.New("TransformFloor");
            root.AddComponent<TransformFloor>().Set("m_point1", SceneBuild.New("Point1", root.transform).transform)
                .Set("m_point2", SceneBuild.New("Point2", root.transform).transform).Set("m_passage", SceneBuild.New("Passage", root.transform))
                .Set("m_passageFloorWigth", 1f).Set("m_passageWigth", 2f).Set("m_enableAnimatorPlayerDistance", 10f);
            RegisterGimmick(Constants.GimmickType.TransformFloor, root);
        }
    }

    /// <summary>The ant pit: a 1 x 1 area trigger centred on its pivot (scaled by the arrangement; AntHell checks the feet in
    /// that box) and the sand surface "HitPlayer".</summary>
    public static void RegisterAntHell()
    {
        using (EngineHost.BuildAssets())
        {
            var root = SceneBuild.New("AntHell", null, typeof(SpriteRenderer), typeof(BoxCollider2D));
            root.layer = LayerMask.NameToLayer("Gimmick");
            root.GetComponent<BoxCollider2D>().isTrigger = true;
            Trigger(SceneBuild.New("HitPlayer", root.transform), new Vector2(1f, 0.1f));
            root.AddComponent<AntHell>().Set("m_sprites", new System.Collections.Generic.List<Sprite> { Battle.Sprite() });
            RegisterGimmick(Constants.GimmickType.AntHell, root);
        }
    }

    /// <summary>The control ball: a body with the 0.5 sphere (tag "ControlBall", BallHit) that turns as it rolls, the trigger
    /// that carries a player standing on it, and the shadow.</summary>
    public static void RegisterBall()
    {
        using (EngineHost.BuildAssets())
        {
            var root = SceneBuild.New("Ball", null, typeof(Rigidbody2D));
            root.layer = LayerMask.NameToLayer("Gimmick");
            var sphere = SceneBuild.New("Sphere", root.transform, typeof(BallHit));
            sphere.layer = root.layer;
            sphere.tag = "ControlBall";
            var circle = sphere.AddComponent<CircleCollider2D>();
            circle.radius = 0.5f;
            var carry = root.AddComponent<CircleCollider2D>();
            carry.isTrigger = true;
            carry.radius = 0.6f;
            root.AddComponent<Ball>().Set("m_rigidbody", root.GetComponent<Rigidbody2D>()).Set("m_cicleCollider", circle)
                .Set("m_shadow", SceneBuild.New("Shadow", root.transform).transform).Set("m_ballHit", sphere.GetComponent<BallHit>());
            RegisterGimmick(Constants.GimmickType.Ball, root);
        }
    }

    /// <summary>The cat (112): the battle fixture's enemy prefab without the weapon box, as a cat only clings and is carried.</summary>
    public static void RegisterCat()
    {
        var prefab = Battle.RegisterEnemy<Cat>(112, new Vector2(0.6f, 0.5f));
        var weapon = prefab.GetComponentInChildren<EnemyWeapon>();
        Object.DestroyImmediate(weapon.GetComponent<BoxCollider2D>());
        weapon.Set("m_colliderTrrigers", new Collider2D[0]);
    }

    /// <summary>Continue and Exit, from top to bottom, Continue first.</summary>
    public static void GameOver()
    {
        var root = SceneBuild.New("GameOver", null, typeof(Canvas));
        var screen = root.AddComponent<GameOver>();
        var selector = SceneBuild.Add<GarraLix.VButtonSelector>("Menu", root.transform);
        var buttons = Screens.Column(selector.transform, "Item", 2, i => i == 0 ? (UnityEngine.Events.UnityAction)screen.Continue : screen.Exit);
        selector.Set("m_entryButton", buttons[0]);
        screen.Set("m_blingAnim", Screens.Blinks(buttons)).Set("m_vButtonSelector", selector).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
    }

    /// <summary>The god-part images, the treasure slot and the menu window (Load, Retry, Title, Manual, Option, Close).</summary>
    public static void PauseWindow()
    {
        var root = SceneBuild.New("PauseWindow", null, typeof(Canvas));
        var screen = root.AddComponent<PauseWindow>();
        var treasure = SceneBuild.New("Treasure", root.transform);
        SceneBuild.Add<Image>("TreasureItem", treasure.transform);
        var window = SceneBuild.New("Window", root.transform);
        window.SetActive(false);
        var selector = SceneBuild.Add<GarraLix.VButtonSelector>("Menu", window.transform);
        var buttons = Screens.Column(selector.transform, "Item", 6, i => null);
        selector.Set("m_entryButton", buttons[0]);
        screen.Set("m_legImage", SceneBuild.Add<Image>("Leg", root.transform)).Set("m_armImage", SceneBuild.Add<Image>("Arm", root.transform))
            .Set("m_bodyImage", SceneBuild.Add<Image>("Body", root.transform)).Set("m_headImage", SceneBuild.Add<Image>("Head", root.transform))
            .Set("m_baseObj", root).Set("m_blingAnim", Screens.Blinks(buttons)).Set("m_treasureParent", treasure)
            .Set("m_windowParent", window).Set("m_vButtonSelector", selector).Set("m_curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
    }
}
