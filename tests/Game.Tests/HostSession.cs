using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Engine;
using GameServer;
using UnityEngine;

/// <summary>
/// The game as a player runs it: the start (host/) in a process of its own, with a data folder of its
/// own, driven by the start's typed commands. Each session is a new player.
/// </summary>
public sealed class HostSession : IDisposable
{
    static readonly Regex Line = new Regex("^(?<indent> *)(?<name>.*?)(?: \"(?<text>.*)\")?(?: \\[(?<sprite>[^\\]]*)\\])?(?<button> \\(button\\))?$");

    public const string Dialogs = "PersistedElements/Dialogs/";

    readonly Process process;

    public string DataFolder { get; }

    public HostSession(string dataFolder = null)
    {
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add(DataFolder);
        process = Process.Start(start);
    }

    /// <summary>A new player in the lobby, past the forced update, the terms and the sign-in offer.</summary>
    public static HostSession NewPlayerInLobby()
    {
        HostSession game = new HostSession();
        Greet(game.Do);
        return game;
    }

    /// <summary>A new player in the lobby who has collected the day's bonus and answered the lobby's prompts.</summary>
    public static HostSession PlayerPastDailyBonus()
    {
        HostSession game = NewPlayerInLobby();
        game.Wait(7);
        game.Click(Dialogs + "DailyBonusDialog/CollectButton");
        game.Wait(10);
        ClosePrompts(game.Do);
        return game;
    }

    /// <summary>
    /// A new player's first lobby through run (a command, what it printed): the forced update closed,
    /// the terms accepted, connected as a guest.
    /// </summary>
    public static void Greet(Func<string, string> run)
    {
        run("wait 15");
        foreach (string button in new[] { "ForceUpdateDialogue/CloseDialogueButton", "GDPRComplianceDialog/AcceptButton", "FBConnectDialogue/Guest" })
        {
            string output = run("click " + Dialogs + button);
            if (output.Length > 0)
            {
                throw new InvalidOperationException(output + run("tree"));
            }
        }
    }

    /// <summary>
    /// The prompts a lobby shows after its greetings, answered through run as they come, up to the
    /// optional update, which each entry to the lobby offers last (its file comes after the config):
    /// notifications taken, the sister app's offer, the sale, the rewards program (closed, then its
    /// cancel confirmed), the limited-time offer, the news of the doubled hourly bonus, an event's
    /// dialog, the challenge on offer and the update closed.
    /// </summary>
    public static void ClosePrompts(Func<string, string> run)
    {
        string tree = "";
        for (int i = 0; i < 600; i++)
        {
            tree = run("tree");
            string prompt = tree.Contains("\n    GenericYesNoDialog") ? "GenericYesNoDialog/YesButton"
                : tree.Contains("\n    XPromoDialog") ? "XPromoDialog/XButton"
                : tree.Contains("\n    SaleDialogB") ? "SaleDialogB/CloseButton"
                : tree.Contains("\n    MarqueeDialog\n      CancelPage") ? "MarqueeDialog/CancelPage/OKButton"
                : tree.Contains("\n    MarqueeDialog") ? "MarqueeDialog/IntroPage/XButton"
                : tree.Contains("\n    LimitedTimeOfferDialog") ? "LimitedTimeOfferDialog/CloseButton"
                : tree.Contains("\n    GenericTextDialog") ? "GenericTextDialog/CloseButton"
                : tree.Contains("\n    GameEventDialogMachine") ? "GameEventDialogMachine/CloseButton"
                : tree.Contains("\n    TimedChallengeDialog") ? "TimedChallengeDialog/OkButton"
                : tree.Contains("TitleText \"Install Update?\"") ? "GenericDialog/XButton" : null;
            if (prompt != null)
            {
                run("click " + Dialogs + prompt);
                if (prompt.StartsWith("GenericDialog"))
                {
                    run("wait 1");
                    return;
                }
            }
            run("wait 0.1");
        }
        throw new InvalidOperationException("The lobby offered no update:\n" + tree);
    }

