// One test for each thing a player does or sees
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Each Fact gets a fresh scene and its own settings file through Playing, and the tests run one
/// after another.
/// </summary>
public class GameTests : Playing
{
    [Fact]
    public void IntroBringsOnTheGhostsThenHaCQManAndTheScores()
    {
        Load("IntroScene");
        // At 8.5 s the last ghost, which waits 3 s, has had time to arrive.
        Engine.Run(8.5f);
        foreach (var ghost in GameObject.FindGameObjectsWithTag("Ghost").Select(g => g.GetComponent<GhostIntro>()))
        {
            // Each ghost's x must match its entry target to 3 decimal places.
            Assert.Equal(ghost.entryTargetX, ghost.transform.position.x, 3);
            Assert.Equal(180, (int)ghost.transform.eulerAngles.y);
            Assert.Equal(1f, ghost.nameText.alpha);
        }
        var intro = GameObject.Find("IntroManager").GetComponent<IntroManager>();
        var hacqman = intro.hacqman;
        // The play prompt is up by 8.5 s while the score panels are still hidden.
        Assert.Equal(1f, intro.pressPlay.alpha);
        Assert.Equal(0f, hacqman.scoresPanel1.alpha);

        // By 10.8 s HaCQMan is past x 18.5. By 12.5 s it is back within 0–18, faces 90° and shows
        // the first panel, and by 16.5 s the second panel has taken its place.
        Engine.Run(2.3f);
        Assert.True(hacqman.transform.position.x > 18.5f);
        Engine.Run(1.7f);
        Assert.InRange(hacqman.transform.position.x, 0f, 18f);
        Assert.Equal(90, (int)hacqman.transform.eulerAngles.y);
        Assert.Equal(1f, hacqman.scoresPanel1.alpha);
        Engine.Run(4f);
        Assert.Equal(0f, hacqman.scoresPanel1.alpha);
        Assert.Equal(1f, hacqman.scoresPanel2.alpha);
    }

    [Fact]
    public void HighScoreShowsOnTheIntroAndOnlyABetterGameSavesIt()
    {
        // The settings text is written to the temp file before the scene loads, so the intro reads
        // 1234 and shows it padded to five digits.
        Load("IntroScene", "highscore=1234");
        Engine.Frame();
        Assert.Equal("01234", GameObject.Find("HighscoreText").GetComponent<TMP_Text>().text);

        // The two saved values lie on either side of any score in 21–99998. So the first pass
        // checks that a better game's score is saved, and the second checks that a worse one
        // leaves 99999 alone.
        foreach (int saved in new[] { 20, 99999 })
        {
            var gm = Load("GameScene", "highscore=" + saved);
            // With no input the game plays itself out and returns to the intro within 60 s.
            Until(() => GameObject.Find("IntroManager") != null, 60f);
            int final = int.Parse(gm.ui_scoreText.text);
            // The saved value is read only after PlayerPrefs is pointed at the file again.
            PlayerPrefs.UseFile(prefs);
            Assert.Equal(System.Math.Max(saved, final), PlayerPrefs.GetInt("highscore"));
            Assert.InRange(final, 21, 99998);
        }
    }

    [Fact]
    public void VolumeIsSavedAndTheGameSoundsOpenAtIt()
    {
        Load("IntroScene");
        Engine.Frame();
        // A slider value of 7 is expected to be saved as the int 7.
        Keys("volume 7");
        PlayerPrefs.UseFile(prefs);
        Assert.Equal(7, PlayerPrefs.GetInt("Volume"));

        Keys("space");
        var sources = new[] { "GameManager", "HaCQMan", "Ghost Direct", "Ghost Ambush" }.Select(n => GameObject.Find(n).GetComponent<AudioSource>());
        // A saved volume of 7 is expected to open each game source at 0.7, checked to 4 decimal
        // places.
        Assert.All(sources, s => Assert.Equal(0.7f, s.volume, 4));
    }

