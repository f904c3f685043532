// The player's keys, touches and buttons as typed commands
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Commands
{
    const string Usage = "commands: wait S | left S | right S | up S | down S | space | escape | touch | pad N | volume N | screen W H | look";

    // Runs one command; a wrong one prints the usage line and does nothing
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        if (words.Length == 0 || numbers.Any(float.IsNaN))
        {
            return Wrong();
        }
        var game = GameObject.Find("GameManager")?.GetComponent<GameManager>();
        var intro = GameObject.Find("IntroManager")?.GetComponent<IntroManager>();
        switch ((words[0], numbers.Length))
        {
            case ("wait", 1):
                Engine.Run(numbers[0]);
                break;
            case ("left" or "right" or "up" or "down", 1):
                Hold(Enum.Parse<KeyCode>(words[0] + "Arrow", true), numbers[0]);
                break;
            case ("space" or "escape", 0):
                Hold(Enum.Parse<KeyCode>(words[0], true), 0f);
                break;
            case ("touch", 0):
                Input.touchCount = 1;
                Engine.Frame();
                Input.touchCount = 0;
                Engine.Frame();
                break;
            case ("pad", 1) when game != null:
                game.player.ControllerPressed((int)numbers[0]);
                break;
            case ("volume", 1) when intro != null:
                intro.volumeSlider.value = numbers[0];
                intro.VolumeChanged();
                break;
            case ("screen", 2):
                Screen.SetResolution((int)numbers[0], (int)numbers[1]);
                Engine.Frame();
                break;
            case ("look", 0) when game != null:
                Look(game);
                break;
            default:
                return Wrong();
        }
        return true;
    }

    static bool Wrong()
    {
        Console.WriteLine(Usage);
        return false;
    }

    // Holds the key down for the time (at least a frame), then lets it go for a frame
    static void Hold(KeyCode key, float seconds)
    {
        Input.Hold(key);
        Engine.Run(Math.Max(seconds, Time.deltaTime));
        Input.Release(key);
        Engine.Frame();
    }

    // The maze cell (column, row) of the player and of each ghost, and the lives left
    static void Look(GameManager game)
    {
        var cells = game.ghosts.Select(g => g.transform).Prepend(game.player.transform).Select(t => t.gameObject.name + " " + Scenes.Cell(game, t.position));
        Console.WriteLine(string.Join(", ", cells) + ", lives " + game.livesPanel.transform.childCount);
    }
}
