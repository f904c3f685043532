// The rules the ghosts and the player move by
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each Fact, so every rule is checked on its own game scene, one
/// frame after loading.
/// </summary>
public class RuleTests : Playing
{
    readonly GameManager gm;

    public RuleTests()
    {
        gm = Load("GameScene");
        Engine.Frame();
    }

    // The cell the ghost heads for from a cell, going one way, chasing a target
    (int, int) Next(GhostController ghost, int column, int row, int heading, string mode, Vector3 target, bool reverse = false)
    {
        // The ghost's transform and currentPos are both moved, so the decision starts from that
        // cell. The mode name is parsed into the enum by Set.
        ghost.transform.position = At(gm, column, row);
        Set(ghost, "currentPos", At(gm, column, row));
        Set(ghost, "currentMode", mode);
        Set(ghost, "mustReverse", reverse);
        ghost.curDirection = heading;
        // DecideDirection returns the position of the next cell, which is turned back into a
        // (column, row).
        return Scenes.Cell(gm, (Vector3)Call(ghost, "DecideDirection", target));
    }

    void PlayerAt(int column, int row, float facing)
    {
        gm.player.transform.position = At(gm, column, row);
        gm.player.transform.rotation = Quaternion.Euler(0f, facing, 0f);
    }

    [Fact]
    public void GhostNeverTurnsBackUnlessToldAndOnlyUsesTheHouseDoorAsAllowed()
    {
        var ghost = gm.ghosts[0];
        // Without mustReverse the ghost may turn toward the target but never back, and a forced
        // reverse is used up by one decision.
        Assert.Equal((3, 2), Next(ghost, 3, 3, 2, "Chase", At(gm, 0, 2)));
        Assert.Equal((2, 3), Next(ghost, 3, 3, 2, "Chase", At(gm, 0, 2), reverse: true));
        Assert.False((bool)Get(ghost, "mustReverse"));
        Assert.Equal((2, 0), Next(ghost, 1, 0, 2, "Scatter", At(gm, 0, 3)));
        // Only an eaten ghost may go down from (8, 7) into (8, 8). A chasing one turns aside, and
        // from inside the house only InHouse may go up through the door, ending at rotation 0.
        Assert.Equal((8, 8), Next(ghost, 8, 7, 8, "Eaten", At(gm, 8, 8)));
        Assert.Equal((7, 7), Next(ghost, 8, 7, 8, "Chase", At(gm, 8, 8)));
        Assert.Equal((8, 7), Next(ghost, 8, 8, 2, "InHouse", At(gm, 8, 7)));
        Assert.Equal(0, (int)ghost.transform.eulerAngles.y);
        Assert.Equal((9, 8), Next(ghost, 8, 8, 2, "Chase", At(gm, 8, 7)));
    }

    [Fact]
    public void EachTacticAimsItsOwnWay()
    {
        var ghosts = gm.ghosts;
        PlayerAt(5, 3, 180f);
        // From the same cell and heading, each tactic picks its own next cell for the same player.
        // The Ambush and Coward checks are taken with ghost 0 moved off the grid to row -5.
        Assert.Equal((4, 3), Next(ghosts[0], 3, 3, 2, "Chase", gm.player.transform.position));
        Assert.Equal((3, 2), Next(ghosts[1], 3, 3, 2, "Chase", gm.player.transform.position));
        ghosts[0].transform.position = At(gm, 5, -5);
        Assert.Equal((3, 4), Next(ghosts[3], 3, 3, 2, "Chase", gm.player.transform.position));
        Assert.Equal((3, 4), Next(ghosts[2], 3, 3, 2, "Chase", gm.player.transform.position));
        Assert.Equal((4, 3), Next(ghosts[2], 3, 3, 2, "Scatter", gm.player.transform.position));

        PlayerAt(5, 3, 0f);
        Assert.Equal((3, 4), Next(ghosts[1], 3, 3, 2, "Chase", gm.player.transform.position));
        // With the player at (9, 3), farther off, Coward heads toward it at (4, 3). At (5, 3) it
        // went to (3, 4) instead.
        PlayerAt(9, 3, 0f);
        Assert.Equal((4, 3), Next(ghosts[2], 3, 3, 2, "Chase", gm.player.transform.position));
    }

    [Fact]
    public void LaterLevelsScatterLessChaseLongerFrightenLessAndRunFaster()
    {
        var ghost = gm.ghosts[0];
        float speed = ghost.speed;
        // The expected scatter, chase and fright times per level, with no fright time at all by
        // level 30.
        foreach (var (level, scatter, chase, fear) in new[] { (1, 8f, 20f, 12f), (6, 4f, 25f, 7f), (30, 4f, 40f, 0f) })
        {
            gm.currentLevel = level;
            // FirstPositions recomputes the timings and speed for gm.currentLevel. Each later
            // level must be faster than the one before.
            ghost.FirstPositions();
            Assert.Equal(new[] { scatter, chase, fear }, new[] { (float)Get(ghost, "timeInScatter"), (float)Get(ghost, "timeInChase"), (float)Get(ghost, "timeInFrightened") });
            Assert.True(ghost.speed > speed);
            speed = ghost.speed;
        }
    }

    // Where the player heads from a cell when it wants one way and is going another
    (bool turned, (int, int) target, bool stopped) Choose(int column, int row, int wanted, int heading)
    {
        var player = gm.player;
        Set(player, "previousPos", At(gm, column, row));
        Set(player, "targetPos", At(gm, column, row));
        Set(player, "nextDirection", wanted);
        Set(player, "curDirection", heading);
        Set(player, "stationary", false);
        // GetNextTarget returns whether the wanted turn was taken. It leaves the new target and
        // the stationary flag in the fields read back here.
        bool turned = (bool)Call(player, "GetNextTarget");
        return (turned, Scenes.Cell(gm, (Vector3)Get(player, "targetPos")), (bool)Get(player, "stationary"));
    }

    [Fact]
    public void PlayerTurnsWhereItCanElseKeepsGoingElseStops()
    {
        // The player turns where it can, as at (9, 15). Otherwise it keeps its heading, as from
        // (8, 15) to (9, 15), or from (8, 7) to (7, 7). If its heading is blocked too, as at (13,
        // 15), (0, 9) and (11, 9), it stays in its cell as stationary.
        Assert.Equal((true, (9, 14), false), Choose(9, 15, 1, 2));
        Assert.Equal((false, (9, 15), false), Choose(8, 15, 1, 2));
        Assert.Equal((false, (13, 15), true), Choose(13, 15, 2, 2));
        Assert.Equal((false, (0, 9), true), Choose(0, 9, 8, 8));
        Assert.Equal((false, (11, 9), true), Choose(11, 9, 8, 8));
        Assert.Equal((false, (7, 7), false), Choose(8, 7, 4, 8));
    }
}