    [Fact]
    public void SpaceOrATouchStartsTheGameAndEscapeGoesBack()
    {
        foreach (string key in new[] { "space", "touch" })
        {
            Load("IntroScene");
            Engine.Frame();
            Keys(key);
            // The key is held for at least one frame and a release frame follows it. Because a
            // scene load waits for the end of a frame, the level exists by the time the command
            // returns.
            Assert.NotNull(GameObject.Find("GameManager"));
        }
        // After the loop the game is running, started by touch. The first escape goes back to the
        // intro without quitting, and a second escape in the intro sets Engine.quit, which also
        // ends Program's read loop.
        Keys("escape");
        Assert.NotNull(GameObject.Find("IntroManager"));
        Assert.False(Engine.quit);
        Keys("escape");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void LevelStartsWithTheMazeLaidAndWaitsForTheMusic()
    {
        var gm = Load("GameScene");
        Engine.Frame();
        // Level numbers are padded to three digits.
        Assert.Equal("Level 001", gm.announcementText.text);
        Assert.Equal(1f, gm.announcementText.GetComponentInParent<CanvasGroup>().alpha);
        Assert.Equal(2, gm.livesPanel.transform.childCount);
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("HCQ").Length);
        var viruses = GameObject.FindGameObjectsWithTag("Virus");
        Assert.NotEmpty(viruses);
        // Every virus must be on an open cell, outside the ghost house (columns 6–10, rows 7–10)
        // and off the player's start at (8, 15).
        foreach (var (column, row) in viruses.Select(v => Cell(gm, v.transform)))
        {
            Assert.NotEqual(-1, gm.navGrid[row, column]);
            Assert.False(column >= 6 && column <= 10 && row >= 7 && row <= 10, "in the ghost house");
            Assert.NotEqual((8, 15), (column, row));
        }

        var actors = gm.ghosts.Select(g => g.transform).Prepend(gm.player.transform).ToArray();
        var start = actors.Select(t => t.position).ToArray();
        // At 4.3 s, before the 4.5 s intro clip ends, no position may have changed. By 4.8 s at
        // least one has.
        Engine.Run(4.3f);
        Assert.Equal(start, actors.Select(t => t.position));
        Engine.Run(0.5f);
        Assert.NotEqual(start, actors.Select(t => t.position));
    }

    [Fact]
    public void ArrowsAndPadSteerThePlayerThroughTheMaze()
    {
        var gm = Play(untouchable: true);
        Engine.Run(0.2f);
        float x = gm.player.transform.position.x;
        Assert.True(x > 0f);
        // Hold keeps the key down for max(0.01, deltaTime), which is at least one frame. The
        // player must turn back right away rather than at the next cell.
        Keys("left 0.01");
        Assert.True(gm.player.transform.position.x < x, "reverses at once");

        // After 2.5 s the player sits at (3, 15) and stays there another 0.5 s, so it stops
        // against a wall rather than passing through.
        Engine.Run(2.5f);
        Assert.Equal((3, 15), Cell(gm, gm.player));
        Engine.Run(0.5f);
        Assert.Equal((3, 15), Cell(gm, gm.player));

        // Up the side, left at the first way open, through the tunnel and back in from the right
        Keys("up 0.6", "left 3", "wait 0.5");
        Assert.Equal((11, 9), Cell(gm, gm.player));

        // After the controller press the player must stay in column 11 and reach a row above 9.
        Keys("pad 1", "wait 0.5");
        Assert.Equal(11, Cell(gm, gm.player).column);
        Assert.True(Cell(gm, gm.player).row < 9);
    }

    [Fact]
    public void EatingVirusesScoresAndTheLastOneEndsTheLevel()
    {
        var gm = Play(untouchable: true);
        // The first virus is eaten within 1 s of play and is worth 10.
        Until(() => gm.ui_scoreText.text != "00000", 1f);
        Assert.Equal("00010", gm.ui_scoreText.text);

        // The +1 counts the virus already eaten, so laid is the level's full count. The next level
        // must lay that same number again.
        int laid = GameObject.FindGameObjectsWithTag("Virus").Length + 1;
        Eat(gm, GameObject.FindGameObjectsWithTag("Virus"));
        Until(() => gm.announcementText.text == "Level 002", 4f);
        Assert.Equal(2, gm.livesPanel.transform.childCount);
        Assert.Equal(laid, GameObject.FindGameObjectsWithTag("Virus").Length);
        // The second level is expected to show 8 HCQ pills, against 4 on the first.
        Assert.Equal(8, GameObject.FindGameObjectsWithTag("HCQ").Length);
    }

