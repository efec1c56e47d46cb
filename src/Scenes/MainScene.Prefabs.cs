/*
 * Builds the race prefabs in code: the PrefabManager with its terrain segment sets, coin and fuel
 * pick-ups and short-lived effects, then one race car per car name, plus the menu's falling cars.
 * Objects are made with Thing, turned into prefabs with EngineHost.AsPrefab and linked by field
 * assignments. The layout relies on ground segments and car masks sharing GroundLayer, and on the
 * height arithmetic noted below.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class MainScene {
    // A car's children at the indices SimpleControlVehicle and GameHandler use (GetChild, FindChild).
    static readonly string[] CarParts = { "WheelFront", "WheelBack", "Red_Car_Sprite", "Window", "CrashedBody", "Smoke", "Driver",
        "Rider", "RiderCrashed", "Glass", "GlassBroken", "CenterOfMass", "Rooftop" };
    /// <summary>
    /// One row per car number, each with four upgrade types, always Engine first and Fuel last. Car
    /// copies a row into stat1 to stat4, so CarNames must not have more entries than these five
    /// rows.
    /// </summary>
    static readonly UpgradeType[][] CarStats = {
        new[] { UpgradeType.Engine, UpgradeType.Suspensions, UpgradeType.Tracks, UpgradeType.Fuel },
        new[] { UpgradeType.Engine, UpgradeType.Suspensions, UpgradeType.AirControl, UpgradeType.Fuel },
        new[] { UpgradeType.Engine, UpgradeType.Tracks, UpgradeType.Downforce, UpgradeType.Fuel },
        new[] { UpgradeType.Engine, UpgradeType.Suspensions, UpgradeType.FourByFour, UpgradeType.Fuel },
        new[] { UpgradeType.Engine, UpgradeType.AirControl, UpgradeType.Tracks, UpgradeType.Fuel },
    };

    // The PrefabManager (first: Bounceback.Awake reads it) and the prefabs; returns the race cars by car number.
    static GameObject[] BuildPrefabs() {
        var prefabs = new GameObject("PrefabManager").AddComponent<PrefabManager>();
        // Overshoots to 1.1 at 0.2 and settles at 1 by 0.3; the reverse curve rises from 0 to 1 by
        // 0.3 without the overshoot.
        prefabs.bounceAnim = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 1.1f), new Keyframe(0.3f, 1));
        prefabs.bounceAnimReverse = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 1));
        prefabs.loadingTexts = Sprites("Loading", 5);

        // Terrain by stage: 0 Desert, 1 Forest (trees), 2 Mountain Valley (stone blocks), 3 Arctic, 4 Volcano (meteors).
        GameObject explosion = Effect("Explosion", typeof(S_explosion));
        prefabs.segments0 = Segments(0, null);
        prefabs.segments2 = Segments(2, Trees);
        prefabs.segments5 = Segments(5, StoneBlocks);
        prefabs.segments6 = Segments(6, null);
        prefabs.segments7 = Segments(7, null);
        prefabs.segments8 = Segments(8, null);
        // Only sets 2, 5 and 9 get decorations; the lambda passes the shared explosion into
        // Meteors.
        prefabs.segments9 = Segments(9, segment => Meteors(segment, explosion));

        // Pick-ups and effects.
        var coin = Thing(null, "Coin", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(S_Coin));
        coin.GetComponent<CircleCollider2D>().isTrigger = true;
        // Four materials, named Coin0 to Coin3, set beside four colours.
        coin.GetComponent<S_Coin>().materials = Enumerable.Range(0, 4).Select(i => new Material { name = "Coin" + i }).ToArray();
        coin.GetComponent<S_Coin>().colors = new[] { new Color(0.8f, 0.5f, 0.3f), new Color(0.8f, 0.8f, 0.85f), new Color(1, 0.85f, 0.2f), new Color(0.6f, 0.9f, 1) };
        Thing(coin.transform, "Mesh", typeof(MeshRenderer));
        prefabs.CoinPrefab = EngineHost.AsPrefab(coin);
        prefabs.CoinPickupPrefab = Effect("CoinPickup", typeof(S_shoot));
        prefabs.CoinLevelBonus = Passing("CoinLevelBonus", 2, typeof(SpriteRenderer));
        prefabs.glassShatterPrefab = Passing("GlassShatter", 2, typeof(ParticleSystem));
        var fuel = Thing(null, "Fuel", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(S_Ignition));
        fuel.tag = "Fuel";
        fuel.GetComponent<CircleCollider2D>().isTrigger = true;
        Thing(fuel.transform, "Canister", typeof(MeshRenderer));
        prefabs.FuelPrefab = EngineHost.AsPrefab(fuel);

        // A single material instance, given to every car.
        var groundMat = new PhysicsMaterial2D { name = "Ground" };
        // The car count follows CarNames, and n indexes both CarNames and CarStats.
        return Enumerable.Range(0, CarNames.Length).Select(n => Car(n, groundMat)).ToArray();
    }

    // Flat ground 200 wide centred on the segment, its top 5.9 above the segment (GameHandler puts them 200 apart,
    // 10 below itself, so the top is 4.1 below it, where the car's wheels rest; 0.01 more, a contact's skin, so
    // that the bounds overlap despite rounding). Index 0 starts a stage (GameHandler checks its name).
    static GameObject[] Segments(int set, Action<Transform> decorate) {
        // Ten segments per set. Index 0 is named TerrainSegment0 in every set; the others are
        // named like TerrainSegment5_3 for set 5, index 3.
        return Enumerable.Range(0, 10).Select(i => {
            var segment = Thing(null, i == 0 ? "TerrainSegment0" : "TerrainSegment" + set + "_" + i, typeof(Ferr2DT_PathTerrain), typeof(BoxCollider2D));
            segment.layer = GroundLayer;
            segment.GetComponent<Ferr2DT_PathTerrain>().surfaceOffset = new float[4];
            // A height of 11.8 gives a half-height of 5.9; with the 0.01 offset the box spans
            // -5.89 to 5.91 around the segment.
            segment.GetComponent<BoxCollider2D>().size = new Vector2(200, 11.8f);
            segment.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.01f);
            // Decorations go on segments 2 and 5 only, never on the stage start.
            if (decorate != null && (i == 2 || i == 5)) decorate(segment.transform);
            return EngineHost.AsPrefab(segment);
        }).ToArray();
    }

    static void Trees(Transform segment) {
        for (int i = 0; i < 2; i++) {
            var tree = Thing(segment, "Tree" + i, typeof(SpriteRenderer), typeof(S_Tree));
            // Trees stand at x -40 and 20, on the ground top at 5.9, one unit back in z.
            tree.transform.localPosition = new Vector3(-40 + i * 60, 5.9f, 1);
            tree.GetComponent<S_Tree>().distance = 300;
            // The top trigger is 4 by 3, centred 2.5 above the tree's base.
            var top = Thing(tree.transform, "TreeTop", typeof(BoxCollider2D), typeof(S_TreeTop));
            top.transform.localPosition = new Vector3(0, 2.5f, 0);
            top.GetComponent<BoxCollider2D>().size = new Vector2(4, 3);
            top.GetComponent<BoxCollider2D>().isTrigger = true;
        }
    }

    static void StoneBlocks(Transform segment) {
        // Two blocks at x 30, one stacked above the other at heights 6.5 and 7.6.
        S_StoneBlock[] blocks = new[] { 6.5f, 7.6f }.Select(y => {
            var block = Thing(segment, "StoneBlock", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(S_StoneBlock));
            block.transform.localPosition = new Vector3(30, y, 0);
            block.GetComponent<BoxCollider2D>().isTrigger = true;
            block.GetComponent<Rigidbody2D>().gravityScale = 0;
            return block.GetComponent<S_StoneBlock>();
        }).ToArray();
        // Each block is given the other, so either can reach its partner.
        blocks[0].otherBlock = blocks[1].gameObject;
        blocks[1].otherBlock = blocks[0].gameObject;
    }

    static void Meteors(Transform segment, GameObject explosion) {
        var trigger = Thing(segment, "MeteorTrigger", typeof(BoxCollider2D), typeof(S_MeteorTrigger));
        // A box 30 tall centred at 21 spans y 6 to 36, reaching down to just above the ground top
        // at 5.91. A car resting on the ground, with its body at about 6.96 to 7.61, passes
        // through it across its 2-unit width.
        trigger.transform.localPosition = new Vector3(0, 21, 0);
        trigger.GetComponent<BoxCollider2D>().size = new Vector2(2, 30);
        trigger.GetComponent<BoxCollider2D>().isTrigger = true;
        // Two stones at x 20 and 35, 45 up, above the trigger's top at 36.
        trigger.GetComponent<S_MeteorTrigger>().meteor = new[] { 20f, 35f }.Select(x => {
            var stone = Thing(segment, "Stone", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(S_Stone));
            stone.transform.localPosition = new Vector3(x, 45, 0);
            stone.GetComponent<CircleCollider2D>().isTrigger = true;
            stone.GetComponent<S_Stone>().effect = explosion;
            return stone;
        }).ToArray();
    }

    // A one-shot effect whose animation event calls its script's DestroyGameObject.
    static GameObject Effect(string name, Type script) {
        var effect = Thing(null, name, typeof(SpriteRenderer), script, typeof(Animator));
        // The clip is 0.5 long with its event at 0.45, so the effect is removed just before the
        // clip ends; the script type passed in receives that call.
        effect.GetComponent<Animator>().runtimeAnimatorController = Controller(Clip(name, 0.5f, 0.45f, "DestroyGameObject"));
        return EngineHost.AsPrefab(effect);
    }

    // An effect that removes itself after a time (DelayedDeath).
    static GameObject Passing(string name, float duration, params Type[] components) {
        // DelayedDeath is appended to the given components. For example, Passing("GlassShatter",
        // 2, typeof(ParticleSystem)) yields a ParticleSystem plus a DelayedDeath with duration 2.
        var effect = Thing(null, name, components.Concat(new[] { typeof(DelayedDeath) }).ToArray());
        effect.GetComponent<DelayedDeath>().duration = duration;
        return EngineHost.AsPrefab(effect);
    }

    // A race car: body collider y -0.05..0.6, wheels of radius 0.5 at (±1.2, -0.6), so they rest 1.1 below the root.
    static GameObject Car(int n, PhysicsMaterial2D groundMat) {
        var root = Thing(null, CarNames[n], typeof(Rigidbody2D), typeof(AudioSource), typeof(PolygonCollider2D), typeof(SimpleControlVehicle));
        root.tag = "Player";
        root.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-1.6f, -0.05f), new Vector2(1.6f, -0.05f), new Vector2(1.3f, 0.6f), new Vector2(-1.3f, 0.6f) };
        // Parts 2 to 10 get a SpriteRenderer; the wheels (0, 1), CenterOfMass (11) and Rooftop
        // (12) get none.
        Transform[] parts = CarParts.Select((name, i) => Thing(root.transform, name, i >= 2 && i <= 10 ? new[] { typeof(SpriteRenderer) } : new Type[0]).transform).ToArray();
        // Hides CrashedBody, Smoke, RiderCrashed and GlassBroken at the start.
        foreach (int i in new[] { 4, 5, 8, 10 }) parts[i].gameObject.SetActive(false);
        parts[11].localPosition = new Vector3(0, -0.2f, 0);
        parts[12].localPosition = new Vector3(0, 1, 0);
        // The roof trigger is 1.6 by 0.2 at y 1, so it spans 0.9 to 1.1, above the body's top at
        // 0.6.
        var roof = parts[12].gameObject.AddComponent<BoxCollider2D>();
        roof.size = new Vector2(1.6f, 0.2f);
        roof.isTrigger = true;
        var torso = Thing(parts[6], "Torso", typeof(SpriteRenderer), typeof(S_TorsoJoint));

        var car = root.GetComponent<SimpleControlVehicle>();
        car.armObject = Thing(torso.transform, "Arm", typeof(SpriteRenderer), typeof(Animator));
        car.stat1 = CarStats[n][0];
        car.stat2 = CarStats[n][1];
        car.stat3 = CarStats[n][2];
        car.stat4 = CarStats[n][3];
        // A bit mask with only GroundLayer set, the layer the terrain segments are put on.
        car.whatIsGround = 1 << GroundLayer;
        car.groundMat = groundMat;
        car.wheelOptions = new Wheel_Options();
        // Index 0 is the front wheel. Only car 3, whose stats include FourByFour, drives both
        // wheels; every car drives the back wheel.
        car.wheelDrive = new[] { n == 3, true };
        car.engineSound = new AudioClip { name = CarNames[n] + "Engine" };
        car.wheels = new GameObject[2];
        car.rims = new GameObject[2];
        for (int i = 0; i < 2; i++) {
            GameObject wheel = parts[i].gameObject;
            // i 0 is WheelFront at x 1.2 and i 1 is WheelBack at -1.2; each wheel's bottom sits at
            // -0.6 - 0.5 = -1.1.
            wheel.transform.localPosition = new Vector3(i == 0 ? 1.2f : -1.2f, -0.6f, 0);
            wheel.AddComponent<CircleCollider2D>().radius = 0.5f;
            wheel.AddComponent<Rigidbody2D>();
            wheel.AddComponent<ParticleSystem>();
            var rim = Thing(wheel.transform, "Rim", typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(RimScript));
            // The rim is kinematic and its script disabled, so it neither simulates nor runs its
            // own logic at first.
            rim.GetComponent<Rigidbody2D>().isKinematic = true;
            rim.GetComponent<RimScript>().enabled = false;
            car.wheels[i] = wheel;
            car.rims[i] = rim;
        }
        return EngineHost.AsPrefab(root);
    }

    // The cars the menu's S_MainMenuCarSpawn drops across the screen (its cars[0..3]).
    static GameObject[] BuildMenuCars() {
        // Uses CarNames 0 to 3, so at least four names are needed.
        return Enumerable.Range(0, 4).Select(i => {
            var car = Thing(null, CarNames[i] + "Menu", typeof(SpriteRenderer), typeof(AudioSource), typeof(Rigidbody2D), typeof(DelayedDeath));
            car.GetComponent<Rigidbody2D>().velocity = new Vector2(6, -2);
            car.GetComponent<DelayedDeath>().duration = 6;
            return EngineHost.AsPrefab(car);
        }).ToArray();
    }
}
