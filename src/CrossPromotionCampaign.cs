/*
 * A prioritised set of cross-promotions, with rules for choosing one and for retiring the campaign
 * for a user. GetCrossPromotion picks from CrossPromos, a list of groups tried in order starting
 * at a per-user offset that Mode may advance. CrossPromoClick and CrossPromoView count clicks and
 * elapsed time against ClickLimit and TimeLimit. Reaching either limit sets a "PromoInvalid_"
 * flag, which makes IsValid false from then on, and clears the campaign's stored counters.
 */
using System;
using System.Collections.Generic;
using Engine;
using System.Linq;
using UnityEngine;

public class CrossPromotionCampaign
{
    public string Id { get; set; }

    public CampaignMode Mode { get; set; }

    public int Priotity { get; set; }

    public int ClickLimit { get; set; }

    public TimeSpan TimeLimit { get; set; }

    public List<Condition> Conditions { get; set; }

    public List<List<CrossPromotion>> CrossPromos { get; set; }

    public bool IsValid()
    {
        var user = UserManager.Instance.User;
        return !user.HasFlag("PromoInvalid_" + Id)
            && Conditions.All(condition => condition.IsValid());
    }

    public CrossPromotion GetCrossPromotion()
    {
        var user = UserManager.Instance.User;

        if (!IsValid())
        {
            return null;
        }

        var offset = user.GetResource("PromoOffset_" + Id);

        // The stored offset is the index of the group to start from; Single mode never changes it.
        var currentGrouping = (int)offset.Count;
        switch (Mode)
        {
            // Cycle saves the start index for the next call while this call still uses
            // currentGrouping. For example, with 3 groups and offset 2, this call starts at group
            // 2 and the next one at group 0.
            case CampaignMode.Cycle:
                if (CrossPromos.Count > 0)
                {
                    user.SetResource("PromoOffset_" + Id, (currentGrouping + 1) % CrossPromos.Count);
                    UserManager.Instance.Save(true);
                }

                break;
            case CampaignMode.Random:
                // Random saves a random start index for the next call. Unity's int Range excludes
                // its maximum, so the index is between 0 and Count - 1.
                user.SetResource("PromoOffset_" + Id, UnityEngine.Random.Range(0, CrossPromos.Count));
                UserManager.Instance.Save(true);
                break;
        }

        // Tries each group once, wrapping around from the start group. A group is used only if at
        // least one of its promos passes IsValid.
        for (var i = 0; i < CrossPromos.Count; i++)
        {
            var grouping = (currentGrouping + i) % CrossPromos.Count;
            var group = CrossPromos[grouping].Where(p => p.IsValid()).ToList();

            switch (@group.Count)
            {
                case 0:
                    continue;
                case 1:
                    return @group[0];
                default:
                    {
                        float totalWeight = @group.Sum(crossPromotion => crossPromotion.Weight);
                        // The threshold is a per-user variant keyed by campaign Id and group
                        // index, and is compared against cumulative percentages.
                        var mod = UserManager.Instance.CalculateVariant(Id + '_' + grouping, 100);

                        // Sorts heaviest first and accumulates each promo's share of 100; the
                        // first promo whose running total reaches mod wins. For example, weights
                        // 60, 30, 10 give totals 60, 90, 100, so a mod of 75 picks the promo
                        // weighted 30.
                        group.Sort(delegate (CrossPromotion a, CrossPromotion b) { return b.Weight.CompareTo(a.Weight); });
                        var currentStep = 0f;
                        foreach (var promo in @group)
                        {
                            currentStep += 100 * promo.Weight / totalWeight;
                            if (currentStep < mod)
                            {
                                continue;
                            }

                            return promo;
                        }
                        // When no running total reaches mod, the loop moves on to the next group.
                        break;
                    }
            }
        }

        return null;
    }

    /// <summary>
    /// Adds one click per call and retires the campaign once the count reaches ClickLimit. For
    /// example, with a limit of 3 the third click sets the invalid flag.
    /// </summary>
    public void CrossPromoClick(CrossPromotion promo)
    {
        if (ClickLimit <= 0)
        {
            return;
        }

        var user = UserManager.Instance.User;

        const string key = "PromoClick_";

        var clicks = user.GetResource(key + Id);
        clicks.Count++;

        if (clicks.Count < ClickLimit)
        {
            return;
        }

        // Clears the click, view and offset records, leaving only the invalid flag for this
        // campaign.
        user.Resources.Remove(key + Id);

        if (user.Dates.ContainsKey("PromoView_" + Id))
        {
            user.Dates.Remove("PromoView_" + Id);
        }

        if (user.Resources.ContainsKey("PromoOffset_" + Id))
        {
            user.Resources.Remove("PromoOffset_" + Id);
        }

        user.SetFlag("PromoInvalid_" + Id);
    }

    /// <summary>
    /// The first call records the first-view time. Every call then checks whether more than
    /// TimeLimit has passed since that time. For example, with TimeLimit at 2 hours, a view 2 hours
    /// and 1 minute after the first one retires the campaign.
    /// </summary>
    public void CrossPromoView(CrossPromotion promo)
    {
        if (TimeLimit <= TimeSpan.Zero)
        {
            return;
        }

        var user = UserManager.Instance.User;
        const string key = "PromoView_";

        var firstView = user.GetDate(key + Id);
        if (firstView == null)
        {
            user.SetDate(key + Id, DateTime.UtcNow);
        }

        var elapsed = DateTime.UtcNow - user.GetDate(key + Id);
        if (elapsed <= TimeLimit)
        {
            return;
        }

        user.Dates.Remove(key + Id);
        if (user.Resources.ContainsKey("PromoClick_" + Id))
        {
            user.Resources.Remove("PromoClick_" + Id);
        }

        if (user.Resources.ContainsKey("PromoOffset_" + Id))
        {
            user.Resources.Remove("PromoOffset_" + Id);
        }

        user.SetFlag("PromoInvalid_" + Id);
    }
}
