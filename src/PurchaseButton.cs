/*
 * A selectable row in a purchase list. Setup fills in the credit amounts and cost and sets the
 * initial selection. A click reports the button's ID through OnSelected, and the Selected property
 * swaps the bar, checkbox and cost colour.
 */
using System;
using UnityEngine;

public class PurchaseButton : MonoBehaviour
{
	public event Action<string> OnSelected;

	public tk2dSlicedSprite Bar;
	public tk2dSprite Checkbox;
	public tk2dTextMesh Base;
	public tk2dTextMesh Percentage;
	public tk2dTextMesh Final;
	public tk2dTextMesh Cost;

	public string ID;

	bool selected = false;

	void Start()
	{
		GetComponent<tk2dUIItem>().OnClick += PurchaseButton_OnClick;
	}

	void PurchaseButton_OnClick()
	{
		// A click does not change Selected itself; a listener decides which button to select.
		if (OnSelected != null)
			OnSelected(ID);
	}

	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			selected = value;
			if (selected)
			{
				Bar.SetSprite("buy_bar_select");
				Checkbox.SetSprite("buy_check_yes");
				Cost.color = new Color(0.015f, 0.275f, 0.024f);
			}
			else
			{
				Bar.SetSprite("buy_bar_unselect");
				Checkbox.SetSprite("buy_check_no");
				Cost.color = new Color(0.43f, 0.184f, 0.03f);
			}
		}
	}

	public void Setup(string id, float baseAmount, float percent, float final, float cost, bool startSelected)
	{
		Base.text = Util.CreditFormat(baseAmount);
		Percentage.text = Util.CreditFormat(percent) + "% FREE";
		Final.text = Util.CreditFormat(final);
		// Cost is in cents, so 1999 shows as $19.99.
		Cost.text = "$" + Util.CreditFormat(cost / 100.0, false, false, Util.DecimalFormat.ShowDecimals, false);
		Base.Commit();
		Percentage.Commit();
		Final.Commit();
		Cost.Commit();

		ID = id;
		Selected = startSelected;
	}
}