    [Fact]
    public void GhostsLeaveTheHouseInTurnThenChaseAndScatter()
    {
        var gm = Play(untouchable: true);
        var ghosts = gm.ghosts;
        Engine.Frame();
        // On the first frame of play only ghost 0 may leave. Ghost 1 is let out between 4.7 and
        // 5.1 s later.
        Assert.True(ghosts[0].CanLeaveHouse);
        Assert.False(ghosts[1].CanLeaveHouse);
        Engine.Run(4.7f);
        Assert.False(ghosts[1].CanLeaveHouse);
        Engine.Run(0.4f);
        Assert.True(ghosts[1].CanLeaveHouse);

        var viruses = new System.Collections.Generic.Queue<GameObject>(GameObject.FindGameObjectsWithTag("Virus"));
        // Viruses are eaten one at a time until ghost 3 may leave. Ghost 2 must be out exactly
        // when more than 30 are eaten, and ghost 3 not before more than a third of virusCount,
        // using integer division. With 100 viruses, ghost 3 stays in at 33 eaten and may go at 34.
        while (!ghosts[3].CanLeaveHouse)
        {
            int eaten = (int)Get(gm, "virusEaten"), left = (int)Get(gm, "virusCount");
            Assert.Equal(eaten > 30, ghosts[2].CanLeaveHouse);
            Assert.False(eaten > left / 3);
            Eat(gm, viruses.Dequeue());
        }
        Assert.True((int)Get(gm, "virusEaten") > (int)Get(gm, "virusCount") / 3);

        Assert.Equal("Chase", Mode(ghosts[0]));
        float chase = (float)Get(ghosts[0], "timeInChase"), scatter = (float)Get(ghosts[0], "timeInScatter");
        // Some of the chase has already passed, so scatter may come up to 10 s early but no later
        // than 0.1 s after timeInChase. A full scatter then lasts timeInScatter ± 0.1 s.
        Assert.InRange(Until(() => Mode(ghosts[0]) == "Scatter", chase), chase - 10f, chase + 0.1f);
        Assert.InRange(Until(() => Mode(ghosts[0]) == "Chase", scatter + 1f), scatter - 0.1f, scatter + 0.1f);
    }

    [Fact]
    public void GhostSlowsInTheTunnelAndWrapsThroughIt()
    {
        var gm = Play(untouchable: true);
        var ghost = gm.ghosts[0];
        Until(() => Mode(ghost) == "Chase", 3f);
        float speed = ghost.speed;
        // Setting the fields directly puts the ghost one step from (3, 9) to (2, 9) with a fresh
        // move, so it runs into the left slow zone.
        Set(ghost, "currentPos", At(gm, 3, 9));
        Set(ghost, "targetPos", At(gm, 2, 9));
        Set(ghost, "moveT", 0f);
        ghost.curDirection = 8;

        // Inside the zone the speed is exactly 0.8× the chase speed. It must recover only after
        // the ghost has wrapped past x 20 and reached a column below 14 on row 9.
        Until(() => ghost.speed < speed, 1f);
        Assert.Equal(speed * 0.8f, ghost.speed, 4);
        Until(() => ghost.transform.position.x > 20f, 2f);
        Until(() => ghost.speed == speed, 2f);
        Assert.True(Cell(gm, ghost).column < 14);
        Assert.Equal(9, Cell(gm, ghost).row);
    }

