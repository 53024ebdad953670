// Stand-in for the Unity engine: EngineHost, the host's side of the stand-in (the only public API that
// Unity does not have): the folders, the scenes by name, and the frame loop that the host drives.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>The folder Resources.Load reads from.</summary>
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static string StreamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string DataPath { get; set; } = AppContext.BaseDirectory;

        /// <summary>The simulated time step of one frame.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>The URLs the game asked Application.OpenURL to open.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>Set when the game calls Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>The device has lost its network: Application.internetReachability is NotReachable and web
        /// requests sent meanwhile end with a network error.</summary>
        public static bool Offline { get; set; }

        /// <summary>Registers the builder of a scene: it creates the scene's objects when the game loads it.</summary>
        public static void RegisterScene(string name, Action build) => Runtime.scenes[name] = build;

        /// <summary>Runs one frame: time advances by FrameTime; Start for new behaviours, FixedUpdate, Update,
        /// coroutines, Invokes due, Start for behaviours made in the frame, LateUpdate, OnGUI, end-of-frame
        /// coroutines, destruction, scene loads.</summary>
        public static void Frame() => Runtime.Frame();

        /// <summary>Runs frames until the given simulated (unscaled) time has passed.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameTime * 0.5f;
            while (Time.unscaledTime < end && !QuitRequested)
            {
                Frame();
            }
        }

        /// <summary>The application goes to the background (true) or comes back (false): OnApplicationPause.</summary>
        public static void Pause(bool paused) => Runtime.Pause(paused);

        /// <summary>The immediate-mode GUI controls that the last frame's OnGUI drew, in order: their kind
        /// (Box, Button, Label, TextField, TextArea) and their label or text.</summary>
        public static IReadOnlyList<(string kind, string text)> GuiControls => GUI.shown;

        /// <summary>Presses, once, the first button with this label that the next frame's OnGUI draws;
        /// false when the last frame drew no such button.</summary>
        public static bool ClickGui(string label)
        {
            GUI.clicks.Add(label);
            return GUI.shown.Contains(("Button", label));
        }

        /// <summary>Types text into the first text field showing label that the next frame's OnGUI draws
        /// (the field returns it); false when the last frame drew no such field.</summary>
        public static bool TypeGui(string label, string text)
        {
            GUI.typed[label] = text;
            return GUI.shown.Contains(("TextField", label));
        }

        /// <summary>Destroys every object and clears the runtime state (time, coroutines, caches, URLs, the
        /// network's loss); keeps the folders, the frame time and the registered scenes.</summary>
        public static void Reset()
        {
            Runtime.Reset();
            Resources.ClearCache();
            Application.Reset();
            OpenedUrls.Clear();
            QuitRequested = false;
            Offline = false;
            GUI.drawn.Clear();
            GUI.EndFrame();
        }
    }
}
