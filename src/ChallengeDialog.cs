/// <summary>
/// Dialog base that exposes the key and name of its Challenge.
/// </summary>
public class ChallengeDialog : DialogView
{
	protected UILogic amh;

	protected Challenge Challenge;

	public string GetChallengeKey()
	{
		return this.Challenge.Key;
	}

	public string GetChallengeName()
	{
		return this.Challenge.ChallengeName;
	}
}
