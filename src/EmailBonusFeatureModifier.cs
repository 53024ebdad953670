/*
 * Holds lobby card, banner and click-prefab names, plus a sweepstakes event built from a config
 * dictionary. The constructor registers that event in the shared sweepstakes manager's list. If
 * the list is null it is created first, so each constructed instance adds exactly one entry.
 */
using System.Collections.Generic;

public class EmailBonusFeatureModifier : Modifier
{
	public SweepstakesEvent Sweepstakes;
	public string SweepstakesName;
	public string LobbyCard;
	public string Banner;
	public string PrefabToLoadOnClick;

	public const string ConfigKey = "SweepstakesWatermark";

	public EmailBonusFeatureModifier(string lobbyCard, string banner, string prefabToLoadOnClick, string sweepstakesName, Dictionary<string, object> sweepstakes)
	{
		LobbyCard = lobbyCard;
		Banner = banner;
		PrefabToLoadOnClick = prefabToLoadOnClick;
		Sweepstakes = SweepstakesEvent.BuildFromConfig(sweepstakes);
		SweepstakesName = sweepstakesName;
		if (SweepstakesMananger.Instance.Sweepstakes == null)
		{
			SweepstakesMananger.Instance.Sweepstakes = new List<SweepstakesEvent>();
			SweepstakesMananger.Instance.Sweepstakes.Add(Sweepstakes);
		}
		else
		{
			SweepstakesMananger.Instance.Sweepstakes.Add(Sweepstakes);
		}
	}

	/// <summary>
	/// Returns the same text as ConfigKey.
	/// </summary>
	public string GetBonusType()
	{
		return "SweepstakesWatermark";
	}
}