    /// <summary>
    /// The lobby card that shows the machine, the lobby scrolled (swiped) a fifth of its length at a
    /// time where the card is past the columns in view.
    /// </summary>
    public static string CardInView(Func<string, string> run, string machine)
    {
        for (int i = 1; ; i++)
        {
            string tree = run("tree");
            if (tree.Contains("Image [" + machine + "]") || i > 5)
            {
                return Card(tree, machine);
            }
            run("scroll Lobby/ScrollArea " + (0.2 * i).ToString(System.Globalization.CultureInfo.InvariantCulture));
            run("wait 1");
        }
    }

    /// <summary>
    /// The path of the lobby card that shows the machine, each part numbered among its namesakes
    /// (NAME#N) in the order tree lists them.
    /// </summary>
    public static string Card(string tree, string machine)
    {
        List<string> parts = new List<string>();
        List<Dictionary<string, int>> named = new List<Dictionary<string, int>> { new Dictionary<string, int>() };
        foreach (string line in tree.Split('\n'))
        {
            int depth = (line.Length - line.TrimStart().Length) / 2;
            string name = line.Trim().Split(new[] { " \"", " [", " (button)" }, StringSplitOptions.None)[0];
            parts.RemoveRange(depth, parts.Count - depth);
            named.RemoveRange(depth + 1, named.Count - depth - 1);
            named[depth][name] = named[depth].GetValueOrDefault(name) + 1;
            parts.Add(name + "#" + named[depth][name]);
            named.Add(new Dictionary<string, int>());
            if (line.Trim() == "Image [" + machine + "]")
            {
                return string.Join("/", parts.Take(depth));
            }
        }
        throw new InvalidOperationException("no lobby card for " + machine);
    }

