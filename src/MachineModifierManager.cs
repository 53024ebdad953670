/*
 * Loads the RTP modifier config and answers RTP modifier queries for each machine. Init
 * synchronously loads either the app-bundled copy or a newer disk copy. It then starts a coroutine
 * that fetches a compressed copy and then a plain copy from the web; each successful fetch
 * replaces the loaded data and the disk file. The parsed data is split into cohorts with
 * conditions and modifier cohorts keyed by the same names. GetRTPModifier picks the first cohort
 * whose conditions pass and finds that cohort's modifier for the machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class MachineModifierCohort {
	public const string ALL_MACHINES = "AllMachines";
	public string Name;
	public List< MachineModifier > MachineModifiers = new List< MachineModifier >();

	public void ParseMachineModifierCohortConfig(Dictionary< string, object > dataObject) {
		Name = dataObject.ContainsKey("CohortName") ? dataObject["CohortName"] as string : string.Empty;
		if( dataObject.ContainsKey( "Modifiers" ) ) {
			PopulateMachineModifiers( dataObject["Modifiers"] as List< object > );
		}
	}

	public void PopulateMachineModifiers( List< object > configObject ) {
		MachineModifiers = new List< MachineModifier >();
		// Each element is cast to a dictionary, so a non-dictionary entry throws
		// InvalidCastException.
		foreach( Dictionary< string, object > dataObject in configObject ) { 
			var machineModifier = new MachineModifier();
			machineModifier.ParseMachineModifierConfig( dataObject );
			MachineModifiers.Add( machineModifier );	
		}
	}

	/// <summary>
	/// An exact machine name match is returned at once; otherwise the last entry listing
	/// ALL_MACHINES is returned. With the entries [AllMachines] then [M1], M1 gets the second entry
	/// and M2 gets the first. With no match of either kind, the result is null.
	/// </summary>
	public MachineModifier GetMachineModifier( string machineName )
	{
		MachineModifier allModifier = null;
		foreach (var machineModifier in MachineModifiers) {
			if (machineModifier.MachineNames.Contains (machineName)) {
				return machineModifier;
			}

			if (machineModifier.MachineNames.Contains(ALL_MACHINES)) {
				allModifier = machineModifier;
			}
		}
		return allModifier;
	}
}

public class MachineModifierManager {
	public const string CONFIG_NAME = "MachineModifiers.txt";
	public const string CONFIG_NAME_TEMP = "MachineModifiersTemp.txt";
	public const string COMPRESSED_SUFFIX = ".gz";
	
	public static string CONFIG_LOADED_FROM;
	public static int CONFIG_VERSION;
	
	/// <summary>
	/// Holds -2 until PopulateConfigData first runs.
	/// </summary>
	protected static int lastLoadedVersion = -2;
    public static int LastLoadedVersion { get { return lastLoadedVersion; } }

	public bool Loaded = false;

	List< Cohort > m_cohorts = new List< Cohort >();
	List< MachineModifierCohort > m_MachineModifierCohorts = new List< MachineModifierCohort >();
	private static MachineModifierManager instance;
	public static MachineModifierManager Instance {
		get {
			if( instance == null ) {
				instance = new MachineModifierManager();
			}
			return instance;
		}
	}

	public float InterventionModifier;

	public void Init() {
		LoadFromDisk();
		UnityRunner.Instance.StartCoroutine(LoadFromWeb());
		// The intervention modifier is reset to zero after loading starts, so GetRTPModifier falls
		// through to events and cohorts until it is set.
		InterventionModifier = 0.0f;
	}

	public IEnumerator LoadFromWeb()
	{
		// Seconds since the Unix epoch, added as a query value so the request URL differs from one
		// second to the next.
		int timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds;

		using (var compressedFile = UnityWebRequest.Get(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + CONFIG_NAME + COMPRESSED_SUFFIX + "?t=" + timestamp))
		{
			yield return compressedFile.Send();
			var CompressedRTPConfigObject = Util.LoadCompressedConfigObjectFromWeb(compressedFile, CONFIG_NAME_TEMP);
			// A failed compressed download skips ahead, so the plain text file is still
			// tried.
			if (CompressedRTPConfigObject != null) {

			try {
				// The data is applied before the file work, so if the move fails, the new config
				// is already live while the disk copy stays old. The old file is deleted first
				// because File.Move throws when the target exists.
				PopulateConfigData (CompressedRTPConfigObject);
				CONFIG_LOADED_FROM = "CompressedWeb";
				CONFIG_VERSION = Util.GetVersionFromObject (CompressedRTPConfigObject);
				// replace the old one
				if (File.Exists (Application.persistentDataPath + "/" + CONFIG_NAME)) {
					File.Delete (Application.persistentDataPath + "/" + CONFIG_NAME);
				}
				File.Move (Application.persistentDataPath + "/" + CONFIG_NAME_TEMP, Application.persistentDataPath + "/" + CONFIG_NAME);
			} catch (Exception e) {
				UnityEngine.Debug.LogError("MachineModifierManager.cs compressedFile: " + e.Message);
			}
			}
		}

		// The plain file is fetched even when the compressed copy loaded; if it parses, it
		// overrides that data and the source tag.
		using (var remoteFile = UnityWebRequest.Get(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + CONFIG_NAME + "?t=" + timestamp))
		{
			yield return remoteFile.Send();
			var RTPConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, CONFIG_NAME_TEMP);
			if (RTPConfigObject == null) yield break;

			try {
				PopulateConfigData (RTPConfigObject);
				CONFIG_LOADED_FROM = "Web";
				CONFIG_VERSION = Util.GetVersionFromObject (RTPConfigObject);
				// replace the old one
				if (File.Exists (Application.persistentDataPath + "/" + CONFIG_NAME)) {
					File.Delete (Application.persistentDataPath + "/" + CONFIG_NAME);
				}
				File.Move (Application.persistentDataPath + "/" + CONFIG_NAME_TEMP, Application.persistentDataPath + "/" + CONFIG_NAME);
			} catch (Exception e) {
				UnityEngine.Debug.LogError("MachineModifierManager.cs regular txt: " + e.Message);
			}
		}
	}

	public void LoadFromDisk() {
		var appObject = Util.LoadDeserializedConfigObjectFromApp ("MachineModifiers");
		var diskObject = Util.LoadDeserializedConfigObjectFromDisk(CONFIG_NAME);
		// The disk copy is used only when it exists and is newer than the bundled copy; otherwise
		// the bundled config is loaded.
		if (diskObject != null && Util.IsNewerVersionThan(diskObject, appObject))
		{
			PopulateConfigData(diskObject);
			CONFIG_LOADED_FROM = "Disk";
			CONFIG_VERSION = Util.GetVersionFromObject (diskObject);
		}
		else
		{
			PopulateConfigData(appObject);
			CONFIG_LOADED_FROM = "App";
			CONFIG_VERSION = Util.GetVersionFromObject (appObject);
		}
	}

	/// <summary>
	/// Sections missing from the object keep their previous lists. The version is recorded and
	/// Loaded is set either way.
	/// </summary>
	public void PopulateConfigData(Dictionary< string, object > configObject) {
		if (configObject.ContainsKey ("Cohorts")) {
			PopulateCohortsConfigData (configObject ["Cohorts"] as List<object>);
		}
		if (configObject.ContainsKey ("MachineModifierCohorts")) {
			PopulateMachineModifierData (configObject ["MachineModifierCohorts"] as List<object>);
		}
		lastLoadedVersion = Util.GetVersionFromObject (configObject);
		Loaded = true;
	}

	public void PopulateCohortsConfigData( List< object > configObject ) {
		m_cohorts = new List< Cohort >();
		foreach( Dictionary< string, object > dataObject in configObject ) {
			var cohort = new Cohort();
			cohort.ParseCohortConfig( dataObject );
			m_cohorts.Add( cohort );	
		}
	}

	public void PopulateMachineModifierData( List< object > configObject ) {
		m_MachineModifierCohorts = new List< MachineModifierCohort >();
		foreach( Dictionary< string, object > dataObject in configObject ) {
			var machineModifierCohort = new MachineModifierCohort();
			machineModifierCohort.ParseMachineModifierCohortConfig( dataObject );
			m_MachineModifierCohorts.Add( machineModifierCohort );	
		}
	}

	/// <summary>
	/// Config order decides: the first cohort whose conditions Condition.AreConditionsValid accepts
	/// is returned, otherwise null.
	/// </summary>
	Cohort GetFirstValidCohort() {
		foreach( var cohort in m_cohorts ) {
			if( Condition.AreConditionsValid(cohort.Conditions) ) {
				return cohort;
			}
		}
		return null;
	}

	MachineModifierCohort GetFirstValidMachineModifierForCohort() {
		var cohort = GetFirstValidCohort();
		
		if (cohort == null)
		{
			return null;
		}
		
		// Only the first valid cohort is tried. If no modifier cohort shares its name, the result
		// is null even when a later valid cohort has one.
		var machineModifier = m_MachineModifierCohorts.FirstOrDefault(data => data.Name == cohort.Name);
		if( machineModifier != null ) {
			return machineModifier;
		}
		
		return null;
	}

	public float GetRTPModifier( string machineName ) {
		// The order of priority is intervention, then an active game event, then the cohort
		// config. Zero means unset at each step: intervention 0 and event 0.05 return 0.05. As a
		// result, no source can force 0 over a lower-priority one.
		if (InterventionModifier != 0.0f) {
			return InterventionModifier;
		}
		var eventRTP = GameEventManager.Instance.GetActiveModifierForMachine(machineName);
		if (eventRTP != 0.0f) {
			return eventRTP;
		}
		var machineModifierCohort = GetFirstValidMachineModifierForCohort();
		if (machineModifierCohort != null) {
			var mod = machineModifierCohort.GetMachineModifier(machineName);
			
			if (mod != null)
			{
				return mod.RTPModifier;
			}
			return 0.0f;
		}

		return 0.0f;
	}
}
