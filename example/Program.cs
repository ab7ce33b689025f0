// The start: builds the game's scene, then reads a player's commands from standard input, one a line, until
// quit, the end of the input, or the game quits. Saves go under SNAKE_DATA_DIR (else ~/.snake-game).
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        GameScene.Load();
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            string output = Commands.Run(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
    }
}