    [Fact]
    public void HcqPillLetsThePlayerEatTheGhostsUntilTheFearWearsOff()
    {
        var gm = Play();
        var ghosts = gm.ghosts;
        foreach (var ghost in ghosts)
        {
            ghost.CanLeaveHouse = true;
        }
        Until(() => ghosts.All(g => Mode(g) == "Chase"), 3f);
        var speeds = ghosts.Select(g => g.speed).ToArray();
        int score = Score(gm);
        // An HCQ pill is worth 20. It turns every ghost scared, with the shared material and 0.8×
        // its speed.
        Eat(gm, GameObject.FindWithTag("HCQ"));
        Assert.Equal(score + 20, Score(gm));
        Assert.All(ghosts, g => Assert.Equal("Frightented", Mode(g)));
        Assert.All(ghosts, g => Assert.Same(g.scaredMaterial, Look(g)));
        Assert.Equal(speeds.Select(s => s * 0.8f), ghosts.Select(g => g.speed));

        // Each ghost caught in a row is worth twice the one before
        for (int i = 0; i < ghosts.Length; i++)
        {
            var body = ghosts[i].GetComponent<CapsuleCollider>();
            // Moving the capsule's centre onto the player makes the two overlap in the next frame
            // without moving the ghost, and the centre is put back right after.
            body.center = gm.player.transform.position - ghosts[i].transform.position + new Vector3(0f, 1f, 0f);
            score = Score(gm);
            Engine.Frame();
            body.center = new Vector3(0f, 1f, 0f);
            // 200 << i gives 200, 400, 800 and 1600 for the four ghosts.
            Assert.Equal(score + (200 << i), Score(gm));
            Assert.Equal("Eaten", Mode(ghosts[i]));
            Assert.False(body.enabled);
            var popup = GameObject.FindGameObjectsWithTag("Untagged").Last(g => g.name == "GhostScore(Clone)");
            Assert.Same(gm.scoreSprites[i + 1], popup.GetComponentInChildren<SpriteRenderer>().sprite);
        }

        // Home, a respite, and out again
        gm.player.GetComponent<Rigidbody>().isKinematic = true;
        // The eaten ghost must reach the house within 5 s and stay more than 2 s before it chases
        // again.
        Until(() => Mode(ghosts[0]) == "InHouse", 5f);
        Assert.True(Until(() => Mode(ghosts[0]) == "Chase", 5f) > 2f);

        Eat(gm, GameObject.FindWithTag("HCQ"));
        Assert.Equal("Frightented", Mode(ghosts[0]));
        float fear = (float)Get(ghosts[0], "timeInFrightened");
        // A single frightened spell lasts timeInFrightened ± 0.1 s, and after it the ghost's own
        // material is back.
        Assert.InRange(Until(() => Mode(ghosts[0]) == "Chase", fear + 1f), fear - 0.1f, fear + 0.1f);
        Assert.NotSame(ghosts[0].scaredMaterial, Look(ghosts[0]));
    }

    /// <summary>
    /// This reads the material of the ghost's "GhostGraphics" child, the same object the scene
    /// builder gave a per-ghost material.
    /// </summary>
    static Material Look(GhostController ghost) => ghost.transform.Find("GhostGraphics").GetComponent<SkinnedMeshRenderer>().material;

    [Fact]
    public void CaughtPlayerLosesALifeAndTheLastEndsTheGame()
    {
        var gm = Play();
        // With a catchable player, the test waits up to 15 s for the player to turn kinematic,
        // which it takes as the catch.
        Until(() => gm.player.GetComponent<Rigidbody>().isKinematic, 15f);
        var actors = gm.ghosts.Select(g => g.transform).Prepend(gm.player.transform).ToArray();
        var caught = actors.Select(t => t.position).ToArray();
        // For one second after the catch no actor may move.
        Engine.Run(1f);
        Assert.Equal(caught, actors.Select(t => t.position));

        // The player loses one icon within 3 s and is put back at (8, 15). The remaining lives run
        // out within 40 s, and the intro returns within 3 s.
        Until(() => gm.livesPanel.transform.childCount == 1, 3f);
        Assert.Equal((8, 15), Cell(gm, gm.player));
        Until(() => gm.announcementText.text == "GAME OVER", 40f);
        Assert.Equal(0, gm.livesPanel.transform.childCount);
        Until(() => GameObject.Find("IntroManager") != null, 3f);
    }

