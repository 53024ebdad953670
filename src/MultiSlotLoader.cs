/*
 * Builds a multi-machine slot game before play starts. Start checks the static TargetMachine,
 * loads and parses the "<TargetMachine>Config" JSON, and starts the LoadMachines coroutine only if
 * all of that succeeds; otherwise it logs the error and returns to the LobbyLoader scene.
 * LoadMachines loads the machine prefab and then one slot config per distinct machine name. It
 * creates one SingleLineSlotMachine per listed name, so repeated names share one config object. It
 * then instantiates the prefab's MultiSlotView, hands it a MultiGameLogic, and advances LoadingBar
 * through fixed segments along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Engine;

public class MultiSlotLoader : MonoBehaviour
{
    public LoadingBar LoadingBar;

    /// <summary>
    /// Keyed by machine name. LoadMachines fills it once per distinct name and then reads it once
    /// per listed name, so every machine with the same name gets the same config instance.
    /// </summary>
    private Dictionary<string, SingleLineSlotConfig> SlotConfigMap = new Dictionary<string, SingleLineSlotConfig>();

    /// <summary>
    /// Static so it can be set before this scene loads. Start rejects a null or empty value, and
    /// the name prefixes both the config resource ("Config") and the prefab resource ("Machine").
    /// </summary>
    public static string TargetMachine
    {
        get;
        set;
    }

    private MultiMachineConfig MultiMachineConfig
    {
        get;
        set;
    }

    private void Start()
    {
        StatsManager.Instance.QuickEvent("MachineLoad_Started");
        LoadingBar.Value = 0f;

        // Each failure below (bad name, missing or empty resource, null deserialization, no
        // machine names) throws. The single catch turns any of them into a log entry and a return
        // to the lobby.
        try
        {
            if (string.IsNullOrEmpty(TargetMachine))
            {
                throw new System.Exception("Invalid TargetMachine");
            }

            string multiMachineResourceName = TargetMachine + "Config";
            TextAsset configJsonAsset = Resources.Load<TextAsset>(multiMachineResourceName);
            if (configJsonAsset == null || string.IsNullOrEmpty(configJsonAsset.text))
            {
                throw new System.Exception("Bad Resource Name: " + multiMachineResourceName);
            }

            MultiMachineConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<MultiMachineConfig>(configJsonAsset.text);
            if (MultiMachineConfig == null)
            {
                throw new System.NullReferenceException("Deserialized " + multiMachineResourceName + " to null");
            }

            if (MultiMachineConfig.GetMachineNames().Length <= 0)
            {
                throw new System.Exception("No machines defined");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to load and parse MultiMachineConfig: " + e.Message);
            Application.LoadLevel("LobbyLoader");
            return;
        }

        StartCoroutine(LoadMachines());
    }

    private IEnumerator LoadMachines()
    {
        string[] machineNames = MultiMachineConfig.GetMachineNames();
        int machinesToLoad = machineNames.Length;

        // There is one segment for the prefab, one per machine for configs and one per machine for
        // creating machines. For example, 3 names give 7 segments of about 0.143 each.
        int loadingSegments = machinesToLoad * 2 + 1;
        float segmentSize = 1f / loadingSegments;

        ResourceRequest request = null;
        string machinePrefabName = TargetMachine + "Machine";
        request = Resources.LoadAsync<GameObject>(machinePrefabName);
        while (!request.isDone)
        {
            LoadingBar.Value = segmentSize * request.progress;
            yield return null;
        }

        if (request.asset == null)
        {
            Debug.LogError("Failed to load machine prefab " + machinePrefabName);
            Application.LoadLevel("LobbyLoader");
            yield break;
        }

        GameObject machinePrefab = request.asset as GameObject;
        LoadingBar.Value = segmentSize;

        string[] uniqueMachines = machineNames.Distinct().ToArray();
        for (int i = 0; i < uniqueMachines.Length; ++i)
        {
            string name = uniqueMachines[i];
            string configName = name + "_config_new";
            request = Resources.LoadAsync(configName);
            while (!request.isDone)
            {
                // Config i fills segment i+1. With 7 segments, i = 0 and request progress 0.5, the
                // bar reads 1/7 + 0.5/7 ≈ 0.214.
                LoadingBar.Value = (i + 1) * segmentSize + segmentSize * request.progress;
                yield return null;
            }

            if (request.asset == null)
            {
                Debug.LogError("Failed to load machine config: " + configName);
                Application.LoadLevel("LobbyLoader");
                    yield break;
            }

            TextAsset textAsset = (TextAsset)request.asset;
            using (MemoryStream configStream = new MemoryStream(textAsset.bytes))
            {
                SingleLineSlotConfig config = new SingleLineSlotConfig(configStream);
                SlotConfigMap[name] = config;
                config.AllowDuplicateResultsForLosses = true;
            }
        }

        List<SingleLineSlotMachine> machines = new List<SingleLineSlotMachine>();
        foreach (string machineName in machineNames)
        {
            Debug.Log("Creating Machine: " + machineName);
            machines.Add(new SingleLineSlotMachine(SlotConfigMap[machineName]));
            // After k machines are created the bar is (n + 1 + k) segments. With n = 3 and k = 3
            // that is 7/7, a full bar.
            LoadingBar.Value = (machinesToLoad + 1) * segmentSize + machines.Count * segmentSize;
            yield return null;
        }

        MultiSlotView slotView = Instantiate(machinePrefab.GetComponent<MultiSlotView>()) as MultiSlotView;
        if (slotView == null)
        {
            Debug.LogError("Failed to instantiate MultiSlotView in multi-machine prefab: " + machinePrefabName);
            Application.LoadLevel("LobbyLoader");
            yield break;
        }

        UILogic UI = GameObject.FindObjectOfType<UILogic>();
        // Instantiate runs MultiSlotView.Awake, which builds its own GameLogic from serialized
        // assets. This assignment replaces that logic before the view's Start wires UI events to
        // it.
        slotView.GameLogic = new MultiGameLogic(MultiMachineConfig, machines, UI);

        yield return new WaitForEndOfFrame();

        // Deactivates the loader only after the frame has rendered with the new view in place.
        gameObject.SetActive(false);

        ChallengeManager.Instance.OnEnterMachine(TargetMachine);

        yield return null;
    }
}
