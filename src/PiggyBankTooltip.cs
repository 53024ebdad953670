/*
 * Pops up an info tooltip for a fixed time. ShowInfo scales the root from zero to full size and
 * sets a hide time, Update closes the tooltip once that time passes, and Hide closes it early.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using Holoville.HOTween.Core;

public class PiggyBankTooltip : MonoBehaviour
{
	public Transform ScaleFrom;
	public GameObject RootTooltip;
	public tk2dTextMesh InfoText;

	private const int ShowDurationSeconds = 3;

	/// <summary>
	/// Local clock time three seconds after the last ShowInfo call.
	/// </summary>
	private DateTime HideAtTime { get; set; }

	private Showing ShowType { get; set; }

	private void Awake()
	{
		ShowType = Showing.Nothing;
	}

	public void Hide()
	{
		if (ShowType == Showing.Nothing)
		{
			return;
		}

		CloseAnimation(null);
	}

	public void ShowInfo()
	{
		ShowType = Showing.Info;

		OpenAnimation();

		gameObject.SetActive(true);	

		HideAtTime = DateTime.Now + TimeSpan.FromSeconds( ShowDurationSeconds );
	}

	private void Update()
	{
		if (ShowType == Showing.Nothing)
		{
			return;
		}

		if (RootTooltip == null)
		{
			return;
		}

		if ( DateTime.Now >= HideAtTime )
		{
			CloseAnimation(null);
		}
	}


	private enum Showing
	{
		Nothing,
		Info
	}


	private void OpenAnimation()
	{
		RootTooltip.transform.localScale = new Vector3( 0, 0, 1 );
		HOTween.To( RootTooltip.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3( 1, 1, 1 )));
		
	}

	private void CloseAnimation( Action onComplete )
	{
		TweenParms parms = new TweenParms().Prop("localScale", new Vector3( 0, 0, 1 ));
		if ( onComplete != null )
		{
			parms.OnComplete( new TweenDelegate.TweenCallback( () => onComplete() ) );
		}
		
		// The tooltip only shrinks to zero scale over 0.16 seconds, and its object stays active.
		HOTween.To( RootTooltip.transform, 0.16f, parms );
		
		// Reset at once so that Update and Hide stop acting before the tween ends.
		ShowType = Showing.Nothing;
	}

}
