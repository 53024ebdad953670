/*
 * Shows BaseSprite on start if the last spin was on the primary machine or a jackpot was caught,
 * and FreeSpinSprite otherwise.
 */
using UnityEngine;
using Engine;


public class SimpleFishingBonusTransition : MonoBehaviour
{
	public SimpleFishingMachine FishingBonus;
	
	public tk2dSprite TextSprite;
	
	public string BaseSprite;
	public string FreeSpinSprite;

	private void Start()
	{
		var isBaseSpin = FishingBonus.Root.LastSpinResult.IsPrimaryMachine || FishingBonus.JackpotCaught;
		
		TextSprite.SetSprite(isBaseSpin ? BaseSprite : FreeSpinSprite);
	}
}
