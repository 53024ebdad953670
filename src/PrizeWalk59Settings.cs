/*
 * Holds the prefabs and timing values for the prize-walk board, set in the Unity inspector:
 * cursor, spinner, one token prefab per token kind, and the effect prefabs for credits, upgrades,
 * fire and life changes. The float fields are tuning values that the inspector can change from the
 * defaults given here.
 */
using UnityEngine;
public class PrizeWalk59Settings : MonoBehaviour
{
	public GameObject CursorPrefab;

	public PrizeWalk59SpinnerView SpinnerPrefab;

	[Space]
	public PrizeWalk59TokenView EndTokenPrefab;

	public PrizeWalk59TokenView LifeTokenPrefab;

	public PrizeWalk59TokenView CreditTokenPrefab;

	public PrizeWalk59TokenView UpgradeTokenPrefab;

	public PrizeWalk59TokenView FireTokenPrefab;

	[Space]
	public GameObject CreditVfxPrefab;

	public GameObject UpgradeVfxPrefab;

	public GameObject FireIdleVfxPrefab;

	public GameObject FireBreathVfxPrefab;

	[Space]
	public GameObject WinLifeVfxPrefab;

	public GameObject LoseLifeVfxPrefab;

	[Space]
	public float WinTotalCountUpDelay;

	public float WinTotalCountUpDuration = 1f;

	public float WinLifeDelayBeforeChange = 1f;

	public float WinLifeDelayAfterChange = 1f;

	public float LoseLifeDelayBeforeChange = 1f;

	public float LoseLifeDelayAfterChange = 1f;

	public float InitializeDelayPerColumn = 0.2f;

	public float InitializeDelayAfter = 0.5f;

	public float CollapseDelayAfter = 1f;

	public float MoveSpinnerDuration = 0.5f;

	public float MoveTokenDurationPerUnit = 0.2f;

	public float MoveCursorDuration = 0.5f;

	public float UpgradeTokenDelayAfter = 2f;

	public float FireTokenDelayAfterFlash1 = 1f;

	public float FireTokenDelayAfterFlash2 = 0.5f;

	public float FireFlashDelayPerUnit = 0.1f;
}
