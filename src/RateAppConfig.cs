/*
 * Rate-app settings: a fixed URL from the constructor, plus writable incentive amounts, a day
 * count and a level.
 */
using System;



[Serializable]
public class RateAppConfig
{
	public RateAppConfig(string url)
	{
		Url = url;
	}

    public string Url { get; private set; }
    public double CreditIncentive { get; set; }
	public double CreditReviewIncentive { get; set; }
	public int Days { get; set; }
    public int UserLevel { get; set; }
}
