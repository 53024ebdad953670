/*
 * Interstitial ad states that run on a StateMachine. AttemptLoadAdState checks the config, the
 * FTUE flag and the network, then enters LoadAdState. LoadAdState requests an ad and records a
 * loaded flag per unit in User.AdUnitLoadMap. A fill leads to FillSuccessfullAdState, which goes
 * idle, or, when reloading, straight to ShowMoPubAdState; a failure leads to FillFailedAdState,
 * which abandons the placement. AttemptFillAdState shows a unit only when its flag is true, and
 * ImpressionAdState clears the flag after a show, so each loaded ad is shown at most once. Every
 * handler attached to MoPubManager's static events in EnterState is detached again in ExitState.
 */
using Engine;
public class ShowAdState : AdState
{
  public ShowAdState(string source, string adUnitKey)
  : base(source, adUnitKey)
  {
  }

  /// <summary>
  /// With reload true the state moves straight to showing; otherwise it records the fill and goes
  /// idle until a later fill attempt.
  /// </summary>
  public void AdFilled(bool reload = false)
  {
    if (reload)
    {
      StateMachine.TransitionTo(new ShowMoPubAdState(AdSource, AdUnitKey));
    }
    else
    {
      StateMachine.TransitionTo(new FillSuccessfullAdState(AdSource, AdUnitKey));
    }
  }

  public void AdFillFailed(string error = "")
  {
    StateMachine.TransitionTo(new FillFailedAdState(AdSource, AdUnitKey, error));
  }

  public void AdImpression()
  {
    StateMachine.TransitionTo(new ImpressionAdState(AdSource, AdUnitKey));
  }
}


public class AttemptFillAdState : ShowAdState
{
  public AttemptFillAdState(string source, string adUnitKey)
  : base(source, adUnitKey)
	{}

	override public void EnterState()
	{
		base.EnterState();
		bool loaded = false;
		// A unit with no entry in the map counts as not loaded.
		if (UserManager.Instance.User.AdUnitLoadMap.ContainsKey(AdUnitKey))
		{
			loaded = UserManager.Instance.User.AdUnitLoadMap[AdUnitKey];
		}
		// When the unit is not loaded, this state makes no transition and stays in place.
		if (!string.IsNullOrEmpty(AdUnitKey) && loaded)
		{
			StateMachine.TransitionTo(new ShowMoPubAdState(AdSource, AdUnitKey));
		}

	}
}

public class ShowMoPubAdState : ShowAdState
{
	public ShowMoPubAdState(string source, string adUnitKey)
	: base(source, adUnitKey)
	{
	}

	override public void EnterState()
	{
		base.EnterState();
		// The handler is attached before the show call so that a shown event raised during the
		// call is caught. It reacts to any interstitial shown event, whichever unit raised it.
		MoPubManager.OnInterstitialShownEvent += MoPubListener_OnAdShown;
		MoPubAndroid.ShowInterstitialAd(AdUnitKey);
	}
	private void MoPubListener_OnAdShown(string adUnitId, string className)
	{
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			string Domain = string.Empty;
			Domain = AdManager.Instance.MoPubListener.GetInterstitialNetworkName(className);
			UnityEngine.Debug.Log("Mopub: ClassName: " + Domain);
			PivStatManager.Instance.LogEvent(
				"ads",
				"ad_impression",
				new System.Collections.Generic.Dictionary<string, object>()
				{
					{ "domain", Domain },
					{ "kingdom", AdSource },
					{ "phylum", "interstitial video" },
				});
		}
		UnityEngine.Debug.Log("OnInterstitialShownEvent: " + adUnitId);
		AdImpression();
	}

	override public void ExitState()
	{
		// The handler is detached first, so that no later shown event can call AdImpression on a
		// state that has already been left.
		MoPubManager.OnInterstitialShownEvent -= MoPubListener_OnAdShown;
		base.ExitState();
	}
}

/// <summary>
/// Derives from BaseState rather than AdState and keeps its own copies of the source, unit and
/// reload flag to pass on.
/// </summary>
public class AttemptLoadAdState : BaseState
{
	private bool Reload;
	private string AdSource;
	private string AdUnitKey;

	public AttemptLoadAdState(string source, string adUnitKey, bool reload = false)
	{
		Reload = reload;
		AdSource = source;
		AdUnitKey = adUnitKey;
	}

	override public void EnterState()
	{
		base.EnterState();

		bool shouldNotShow = !Util.NetworkAvailable();

		// All three must hold: a MoPub config exists, the FTUE flag is set, and the network is
		// available. Otherwise the state moves to LoadFailedAdState.
		if (AdPlatformConstants.GetConfig<MoPubConfig>() != null
		    && UserManager.Instance.User.HasFlag("Ftue_Has_Ended") && !shouldNotShow)
		{
			StateMachine.TransitionTo(new LoadAdState(AdSource, AdUnitKey, Reload));
		}
		else
		{
			StateMachine.TransitionTo(new LoadFailedAdState());
		}
	}
}

public class LoadAdState : ShowAdState
{
  private bool Reload;
  public LoadAdState(string source, string adUnitKey, bool reload = false)
  : base(source, adUnitKey)
  {
    Reload = reload;
  }

