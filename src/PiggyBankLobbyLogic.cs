/*
 * Drives the lobby piggy bank button: its icon, a stack of coin sprites that fills as the piggy
 * bank's credit grant grows, a tooltip, and a click that queues the collect dialog. Start sets
 * this up only when the "PiggyBank" experiment is 1, and the order matters. CreateCoinStack builds
 * the coins and their positions, UpdateCurrentPiggyBank turns the position count into credit
 * breakpoints, and UpdateCoinStack shows each coin whose breakpoint the balance exceeds. The coin
 * list, positions and breakpoints are shared fields filled in that order, and each later step does
 * nothing if an earlier one left its list null.
 */
using System.Collections.Generic;
using UnityEngine;

public class PiggyBankLobbyLogic : MonoBehaviour
{
	public tk2dUIItem PiggyBankButton;
	public tk2dSprite PiggyIcon;
	public GameObject PiggyBankCoins;
	public GameObject PiggyBankCoinPrefab;
	public Transform PiggyBankTooltipPosition;
	public PiggyBankTooltip PiggyBankTooltipPrefab;
	public PiggyBankTooltip PiggyBankTooltipInstance { get; private set; }
	private List<GameObject> m_piggyBankCoinStack;
	private List<Vector3> m_piggyBankCoinStackPositions;
	private List<double> m_piggyBankCoinStackBreakpoints;
	private UILogic m_ui;
	
	void Start()
	{
		m_ui = FindObjectOfType<UILogic>();

		if (PiggyBankButton == null)
		{
			// With no button, nothing is set up, not even the tooltip.
			return;
		}
		if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
		{
			PiggyBankButton.OnClick += PiggyBankButton_OnClick;
			CreateCoinStack();
			UpdateCurrentPiggyBank();
			UpdateCoinStack();
		}
		else
		{
			PiggyBankButton.gameObject.SetActive(false);
		}
		// The tooltip is built even when the experiment hides the button.
		if (PiggyBankTooltipPrefab == null)
		{
			return;
		}
		PiggyBankTooltipInstance = Instantiate(PiggyBankTooltipPrefab) as PiggyBankTooltip;
		PiggyBankTooltipInstance.gameObject.SetActive(false);
		// After reparenting under the button's parent, the tooltip copies the marker's local
		// position and resets its scale to 1.
		PiggyBankTooltipInstance.transform.parent = PiggyBankButton.transform.parent;
		PiggyBankTooltipInstance.transform.localPosition = PiggyBankTooltipPosition.localPosition;
		PiggyBankTooltipInstance.transform.localScale = new Vector3(1f, 1f, 1f);
	}
	
