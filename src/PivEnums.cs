// The names of the analytics event fields and values (PivStatManager.LogEvent: the table, the
// event, then the parameters domain, kingdom, value1...).

public enum PivSubmoment
{
    gameplay,
    collect_bonus
}

public enum PivParameter
{
    domain,
    kingdom,
    value1,
    value5
}

public enum PivDomain
{
    lobby
}

public enum PivKingdom
{
    daily
}