	override public void EnterState()
	{
		base.EnterState();
		// Both handlers are attached before the request so that a quick result is still received.
		MoPubManager.OnInterstitialLoadedEvent += MoPubListener_OnAdFilled;
		MoPubManager.OnInterstitialFailedEvent += MoPubListener_OnAdFillFailed;
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent(
				"ads",
				"ad_request",
				new System.Collections.Generic.Dictionary<string, object>()
				{ 
					{ "domain", "mopub" },
					{ "kingdom", AdSource },
					{ "phylum", "interstitial video" },
					{ "value4", AdUnitKey }
				});
		}
		MoPubAndroid.RequestInterstitialAd(AdUnitKey, string.Empty, string.Empty);

		// A false entry is added only when the key is missing, so a flag already set, such as a
		// fill recorded during the request, is not overwritten.
		if (!UserManager.Instance.User.AdUnitLoadMap.ContainsKey(AdUnitKey))
		{
			UserManager.Instance.User.AdUnitLoadMap.Add(AdUnitKey, false);
		}
	}

	private void MoPubListener_OnAdFillFailed(string adUnitId, string className, string error)
	{
		// The map is keyed by the adUnitId from the event, which is not compared with AdUnitKey;
		// the pipeline event below logs AdUnitKey instead.
		if (UserManager.Instance.User.AdUnitLoadMap.ContainsKey(adUnitId))
		{
			UserManager.Instance.User.AdUnitLoadMap[adUnitId] = false;
		}
		else
		{
			UserManager.Instance.User.AdUnitLoadMap.Add(adUnitId, false);
		}

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			string Domain = string.Empty;
			Domain = AdManager.Instance.MoPubListener.GetInterstitialNetworkName(className);
			UnityEngine.Debug.Log("Mopub: ClassName: " + Domain);
			// Unlike the other pipeline events, this one has no kingdom or phylum entry.
			PivStatManager.Instance.LogEvent(
				"ads",
				"ad_not_filled",
				new System.Collections.Generic.Dictionary<string, object>()
				{ 
					{ "domain", Domain },
					{ "value4", AdUnitKey },
					{ "value5", error }
				});
		}
		UnityEngine.Debug.Log("Mopub fill failed: " + adUnitId + ", Error: " + error);
		AdFillFailed(error);

	}

	private void MoPubListener_OnAdFilled(string adUnitId, string className)
	{
		if (UserManager.Instance.User.AdUnitLoadMap.ContainsKey(adUnitId))
		{
			UserManager.Instance.User.AdUnitLoadMap[adUnitId] = true;
		}
		else
		{
			UserManager.Instance.User.AdUnitLoadMap.Add(adUnitId, true);
		}

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			string Domain = string.Empty;
			Domain = AdManager.Instance.MoPubListener.GetInterstitialNetworkName(className);
			UnityEngine.Debug.Log("Mopub: ClassName: " + Domain);
			PivStatManager.Instance.LogEvent(
				"ads",
				"ad_fill",
				new System.Collections.Generic.Dictionary<string, object>()
				{
					{ "domain", Domain },
					{ "kingdom", AdSource },
					{ "phylum", "interstitial video" },
					{ "value4", AdUnitKey }
				});
		}
		UnityEngine.Debug.Log("Mopub fill succeeded; attempting to show now. AdUnitId: " + adUnitId);
		// The reload flag given to AttemptLoadAdState decides whether the fill leads straight to a
		// show.
		if (Reload)
		{
			AdFilled(true);
		}
		else
		{
			AdFilled(false);
		}
	}

  override public void ExitState()
  {
    MoPubManager.OnInterstitialLoadedEvent -= MoPubListener_OnAdFilled;
    MoPubManager.OnInterstitialFailedEvent -= MoPubListener_OnAdFillFailed;
    base.ExitState();
  }
}

public class FillSuccessfullAdState : AdState
{
	private int SuccessIndex;
	public FillSuccessfullAdState (string source, string adUnitKey)
	:base(source, adUnitKey)
	{
	}

	override public void EnterState()
	{
		// A fill goes straight to idle; a later AttemptFillAdState reads the flag set by the fill
		// handler and shows the ad.
		base.EnterState();
		StateMachine.TransitionTo(new IdleAdState());
	}
}

public class FillFailedAdState : AdState
{
  private string Error;
	public FillFailedAdState(string source, string adUnitKey, string error)
	:base(source, adUnitKey)
	{
		Error = error;
	}

	override public void EnterState()
	{
		base.EnterState();
		// The error text from the fill failure, possibly empty, is added to the abandon message.
		AbandonPlacement("Ad Failed to fill, Error Code: " + Error, AdUnitKey);
	}
}

public class ImpressionAdState : AdState
{
	private string Error;
	public ImpressionAdState(string source, string adUnitKey)
	:base(source, adUnitKey)
	{
	}

	override public void EnterState()
	{
		// The flag is cleared so the same ad is not shown twice; the unit must load again before
		// AttemptFillAdState will show it.
		if (UserManager.Instance.User.AdUnitLoadMap.ContainsKey(AdUnitKey))
		{
			UserManager.Instance.User.AdUnitLoadMap[AdUnitKey] = false;
		}
		else
		{
			UserManager.Instance.User.AdUnitLoadMap.Add(AdUnitKey, false);
		}

		base.EnterState();
		StateMachine.TransitionTo(new IdleAdState());

	}
}