    [Fact]
    public void BonusComesAfterItsWaitTurnsAndScores()
    {
        var gm = Load("GameScene");
        // The bonus wait is set before the first frame so the level starts with 2 s.
        gm.timeBetweenBonuses = 2f;
        Engine.Frame();
        gm.player.GetComponent<Rigidbody>().isKinematic = true;
        // No bonus may be present at 4.6 s. One appears within the next 2.5 s, turns every frame,
        // and adds its own score when eaten.
        Engine.Run(4.6f);
        Assert.Null(GameObject.FindWithTag("Bonus"));
        Until(() => GameObject.FindWithTag("Bonus") != null, 2.5f);

        var bonus = GameObject.FindWithTag("Bonus");
        float turn = bonus.transform.eulerAngles.y;
        Engine.Frame();
        Assert.NotEqual(turn, bonus.transform.eulerAngles.y);
        int score = Score(gm);
        Eat(gm, bonus);
        Assert.Equal(score + bonus.GetComponent<Bonus>().score, Score(gm));
        Assert.Null(GameObject.FindWithTag("Bonus"));
        // The next bonus arrives 2 ± 0.1 s after the last is eaten.
        Assert.InRange(Until(() => GameObject.FindWithTag("Bonus") != null, 3f), 1.9f, 2.1f);
    }

    [Fact]
    public void PassingTenThousandPointsGivesOneLife()
    {
        var gm = Play(untouchable: true);
        while (true)
        {
            Until(() => GameObject.FindGameObjectsWithTag("Virus").Length > 0, 4f);
            var viruses = GameObject.FindGameObjectsWithTag("Virus");
            // A whole level is eaten at once while that keeps the score at or under 10000. In the
            // level that would cross it, viruses go one at a time. From 9990 with three left, 9990
            // + 30 > 10000, so the test eats one to reach 10000, which is not past, then another
            // to reach 10010.
            if (Score(gm) + 10 * viruses.Length <= 10000)
            {
                Eat(gm, viruses);
                continue;
            }
            int lives = gm.livesPanel.transform.childCount, i = 0;
            while (Score(gm) <= 10000)
            {
                Eat(gm, viruses[i++]);
            }
            Assert.Equal(lives + 1, gm.livesPanel.transform.childCount);
            // Eating one more virus past 10000 must not give a second life.
            Eat(gm, viruses[i]);
            Assert.Equal(lives + 1, gm.livesPanel.transform.childCount);
            return;
        }
    }

    [Fact]
    public void CameraKeepsSixteenByNine()
    {
        Load("IntroScene");
        Engine.Frame();
        var camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        AssertRect(0f, 0f, 1f, 1f, camera.rect);
        Keys("screen 1000 1000");
        // At 1000 by 1000, a 16:9 height is 1000 × 9 / 16 = 562.5, a fraction of 0.5625, centred
        // at y (1 - 0.5625) / 2 = 0.21875.
        AssertRect(0f, 0.21875f, 1f, 0.5625f, camera.rect);
        Keys("screen 3200 900");
        // At 3200 by 900, a 16:9 width is 900 × 16 / 9 = 1600, a fraction of 0.5, centred at x
        // 0.25.
        AssertRect(0.25f, 0f, 0.5f, 1f, camera.rect);
        // This puts the resolution back to 1920 by 1080, which is exactly 16:9.
        Keys("screen 1920 1080");
    }

    /// <summary>
    /// The four rectangle values are compared with a tolerance of 1e-4.
    /// </summary>
    static void AssertRect(float x, float y, float width, float height, Rect rect) =>
        Assert.Equal(new[] { x, y, width, height }, new[] { rect.x, rect.y, rect.width, rect.height }, (a, b) => System.Math.Abs(a - b) < 1e-4f);
}
