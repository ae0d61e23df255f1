// The example: does the loader's and the game's part (see Level.cs), then takes the player's actions
// from standard input, one a line, and prints the monitor's screen after each.
using System;
using UnityEngine;

Level level = new Level(args);
level.SpawnShipCamera();
level.SpawnMonitor();
Engine.Run(3.5f);
Console.WriteLine(level.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    Console.WriteLine(level.Do(line));
}
