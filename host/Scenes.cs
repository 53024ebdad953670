using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's scenes, by name, as their scene files would hold them: the root objects with the
/// game's MonoBehaviours and the fields wired in the editor. A prefab a scene refers to is the asset
/// of that name (Resources), an instance of one is a copy of it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The machines the build ships, each a scene of its own (in an asset bundle of that name).
    /// </summary>
    public static readonly string[] Machines = { "Orchard" };

    public static void Register()
    {
        EngineHost.RegisterScene("PreLobby", PreLobby);
        EngineHost.RegisterScene("PersistedElements", PersistedElements);
        EngineHost.RegisterScene("LobbyLoader", LobbyLoader);
        EngineHost.RegisterScene("LobbyOrtho", LobbyOrtho);
        EngineHost.RegisterScene("Slot", Slot);
        foreach (string machine in Machines)
        {
            EngineHost.RegisterScene(machine, () => Machine(machine));
        }
    }

    static void PreLobby()
    {
        Add<PushHandler>("PushHandler");
        PreLobbyLogic logic = Add<PreLobbyLogic>("PreLobby");
        logic.LoadCam = Add<Camera>("LoadCamera", logic);
        logic.ProgressBar = Bar(logic);
    }

    static void PersistedElements()
    {
        PersistedLogicManager manager = Add<PersistedLogicManager>("PersistedElements");
        manager.MachineLoadingMusicSource = Add<AudioSource>("MachineLoadingMusic", manager);
        manager.AmbientMusicSource = Add<AudioSource>("AmbientMusic", manager);
        UILogic ui = manager.UI = manager.gameObject.AddComponent<UILogic>();
        ui.Camera = Add<Camera>("UICamera", ui);
        ui.FlipCamera = Add<Camera>("FlipCamera", ui);
        ui.ModalBG = Add<tk2dSprite>("ModalBG", ui.Camera).gameObject;
        ui.HiddenModalBG = Add<tk2dUIItem>("HiddenModalBG", ui.Camera).gameObject;
        ui.SlotUI = new GameObject[0];
        ui.SlotMachineUIParent = Add<Transform>("SlotMachineUI", ui.Camera).gameObject;
        ui.DialogLayer = Add<Transform>("Dialogs", ui.Camera).gameObject;
        ui.BigWin = Instance<BigWin>(ui.Camera);
        ui.RateAppFlow = Instance<RateAppFlow>(ui.Camera);
    }

    static void LobbyLoader()
    {
        LobbyLoaderLogic logic = Add<LobbyLoaderLogic>("LobbyLoader");
        logic.LoadCam = Add<Camera>("LoadCamera", logic);
        logic.ProgressBar = Bar(logic);
    }

    static void LobbyOrtho()
    {
        Camera camera = Add<Camera>("MainCamera");
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<tk2dCamera>();
        LobbyOrthoLogic lobby = Add<LobbyOrthoLogic>("Lobby");
        lobby.ScrollLeftButton = Add<tk2dUIItem>("ScrollLeft", lobby);
        lobby.ScrollRightButton = Add<tk2dUIItem>("ScrollRight", lobby);
        lobby.ScrollArea = Add<tk2dUIScrollableArea>("ScrollArea", lobby);
        lobby.PageContainer = Add<Transform>("Pages", lobby.ScrollArea);
        lobby.LobbyPagePrefab = Resources.Load<LobbyPage>("LobbyPage");
        lobby.CreditView = Instance<CreditView>(lobby);
        lobby.LevelView = Instance<LevelView>(lobby);
    }

    static void Slot()
    {
        SlotLoader loader = Add<SlotLoader>("SlotLoader");
        loader.LoadCam = Add<Camera>("LoadCamera", loader);
        loader.Progress = Bar(loader);
    }

    /// <summary>
    /// A machine: its root with the config, the main view with a reel per strip, and a free-spin
    /// view where the machine has a free-spin config.
    /// </summary>
    static void Machine(string name)
    {
        SimpleMachineRoot root = Add<SimpleMachineRoot>(name);
        root.PhysicalConfigAsset = Resources.Load<TextAsset>("Machines/" + name);
        root.MainMachineView = View("Reels", root, root.PhysicalConfigAsset);
        root.SecondaryMachines = new List<SimpleMachineRoot.SecondaryMachine>();
        TextAsset freeSpins = Resources.Load<TextAsset>("Machines/" + name + "_FreeSpin");
        if (freeSpins != null)
        {
            root.SecondaryMachines.Add(new SimpleMachineRoot.SecondaryMachine
            {
                ConfigSuffix = "_FreeSpin",
                ConfigAsset = freeSpins,
                View = View("FreeSpinReels", root, freeSpins),
                MachineFeatures = new List<GenericFeatureSetupScript>()
            });
        }
        root.Transitions = new SimpleTransition[0];
        root.ObjectsToScale = new List<GameObject>();
        root.Scales = new SimpleMachineRoot.ScaleOptions();
    }

    static SimpleMachineView View(string name, Component parent, TextAsset config)
    {
        SimpleMachineView view = Add<SimpleMachineView>(name, parent);
        view.Reels = new List<SimpleReelView>();
        SimpleSymbol symbol = Resources.Load<SimpleSymbol>("SimpleSymbol");
        int reels = new Engine.SlotConfig(config.bytes).ReelCount;
        for (int i = 0; i < reels; i++)
        {
            SimpleReelView reel = Add<SimpleReelView>("Reel" + (i + 1), view);
            reel.transform.localPosition = new Vector3(i * 2f, 0f, 0f);
            reel.Box = reel.gameObject.AddComponent<BoxCollider>();
            reel.Box.size = new Vector3(2f, 6f, 1f);
            reel.SymbolHolder = Add<Transform>("Symbols", reel);
            reel.SymbolViewPrefab = symbol;
            view.Reels.Add(reel);
        }
        return view;
    }

    static LoadingBar Bar(Component parent)
    {
        LoadingBar bar = Add<LoadingBar>("ProgressBar", parent);
        bar.HighlightSprite = Add<tk2dSlicedSprite>("Highlight", bar);
        bar.ProgressText = Add<tk2dTextMesh>("Text", bar);
        return bar;
    }

    /// <summary>
    /// A new object of the scene, at its root or under parent, carrying a T.
    /// </summary>
    static T Add<T>(string name, Component parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// An instance of the prefab named like T, placed under parent.
    /// </summary>
    static T Instance<T>(Component parent) where T : Component
    {
        T instance = Object.Instantiate(Resources.Load<T>(typeof(T).Name), parent.transform);
        instance.name = typeof(T).Name;
        return instance;
    }
}
