using System;
using System.Collections.Generic;

/// <summary>
/// Lazily created singleton holding the special offers of the purchase config and finding the
/// one a trigger brings up.
/// </summary>
public class SpecialOfferManager
{
    private static SpecialOfferManager instance;

    public static SpecialOfferManager Instance
    {
        get { return instance ?? (instance = new SpecialOfferManager()); }
    }

    private readonly List<SpecialOffer> m_offers = new List<SpecialOffer>();

    /// <summary>
    /// The offer last returned by GetActiveOffer; its bonus and grants go into the packages built
    /// while it stands.
    /// </summary>
    public SpecialOffer LastActiveOffer { get; private set; }

    public void ResetOffers()
    {
        m_offers.Clear();
        LastActiveOffer = null;
    }

    public void AddOffer(SpecialOffer offer)
    {
        m_offers.Add(offer);
    }

    /// <summary>
    /// The first offer, in config order, whose trigger is a T valid for the parameters, whose
    /// conditions hold and whose cooldown since it was last seen has passed; null if none.
    /// </summary>
    public SpecialOffer GetActiveOffer<T, U>(U triggerParams) where T : Trigger where U : TriggerParams
    {
        foreach (SpecialOffer offer in m_offers)
        {
            if (offer.Trigger is T && offer.Trigger.IsValid(triggerParams) && Condition.AreConditionsValid(offer.Conditions) && DateTime.UtcNow - offer.LastViewed >= offer.CoolDown)
            {
                LastActiveOffer = offer;
                return offer;
            }
        }
        return null;
    }
}
