/*
 * Shows one prize-walk token and its life cycle. SetValue writes a compact credit amount.
 * CoResolve marks the token resolved, hides its static symbol and spawns a resolving effect that
 * copies the token's number. Deactivate also marks it resolved but replaces any live effect with a
 * deactivating one, and Dissapear hides the whole object after a short delay. VfxInstance is
 * shared between these steps, so at most one effect stays attached.
 */
using Engine;
using Engine.Machine.M59.PrizeWalk;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using System;
using System.Collections;
using UnityEngine;
public class PrizeWalk59TokenView : PrizeWalk59ElementView
{
	public PrizeWalk59ElementType ElementType;

	public tk2dTextMesh NumberText;

	public GameObject StaticSymbol;

	public PrizeWalk59TokenVfxView ResolvingVfxPrefab;

	public PrizeWalk59TokenVfxView DeactivatingVfxPrefab;

	private PrizeWalk59TokenVfxView VfxInstance;

	public float ResolveDuration = 2f;

	public float DeactivateDuration = 0.5f;

	public bool IsResolved
	{
		get;
		private set;
	}

	public void SetValue(double value)
	{
		if (this.NumberText != null)
		{
			this.NumberText.text = this.CreditStringFor(value);
		}
	}

	/// <summary>
	/// Scales by powers of a thousand and keeps up to two decimals: 1234567 gives "1.23M". Rounding
	/// can reach the next unit's limit, so 999999 shows "1000K"; values of 1e15 and above show
	/// "BIG!".
	/// </summary>
	private string CreditStringFor(double value)
	{
		if (value < 1000.0)
		{
			return string.Format("{0:0.##}", value);
		}
		if (value < 1000000.0)
		{
			return string.Format("{0:0.##}K", value / 1000.0);
		}
		if (value < 1E+09)
		{
			return string.Format("{0:0.##}M", value / 1000000.0);
		}
		if (value < 1E+12)
		{
			return string.Format("{0:0.##}B", value / 1E+09);
		}
		if (value < 1E+15)
		{
			return string.Format("{0:0.##}T", value / 1E+12);
		}
		return "BIG!";
	}

	public IEnumerator CoResolve()
	{
		this.IsResolved = true;
		if (this.StaticSymbol != null)
		{
			this.StaticSymbol.SetActive(false);
		}
		if (this.ResolvingVfxPrefab != null)
		{
			this.VfxInstance = UnityEngine.Object.Instantiate<PrizeWalk59TokenVfxView>(this.ResolvingVfxPrefab);
			// Local position and scale are reset after parenting, so the effect sits centred on
			// the token at its own size.
			this.VfxInstance.transform.SetParent(base.transform);
			this.VfxInstance.transform.localPosition = Vector3.zero;
			this.VfxInstance.transform.localScale = Vector3.one;
			if (this.NumberText != null)
			{
				this.VfxInstance.SetNumberText(this.NumberText.text);
			}
		}
		yield return new WaitForSeconds(this.ResolveDuration);
		yield break;
	}

	public void Deactivate()
	{
		UnityEngine.Debug.Log(string.Concat(new object[]
		{
			">> Deactivate ",
			this.ElementType,
			" ",
			PointExtensions.ToPoint(base.transform.localPosition)
		}));
		this.IsResolved = true;
		if (this.StaticSymbol != null)
		{
			this.StaticSymbol.SetActive(false);
		}
		// The resolving effect is removed first, so it does not keep playing next to the
		// deactivating one.
		if (this.VfxInstance != null)
		{
			UnityEngine.Object.Destroy(this.VfxInstance.gameObject);
		}
		if (this.DeactivatingVfxPrefab != null)
		{
			this.VfxInstance = UnityEngine.Object.Instantiate<PrizeWalk59TokenVfxView>(this.DeactivatingVfxPrefab);
			this.VfxInstance.transform.SetParent(base.transform);
			this.VfxInstance.transform.localPosition = Vector3.zero;
			this.VfxInstance.transform.localScale = Vector3.one;
		}
	}

	public void Dissapear()
	{
		UnityEngine.Debug.Log(string.Concat(new object[]
		{
			">> Dissapear ",
			this.ElementType,
			" ",
			PointExtensions.ToPoint(base.transform.localPosition)
		}));
		base.StartCoroutine(this.CoDissapear());
	}

	private IEnumerator CoDissapear()
	{
		// Hides the token 0.3 after the call, using the same wait as WaitForSeconds.
		yield return new WaitForSeconds(0.3f);
		base.gameObject.SetActive(false);
		yield break;
	}
}
