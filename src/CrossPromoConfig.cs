/*
 * Downloads a versioned, platform-specific cross-promotion config over HTTP, turns its "Campaigns"
 * list into CrossPromotionCampaign objects and sorts them by priority. LoadFromWeb is a coroutine:
 * it resets Campaigns and Loaded, waits for the request, then passes the deserialized dictionary
 * to PopulateConfigData, which calls ParseCampaign for each entry. Each campaign's promos are
 * bucketed by their Grouping number and stored as a list of groups in ascending key order. Loaded
 * becomes true only when PopulateConfigData reaches its end, so a failed download or missing data
 * leaves Loaded false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using UnityEngine.Networking;

public class CrossPromoConfig
{
    /// <summary>
    /// Part of the download path, and also sent as "version" in the view and click stat events.
    /// </summary>
    public const string ConfigVersion = "2";

    public const string ConfigName = "XPromo.txt";

    /// <summary>
    /// Replaced by an empty list at the start of each LoadFromWeb, and PopulateConfigData appends
    /// to it. PopulateConfigData therefore needs LoadFromWeb to have created the list first; before
    /// that, Campaigns is null.
    /// </summary>
    public List<CrossPromotionCampaign> Campaigns { get; private set; }

    public bool Loaded { get; private set; }

    public IEnumerator LoadFromWeb()
    {
        Campaigns = new List<CrossPromotionCampaign>();
        Loaded = false;
        // Whole seconds since the Unix epoch, appended as the "t" query parameter so the request
        // URL changes each second.
        var timestamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        // Built as base + "/CrossPromos/" + ConfigVersion + "/" + platform string + "XPromo.txt".
        // The platform string joins the file name with no separator.
        var remotePath = PlatformConstants.REMOTE_BASE + "/CrossPromos/" + ConfigVersion + '/' + Util.GetPlatformString() + ConfigName + "?t=" + timestamp;
        using (var remoteFile = UnityWebRequest.Get(remotePath))
        {
            // Yields until the request finishes, so the code below runs on a later frame.
            yield return remoteFile.Send();

            // When the result is null, PopulateConfigData is skipped and Loaded stays false.
            var onWebConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, string.Empty);
            if (onWebConfigObject != null)
            {
                // An exception thrown while populating is logged and not rethrown, so the
                // coroutine still ends normally with Loaded false.
                try
                {
                    PopulateConfigData(onWebConfigObject);
                }
                catch (Exception e)
                {
                    Debug.LogError("failed to PopulateConfigData: " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Returns early without setting Loaded when there is no "Campaigns" key. A value that is
    /// present but is not a list still reaches Loaded = true, with no campaigns.
    /// </summary>
    public void PopulateConfigData(Dictionary<string, object> configObject)
    {
        if (!configObject.ContainsKey("Campaigns"))
        {
            return;
        }

        var campaigns = configObject["Campaigns"] as List<object>;
        if (campaigns != null)
            foreach (var campaign in campaigns)
            {
                var campaignConfig = campaign as Dictionary<string, object>;
                // Each campaign is parsed in its own try block. A malformed entry is logged and
                // skipped while the rest still load, for example an unknown Mode name that makes
                // Enum.Parse throw.
                try
                {
                    ParseCampaign(campaignConfig);
                }
                catch (Exception e)
                {
                    Debug.LogError("failed to ParseCampaign:" + e.Message);
                }
            }

        // Sorts ascending by Priotity, so the lowest number comes first. CrossPromotionManager
        // walks Campaigns in this order and takes the first campaign that yields a promo. For
        // example, priorities 5, 1, 3 are tried as 1, 3, 5.
        if (Campaigns.Count > 1)
        {
            Campaigns.Sort(delegate(CrossPromotionCampaign a, CrossPromotionCampaign b) { return a.Priotity.CompareTo(b.Priotity); });
        }

        Loaded = true;
    }

    /// <summary>
    /// Id, Priority and CrossPromos are required, and a missing one silently drops the campaign.
    /// Mode defaults to Single and is parsed case-insensitively. ClickLimit defaults to 0, which
    /// turns click counting off. TimeLimit is in hours and defaults to 0, which turns the view
    /// timer off. Conditions defaults to empty.
    /// </summary>
    private void ParseCampaign(Dictionary<string, object> campaignConfig)
    {
        if (campaignConfig == null 
            || !campaignConfig.ContainsKey("Id") 
            || !campaignConfig.ContainsKey("Priority") 
            || !campaignConfig.ContainsKey("CrossPromos"))
        {
            return;
        }

        var crossPromos = campaignConfig["CrossPromos"] as List<object>;
        if (crossPromos == null)
        {
            return;
        }

        var campaign = new CrossPromotionCampaign
        {
            Id = campaignConfig["Id"] as string,
            Mode = (campaignConfig.ContainsKey("Mode") && !string.IsNullOrEmpty(campaignConfig["Mode"] as string))
                        ? (CampaignMode)Enum.Parse(typeof(CampaignMode), (string)campaignConfig["Mode"], true) : CampaignMode.Single,
            Priotity = Convert.ToInt32(campaignConfig["Priority"]),
            ClickLimit = campaignConfig.ContainsKey("ClickLimit") ? Convert.ToInt32(campaignConfig["ClickLimit"]) : 0,
            TimeLimit = TimeSpan.FromHours(campaignConfig.ContainsKey("TimeLimit") ? Convert.ToSingle(campaignConfig["TimeLimit"]) : 0),
            Conditions = campaignConfig.ContainsKey("Conditions") ? Condition.ParseConditions(campaignConfig["Conditions"] as List<object>, string.Empty) : new List<Condition>(),
        };

        // Maps each Grouping number to the promos that share it.
        var groupedPromoConfigs = new Dictionary<int, List<CrossPromotion>>();
        foreach (var crossPromo in crossPromos)
        {
            var crossPromoConfig = crossPromo as Dictionary<string, object>;

            // A promo needs Id, Placements, Url, Grouping and GameCode. Weight defaults to 100 and
            // Conditions to an empty list.
            if (crossPromoConfig == null
                || !crossPromoConfig.ContainsKey("Id")
                || !crossPromoConfig.ContainsKey("Placements")
                || !crossPromoConfig.ContainsKey("Url")
                || !crossPromoConfig.ContainsKey("Grouping")
                || !crossPromoConfig.ContainsKey("GameCode"))
            {
                continue;
            }

            var promo = new CrossPromotion
            {
                Id = crossPromoConfig["Id"] as string,
                Url = crossPromoConfig["Url"] as string,
                Grouping = Convert.ToInt32(crossPromoConfig["Grouping"]),
                Weight = crossPromoConfig.ContainsKey("Weight") ? Convert.ToSingle(crossPromoConfig["Weight"]) : 100,
                GameCode = crossPromoConfig["GameCode"] as string,
                Conditions = crossPromoConfig.ContainsKey("Conditions") ? Condition.ParseConditions(crossPromoConfig["Conditions"] as List<object>, string.Empty) : new List<Condition>(),
                Placements = new Dictionary<CrossPromotion.Placement, string>(),
                Campaign = campaign
            };

            // A promo whose GameCode equals PlatformConstants.APP_PREFIX is skipped before its
            // placements are parsed.
            if (promo.GameCode == PlatformConstants.APP_PREFIX)
            {
                continue;
            }

            var placements = crossPromoConfig["Placements"] as Dictionary<string, object> ?? new Dictionary<string, object>();
            foreach (var placement in placements)
            {
                // Placement keys are matched to the enum case-insensitively. An unknown key
                // throws, and the caller's catch then drops the whole campaign, not only this
                // promo.
                var p = (CrossPromotion.Placement)Enum.Parse(typeof(CrossPromotion.Placement), placement.Key, true);
                promo.Placements[p] = placement.Value as string;
            }

            if (!groupedPromoConfigs.ContainsKey(promo.Grouping))
            {
                groupedPromoConfigs[promo.Grouping] = new List<CrossPromotion>();
            }

            groupedPromoConfigs[promo.Grouping].Add(promo);
        }

        // Groups are ordered by ascending Grouping key and only that order is kept. For example,
        // groupings 10, 2, 7 become index 0 = 2, index 1 = 7 and index 2 = 10.
        var tmp = groupedPromoConfigs.ToList();
        tmp.Sort(delegate(KeyValuePair<int, List<CrossPromotion>> a, KeyValuePair<int, List<CrossPromotion>> b) { return a.Key.CompareTo(b.Key); });
        campaign.CrossPromos = tmp.Select(p => p.Value).ToList();

        // The campaign is added even when every promo was skipped, which leaves CrossPromos empty.
        Campaigns.Add(campaign);
    }
}
