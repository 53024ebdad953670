// The game logs its analytics events under two names: PivStatManager is DravomexStatManager (the same
// members, the same tables), so one alias joins the callers of the first to the second.
global using PivStatManager = DravomexStatManager;
