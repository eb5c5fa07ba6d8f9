// The host: loads the main menu, runs frames in real time and takes one command a line on stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const double FrameTime = 1.0 / 60;

    static readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

    public static void Main()
    {
        Console.WriteLine("GAME_API_URL=" + Environment.GetEnvironmentVariable("GAME_API_URL")
            + " PLAYERPREFS_FILE=" + Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
            + " (type help for the commands)");
        Scenes.Register();
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        new Thread(ReadInput) { IsBackground = true }.Start();

        var commands = new Commands();
        var clock = Stopwatch.StartNew();
        double last = 0;
        // Application.Quit ends the program, as in a standalone build.
        while (!commands.Quit && !Application.quitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // A long stall (a breakpoint, a slow request) runs as one short frame, not a leap in time.
            float dt = (float)Math.Min(now - last, 0.1);
            last = now;
            EngineHost.Tick(dt);
            commands.AfterFrame(dt);
            if (commands.Ready && _lines.TryTake(out var line))
            {
                commands.Run(line);
            }
            double sleep = FrameTime - (clock.Elapsed.TotalSeconds - now);
            if (sleep > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
        }
    }

    // The end of the input quits once every command before it has run.
    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            _lines.Add(line);
        }
        _lines.Add("quit");
    }
}
