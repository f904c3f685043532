// Plays the scenes the example builds, one test at a time, each on a fresh scene with its own saved settings
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Playing : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own file, deleted in
    /// Dispose.
    /// </summary>
    protected readonly string prefs = Path.GetTempFileName();

    /// <summary>
    /// Runs once, before the first test loads a scene.
    /// </summary>
    static Playing() => Scenes.Register();

    public void Dispose() => File.Delete(prefs);

    protected GameManager Load(string scene, string settings = "")
    {
        // Settings are "key=value" text, which PlayerPrefs reads from this file.
        File.WriteAllText(prefs, settings);
        PlayerPrefs.UseFile(prefs);
        Engine.Load(scene);
        return GameObject.Find("GameManager")?.GetComponent<GameManager>();
    }

    // The game scene until the level's music ends and play starts; an untouchable player is one no ghost can catch
    protected GameManager Play(bool untouchable = false)
    {
        var gm = Load("GameScene");
        Engine.Frame();
        gm.player.GetComponent<Rigidbody>().isKinematic = untouchable;
        Engine.Run(4.6f);
        return gm;
    }

    protected static void Keys(params string[] commands) => Assert.All(commands, c => Assert.True(Commands.Run(c)));

    // Runs until the condition holds and gives the seconds it took
    protected static float Until(Func<bool> done, float seconds)
    {
        float start = Time.time;
        while (!done())
        {
            // Fails once the time runs out; gives 0 when the condition already holds.
            Assert.True(Time.time - start < seconds, "not within " + seconds + " s");
            Engine.Frame();
        }
        return Time.time - start;
    }

    // Puts things in the player's mouth; it eats them in that frame and the game sees it in the next
    protected static void Eat(GameManager gm, params GameObject[] food)
    {
        foreach (var thing in food)
        {
            thing.transform.position = gm.player.transform.position + new Vector3(0f, 1f, 0f);
        }
        Engine.Frame();
        Engine.Frame();
    }

    protected static (int column, int row) Cell(GameManager gm, Component c) => Scenes.Cell(gm, c.transform.position);

    protected static Vector3 At(GameManager gm, int column, int row) => Scenes.At(gm, column, row);

    protected static int Score(GameManager gm) => (int)Get(gm, "score");

    protected static string Mode(GhostController ghost) => Get(ghost, "currentMode").ToString();

    /// <summary>
    /// Finds only fields declared on the object's own type, not a base class's private ones;
    /// renaming a field breaks the tests.
    /// </summary>
    static FieldInfo Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    protected static object Get(object o, string name) => Field(o, name).GetValue(o);

    protected static void Set(object o, string name, object value)
    {
        var field = Field(o, name);
        field.SetValue(o, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, (string)value) : value);
    }

    protected static object Call(object o, string method, params object[] args) =>
        o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
}
