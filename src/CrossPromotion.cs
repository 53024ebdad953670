/*
 * Holds one promoted link: its target URL, its weight within its group, an image URL for each
 * placement, and its parent campaign. IsValid is true only when every Condition passes, which
 * includes the case of an empty list.
 */
using System.Collections.Generic;
using System.Linq;

public class CrossPromotion
{
    public enum Placement
    {
        LobbyCard,
        OocDialog,
        LobbyDialog,
        CarouselTall,
        Ooc,
        Machine,
    }

    public string Id { get; set; }

    public string Url { get; set; }

    public int Grouping { get; set; }

    public float Weight { get; set; }

    public string GameCode { get; set; }

    public List<Condition> Conditions { get; set; }

    public Dictionary<Placement, string> Placements { get; set; }

    public CrossPromotionCampaign Campaign { get; set; }

    public bool IsValid()
    {
        return Conditions.All(condition => condition.IsValid());
    }
}
