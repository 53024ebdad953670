/// <summary>
/// When a CRM intervention fires: the sale intervention fires as the lobby opens, in place of the
/// sale dialog and the special deal.
/// </summary>
public static class ActionFireType
{
    public const InterventionType OnLobbyEnter = InterventionType.Sale;
}
