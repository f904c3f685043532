// Starts HaCQMan on the intro and plays it from typed commands, one a line, until the input ends or the game quits.
using System;
using UnityEngine;

Scenes.Register();
Engine.Load("IntroScene");
for (string line = Console.ReadLine(); line != null && !Engine.quit; line = Console.ReadLine())
{
    Commands.Run(line);
}
