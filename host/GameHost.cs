using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the engine's part (the data and save folders, the game-server stand-in on
/// 127.0.0.1 as the network, the scenes by name, the frames) and takes typed commands.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Sets the folders (saves under dataPath, the player log there too), starts the game-server
    /// stand-in and loads PreLobby.
    /// </summary>
    public static void Start(string dataPath)
    {
        Directory.CreateDirectory(dataPath);
        EngineHost.PersistentDataPath = dataPath;
        EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineHost.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Console.SetOut(new StreamWriter(Path.Combine(dataPath, "Player.log"), false) { AutoFlush = true });
        GameServerHost.FreeSpinMachines = string.Join(",", Scenes.Machines);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServerHost.Start(EngineHost.ResourcesFolder));
        // The ad server's rewarded video units, as the game's data sets them up: the first pays the
        // credits of the remote config's AdConfig, the second resets the hourly bonus, the third (the
        // code's 4x video, offered after the reset) pays four times the first's credits.
        string[] units = AdPlatformConstants.GetConfig<Engine.MoPubConfig>().RewardedVideoAdUnits;
        var ads = (Dictionary<string, object>)Util.LoadDeserializedConfigObjectFromApp("Config")["AdConfig"];
        int credits = Convert.ToInt32(ads["RewardedVideoAmount"]);
        MoPubAndroid.Rewards[units[0]] = new List<MoPubBase.Reward> { new MoPubBase.Reward { Label = "credits", Amount = credits } };
        MoPubAndroid.Rewards[units[1]] = new List<MoPubBase.Reward> { new MoPubBase.Reward { Label = "dailyBonus" } };
        MoPubAndroid.Rewards[units[2]] = new List<MoPubBase.Reward> { new MoPubBase.Reward { Label = "credits", Amount = 4 * credits } };
        Scenes.Register();
        SceneManager.LoadScene("PreLobby");
    }

    /// <summary>
    /// Runs one command: tree, click PATH, hold PATH SECONDS (a press held that long), type PATH TEXT,
    /// scroll PATH VALUE, wait SECONDS, gui (the controls the last GUI pass drew), press LABEL, gtype TEXT
    /// NEWTEXT (a GUI button, a text field; line breaks written \n and \r; a press or typing is answered
    /// on the next GUI pass, drawn on the one after), pause, resume, open LINK, offline, online (the
    /// device's network taken away and given back; the game-server stand-in keeps running); false for quit.
    /// </summary>
    public static bool Execute(string line, TextWriter screen)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        string path = words.Length > 1 ? words[1] : "";
        string rest = line.Trim().Length > command.Length ? line.Trim().Substring(command.Length + 1) : "";
        switch (command)
        {
            case "":
                return true;
            case "quit":
                return false;
            case "tree":
                foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                {
                    if (t.parent == null && t.gameObject.activeInHierarchy)
                    {
                        Print(t, "", screen);
                    }
                }
                return true;
            case "wait":
                EngineHost.RunFor(float.Parse(path, System.Globalization.CultureInfo.InvariantCulture));
                return !EngineHost.QuitRequested;
            case "click":
                tk2dUIItem item = Find<tk2dUIItem>(path, screen);
                if (item != null && !item.SimulateClick())
                {
                    screen.WriteLine("not clickable: " + path);
                }
                break;
            case "hold":
                item = Find<tk2dUIItem>(path, screen);
                if (item != null && !item.SimulateClick(() => EngineHost.RunFor(float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture))))
                {
                    screen.WriteLine("not clickable: " + path);
                }
                break;
            case "scroll":
                // A swipe: the scrollable area left at VALUE (0 at its start, 1 at its end).
                tk2dUIScrollableArea area = Find<tk2dUIScrollableArea>(path, screen);
                if (area != null)
                {
                    area.Value = float.Parse(words.Length > 2 ? words[2] : "0", System.Globalization.CultureInfo.InvariantCulture);
                }
                break;
            case "type":
                tk2dUITextInput input = Find<tk2dUITextInput>(path, screen);
                if (input != null)
                {
                    input.Text = words.Length > 2 ? words[2] : "";
                }
                break;
            case "pause":
            case "resume":
                EngineHost.Pause(command == "pause");
                break;
            case "open":
                // A link to the game tapped: the app comes back to the front, opened by it.
                Facebook.Unity.FB.AppLinkUrl = path;
                EngineHost.Pause(true);
                EngineHost.Pause(false);
                break;
            case "offline":
            case "online":
                EngineHost.Offline = command == "offline";
                break;
            case "gui":
                foreach ((string kind, string text) in EngineHost.GuiControls)
                {
                    screen.WriteLine(kind + " \"" + Escape(text) + "\"");
                }
                return true;
            case "press":
                string label = Unescape(rest);
                if (!EngineHost.ClickGui(label))
                {
                    screen.WriteLine("no button " + rest);
                }
                EngineHost.Frame();
                break;
            case "gtype":
                // The field's text as gui shows it (the longest that the line starts with), then the new text.
                string field = EngineHost.GuiControls.Where(c => c.kind == "TextField" && c.text != null)
                    .Select(c => Escape(c.text)).Where(t => rest == t || rest.StartsWith(t + " "))
                    .OrderByDescending(t => t.Length).FirstOrDefault();
                if (field == null)
                {
                    screen.WriteLine("no text field at the start of " + rest);
                    break;
                }
                EngineHost.TypeGui(Unescape(field), Unescape(rest.Substring(Math.Min(rest.Length, field.Length + 1))));
                EngineHost.Frame();
                break;
            default:
                screen.WriteLine("commands: tree, click PATH, hold PATH SECONDS, type PATH TEXT, scroll PATH VALUE, wait SECONDS, gui, press LABEL,"
                    + " gtype TEXT NEWTEXT, pause, resume, open LINK, offline, online, quit");
                return true;
        }
        EngineHost.Frame();
        return true;
    }

    static string Escape(string text) => text?.Replace("\r", "\\r").Replace("\n", "\\n");

    static string Unescape(string text) => text.Replace("\\r", "\r").Replace("\\n", "\n");

    static T Find<T>(string path, TextWriter screen) where T : Component
    {
        GameObject go = path.Contains('#') ? Find(path) : GameObject.Find(path);
        T found = go == null ? null : go.GetComponent<T>();
        if (found == null)
        {
            screen.WriteLine("no " + typeof(T).Name + " at " + path);
        }
        return found;
    }

    /// <summary>
    /// The object at a path whose parts may read NAME#N: the N-th active child of that name, in
    /// screen order (as tree lists them), e.g. the second of a lobby page's cards.
    /// </summary>
    static GameObject Find(string path)
    {
        int slash = path.LastIndexOf('/', path.IndexOf('#'));
        Transform t = slash < 0 ? null : GameObject.Find(path.Substring(0, slash))?.transform;
        foreach (string part in path.Substring(slash + 1).Split('/'))
        {
            string[] name = part.Split('#');
            IEnumerable<Transform> children = t == null ? UnityEngine.Object.FindObjectsOfType<Transform>().Where(r => r.parent == null) : Ordered(t);
            t = children.Where(c => c.name == name[0] && c.gameObject.activeInHierarchy).Skip(name.Length > 1 ? int.Parse(name[1]) - 1 : 0).FirstOrDefault();
            if (t == null)
            {
                return null;
            }
        }
        return t.gameObject;
    }

    static IEnumerable<Transform> Ordered(Transform t)
    {
        return t.Cast<Transform>().OrderBy(c => -Math.Round(c.position.y, 2)).ThenBy(c => Math.Round(c.position.x, 2));
    }

    /// <summary>
    /// An active object and its active children in screen order (top to bottom, left to right), one
    /// a line: the name, then its text, sprite or button. Branches with nothing to show are left out.
    /// </summary>
    static void Print(Transform t, string indent, TextWriter screen)
    {
        StringWriter below = new StringWriter();
        foreach (Transform child in Ordered(t))
        {
            if (child.gameObject.activeInHierarchy)
            {
                Print(child, indent + "  ", below);
            }
        }
        StringBuilder line = new StringBuilder();
        tk2dTextMesh text = t.GetComponent<tk2dTextMesh>();
        tk2dBaseSprite sprite = t.GetComponent<tk2dBaseSprite>();
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            line.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        }
        if (sprite != null && !string.IsNullOrEmpty(sprite.CurrentSprite.name))
        {
            line.Append(" [").Append(sprite.CurrentSprite.name).Append(']');
        }
        if (t.GetComponent<tk2dUIItem>() != null)
        {
            line.Append(" (button)");
        }
        if (line.Length > 0 || below.GetStringBuilder().Length > 0)
        {
            screen.WriteLine(indent + t.name + line);
            screen.Write(below);
        }
    }
}
