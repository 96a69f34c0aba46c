using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: plays the game as Unity's player would. It loads the splash, runs 60 frames a second
/// in real time and takes one command a line from standard input; `quit` or the end of input ends it.
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 60f;

    public static void Main()
    {
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) { commands.Add(line); }
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Scenes.Register();
        Host.LoadScene(Scenes.Splash);
        var clock = Stopwatch.StartNew();
        double waitUntil = 0, frames = 0;
        while (true)
        {
            while (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out string command))
            {
                if (command.Trim() == "quit") { commands.CompleteAdding(); break; }
                waitUntil = Run(command, clock.Elapsed.TotalSeconds);
            }
            if (commands.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) { break; }
            Host.Step(FrameTime);
            frames++;
            double ahead = frames * FrameTime - clock.Elapsed.TotalSeconds;
            if (ahead > 0) { Thread.Sleep(TimeSpan.FromSeconds(ahead)); }
        }
        Host.Quit();
    }

    /// <summary>Runs one command; returns the time until which further commands are held.</summary>
    static double Run(string command, double now)
    {
        string[] words = command.Trim().Split(' ', 2);
        string verb = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
        string[] assignment = rest.Split(" = ", 2);
        try
        {
            switch (verb)
            {
                case "": break;
                case "click": Say(Player.Click(rest), "nothing to click on " + rest); break;
                case "key": Player.Key(rest); break;
                case "type": Say(Player.Type(assignment[0], assignment.Length > 1 ? assignment[1] : ""), "cannot type into " + assignment[0]); break;
                case "pick": Say(Player.Pick(assignment[0], assignment[1]), "cannot pick in " + assignment[0]); break;
                case "hover": Player.Hover(rest); break;
                case "wait": return now + double.Parse(rest, CultureInfo.InvariantCulture);
                case "look": Console.Write(Player.Look()); break;
                default: Console.WriteLine("commands: click NAME, key KEY, type NAME = TEXT, pick NAME = VALUE, hover NAME, wait SECONDS, look, quit"); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine(e.Message);
        }
        return now;
    }

    static void Say(bool done, string otherwise)
    {
        if (!done) { Console.WriteLine(otherwise); }
    }
}