	public void CreateCoinStack()
	{
		// Hardcoded coin locations.
		if (PiggyBankCoinPrefab == null)
		{
			return;
		}
		
		// A scene that holds an HTML5SlotLoader places the coins at mirrored heights, as shown
		// below.
		bool html = false;
		if (FindObjectOfType<HTML5SlotLoader>() != null)
		{
			html = true;
		}

		// The 39 positions are listed from the lowest y upward, so coins revealed in index order
		// fill the stack from the bottom.
		m_piggyBankCoinStackPositions = new List<Vector3>()
		{
			new Vector3(4.7f, -1.4f, 1f),
			new Vector3(5.4f, -1.3f, 1f),
			new Vector3(4f, -1.3f, 1f),
			new Vector3(4.7f, -1.2f, 1f),
			new Vector3(4.15f, -1.2f, 1f),
			new Vector3(5.2f, -1.2f, 1f),
			new Vector3(4.4f, -1.1f, 1f),
			new Vector3(4.7f, -1.1f, 1f),
			new Vector3(5.1f, -1.1f, 1f),
			new Vector3(4.5f, -1f, 1f),
			new Vector3(4.9f, -1f, 1f),
			new Vector3(4.6f, -0.9f, 1f),
			new Vector3(4.9f, -0.9f, 1f),
			new Vector3(4.7f, -0.8f, 1f),
			new Vector3(4.5f, -0.7f, 1f),
			new Vector3(4.7f, -0.6f, 1f),
			new Vector3(4.8f, -0.5f, 1f),
			new Vector3(4.7f, -0.4f, 1f),
			new Vector3(4.5f, -0.7f, 1f),
			new Vector3(4.7f, -0.6f, 1f),
			new Vector3(4.9f, -0.5f, 1f),
			new Vector3(4.7f, -0.4f, 1f),
			new Vector3(4.4f, -0.7f, 1f),
			new Vector3(4.7f, -0.6f, 1f),
			new Vector3(4.8f, -0.5f, 1f),
			new Vector3(4.7f, -0.4f, 1f),
			new Vector3(4.7f, -0.3f, 1f),
			new Vector3(4.5f, -0.2f, 1f),
			new Vector3(4.7f, -0.1f, 1f),
			new Vector3(4.8f, 0f, 1f),
			new Vector3(4.7f, 0.1f, 1f),
			new Vector3(4.5f, 0.2f, 1f),
			new Vector3(4.7f, 0.3f, 1f),
			new Vector3(4.9f, 0.4f, 1f),
			new Vector3(4.7f, 0.5f, 1f),
			new Vector3(4.4f, 0.6f, 1f),
			new Vector3(4.7f, 0.7f, 1f),
			new Vector3(4.8f, 0.8f, 1f),
			new Vector3(4.7f, 0.9f, 1f)
		};

		m_piggyBankCoinStack = new List<GameObject>();
		foreach (Vector3 coinStackPosition in m_piggyBankCoinStackPositions)
		{
			GameObject coinInstance = Instantiate(PiggyBankCoinPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (coinInstance == null)
			{
				continue;
			}
			coinInstance.transform.parent = PiggyBankCoins.transform;
			if (html)
			{
				// In the HTML5 case y is made positive, so a coin listed at y -1.4 is placed at
				// 1.4.
				coinInstance.transform.localPosition = new Vector3(coinStackPosition.x, Mathf.Abs(coinStackPosition.y), coinStackPosition.z);
			}
			else
			{
				coinInstance.transform.localPosition = coinStackPosition;
			}
			coinInstance.transform.localScale = new Vector3(1f, 1f, 1f);
			m_piggyBankCoinStack.Add(coinInstance);
		}
	}
	
	public void UpdateCurrentPiggyBank()
	{
		PiggyBank piggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
		if (piggyBank == null)
		{
			if (PiggyBankButton != null)
			{
				PiggyBankButton.gameObject.SetActive(false);
			}
		}
		else
		{
			UpdateCurrentPiggyBankImage();
			// The cutoff of the second-to-last contribution tier is the amount that fills the
			// stack; this needs at least two tiers.
			double OverflowedPiggyBankMoney = piggyBank.PiggyBankContributions[piggyBank.PiggyBankContributions.Count - 2].Cutoff;
			m_piggyBankCoinStackBreakpoints = new List<double>();
			if (m_piggyBankCoinStackPositions != null)
			{
				// Splits that amount evenly: a cutoff of 3900 over 39 positions gives breakpoints
				// of 100, 200, and so on up to 3900.
				double coinStackBreakPointRange = OverflowedPiggyBankMoney / m_piggyBankCoinStackPositions.Count;
				for (int i = 0; i < m_piggyBankCoinStackPositions.Count; ++i)
				{
					m_piggyBankCoinStackBreakpoints.Add(coinStackBreakPointRange * (i + 1));
				}
			}
		}
	}

	public void UpdateCurrentPiggyBankImage()
	{
		PiggyBank piggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
		if (piggyBank == null)
		{
			return;
		}
		if (PiggyIcon != null)
		{
			// A full piggy bank uses the sprite named by the bank's image name with "_full" added.
			if (IsPiggyBankFull())
			{
				PiggyIcon.SetSprite(piggyBank.ImgName + "_full");
			}
			else
			{
				PiggyIcon.SetSprite(piggyBank.ImgName);
			}
		}
	}

	public void UpdateCoinStack()
	{
		PurchasePackage piggyBankPackage = PiggyBankManager.Instance.GetCurrentPiggyBankPackage();
		if (piggyBankPackage == null)
		{
			return;
		}
		// The current balance is the "Credits" grant value of the piggy bank package.
		double piggyBankBalance = piggyBankPackage.GetGrantValue("Credits");
		if (m_piggyBankCoinStackBreakpoints != null && m_piggyBankCoinStack != null)
		{
			for (int coinIndex = 0; coinIndex < m_piggyBankCoinStackBreakpoints.Count; ++coinIndex)
			{
				if (m_piggyBankCoinStack[coinIndex].gameObject != null)
				{
					// A coin shows only when the balance is strictly above its breakpoint. With
					// breakpoints of 100 each, a balance of 250 shows the first two coins and a
					// balance of exactly 200 shows one.
					m_piggyBankCoinStack[coinIndex].gameObject.SetActive(piggyBankBalance > m_piggyBankCoinStackBreakpoints[coinIndex]);
				}
			}
		}
	}

	private void PiggyBankButton_OnClick()
	{
		PiggyBankCollectDialog dialog = m_ui.DialogManager.CreateDialog<PiggyBankCollectDialog>("PiggyBankCollectDialog", "DialogPrefabs/");					
		dialog.Init("main lobby");
		m_ui.DialogManager.Queue(dialog);
	}

	public bool IsPiggyBankFull()
	{
		return PiggyBankManager.Instance.IsPiggyBankFull();
	}
}
