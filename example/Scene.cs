// The game's scene, built in code the way the engine would load it: objects named after the fields that hold
// them, the game's components on them, their fields wired; then the roots are activated in script order.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Wire;

/// <summary>
/// Builds the playable scene in code. Load builds it once and registers Build so that a scene
/// reload rebuilds it. Build creates every root inactive, wires the game's components and their
/// fields, and then switches the roots on in creation order. The static prefabs field holds the
/// inactive parent for templates, which Skin and Pools fill during the same Build.
/// </summary>
public static class GameScene
{
    // The scene's roots in activation order; the game's own objects spawned at the root are not listed.
    public static readonly List<GameObject> Roots = new List<GameObject>();

    /// <summary>
    /// Six colours. Build gives each one its own SnakeProperties, and Skin picks from them by index
    /// modulo the array length.
    /// </summary>
    private static readonly Color[] colors =
    {
        new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.5f, 0.95f), new Color(0.2f, 0.8f, 0.3f),
        new Color(0.95f, 0.85f, 0.2f), new Color(0.6f, 0.3f, 0.9f), new Color(1f, 0.55f, 0.1f)
    };

    /// <summary>
    /// Set at the start of every Build, before Skins and Pools hang their head models and pool
    /// templates under it. It stays inactive because Build lists it among the roots it leaves off.
    /// </summary>
    private static Transform prefabs;

    // A fresh scene 0, registered so that SceneManager.LoadScene(0) builds it again, then its first frame.
    public static void Load()
    {
        // The loop is reset before scene 0 is registered and built, so nothing from an earlier run
        // remains when the first frame runs.
        EngineLoop.Reset();
        // Registering Build here lets a later SceneManager.LoadScene(0) repeat the whole
        // construction through Build, which is why Build clears Roots itself.
        EngineLoop.RegisterScene(0, Build);
        Build();
        // One frame runs straight after building, so the scene has already been stepped once
        // before the first command line is read.
        EngineLoop.Frame();
    }

    public static void Build()
    {
        Roots.Clear();
        prefabs = Root("Prefabs", true).transform;
        // The order of these Root calls is the activation order at the end of Build. SaveManager
        // comes on first, then Canvas, then GameManager, and so on. Roots made later in Cameras,
        // Tools and the joystick line come on after these.
        GameObject save = Root("SaveManager"), canvas = Root("Canvas", true), manager = Root("GameManager");
        GameObject pools = Root("PoolManager"), skinPool = Root("SkinPoolManager"), levels = Root("Levels");
        GameObject player = Root("Player"), tutorial = Root("Tutorial"), preview = Root("chooseColorObjects");

        save.AddComponent<SaveManager>();
        var gm = manager.AddComponent<GameManager>();
        // GetMask returns a bit mask, not a layer index. For example, a layer at index 9 gives the
        // value 512.
        gm.snakeLayer = LayerMask.GetMask("Snake");
        gm.snakeBodyLayer = LayerMask.GetMask("SnakeBody");
        gm.targetLayer = LayerMask.GetMask("Target");
        gm.transparentShader = Shader.Find("Transparent");
        gm.closeToastText = "Press back again to exit";
        gm.backButtonCooldown = 2f;
        // One entry per colour, so this array has six entries, one for each element of colors.
        gm.snakeProperties = new GameManager.SnakeProperties[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            gm.snakeProperties[i] = Properties(colors[i]);
        }
        // For "Game", this makes a child named remoteGameConfig with the key "GameConfig" and
        // default text from the resource "RemoteGameConfig". The other four follow the same
        // pattern.
        gm.remoteGameConfig = Remote<RemoteGameConfig>(gm, "Game");
        gm.remoteAIConfig = Remote<RemoteAIConfig>(gm, "AI");
        gm.remoteAIVersusConfig = Remote<RemoteAIVersusConfig>(gm, "AIVersus");
        gm.remoteLevelConfig = Remote<RemoteLevelConfig>(gm, "Level");
        gm.remoteAdGoalParametersConfig = Remote<RemoteAdGoalParametersConfig>(gm, "AdGoalParameters");

        Configure(gm.gameConfig);
        // Six Elimination levels (its duels pick among the first five, Classic and the menu use level 4), two
        // Solo Run maps, and the tutorial's numbers (its map is under the tutorial's root).
        gm.gameConfig.levels = new GameManager.Level[6];
        // Level origins step 200 units along x: 0, 200 and so on up to 1000. Each map spans ±48
        // around its origin, so the maps never overlap.
        for (int i = 0; i < gm.gameConfig.levels.Length; i++)
        {
            gm.gameConfig.levels[i] = Level(levels.transform, "Level" + i, new Vector3(i * 200f, 0f, 0f));
        }
        gm.gameConfig.freeModeLevels = new GameManager.Level[2];
        for (int i = 0; i < gm.gameConfig.freeModeLevels.Length; i++)
        {
            // Solo Run maps sit in a separate row at z = 400, at x = 0 and x = 200.
            gm.gameConfig.freeModeLevels[i] = Level(levels.transform, "FreeModeLevel" + i, new Vector3(i * 200f, 0f, 400f));
        }
        gm.gameConfig.tutorialLevel = LevelNumbers("Tutorial");
        // Overrides the shared default of 15 that LevelNumbers sets.
        gm.gameConfig.tutorialLevel.startLevel = 30;
        gm.firstSpawnTransformForElimination = gm.gameConfig.levels[0].spawnPointParent.GetChild(0);
        gm.firstSpawnTransformForClassic = gm.gameConfig.levels[4].spawnPointParent.GetChild(0);
        // Spawn point 6 is at angle 6π/4, so it sits at local (-38, 0, about 0) on the ring and
        // faces +x towards the map centre.
        gm.firstSpawnTransformForSoloRun = gm.gameConfig.freeModeLevels[0].spawnPointParent.GetChild(6);

        // The player's snake is a real snake, not a ghost. Its Player root stays inactive after
        // Build.
        gm.player = SnakeObject(player.transform, false);
        gm.player.gameObject.AddComponent<PlayerController>().playerSnake = gm.player;
        Tutorial(gm, tutorial);
        gm.chooseColorObjects = preview;
        UIManager ui = GameUi.Build(canvas, gm, ChooseSkinPreview(preview.transform));
        // The cast holds because Canvas was created through Root with isUi true, which gives it a
        // RectTransform.
        gm.canvasRectTransform = (RectTransform)canvas.transform;
        Skins(gm.skinsParent);
        Pools(pools.AddComponent<PoolManager>());
        skinPool.AddComponent<SkinPoolManager>();
        Cameras(gm);
        Fill(gm);
        Tools(gm);
        Root("DynamicJoystick").AddComponent<DynamicJoystick>();

        // These four roots stay off: the prefab holder, the player, the tutorial and the intro
        // camera. Every other root in Roots is switched on here in the order it was created.
        var inactive = new List<GameObject> { prefabs.gameObject, player, tutorial, gm.firstSceneCamera.gameObject };
        foreach (GameObject root in Roots)
        {
            root.SetActive(!inactive.Contains(root));
        }
    }

    // Roots start inactive and are activated in the order made: the scripts' execution order.
    private static GameObject Root(string name, bool isUi = false)
    {
        // With isUi, the object is created with a RectTransform instead of a plain Transform,
        // which the UI roots and the cast in Build rely on.
        var root = isUi ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // An inactive object's components do not wake while the rest of the scene is still being
        // wired. They wake only when Build's final loop activates the root.
        root.SetActive(false);
        Roots.Add(root);
        return root;
    }

    private static T Remote<T>(GameManager gm, string name) where T : RemoteConfig
    {
        // The remote component goes on a child of GameManager, named from the prefix "remote", the
        // name and "Config".
        var remote = Add<T>(gm.transform, "remote" + name + "Config");
        remote.remoteSettingsKey = name + "Config";
        // Resources.Load returns null when no asset has that name, so this line throws instead of
        // leaving the defaults empty.
        remote.defaultSettings = Resources.Load<TextAsset>("Remote" + name + "Config").text;
        return remote;
    }

    private static GameManager.SnakeProperties Properties(Color color)
    {
        // Unity's Color times a float scales alpha as well. Red (0.9, 0.2, 0.2, 1) becomes (0.63,
        // 0.14, 0.14, 0.7) for the bottom colour and (0.45, 0.1, 0.1, 0.5) for the dark particle.
        return new GameManager.SnakeProperties
        {
            skinControllerSprite = new Sprite(), snakeMaterial = Paint(color), meshColliderMaterial = Paint(color), targetEatMaterial = Paint(color),
            leaderboardFrontColor = color, leaderboardBottomColor = color * 0.7f, explosionLightParticle = color, explosionDarkParticle = color * 0.5f
        };
    }

    private static Material Paint(Color color)
    {
        // Each call makes a new Material, so no two parts share a material instance.
        return new Material(Shader.Find("Standard")) { color = color };
    }

    private static void Configure(GameManager.GameConfigs c)
    {
        c.cameraLerpFactor = 5f;
        c.rotationSpeedFactorMin = 3f;
        c.rotationSpeedFactorMax = 5f;
        c.meshFadeOutTime = 0.5f;
        c.respawnCooldown = 3f;
        c.bodyGainRatioFactor = 0.05f;
        c.multipleTargetsCountFactor = 0.25f;
        c.multipleTargetingAreaFactor = 1f;
        c.multipleTargetingStartTime = 10f;
        c.maxJoystickSize = 150f;
        c.tipTextArray = new[] { "Close a loop around targets to eat them!", "Bigger loops eat more at once.", "Stay out of the bottom places!" };
        c.bodyGainRatioArray = new[] { 1f, 0.8f, 0.6f, 0.4f, 0.3f };
        c.levelConfigList = new List<GameManager.LevelConfig>();
        // One entry per player count from 8 down to 2. The loser-AI score limit is 1000 × (10 −
        // players): 2000 for eight players and 8000 for two.
        foreach (int players in new[] { 8, 7, 6, 5, 4, 2 })
        {
            c.levelConfigList.Add(new GameManager.LevelConfig { playerCount = players, limitScoreForLoserAI = 1000 * (10 - players), roundTime = 45f });
        }
        c.specialOfferLevelIdList = new List<int> { 3 };
        c.badgeQuestList = new List<GameManager.BadgeQuest>();
        // Twenty badge names, each given its own pair of new sprites below.
        string[] badges = { "Rookie", "Hatchling", "Crawler", "Slider", "Hunter", "Looper", "Coiler", "Striker", "Viper", "Cobra",
            "Python", "Mamba", "Anaconda", "Basilisk", "Hydra", "Serpent King", "Legend", "Titan", "Myth", "Immortal" };
        foreach (string badge in badges)
        {
            c.badgeQuestList.Add(new GameManager.BadgeQuest { badgeName = badge, badgeUISprite = new Sprite(), badgeInGameSprite = new Sprite() });
        }
    }

    private static GameManager.Level LevelNumbers(string name)
    {
        // Each call returns new arrays and a new list, so levels never share their hidden-object
        // collections.
        return new GameManager.Level
        {
            levelName = name, startLevel = 15, maxLevel = 60, firstSpeed = 10f, lastSpeed = 7f,
            cameraMenuZoom = 1.5f, minZoom = 1f, maxZoom = 2.5f, levelUpZoom = 1.3f, snakeBodyGap = 0.15f,
            firstScale = 1f, lastScale = 2f, scoreFactor = 10f, targetParticleFactor = 1f, limitScoreForLoserAI = 1000f,
            hiddenObjectArray = new GameObject[0], hiddenMeshRendererList = new List<MeshRenderer>()
        };
    }

    // A square map of half size 45 round origin: a grid of targets, an obstacle, map icons, edge walls and
    // rocks, eight spawn points on a ring facing the middle, three camera spots and a hidden decoration.
    private static GameManager.Level Level(Transform levels, string name, Vector3 origin)
    {
        GameManager.Level level = LevelNumbers(name);
        Transform root = Obj(levels, name).transform;
        root.position = origin;
        level.levelParent = Obj(root, "levelParent");
        Transform targets = level.levelParent.transform;
        for (int x = -2; x <= 2; x++)
        {
            for (int z = -2; z <= 2; z++)
            {
                // Skips the centre cell, leaving 24 grid targets 14 units apart. The centre is
                // where BigRock goes.
                if (x != 0 || z != 0)
                {
                    // Target size is 1 to 3 and the score is 10 to 25, because both remainders
                    // take non-negative operands. For x = −2, z = 1: (3 % 3) gives size 1, and (−2
                    // + 4) % 4 = 2 gives a score of 20.
                    TargetObject(targets, "Target" + targets.childCount, new Vector3(x * 14f, 1f, z * 14f), 1 + (x + z + 4) % 3, 10f + 5f * ((x * z + 4) % 4));
                }
            }
        }
        // Size 4 makes BigRock transparent-capable. The BoxCollider added next is a second, taller
        // one beside the 4-unit cube.
        Target rock = TargetObject(targets, "BigRock", Vector3.up * 2f, 4, 100f);
        rock.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 6f, 2f);
        for (int i = 0; i < 2; i++)
        {
            // The two icons sit at x = −7 and x = 7, raised 5 units and set forward 7 units.
            Obj(targets, "TargetIcon" + i).AddComponent<TargetIcon>().transform.localPosition = new Vector3(i * 14f - 7f, 5f, 7f);
        }

        level.levelStaticObjectsParent = Obj(root, "levelStaticObjectsParent");
        Transform statics = level.levelStaticObjectsParent.transform;
        // The edge walls are 2 units thick, centred at ±46, and 96 long, so they cover −48 to 48
        // around the map's 45-unit half size.
        Wall(statics, "TopEdge", new Vector3(0f, 2f, 46f), new Vector3(96f, 4f, 2f));
        Wall(statics, "BottomEdge", new Vector3(0f, 2f, -46f), new Vector3(96f, 4f, 2f));
        Wall(statics, "LeftEdge", new Vector3(-46f, 2f, 0f), new Vector3(2f, 4f, 96f));
        Wall(statics, "RightEdge", new Vector3(46f, 2f, 0f), new Vector3(2f, 4f, 96f));
        Wall(statics, "Rock", new Vector3(21f, 1f, -35f), new Vector3(3f, 2f, 3f));

        level.spawnPointParent = Obj(root, "spawnPointParent").transform;
        for (int i = 0; i < 8; i++)
        {
            // Eight points, 45° apart, on a ring of radius 38. For example, i = 2 gives (38, 0,
            // 0).
            float angle = i * Mathf.PI / 4f;
            Transform point = Obj(level.spawnPointParent, "SpawnPoint" + i).transform;
            point.localPosition = new Vector3(Mathf.Sin(angle) * 38f, 0f, Mathf.Cos(angle) * 38f);
            // Looking along the negative of the local offset turns each point towards the map
            // centre, because none of its parents are rotated here.
            point.rotation = Quaternion.LookRotation(-point.localPosition);
        }
        level.cameraMenuPositionParent = Obj(root, "cameraMenuPositionParent").transform;
        for (int i = 0; i < 3; i++)
        {
            // Three camera spots at x = −10, 0 and 10, all at z = −5.
            Obj(level.cameraMenuPositionParent, "CameraMenuPosition" + i).transform.localPosition = new Vector3(i * 10f - 10f, 0f, -5f);
        }
        GameObject decoration = Obj(root, "Trees");
        decoration.AddComponent<MeshRenderer>();
        decoration.transform.localPosition = new Vector3(-30f, 3f, -30f);
        // Replaces the empty array from LevelNumbers with just this decoration.
        level.hiddenObjectArray = new[] { decoration };
        return level;
    }

    private static Target TargetObject(Transform parent, string name, Vector3 position, float size, float eatScore)
    {
        GameObject go = Obj(parent, name);
        go.transform.localPosition = position;
        // Targets are found by tag and by layer, so both are set along with the cube collider of
        // side size.
        go.tag = "Target";
        go.layer = LayerMask.NameToLayer("Target");
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().material = Paint(Color.white);
        var target = go.AddComponent<Target>();
        target.eatScore = eatScore;
        // Only targets larger than 2 can turn transparent: the size-3 grid targets and BigRock.
        target.canTransparent = size > 2f;
        return target;
    }

    private static void Wall(Transform parent, string name, Vector3 position, Vector3 size)
    {
        GameObject wall = Obj(parent, name);
        // Only the four edges get a tag, and it is their own name. The inner Rock wall stays
        // untagged.
        if (name.EndsWith("Edge"))
        {
            wall.tag = name;
        }
        wall.transform.localPosition = position;
        wall.AddComponent<BoxCollider>().size = size;
    }

    // A snake as its root holds it: the Snake object (the head, moved by its Rigidbody) with its head parts,
    // trigger and labels, beside the loop's mesh collider. The body parts are spawned beside them.
    private static Snake SnakeObject(Transform root, bool isGhost)
    {
        GameObject head = Obj(root, "snake");
        // The head goes on the Snake layer, which matches GameManager's snakeLayer mask.
        head.layer = LayerMask.NameToLayer("Snake");
        head.AddComponent<Rigidbody>();
        var snake = head.AddComponent<Snake>();
        snake.isGhost = isGhost;
        snake.thisCollider = head.AddComponent<SphereCollider>();
        snake.headParent = Obj(head.transform, "headParent").transform;
        snake.headModelParent = Obj(snake.headParent, "headModelParent").transform;
        snake.headCube1Renderer = Add<MeshRenderer>(snake.headParent, "headCube1");
        snake.headCube1Renderer.material = Paint(Color.white);
        var trigger = Add<SphereCollider>(head.transform, "headTrigger");
        trigger.isTrigger = true;
        // The trigger sphere has radius 0.6 and sits on its own child, so HeadTrigger receives
        // only this collider's trigger events.
        trigger.radius = 0.6f;
        trigger.gameObject.AddComponent<HeadTrigger>();
        snake.headTriggerCollider = trigger;
        // The loop's mesh collider is a sibling of the head under the snake's root, not a child of
        // the head, so it does not move with the Rigidbody.
        GameObject loop = Obj(root, "meshCollider");
        snake.meshCollider = loop.AddComponent<MeshCollider>();
        loop.AddComponent<MeshFilter>();
        snake.meshColliderRenderer = loop.AddComponent<MeshRenderer>();
        loop.AddComponent<MeshColliderDetector>();
        Fill(snake);
        // The crown fields are read only after Fill(snake). Each crown gets its own white
        // material.
        foreach (GameObject crown in new[] { snake.goldCrown, snake.silverCrown, snake.bronzeCrown })
        {
            crown.AddComponent<MeshRenderer>().material = Paint(Color.white);
        }
        return snake;
    }

    private static void Tutorial(GameManager gm, GameObject root)
    {
        // The root moves 300 units back before any children are placed, so their local positions
        // end up at z around −300 in world space.
        root.transform.position = new Vector3(0f, 0f, -300f);
        var lines = Add<TutorialLines>(root.transform, "tutorialLines");
        gm.tutorialLines = lines;
        gm.tutorialControls = Add<TutorialControls>(root.transform, "tutorialControls");
        lines.spawnPoint = Obj(root.transform, "spawnPoint").transform;
        lines.spawnPoint.localPosition = new Vector3(0f, 0f, -20f);
        lines.targetIndicator = Obj(root.transform, "targetIndicator").transform;
        lines.ghostTarget = TargetObject(root.transform, "ghostTarget", new Vector3(-20f, 1f, 10f), 2f, 10f);
        lines.ghostPath = Obj(root.transform, "ghostPath").transform;
        // Five ghost path points, tracing a route around the ghost target at (−20, 1, 10).
        Vector3[] path = { new Vector3(-17f, 0f, 2f), new Vector3(-17f, 0f, 13f), new Vector3(-23f, 0f, 13f), new Vector3(-23f, 0f, 7f), new Vector3(-14f, 0f, 7f) };
        for (int i = 0; i < path.Length; i++)
        {
            Obj(lines.ghostPath, "GhostPoint" + i).transform.localPosition = path[i];
        }
        lines.targets = new Target[3];
        for (int i = 0; i < lines.targets.Length; i++)
        {
            // Three targets at x = −3, 0 and 3 with size 1.5. That is below 2, so they never turn
            // transparent.
            lines.targets[i] = TargetObject(root.transform, "TutorialTarget" + i, new Vector3(i * 3f - 3f, 1f, 0f), 1.5f, 10f);
        }
        // World position of the middle target plus 3 up: (0, 4, −300).
        lines.targetIndicator.position = lines.targets[1].transform.position + Vector3.up * 3f;
        // The ghost is built with isGhost true under its own "ghost" child of the tutorial root.
        lines.ghostSnake = SnakeObject(Obj(root.transform, "ghost").transform, true);
    }

    private static void Cameras(GameManager gm)
    {
        // Both cameras are new roots, so they activate after every root made earlier in Build.
        gm.gameCamera = Root("gameCamera").AddComponent<Camera>();
        gm.gameCamera.transform.rotation = Quaternion.Euler(36f, 0f, 0f);
        gm.cameraController = gm.gameCamera.gameObject.AddComponent<CameraController>();
        // The game camera follows the player's transform and looks down at 36°.
        gm.cameraController.Target = gm.player.transform;
        gm.firstSceneCamera = Root("firstSceneCamera").AddComponent<Camera>();
        // The intro camera sits far off at x = 800 with a 20° pitch. Build leaves its root
        // inactive.
        gm.firstSceneCamera.transform.position = new Vector3(800f, 13f, -40f);
        gm.firstSceneCamera.transform.rotation = Quaternion.Euler(20f, 0f, 0f);
    }

    private static ChooseSkin ChooseSkinPreview(Transform parent)
    {
        var chooseSkin = Add<ChooseSkin>(parent, "chooseSkin");
        chooseSkin.modelParent = Obj(chooseSkin.transform, "modelParent").transform;
        for (int i = 0; i < 5; i++)
        {
            // Each body part is added to both lists at the same index, pairing its MeshFilter with
            // its MeshRenderer.
            var part = Add<MeshFilter>(chooseSkin.transform, "BodyPart" + i);
            chooseSkin.bodyPartMeshFilterList.Add(part);
            chooseSkin.bodyPartMeshRendererList.Add(part.gameObject.AddComponent<MeshRenderer>());
        }
        return chooseSkin;
    }

    // One card per unlock route the game has, the default skin first.
    private static void Skins(Transform parent)
    {
        // Thirteen skins in all. Each one starts locked, and the lambda sets the fields of its
        // unlock route.
        Skin(parent, "Classic", "The snake you start with.", s => s.isDefaultSkin = true);
        Skin(parent, "Gold", "Unlock it with coins.", s => { s.canUnlockWithCoin = true; s.coinCountToUnlock = 500; });
        Skin(parent, "Neon", "Watch 3 videos to unlock.", s => { s.watchAdCount = 3; s.watchAdCooldown = 1; });
        Skin(parent, "Ninja", "Reach level 5 in Elimination.", s => s.bestLevel = 5);
        Skin(parent, "Champion", "Win 3 versus duels.", s => s.totalWinsCount = 3);
        Skin(parent, "Knight", "Win 2 Classic matches.", s => { s.totalWinsInClassicMode = 2; s.canUnlockWithCoin = true; s.coinCountToUnlock = 2000; });
        Skin(parent, "Explorer", "Clear %80 of a map in Solo Run.", s => s.soloModePercentage = 80f);
        Skin(parent, "Hero", "Claim 2 badges.", s => s.claimBadgeCount = 2);
        Skin(parent, "Loyal", "Play on 3 different days.", s => s.gameOpenedDaysCount = 3);
        Skin(parent, "Facebook", "Like us on Facebook.", s => s.isFacebookSkin = true);
        Skin(parent, "Twitter", "Follow us on Twitter.", s => s.isTwitterSkin = true);
        Skin(parent, "Youtube", "Subscribe on YouTube.", s => s.isYoutubeSkin = true);
        Skin(parent, "Instagram", "Follow us on Instagram.", s => s.isInstagramSkin = true);
    }

    private static void Skin(Transform parent, string title, string description, System.Action<SkinController> route)
    {
        var skin = Add<SkinController>(parent, title + "Skin");
        // The UUID is the lower-case title, for example "skin-gold".
        skin.UUID = "skin-" + title.ToLowerInvariant();
        skin.isLocked = true;
        skin.description = description;
        skin.unlockedInfo = "You unlocked the " + title + " skin!";
        route(skin);
        // Each skin's head model goes under the prefabs holder, for example "GoldHead", with an
        // Animator and a "model" child.
        GameObject head = Obj(prefabs, title + "Head");
        head.AddComponent<Animator>();
        Add<MeshRenderer>(head.transform, "model").gameObject.AddComponent<MeshFilter>();
        skin.headModel = head;
        // The colour index is the parent's current child count plus two, wrapping over the six
        // colours. With 4 children, (4 + 2) % 6 = 0 gives red.
        skin.properties = Properties(colors[(parent.childCount + 2) % colors.Length]);
        Fill(skin).skinTitleText.text = title;
    }

    private static void Pools(PoolManager pool)
    {
        GameObject bodyPart = Obj(prefabs, "BodyPart");
        bodyPart.tag = "BodyPart";
        // Body parts go on the SnakeBody layer, matching GameManager's snakeBodyLayer mask.
        bodyPart.layer = LayerMask.NameToLayer("SnakeBody");
        bodyPart.AddComponent<SphereCollider>();
        bodyPart.AddComponent<MeshFilter>();
        bodyPart.AddComponent<MeshRenderer>();
        bodyPart.AddComponent<SnakeBody>();

        // Saved inactive, so a copy wakes only when spawned.
        GameObject snake = Obj(prefabs, "Snake");
        snake.SetActive(false);
        Snake ai = SnakeObject(snake.transform, false);
        var brain = ai.gameObject.AddComponent<Brain>();
        brain.ownerSnake = ai;
        // The AI snake's brain uses a 0.5 s movement decision timer.
        brain.movementDecisionTimer = 0.5f;
        var point = Add<SphereCollider>(snake.transform, "pointTrigger");
        point.isTrigger = true;
        // A wider trigger of radius 1.5 sits on its own child beside the AI snake, separate from
        // the 0.6 head trigger.
        point.radius = 1.5f;
        brain.pointTrigger = point;

        GameObject particle = Obj(prefabs, "TargetParticle");
        for (int i = 0; i < 3; i++)
        {
            Add<MeshRenderer>(particle.transform, "Shard" + i);
        }

        // 150 body parts and 8 AI snakes, as many snakes as each map has spawn points.
        AddPool(pool, bodyPart, 150);
        AddPool(pool, snake, 8);
        AddPool(pool, Label(prefabs, "GainScoreText", "").gameObject, 10);
        AddPool(pool, Fill(Add<SnakeArrowIndicator>(prefabs, "SnakeArrowIndicator")).gameObject, 8);
        AddPool(pool, Label(prefabs, "JoinedText", "").gameObject, 4);
        AddPool(pool, Fill(Add<InGameLeaderboardItem>(prefabs, "InGameLeaderboardItem")).gameObject, 8);
        AddPool(pool, Fill(Add<LevelCompletedLeaderboardItem>(prefabs, "LevelCompletedLeaderboardItem")).gameObject, 8);
        AddPool(pool, particle, 10);
    }

    private static void AddPool(PoolManager pool, GameObject prefab, int size)
    {
        // The pool takes the prefab's name, for example "BodyPart" or "Snake".
        pool.pools.Add(new PoolManager.Pool { name = prefab.name, prefab = prefab, initialSize = size });
    }

    // The tester's tools: the config overlay with the buttons for the methods only the scene wires, and the
    // FPS counter.
    private static void Tools(GameManager gm)
    {
        // Tools come after the camera roots in Roots, so they activate after the game's own
        // objects and before the joystick.
        var config = Root("ConfigCanvas", true).AddComponent<ConfigManager>();
        Transform panels = Group(config, "runtimePanels", "runtimeHierarchy", "runtimeInspector", "hierarchyButton", "inspectorButton", "configsButton");
        Add<Button>(panels, "SaveConfigs").onClick.AddListener(config.SaveConfigs);
        Add<Button>(panels, "LoadConfigs").onClick.AddListener(config.LoadConfigs);
        Add<Button>(panels, "LoadDefaultComponentFields").onClick.AddListener(config.LoadDefaultComponentFields);
        var value = Fill(Add<ConfigValue>(panels, "configValue"));
        value.defaultButton.onClick.AddListener(value.LoadDefaultValue);
        // The config value's default comes from the game config's freeModeRoundTime at build time.
        value.SetDefaultValue(gm.gameConfig.freeModeRoundTime);
        // The panels and the hide button start hidden.
        panels.gameObject.SetActive(false);
        Fill(config).hideConfigButton.gameObject.SetActive(false);

        Fill(Root("FPSCounter", true).AddComponent<FPSCounter>());
    }
}
