/*
 * Runs a pick bonus in which clickable items circle through a simulated cylinder, and each click
 * reveals the next prize from the spin's winning resources. DoSpin records stats and tournament
 * results for the full total first, then queues the bonus. StartPick starts a spawning coroutine.
 * A WaitForCountOperation sized to the resource count is incremented by OnItemPicked. EndPick
 * stops spawning and removes any leftover items, and the exit transition, music, UI updates and
 * cleanup follow. FixedUpdate moves each item in cylindrical coordinates and projects it to a
 * local position and scale. CycloneItems and SpawnedObjects are shared by the spawn, pick, despawn
 * and exit paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Holoville.HOTween;

using UnityEngine;

using Engine;

public class SimpleCashGrabMachine : SimpleMachineFeature
{
	/// <summary>
	/// Per-item motion state. FixedUpdate advances the cylindrical coordinates each physics step
	/// and rebuilds VirtualPosition from them.
	/// </summary>
	[Serializable]
	public class CycloneItem 
	{
		public CycloneItem(tk2dUIItem uiItem)
		{
			UIItem = uiItem;
		}

		public tk2dUIItem UIItem;
		public SpriteRenderer OptionalSpriteRenderer;
		public SkeletonAnimation OptionalSkeletonAnimation;

		public float CylindricalRadius;
		public float CylindricalY;
		public float CylindricalAngle;
		
		public float CylindricalYSpeed;
		public float CylindricalAngularSpeed;
		
		public Vector3 VirtualPosition;
	}
	
	public int PickableItemSpawnLimit = 10;
	/// <summary>
	/// These are the endpoints of the spawn delay, chosen by SpawnDelayCurve at the fill ratio.
	/// With a limit of 10 and 5 items, t is 0.5; if the curve returns 0.5, the delay is 0.6s.
	/// </summary>
	public float MinDelayBetweenItemSpawn = 0.2f;
	public float MaxDelayBetweenItemSpawn = 1f;

	public float TimeToWaitAfterEndBonus = 2;
	
	public Transform PickableItemParent;
	public tk2dUIItem PickableItemPrefab;	
	
	public GameObject LosePrefab;
	public GameObject WinPrefab;
	public GameObject BigWinPrefab;
	
	public CreditAmountTarget WinTotalDisplay;
	public float WinTotalCountUpDelay;
	public float WinTotalCountUpDuration;
	
	/// <summary>
	/// Items spawn at +CycloneSpawnY moving down or at -CycloneSpawnY moving up, and are removed
	/// once |y| exceeds CycloneLimitY. With the defaults, an item travels from 18 to past -20,
	/// which is 38 units at 1 unit/s, or about 38 seconds.
	/// </summary>
	public float CycloneMinRadius = 10f;
	public float CycloneMaxRadius = 20f;
	public float CycloneSpawnY = 18f;
	public float CycloneLimitY = 20f;
	public float CycloneAngularSpeed = 90f;
	public float CycloneYSpeed = -1f;

	/// <summary>
	/// The camera sits on the z axis. Its distance (60) is the focal length, so a point at virtual
	/// z=0 projects at scale 1.
	/// </summary>
	public Vector3 PerspectiveCameraPosition = new Vector3(0f, 0f, -60f);
	public float PerspectiveZScale = 0.1f;

	public AnimationCurve SpawnDelayCurve;
	/// <summary>
	/// Sampled with t mapping virtual z from -CycloneMaxRadius (nearest the camera, t=0) to
	/// +CycloneMaxRadius (farthest, t=1).
	/// </summary>
	public AnimationCurve CycloneTintCurve;
	public Color CycloneTintColor;

	/// <summary>
	/// Items currently in flight. Several loops remove from this list while walking it, so they
	/// iterate over ToList copies.
	/// </summary>
	[SerializeField]
	private List<CycloneItem> CycloneItems = new List<CycloneItem>();
	/// <summary>
	/// Every created item and win popup. Despawned items are removed from it, and OnExitMachine
	/// destroys whatever remains.
	/// </summary>
	private readonly List<GameObject> SpawnedObjects = new List<GameObject>();
	
	private PickIndependentBonusMachine PickMachine;
	private bool IsPickRunning;
	private WaitForCountOperation CountOperation;
	/// <summary>
	/// A copy of the spin's winning resources. Each pick dequeues the next one in order, whichever
	/// item was clicked.
	/// </summary>
	private Queue<Resource> WinningResources;
	private double TotalWinningsAmount;
	
	private Coroutine SpawnItemsCoroutine;
	
	public override void Init(ISlotMachine machine, SimpleMachineRoot root)
	{
		// Fails fast with InvalidOperationException unless the machine is a
		// PickIndependentBonusMachine, before the display is reset or the base is initialised.
		if (!(machine is PickIndependentBonusMachine)) {
			throw new InvalidOperationException("SimpleCashGrabMachine (View) must have a PickIndependentBunusMachine instance. Is the config correct?");
		}

		PickMachine = machine as PickIndependentBonusMachine;

		if (WinTotalDisplay != null) {
			WinTotalDisplay.SetAmount(0);
		}

		base.Init(machine, root);
	}

	/// <summary>
	/// Winnings are settled and saved before any item appears, so the picks only reveal an outcome
	/// already decided.
	/// </summary>
	public override void DoSpin(FeatureActionResult spin)
	{
		WinningResources = new Queue<Resource>(spin.Spin.Result.WinningResources);

		TotalWinningsAmount = TotalWinningsAmountFrom(WinningResources);
		
		GrantWinnings(UserManager.Instance.User);
		UpdateTournaments(UserManager.Instance.User);
		UserManager.Instance.Save(true);

		OperationQueue.Push(new LambdaOperation(StartPick));
		// Kept so OnItemPicked can increment it. Its target counts every winning resource,
		// including non-credit ones.
		OperationQueue.Push(CountOperation = new WaitForCountOperation(WinningResources.Count));
		OperationQueue.Push(new LambdaOperation(EndPick));

		OperationQueue.Push(new WaitOperation(TimeToWaitAfterEndBonus, false));
		OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
		
		OperationQueue.Push(new LambdaOperation(UpdateWinAmount));
		OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true), null, false));
		OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(), 3, spin.CurrentView.GetCurrentMusicMixer(), spin.CurrentView.ShouldLoopCurrentMusic()));
		OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
		OperationQueue.Push(new LambdaOperation(UpdateWinUI));
		
		// Runs last so FinalizeExitBonus happens after the transition, music and win UI have been
		// queued.
		OperationQueue.Push(new LambdaOperation(OnExitMachine));

		OperationQueue.Execute(false);
	}

	private double TotalWinningsAmountFrom(IEnumerable<Resource> winningResources)
	{
		// Only resources named exactly "Credits" count. For example, Credits 100, Credits 50 and
		// one other resource give 150.
		return winningResources.Where(res => res.Name.Equals("Credits")).Sum(res => res.Count);
	}

	private void UpdateTournaments(User user)
	{
		// All three checks must pass. The big-win flag compares the total against BigWinThreshold
		// times the bet: with a bet of 100 and a threshold of 10, the flag needs 1000 or more.
		if (user.HasTournamentForMachine(TournamentManager.GenerateTournamentName()) &&
		    user.HasTournamantStarted(TournamentManager.GenerateTournamentName()) &&
		    !user.HasTournamantExpired(TournamentManager.GenerateTournamentName())) 
		{
			user.RecordSpin(TournamentManager.GenerateTournamentName(), user.BetAmount, TotalWinningsAmount, 
				TotalWinningsAmount >= Root.GetSlotConfig().BigWinThreshold * user.BetAmount);
		}
	}

	private void GrantWinnings(User user)
	{
		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), TotalWinningsAmount);
		
		// A double division. A zero bet gives infinity, or NaN when winnings are also zero, and
		// NaN matches no tier below.
		double winMultiplier = TotalWinningsAmount / user.BetAmount;
		UserManager.Instance.User.Stats.TrackWinMultiplier(Root.GetMachineName(), winMultiplier);
		// Only the highest tier reached is recorded. With thresholds of 10, 25 and 50, a
		// multiplier of 30 logs MegaWin alone.
		if (winMultiplier >= Root.GetSlotConfig().UltraWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
		} else if (winMultiplier >= Root.GetSlotConfig().MegaWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
		} else if (winMultiplier >= Root.GetSlotConfig().BigWinThreshold) {
			StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
		}
	}

	private void UpdateWinAmount()
	{
		Root.UI.CurrentSlotMachineUI.WinAmount = this.TotalWinningsAmount;
	}

	private void UpdateWinUI()
	{
		if(Root.UI == null || Root.UI.CurrentSlotMachineUI == null) {
			return;
		}
		Root.Sound.Play(Sound.CreditsRollup, false, -1);
		Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2, false);
		Root.UI.CurrentSlotMachineUI.UpdateWin(TotalWinningsAmount, true, false, 2f);
	}

	private void OnExitMachine()
	{
		// Finalises before the spawned objects are destroyed. Clearing afterwards drops the
		// references to destroyed objects.
		this.FinalizeExitBonus(this.TotalWinningsAmount, true);

		foreach (var so in SpawnedObjects) {
			UnityEngine.Object.Destroy(so);
		}

		SpawnedObjects.Clear();
	}

	private void StartPick()
	{
		SpawnItemsCoroutine = StartCoroutine(CoSpawnItems());
	}
	
	private void EndPick()
	{
		// Stops spawning first. The remaining items are then despawned from a copy, because
		// DespawnCycloneItem edits CycloneItems.
		StopCoroutine(SpawnItemsCoroutine);
		SpawnItemsCoroutine = null;

		foreach (var item in CycloneItems.ToList()) {
			DespawnCycloneItem(item);
		}
	}
	
	public IEnumerator CoSpawnItems()
	{
		// Never exits on its own. EndPick ends it through StopCoroutine.
		while (true) {
			if (CycloneItems.Count < PickableItemSpawnLimit) {
				SpawnCycloneItem();
			}

			// The fill ratio of the spawn limit: the more items are in flight, the further along
			// SpawnDelayCurve the delay is taken.
			float t = (float)CycloneItems.Count / (float)this.PickableItemSpawnLimit;
			
			float delay = Mathf.Lerp(MinDelayBetweenItemSpawn, MaxDelayBetweenItemSpawn, this.SpawnDelayCurve.Evaluate(t));
			yield return new WaitForSeconds(delay);
		}
    }

    private void OnItemPicked(tk2dUIItem uiItem)
	{
		// Non-credit resources show no popup and add nothing to the display, but they still count
		// as a pick.
		var resource = WinningResources.Dequeue();
		double winAmount = 0;
		if (resource.Name == "Credits") {
			SpawnWinObject(uiItem.gameObject, resource.Count);
			winAmount = resource.Count;
			UpdateMultiplierDisplay(winAmount);
		}

		// Matched by UI item. The result is null if the item has already been despawned.
		var obj = CycloneItems.FirstOrDefault(c => c.UIItem == uiItem);
		if (obj != null) {
			DespawnCycloneItem(obj);				
		}

		CountOperation.IncrementCount();
	}


	private void UpdateMultiplierDisplay(double winAmount)
	{
		if (WinTotalDisplay != null) {
			float countUpTime = 1f;
			
			// Waits WinTotalCountUpDelay, then increments the display by this pick's amount over
			// WinTotalCountUpDuration.
			Sequence outroSequence = new Sequence();
			
			outroSequence.AppendInterval(WinTotalCountUpDelay);
			outroSequence.AppendCallback(() =>
				{
					if (WinTotalCountUpDuration > 0) {
						countUpTime = WinTotalCountUpDuration;
					}
					WinTotalDisplay.Increment(winAmount, true, WinTotalCountUpDuration);
				});
			outroSequence.Play();
		}
	}

	private tk2dUIItem SpawnCycloneItem()
	{
		// Without a prefab, nothing spawns. The coroutine keeps looping with t at 0.
		if (PickableItemPrefab == null) {
			return null;
		}

		tk2dUIItem cycloneItem = GameObject.Instantiate(PickableItemPrefab);

		CycloneItem item = new CycloneItem(cycloneItem);
		
		item.OptionalSpriteRenderer = cycloneItem.GetComponentInChildren<SpriteRenderer>();
		item.OptionalSkeletonAnimation = cycloneItem.GetComponentInChildren<SkeletonAnimation>();
		
		// Picks top or bottom with equal odds. The speed sign is then flipped so the item travels
		// toward the opposite end.
		int yDirection = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
		
		item.CylindricalY = this.CycloneSpawnY * yDirection;
		item.CylindricalRadius = UnityEngine.Random.Range(CycloneMinRadius, CycloneMaxRadius);
		// Angles from 90 to 270 degrees put the item on the half of the cylinder facing the camera
		// (virtual z ≤ 0).
		item.CylindricalAngle = UnityEngine.Random.Range(0f + 90, 180f + 90);
		item.CylindricalYSpeed = CycloneYSpeed * yDirection;
		item.CylindricalAngularSpeed = this.CycloneAngularSpeed;
		
		cycloneItem.transform.parent = PickableItemParent;

		SpawnedObjects.Add(cycloneItem.gameObject);
		CycloneItems.Add(item);
		
		// Unsubscribed in DespawnCycloneItem, so destroyed items leave no handler behind.
		cycloneItem.OnClickUIItem += OnItemPicked;

		return cycloneItem;
	}

	private void DespawnCycloneItem(CycloneItem cycloneItem)
	{
		SpawnedObjects.Remove(cycloneItem.UIItem.gameObject);
		CycloneItems.Remove(cycloneItem);
		cycloneItem.UIItem.OnClickUIItem -= OnItemPicked;
		UnityEngine.Object.DestroyObject(cycloneItem.UIItem.gameObject);
	}
	
	private void SpawnWinObject(GameObject itemObject, double winAmount)
	{
		// Receives the credit amount itself, so any win of 10 or more credits uses BigWinPrefab
		// when it is set.
		GameObject prefab = FindWinPrefabForMultiplier(winAmount);

		if (prefab == null) {
			return;
		}
		
		GameObject go = (GameObject)GameObject.Instantiate(prefab);
		// Parented without keeping world position, then placed in world space on the clicked item.
		go.transform.SetParent(PickableItemParent, false);
		go.transform.position = itemObject.transform.position;
		
		SpawnedObjects.Add(go);

		tk2dTextMesh[] textMesh = go.GetComponentsInChildren<tk2dTextMesh>();
		
		foreach (var tkMesh in textMesh) {
			// The amount is truncated to an int and formatted with group separators for the
			// current culture, so 1234.7 shows as 1,234 with en-US settings.
			tkMesh.text = string.Format("{0:N0}", (int)winAmount);
		}
	}
	
	private GameObject FindWinPrefabForMultiplier(double multiplier)
	{
		GameObject prefab = WinPrefab;
		if (multiplier >= 10) {
			if (BigWinPrefab != null) {
				prefab = BigWinPrefab;
			}
		}
		
		return prefab;
	}

	public void FixedUpdate()
	{
		// Tint reads the VirtualPosition from the previous step. On its first step, a new item
		// sits at the zero vector, so t is 0.5.
		foreach (var item in CycloneItems.ToList()) {
			
			ApplyCycloneItemVelocity(item);
			ApplyCycloneItemTint(item);

			if (Mathf.Abs(item.CylindricalY) > CycloneLimitY) {
				DespawnCycloneItem(item);
			}

			item.VirtualPosition = VirtualPositionFromCylindrical(
				item.CylindricalRadius, item.CylindricalAngle, item.CylindricalY);
			
			item.UIItem.transform.localPosition = ScreenPositionFromVirtual(item.VirtualPosition);
			item.UIItem.transform.localScale = Vector3.one * ScreenScaleAtVirtualPosition(item.VirtualPosition);

		}
	}
	
	/// <summary>
	/// A pinhole projection. Virtual (10,0,0) lies 60 units from the camera and lands at x=10.
	/// Virtual (10,0,20) lies 80 units away and lands at x=7.5.
	/// </summary>
	private Vector3 ScreenPositionFromVirtual(Vector3 virtualPosition)
	{
		var worldPosition = (virtualPosition - PerspectiveCameraPosition);
		
		float zFactor = -PerspectiveCameraPosition.z;
		
		Vector3 screenPosition = new Vector3(worldPosition.x * zFactor / worldPosition.z,
			worldPosition.y * zFactor / worldPosition.z,
			(virtualPosition.z / zFactor) * PerspectiveZScale);
		
		return screenPosition;
	}

	private float ScreenScaleAtVirtualPosition(Vector3 virtualPosition)
	{
		var worldPosition = (virtualPosition - PerspectiveCameraPosition);
		
		float zFactor = -PerspectiveCameraPosition.z;

		// Distance 60 gives scale 1. A point at virtual z=-20 is 40 units away and scales by 1.5;
		// one at z=20 is 80 units away and scales by 0.75.
		float scale = zFactor / worldPosition.z;
		
		return scale;
	}
	
	private void ApplyCycloneItemVelocity(CycloneItem item)
	{
		// Uses the machine-wide angular speed in degrees per second. At 90°/s and a 0.02s step,
		// the item turns 1.8°.
		item.CylindricalAngle += this.CycloneAngularSpeed * Time.fixedDeltaTime;
		item.CylindricalY += item.CylindricalYSpeed * Time.fixedDeltaTime;
	}

	private void ApplyCycloneItemTint(CycloneItem item)
	{
		// A radius of 20 with z at -20 gives t=0, and z at 20 gives t=1.
		float t = 0.5f * (1f + item.VirtualPosition.z/ this.CycloneMaxRadius);
		
		if (item.OptionalSkeletonAnimation != null) {
			item.OptionalSkeletonAnimation.overrideVertexColor = true;
			item.OptionalSkeletonAnimation.vertexColor = Color.Lerp(Color.white, this.CycloneTintColor, this.CycloneTintCurve.Evaluate(t));
		}
		
		if (item.OptionalSpriteRenderer != null) {
			item.OptionalSpriteRenderer.color = Color.Lerp(Color.white, this.CycloneTintColor, this.CycloneTintCurve.Evaluate(t));
		}
	}

	private static Vector3 VirtualPositionFromCylindrical(float radius, float angle, float y)
	{
		// Angle 0 puts the point at z=+radius, farthest from the camera. Angle 180 puts it at
		// z=-radius, nearest.
		return new Vector3(radius * Mathf.Sin(angle * Mathf.Deg2Rad), y, radius * Mathf.Cos(angle * Mathf.Deg2Rad));
	}

	public void OnEnable()
	{
		if (WinTotalDisplay != null) {
			WinTotalDisplay.SetAmount(0);
		}

		ChangeSnapshot();
	}
}
