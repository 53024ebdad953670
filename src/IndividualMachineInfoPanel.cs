/*
 * Fills text meshes with credit-formatted payout amounts. Each serialized entry names a payout
 * key, and Init looks that key up in the config's payouts. Entries with no matching payout keep
 * their current text.
 */
using System;
using UnityEngine;

public class IndividualMachineInfoPanel : MonoBehaviour
{
	[Serializable]
	public class PayoutEntry
	{
		public string Key;
		public tk2dTextMesh TextMeshes;
	}

	public PayoutEntry[] PayoutTextMeshes;

	private void Start()
	{

	}

	public void Init(Engine.SlotConfig config)
	{
		if (PayoutTextMeshes != null)
		{
			int count = 0;
			foreach (PayoutEntry payoutTextMesh in PayoutTextMeshes)
			{
				if (payoutTextMesh != null)
				{
					Engine.Payout payout = config.Payouts.Find((t) => t.Key == payoutTextMesh.Key);
					if (payout != null)
					{
						payoutTextMesh.TextMeshes.text = Util.CreditFormat(payout.Amount);
					}
				}
				count++;
			}
		}
	}
}
