// Builds HaCQMan's two scenes in code, with the objects and values the scripts use: the part the
// editor's scene files play in Unity. Sprites, materials and sound clips are named blanks.
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// The four ghost tactics in ghost order. Both scenes index this array, so entry i sets the
    /// intro ghost's entry delay and target, and the game ghost's start target, scatter corner and
    /// slot in gm.ghosts; the tests count on ghosts[0] being Direct and on an object named "Ghost
    /// Ambush".
    /// </summary>
    static readonly GhostController.GHOST_AI[] tactics = { GhostController.GHOST_AI.Direct, GhostController.GHOST_AI.Precog, GhostController.GHOST_AI.Coward, GhostController.GHOST_AI.Ambush };

    /// <summary>
    /// Both builders must be registered before Engine.Load asks for either scene.
    /// SceneManager.Register stores them by name in a dictionary indexer, so a second call, from
    /// Program and from the tests' static constructor, replaces the entry and does not add a
    /// duplicate.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register("IntroScene", Intro);
        SceneManager.Register("GameScene", Game);
    }

    /// <summary>
    /// Every scene object is made here. With prefab set it comes from Engine.Prefab(name) instead
    /// of a new GameObject. The tag defaults to "Untagged", which is the tag the tests search when
    /// they look for ghost-score popups.
    /// </summary>
    static GameObject Make(string name, Vector3 position = default, Transform parent = null, string tag = "Untagged", bool prefab = false)
    {
        var made = prefab ? Engine.Prefab(name) : new GameObject(name);
        made.tag = tag;
        made.transform.position = position;
        made.transform.parent = parent;
        return made;
    }

    /// <summary>
    /// The starting text goes through the TMP_Text setter that prints changed text, which stays
    /// quiet while Engine.building is set.
    /// </summary>
    static TMP_Text Text(string name, string text, Transform parent = null)
    {
        var label = Make(name, default, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    // A hidden panel holding one text
    static CanvasGroup Panel(string name, string text)
    {
        var panel = Make(name).AddComponent<CanvasGroup>();
        panel.alpha = 0f;
        Text(name + " text", text, panel.transform);
        return panel;
    }

    /// <summary>
    /// Only a name and a length are set. The level intro clip's 4.5 s is the wait that the tests
    /// bracket: nothing moves at 4.3 s, and play is on by 4.6 s.
    /// </summary>
    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    /// <summary>
    /// Pills and bonuses get trigger spheres, while the player gets a solid one.
    /// </summary>
    static SphereCollider Sphere(GameObject owner, float radius, bool trigger)
    {
        var shape = owner.AddComponent<SphereCollider>();
        shape.radius = radius;
        shape.isTrigger = trigger;
        return shape;
    }

    /// <summary>
    /// The name and the tag of the box are both the tag given, and the box is centred on the
    /// position.
    /// </summary>
    static void Trigger(string tag, Vector3 position, Vector3 size, Transform parent)
    {
        var box = Make(tag, position, parent, tag).AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
    }

    // The middle of a maze cell, and the cell a point is in
    public static Vector3 At(GameManager gm, int column, int row) => new Vector3(gm.GRID_LEFT + column * gm.GRID_CELL_WIDTH, 0f, gm.GRID_TOP - row * gm.GRID_CELL_HEIGHT);

    /// <summary>
    /// This inverts At by rounding each axis to the nearest cell, and rows grow as z falls.
    /// Math.Round by default sends an exact half to the even number. Points beyond the maze give
    /// out-of-range values, such as the row -5 used in RuleTests, because nothing is clamped.
    /// </summary>
    public static (int column, int row) Cell(GameManager gm, Vector3 position) =>
        ((int)System.Math.Round((position.x - gm.GRID_LEFT) / gm.GRID_CELL_WIDTH), (int)System.Math.Round((gm.GRID_TOP - position.z) / gm.GRID_CELL_HEIGHT));

    /// <summary>
    /// Each scene gets its own camera with the aspect keeper, whose viewport
    /// CameraKeepsSixteenByNine checks.
    /// </summary>
    static void AddCamera() => Make("Main Camera").AddComponent<Camera>().gameObject.AddComponent<CameraAspectManager>();

    /// <summary>
    /// This builds the intro: four walking ghosts, then HaCQMan with the score panels, and the
    /// manager that holds the high score, the play prompt and the volume slider.
    /// </summary>
    static void Intro()
    {
        AddCamera();

        // The ghosts walk in one after another and show their names
        for (int i = 0; i < tactics.Length; i++)
        {
            // The ghosts start off to the left at z 8, 4, 0 and -4 and face 90°. The intro test
            // expects each one to face 180° once it has arrived.
            var ghost = Make("Ghost " + tactics[i], new Vector3(-25f, 0f, 8f - 4f * i), null, "Ghost");
            ghost.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            var entry = ghost.AddComponent<GhostIntro>();
            entry.entryDelay = i;
            // Entry i waits i seconds and stops at x -4.5, -1.5, 1.5 or 4.5. The intro test checks
            // this at 8.5 s, after the last one, which starts at 3 s, has arrived.
            entry.entryTargetX = -4.5f + 3f * i;
            entry.nameText = Panel("Name " + tactics[i], tactics[i].ToString());
        }

        // HaCQMan walks across the bottom, facing the way it goes
        var hacqman = Make("HaCQMan", new Vector3(-20f, 0f, -10f));
        // HaCQMan starts facing 270°. The intro test expects it to face 90° on its way back, once
        // its first score panel shows.
        hacqman.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
        var walk = hacqman.AddComponent<HaCQManIntro>();
        walk.delay = 1f;
        walk.virus = Make("Virus");
        walk.HCQ = Make("HCQ");
        walk.zinc = Make("Zinc");
        walk.azithromycin = Make("Azithromycin");
        walk.scoresPanel1 = Panel("ScoresPanel1", "Virus 10 pts, HCQ 20 pts");
        walk.scoresPanel2 = Panel("ScoresPanel2", "Zinc 500 pts, Azithromycin 1000 pts");
        walk.spuggiehawk = Panel("Spuggiehawk", "A Spuggiehawk game");

        // The object's name matters because Commands and the tests find the intro by looking up
        // "IntroManager".
        var manager = Make("IntroManager");
        manager.AddComponent<AudioSource>().clip = Clip("Intro music", 20f);
        var intro = manager.AddComponent<IntroManager>();
        // The text starts empty. With a saved highscore of 1234 the test expects "01234" after one
        // frame.
        intro.ui_highscoreText = Text("HighscoreText", "");
        intro.pressPlay = Panel("PressPlay", "Press space to play");
        // startMessage is the text inside the pressPlay panel, not a separate object.
        intro.startMessage = intro.pressPlay.gameObject.GetComponentInChildren<TMP_Text>();
        // The "volume N" command sets this slider's value and then calls VolumeChanged.
        intro.volumeSlider = Make("VolumeSlider").AddComponent<Slider>();
        // The tests reach the intro walker through intro.hacqman rather than by name.
        intro.hacqman = walk;
    }

    /// <summary>
    /// This builds the level: the HUD, the walled maze with its tunnel triggers, the pickup
    /// prefabs, the player and the four ghosts, all hung on the GameManager.
    /// </summary>
    static void Game()
    {
        AddCamera();
        // Commands and Playing.Load find the level by this exact name.
        var manager = Make("GameManager");
        // This source is one of the four whose volume the volume test checks after the game opens.
        manager.AddComponent<AudioSource>();
        var gm = manager.AddComponent<GameManager>();
        gm.vCam = Make("CM vcam").AddComponent<CinemachineVirtualCamera>();
        gm.vCam.gameObject.AddComponent<Animator>();
        gm.introClip = Clip("Level intro", 4.5f);
        gm.ghostsScaredClip = Clip("Ghosts scared", 1f);
        gm.virusEatenClip = Clip("Virus eaten", 0.2f);
        gm.bonusEatenClip = Clip("Bonus eaten", 0.5f);
        gm.hcqEatenClip = Clip("HCQ eaten", 0.5f);
        gm.ghostEatenClip = Clip("Ghost eaten", 0.5f);

        // Heads-up display
        gm.ui_scoreText = Text("ScoreText", "00000");
        // Both score texts start at five zeros, and the tests compare against that padded form, as
        // in "00000" and "00010".
        gm.ui_highscoreText = Text("HighscoreText", "00000");
        // The announcement text lives inside a hidden panel. The level test reaches back to that
        // panel's CanvasGroup to check that it is shown.
        gm.announcementText = Panel("AnnouncementPanel", "").gameObject.GetComponentInChildren<TMP_Text>();
        gm.debugText = Text("DebugText", "");
        gm.controllerImage = Make("Controller").AddComponent<Image>();
        // The number of children of this panel is the count of spare lives. The look command and
        // the tests read childCount directly.
        gm.livesPanel = Make("LivesPanel");
        gm.lifeIcon = Make("Life", default, null, "Untagged", true);
        gm.lifeIcon.AddComponent<Image>();
        // The spare lives: with the one in play, three a game
        for (int i = 0; i < 2; i++)
        {
            // Two spare icons make childCount 2 at the start. The tests expect 1 after the first
            // catch and 0 by "GAME OVER".
            Make("Life", default, gm.livesPanel.transform).AddComponent<Image>();
        }

        // The maze: a wall on every closed cell, tunnels at both ends of row 9
        gm.walls = Make("Walls").transform;
        // navGrid is indexed [row, column], so GetLength(0) counts the rows and GetLength(1) the
        // columns. A value of -1 marks a closed cell.
        for (int row = 0; row < gm.navGrid.GetLength(0); row++)
        {
            for (int column = 0; column < gm.navGrid.GetLength(1); column++)
            {
                if (gm.navGrid[row, column] == -1)
                {
                    // Each wall fills its cell's footprint, and its centre is raised by 1 so that
                    // the 2-high box spans y 0 to 2.
                    var wall = Make("Wall", At(gm, column, row), gm.walls).AddComponent<BoxCollider>();
                    wall.center = new Vector3(0f, 1f, 0f);
                    wall.size = new Vector3(gm.GRID_CELL_WIDTH, 2f, gm.GRID_CELL_HEIGHT);
                }
            }
        }
        var up = new Vector3(0f, 1f, 0f);
        var cell = new Vector3(gm.GRID_CELL_WIDTH, 2f, gm.GRID_CELL_HEIGHT);
        var halfCell = new Vector3(gm.GRID_CELL_WIDTH / 2, 0f, 0f);
        // The two wrap triggers sit half a cell outside column 0 and column 16 on row 9.
        Trigger("TunnelLeft", At(gm, 0, 9) + up - halfCell, cell, gm.walls);
        Trigger("TunnelRight", At(gm, 16, 9) + up + halfCell, cell, gm.walls);
        var threeCells = new Vector3(3 * gm.GRID_CELL_WIDTH, 2f, gm.GRID_CELL_HEIGHT);
        // These slow zones are three cells wide and centred on columns 1 and 15, so they cover
        // columns 0–2 and 14–16. The tunnel test expects a ghost's speed to fall to 0.8× there,
        // and the ghost to be back at full speed only once its column is below 14.
        Trigger("TunnelSlow", At(gm, 1, 9) + up, threeCells, gm.walls);
        Trigger("TunnelSlow", At(gm, 15, 9) + up, threeCells, gm.walls);

        // What is laid and shown during play
        gm.pillsContainer = Make("Pills").transform;
        // The virus pickups are triggers of radius 0.5. The test helper Eat drops pickups onto the
        // player, raised by 1.
        gm.virusPrefab = Make("Virus", default, null, "Virus", true);
        Sphere(gm.virusPrefab, 0.5f, true);
        gm.virusPrefab.AddComponent<Animator>();
        gm.hcqPrefab = Make("HCQ", default, null, "HCQ", true);
        Sphere(gm.hcqPrefab, 0.5f, true);
        // The popup shown for an eaten ghost keeps the "Untagged" tag, and its child
        // SpriteRenderer is where the score sprite goes. The pill test finds the newest
        // "GhostScore(Clone)" popup and reads that sprite.
        gm.ghostScorePrefab = Make("GhostScore", default, null, "Untagged", true);
        gm.ghostScorePrefab.AddComponent<Animator>();
        var scoreSprite = Make("ScoreSprite", default, null, "Untagged", true);
        scoreSprite.AddComponent<SpriteRenderer>();
        scoreSprite.transform.parent = gm.ghostScorePrefab.transform;
        // There are five sprites. The pill test expects the i-th ghost eaten in a row (counting
        // from 0) to show scoreSprites[i + 1], so four ghosts use entries 1 to 4.
        gm.scoreSprites = new Sprite[5];
        for (int i = 0; i < gm.scoreSprites.Length; i++)
        {
            gm.scoreSprites[i] = new Sprite { name = "Score " + i };
        }
        string[] bonusNames = { "Zinc", "Azithromycin" };
        gm.bonusPrefabs = new GameObject[bonusNames.Length];
        for (int i = 0; i < bonusNames.Length; i++)
        {
            gm.bonusPrefabs[i] = Make(bonusNames[i], new Vector3(0f, 1f, -5f), null, "Bonus", true);
            // Scores are 500 × (i + 1), so Zinc gives 500 and Azithromycin 1000, matching the
            // second intro panel.
            gm.bonusPrefabs[i].AddComponent<Bonus>().score = 500 * (i + 1);
            Sphere(gm.bonusPrefabs[i], 1f, true);
        }

        // HaCQMan starts below the ghost house, facing right
        var player = Make("HaCQMan", At(gm, 8, 15), null, "Player");
        // The test that steers the player expects its x to have grown after 0.2 s of play.
        player.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
        gm.player = player.AddComponent<PlayerController>();
        gm.player.speed = 4.5f;
        gm.player.unzipClip = Clip("Unzip", 1f);
        // The timed steps on the player's Animator are keyed to "Killed".
        var death = player.AddComponent<Animator>();
        death.On("Killed", 0.5f, "PlayUnzipClip");
        death.On("Killed", 2.5f, "DeathAnimationComplete");
        player.AddComponent<AudioSource>();
        // The tests set isKinematic to true to make the player uncatchable. The catch test waits
        // for it to become true as its sign that a ghost has made a catch.
        player.AddComponent<Rigidbody>();
        Sphere(player, 1f, false).center = up;

        // The ghosts wait in the house, each heading for its own corner when they scatter
        var scared = new Material { name = "Scared" };
        // The corners pair with tactics by index: Direct (30, 36), Precog (-30, 36), Coward (-30,
        // -36) and Ambush (30, -36).
        Vector3[] corners = { new Vector3(30f, 0f, 36f), new Vector3(-30f, 0f, 36f), new Vector3(-30f, 0f, -36f), new Vector3(30f, 0f, -36f) };
        gm.ghosts = new GhostController[tactics.Length];
        for (int i = 0; i < tactics.Length; i++)
        {
            // Ghost i waits at entry i of gm.ghostHouseSequence, and its graphics child starts at
            // the same point.
            var ghost = Make("Ghost " + tactics[i], gm.ghostHouseSequence[i], null, "Ghost");
            // The tests find the child named "GhostGraphics" and compare its material with
            // scaredMaterial.
            var graphics = Make("GhostGraphics", gm.ghostHouseSequence[i], ghost.transform).AddComponent<SkinnedMeshRenderer>();
            graphics.material = new Material { name = tactics[i] + " ghost" };
            // gm.ghosts keeps the tactics order, so index i in the tests is tactics[i].
            var ai = gm.ghosts[i] = ghost.AddComponent<GhostController>();
            ai.aiType = tactics[i];
            ai.startTarget = i;
            ai.scatterTarget = Make("Corner " + tactics[i], corners[i]).transform;
            // All four ghosts share one scared material, which lets the pill test use Assert.Same
            // against it.
            ai.scaredMaterial = scared;
            ai.stabAndInjectClip = Clip("Stab and inject", 1f);
            var kill = ghost.AddComponent<Animator>();
            kill.On("KillMade", 0.5f, "PlayStabAndInjectClip");
            kill.On("GhostToSyringeBob", 1.5f, "PlayLaughClip");
            ghost.AddComponent<AudioSource>().clip = Clip("Laugh", 1f);
            // The pill test moves this capsule's centre onto the player to cause a catch, then
            // sets it back to (0, 1, 0).
            var body = ghost.AddComponent<CapsuleCollider>();
            body.center = up;
            body.radius = 1f;
            ghost.AddComponent<Rigidbody>().isKinematic = true;
        }
    }
}
