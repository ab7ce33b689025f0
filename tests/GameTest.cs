// The base of every test: a fresh data folder and a fresh scene 0 built by the start, driven by a player's
// commands as the start reads them.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    private readonly string dataDir;

    protected GameTest() : this(null)
    {
    }

    // remoteSettings: the JSON that the remote settings file holds, or null for none.
    protected GameTest(string remoteSettings)
    {
        dataDir = Path.Combine(Path.GetTempPath(), "snake-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        Environment.SetEnvironmentVariable("SNAKE_DATA_DIR", dataDir);
        string remoteFile = null;
        if (remoteSettings != null)
        {
            remoteFile = Path.Combine(dataDir, "remote.json");
            File.WriteAllText(remoteFile, remoteSettings);
        }
        Environment.SetEnvironmentVariable("SNAKE_REMOTE_SETTINGS", remoteFile);
        UnityEngine.Random.InitState(1);
        GameScene.Load();
    }

    protected string DataDir { get { return dataDir; } }

    // Runs the commands in order and returns all that they print.
    protected string Run(params string[] commands)
    {
        StringBuilder output = new StringBuilder();
        foreach (string command in commands)
        {
            output.AppendLine(Commands.Run(command));
        }
        return output.ToString();
    }

    // Builds the scene again in the same data folder, as a later launch of the game.
    protected void Relaunch()
    {
        GameScene.Load();
    }

    // A later launch with the tutorial done before: the main menu.
    protected void ToMenu()
    {
        SaveManager.Instance.SetTutorialFinished();
        Relaunch();
    }

    // What the game prints (the stand-ins, analytics) while it plays.
    protected static string Printed(Action play)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            play();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    // What the commands print, then what the game prints meanwhile.
    protected string Printed(params string[] commands)
    {
        string output = null;
        string printed = Printed(() => output = Run(commands));
        return output + printed;
    }

    protected static SaveState Save { get { return SaveManager.Instance.state; } }

    protected static GameManager Game { get { return GameManager.Instance; } }

    public void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("SNAKE_REMOTE_SETTINGS", null);
        Environment.SetEnvironmentVariable("SNAKE_SCREEN", null);
        try
        {
            Directory.Delete(dataDir, true);
        }
        catch (IOException)
        {
        }
    }
}
