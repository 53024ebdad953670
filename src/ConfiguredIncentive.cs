/*
 * Turns a parsed NotificationConfig into a scheduled notification incentive. Init copies the
 * config's name, forced ID, texts and rewards, takes the target and expiry times from the config's
 * scheduling strategy, and fires the notification straight away.
 */
using Engine;
public class ConfiguredIncentive : NotifIncentive
{
	public string Name;

    public ConfiguredIncentive() : base() {}

    public Incentive Init(NotificationConfig notifConfig)
    {
		Name = notifConfig.Name;
		ForcedNotifID = notifConfig.ForcedID;
        CreationTime = System.DateTime.UtcNow;
		
		// NextTargetTime is recomputed on each read, so for an hours-from strategy the target
		// counts from the moment of this call.
		TargetTime = notifConfig.NextTargetTime;
		ExpireTime = notifConfig.NextExpireTime;

        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = notifConfig.Title,
            Subtitle = notifConfig.Subtitle,
            TitleAndSub = string.Format("{0} {1}", notifConfig.Title, notifConfig.Subtitle),
            ForcedID = ForcedNotifID
        };

        Reward = notifConfig.Rewards;
        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new ConfiguredIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();
        n.Name = Name;

        return n;
    }
}
