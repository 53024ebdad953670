using System;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// dotnet run --project host [-- DATA_FOLDER]: the game, its saves (and Player.log) in
/// DATA_FOLDER, by default a folder under the user's home; then one command a line from standard
/// input. The process ends at quit or at the end of input, whatever threads the game still runs.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        TextWriter screen = Console.Out;
        string data = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".slot-game");
        GameHost.Start(data);
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            screen.WriteLine("> " + line);
            if (!GameHost.Execute(line, screen))
            {
                break;
            }
        }
        screen.Flush();
        // The engine's part at the end: OnApplicationQuit; then the second the game's save thread
        // takes to write the player's last save.
        Application.Quit();
        Thread.Sleep(1500);
        Environment.Exit(0);
    }
}
