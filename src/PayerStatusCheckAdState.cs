/// <summary>
/// On entry this state decides whether a placement goes on: it moves to AttemptFillAdState when its
/// own ShouldDisableAd returns false, and otherwise calls AbandonPlacement. ShouldDisableAd blocks
/// before the "Ftue_Has_Ended" flag is set and while the network is unavailable. With "AdRelief"
/// equal to 1, it applies the per-unit cooldown stored in AdReliefTimes. Wherever the ad would be
/// allowed after a cooldown ends, or with the experiment off, it returns the user's PayerStatus
/// instead, so payers are blocked on those paths. The first-use paths, a null map or an unseen
/// unit, return false whatever the payer status. The abandon message runs ShouldDisableAd a second
/// time.
/// </summary>
public class PayerStatusCheckAdState : AdState
{
	public PayerStatusCheckAdState(string source, string adUnitKey)
	: base(source, adUnitKey)
	{
	}

	override public void EnterState()
	{
		base.EnterState();

		bool shouldShowAd = !ShouldDisableAd(AdUnitKey);
		if (shouldShowAd)
		{
			StateMachine.TransitionTo(new AttemptFillAdState(AdSource, AdUnitKey));
		}
		else
		{
			AbandonPlacement("Placement.ShowToPayers: " + AdSource + " or (!Placement.ShowToPayers && !payerStatus): " + !ShouldDisableAd(AdUnitKey), AdUnitKey);
		}
	}

	private bool ShouldDisableAd(string adUnit)
	{
		Engine.User user = UserManager.Instance.User;
		bool payerStatus = user.Stats.PayerStatus;
		bool shouldNotShow = !Util.NetworkAvailable();

		if (!(user.HasFlag("Ftue_Has_Ended")) || shouldNotShow)
		{
			return true;
		}

		if (UserManager.Instance.GetExperiment("AdRelief") == 1)
		{
			var adReliefUnits = user.Stats.AdReliefTimes;
			if (adReliefUnits == null)
			{
				UserManager.Instance.User.Stats.AdReliefTimes = new System.Collections.Generic.Dictionary<string, System.DateTime>();
				return false;
			}

			if (!adReliefUnits.ContainsKey(adUnit))
			{
				UnityEngine.Debug.Log("ShouldDisableAd: AdReliefTimes does not have " + adUnit);
				UserManager.Instance.User.Stats.AdReliefTimes.Add(adUnit, System.DateTime.UtcNow);
				return false;
			}

			System.DateTime adReliefTS = UserManager.Instance.User.Stats.AdReliefTimes[adUnit];

			ConfigManager config = ConfigManager.Instance;
			var AdReliefConfig = config.AdReliefConfig;
			if (AdReliefConfig == null || !AdReliefConfig.ContainsKey(adUnit))
			{
				UnityEngine.Debug.Log("ShouldDisableAd: AdReliefConfig does not have " + adUnit);
				return true;
			}
			else
			{
				int adReliefMin = System.Convert.ToInt32(AdReliefConfig[adUnit]);
				System.DateTime adReliefDisabledUntilTS = adReliefTS.AddSeconds(adReliefMin);
				// Once the stored time plus the cool-down is in the past, the stamp moves to now.
				// The next ad is then blocked until stamp + cool-down, so the gap is
				// one cool-down: 300 gives 300 s.
				if (System.DateTime.Compare(adReliefDisabledUntilTS, System.DateTime.UtcNow) < 0
				    && AdReliefConfig.ContainsKey(adUnit))
				{
					UnityEngine.Debug.Log("ShouldDisableAd: Starting new Cooldown AdUnit: " + adUnit + ", TS: " + adReliefDisabledUntilTS.ToString());
					UserManager.Instance.User.Stats.AdReliefTimes[adUnit] = System.DateTime.UtcNow;
					return payerStatus;
				}
				else
				{
					return true;
				}

			}
		}
		return payerStatus;
	}
}
