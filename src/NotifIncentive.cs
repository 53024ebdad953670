/*
 * Base for incentives that carry a Notif: Refresh re-fires it and Clear cancels it, each before
 * running the base behaviour, and both skip the Notif step when Notif is null.
 */
using Engine;

public class NotifIncentive : Incentive
{
    public Notif Notif;
    public int ForcedNotifID;

    public override void Refresh()
    {
        if (Notif != null)
        {
            Notif.Fire();
        }
        base.Refresh();
    }

    public override void Clear()
    {
        if (Notif != null)
        {
            Notif.Cancel();
        }
        base.Clear();
    }

    public override Incentive DeepCopy()
    {
        var n = new NotifIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        // Unlike most subclasses, this copies a null Notif as null.
        n.Notif = Notif == null ? null : Notif.DeepCopy();

        return n;
    }
}