    /// <summary>Runs one command and gives what it printed.</summary>
    public string Do(string command)
    {
        // The empty line after the command is echoed as "> " once the command is done.
        process.StandardInput.WriteLine(command);
        process.StandardInput.WriteLine();
        process.StandardInput.Flush();
        StringBuilder output = new StringBuilder();
        bool echoed = false;
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && line != "> ")
        {
            if (echoed)
            {
                output.AppendLine(line);
            }
            echoed |= line == "> " + command;
        }
        if (line == null)
        {
            throw new InvalidOperationException("The game ended during: " + command + "\n" + output + Log);
        }
        return output.ToString();
    }

    public string Wait(double seconds) => Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>Taps the UI item at the path; fails the test where there is none to tap.</summary>
    public void Click(string path)
    {
        string output = Do("click " + path);
        if (output.Length > 0)
        {
            throw new InvalidOperationException(output + Do("tree"));
        }
    }

    /// <summary>Declines the player's e-mail that a level up may ask for (not while other dialogs wait).</summary>
    public void DeclineEmailRequest()
    {
        if (Tree().ContainsKey(Dialogs + "EmailRequest"))
        {
            Click(Dialogs + "EmailRequest/CloseButton");
            Click(Dialogs + "EmailRequest/ForfeitConfirmationPage/ForfeitButton");
        }
    }

    /// <summary>The active objects as `tree` shows them, by path.</summary>
    /// <summary>
    /// MatchThree's tile board, which three tiles on a spin open: its tiles picked until it closes
    /// (a spin without a seed may open it).
    /// </summary>
    public void PickTiles()
    {
        for (int tile = 1; tile <= 9 && Tree().ContainsKey("MatchThree/Tiles"); tile++)
        {
            Do("click MatchThree/Tiles/Item" + tile + "/Tile(Clone)");
            Wait(1);
        }
    }

    public Dictionary<string, TreeNode> Tree()
    {
        Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>();
        List<string> path = new List<string>();
        foreach (string line in Do("tree").Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            Match m = Line.Match(line.TrimEnd('\r'));
            int depth = m.Groups["indent"].Length / 2;
            path.RemoveRange(depth, path.Count - depth);
            path.Add(m.Groups["name"].Value);
            nodes[string.Join("/", path)] = new TreeNode(m.Groups["text"].Success ? m.Groups["text"].Value : null,
                m.Groups["sprite"].Success ? m.Groups["sprite"].Value : null, m.Groups["button"].Success);
        }
        return nodes;
    }

    /// <summary>The text shown at the path, or null where nothing is shown there.</summary>
    public string Text(string path) => Tree().TryGetValue(path, out TreeNode node) ? node.Text : null;

    /// <summary>The game's log so far.</summary>
    public string Log => LogIn(DataFolder);

    /// <summary>The log so far of the game whose data folder this is (one in this process too).</summary>
    public static string LogIn(string dataFolder)
    {
        using FileStream stream = new FileStream(Path.Combine(dataFolder, "Player.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    public void Dispose()
    {
        try
        {
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
        }
        finally
        {
            process.Dispose();
        }
    }

    /// <summary>
    /// Ends a game run in this process: the output put back, the server stopped, the engine reset,
    /// the login cleared, so that the next game signs in to its own server, and the hourly bonus
    /// overrides it added dropped.
    /// </summary>
    public static void EndInProcess(TextWriter console)
    {
        Console.SetOut(console);
        GameServerHost.Stop();
        EngineHost.Reset();
        Talvirio.RocketNetwork.AuthenticationState = Talvirio.RocketNetwork.State.NotAuthenticated;
        // The config's singleton outlives the game: the hourly bonus overrides a game added (the
        // first-time experience's doubled bonus) go with it.
        ConfigManager.Instance.HourlyBonusOverrides.Clear();
    }
}

public sealed record TreeNode(string Text, string Sprite, bool Button);

/// <summary>The game started in the test's own process, driven by the start's commands.</summary>
public static class InProcess
{
    /// <summary>The text shown at the path, or null where nothing is shown there.</summary>
    public static string Text(string path) => GameObject.Find(path)?.GetComponent<tk2dTextMesh>().text;

    /// <summary>
    /// The game in this process: a new player in the lobby, its first dialogs closed; body runs
    /// there; the engine and server are put back.
    /// </summary>
    public static void InLobby(Action<UILogic, LobbyOrthoLogic, User> body)
    {
        TextWriter console = Console.Out;
        GameHost.Start(Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
        try
        {
            Do("wait 15");
            UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
            ui.DialogManager.CloseAllDialogs();
            body(ui, UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>(), UserManager.Instance.User);
        }
        finally
        {
            HostSession.EndInProcess(console);
        }
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            GameHost.Execute(command, TextWriter.Null);
        }
    }

    /// <summary>
    /// The player's credits raised well past the first-time experience's balance (25,000, the start
    /// and the day's first bonus): its spins, losing ones too, then stop where the reels, or the
    /// game's QA seed, stop them, not where the experience scripts a win.
    /// </summary>
    public static void PastScriptedWins() => UserManager.Instance.User.Credits = 30000;

    /// <summary>Runs one command and gives what it printed.</summary>
    public static string Run(string command)
    {
        StringWriter screen = new StringWriter();
        GameHost.Execute(command, screen);
        return screen.ToString();
    }

    /// <summary>Runs frames until done, for at most half a minute: a server's answer takes real time.</summary>
    public static void Until(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
        {
            Do("wait 0.1");
            System.Threading.Thread.Sleep(10);
        }
    }
}

/// <summary>Config data written as the remote config's JSON reads: dictionaries of keys and values, lists.</summary>
public static class ConfigData
{
    public static Dictionary<string, object> D(params object[] pairs)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            d[(string)pairs[i]] = pairs[i + 1];
        }
        return d;
    }

    public static List<object> L(params object[] items)
    {
        return new List<object>(items);
    }
}
