/*
 * Builds a local, non-remote mail entry from a config dictionary, validating the keys and throwing
 * on missing or out-of-range values, and then decides on each check whether that mail should be
 * delivered. FromConfig must run first, because the other methods read the Cooldown, DropChance,
 * DropMissCooldown, Name and MailObject values it fills. ShouldDeliver checks Conditions, then
 * checks the user's claimed list or the mail's expiry against the cooldown, and then rolls
 * ShouldDrop and calls Drop. State is shared through UserManager.Instance.User: the claimed and
 * active item lists, and dates keyed by the local name and by Name plus "_DropMissCoolDown".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class LocalMailOption
{
	/// <summary>
	/// Cooldown is in minutes, read from an integer config value; HasCooledDown adds it to the
	/// stored date.
	/// </summary>
	public double Cooldown;
    /// <summary>
    /// DropChance is a probability in [0,1] that is compared against a uniform draw, so 0.25 passes
    /// on about a quarter of rolls. It is set only when the config value is a string.
    /// </summary>
    public double DropChance;
    public List<Condition> Conditions;
	public string LastSelectedResourceName;
	public LocalMail MailObject;
	public string Name;
    /// <summary>
    /// DropMissCooldown is in minutes. After a failed roll, ShouldDrop refuses all rolls until it
    /// has passed. It is 0 when the key is absent, which allows a roll again at once.
    /// </summary>
    public int DropMissCooldown;

	/// <summary>
	/// Throws System.Exception on an unknown MessageType, an empty Message, negative FreeCredits, a
	/// missing PackageName for OneTimePurchase, an empty Name, a missing Cooldown, or a DropChance
	/// that is missing or outside [0,1]. Indexing a required key that is absent, such as
	/// MessageType, throws KeyNotFoundException from the dictionary instead.
	/// </summary>
	static public LocalMailOption FromConfig (Dictionary<string,object> configObject)
	{
		LocalMailOption result = new LocalMailOption ();
		
		result.MailObject = new LocalMail ();
		result.MailObject.TalvirioId = "localMail";
		result.MailObject.IsRemote = false;
		result.MailObject.EndTimestamp = string.Empty;
		
		string typeKey = string.Empty;
		typeKey = configObject["MessageType"] as string;

		switch (typeKey) {
		case "Message":
			result.MailObject.Type = Mail.MailType.Message;
			break;
		case "FreeCredits":
			result.MailObject.Type = Mail.MailType.FreeCredits;
			break;
		case "OneTimePurchase":
			result.MailObject.Type = Mail.MailType.OneTimePurchase;
			result.MailObject.Offer = Mail.OfferType.LocalMailboxLimitedTimeOffers;
			break;
		default:
			throw new System.Exception ("Must have a valid type, " + typeKey + " is not valid");			
		}

		string message = configObject["Message"] as string;
		if (message == null || message == string.Empty) {
			throw new System.Exception ("Must have a valid Message field in local mail option");
		}
		result.MailObject.Message = message;
		
		// FreeCredits is parsed whenever the key exists. For the FreeCredits type the key is
		// required, and indexing it when it is absent throws KeyNotFoundException.
		if (configObject.ContainsKey ("FreeCredits") || result.MailObject.Type == Mail.MailType.FreeCredits) {
			int freeCredits = System.Convert.ToInt32 (configObject["FreeCredits"]);
			if (freeCredits < 0) {
				throw new System.Exception ("Must have a non-negative FreeCredits field in local mail option");
			}
			result.MailObject.FreeCredits = freeCredits;
		}

        if (configObject.ContainsKey("PackageAmountOverride")) {
            var overrideAmount = System.Convert.ToDouble(configObject["PackageAmountOverride"]);
            result.MailObject.PackageAmountOverride = (float)overrideAmount;
        }
        if (configObject.ContainsKey("PackageMultiplier")) {
            var multiplier = System.Convert.ToDouble(configObject["PackageMultiplier"]);
            result.MailObject.PackageMultiplier = (float)multiplier;
        }
		
		if (result.MailObject.Type == Mail.MailType.OneTimePurchase) {
			string packageName = configObject["PackageName"] as string;
			if (packageName == null || packageName == string.Empty) {
				throw new System.Exception ("Must have a valid PackageName field in local mail option");
			}
			result.MailObject.PackageName = packageName;
		}
		
		string localName = configObject["Name"] as string;
		// ObjectId is "localMail" followed by the name, so the name "Welcome" gives
		// "localMailWelcome". The empty-name check comes afterwards, but it still throws before
		// result is returned.
		result.MailObject.ObjectId = "localMail" + localName;
		result.MailObject.LocalName = localName;
		result.Name = localName;
		if (localName == null || localName == string.Empty) {
			throw new System.Exception ("Must have a valid Name field in local mail option");
		}
		result.LastSelectedResourceName = localName;
		
		if (configObject.ContainsKey ("Cooldown")) {
			int cooldown = System.Convert.ToInt32 (configObject ["Cooldown"]);
			result.Cooldown = (cooldown);
		} else {
			throw new System.Exception ("Must have a Cooldown (in minutes)");
		}

        if (configObject.ContainsKey("DropMissCooldown")) {
            int cooldown = System.Convert.ToInt32(configObject["DropMissCooldown"]);
            result.DropMissCooldown = cooldown;
        } else {
            result.DropMissCooldown = 0;
        }

		if (configObject.ContainsKey ("DropChance")) {
			string dropChance = configObject["DropChance"] as string;
			if (dropChance != null) {
				// Invariant culture makes "0.5" parse the same on devices whose locale uses a
				// comma as the decimal separator.
				double realDropChance = double.Parse (dropChance, System.Globalization.CultureInfo.InvariantCulture);
				if (realDropChance < 0 || realDropChance > 1) {
					throw new System.Exception ("Must have a DropChance between 0 and 1");
				}
				result.DropChance = realDropChance;
			}
		} else {
			throw new System.Exception ("Must have a DropChance (a number between 0 and 1 for chance)");
		}

		result.MailObject.FullImageLink = configObject.ContainsKey ("FullImageLink") ? configObject["FullImageLink"] as string : string.Empty;

        // Conditions are assigned before SetDuration so that SetDuration receives the parsed list.
        // Without a Conditions key the list is empty.
        var conds = configObject.ContainsKey("Conditions") ?
            Condition.ParseConditions(configObject["Conditions"] as List<object>,string.Empty) :
                new List<Condition>();
        result.Conditions = conds;
		if (configObject.ContainsKey ("ExpiresIn")) {
			int expiration = System.Convert.ToInt32 (configObject["ExpiresIn"]);
			result.MailObject.SetDuration(expiration,result.Conditions);
		}
		
		return result;
	}

    //will return if the local mail should be delievered
	public bool ShouldDeliver (string localName)
	{
        if (!Condition.AreConditionsValid(Conditions))
            return false;
		if (UserManager.Instance.User.LocalMailBoxItemsClaimed.Contains(localName)) {
			if (HasCooledDown()) {
				UserManager.Instance.User.LocalMailBoxItemsClaimed.Remove(localName);
				this.MailObject.ResetDuration();
			}
			else
				return false;
		}
		else if (this.MailObject.IsExpired())
		{
			if (HasCooledDown())
			{
				this.MailObject.ResetDuration();
			}
			else
				return false;
		}
		
		if (ShouldDrop ()) {
			Drop ();
			return true;
		}

		return false;
	}

	bool ShouldDrop()
	{
        var r = new System.Random();
        // NextDouble returns a value in [0,1), so DropChance 1 always passes and 0 passes only on
        // a draw of exactly 0.
        bool shouldDrop = DropChance >= r.NextDouble();
        var u = UserManager.Instance.User;
        // While the miss cooldown runs, the method returns false without recording anything. A
        // failed roll stores UtcNow under Name + "_DropMissCoolDown", so with DropMissCooldown 30
        // the next successful roll can come only after 30 minutes.
        bool dropMissCooledDown = HasDropMissCooledDown();
        if (!dropMissCooledDown)
        {
            return false;
        }
        else if (!shouldDrop)
        {
            u.SetDate(Name+"_DropMissCoolDown", System.DateTime.UtcNow);
            return false;
        }
        return true;
	}

	/// <summary>
	/// The local name is added to the active list only once. The duration is reset only when
	/// ExpiresAt is still DateTime.MinValue, so a repeated drop does not extend an existing expiry.
	/// </summary>
	void Drop()
	{
		var u = UserManager.Instance.User;
		if (!u.ActiveLocalMailBoxItems.Contains (this.MailObject.LocalName)) {
			u.ActiveLocalMailBoxItems.Add (this.MailObject.LocalName);
			if (this.MailObject.ExpiresAt == System.DateTime.MinValue)
				this.MailObject.ResetDuration ();
		}
	}

	/// <summary>
	/// With no stored date the mail counts as not cooled down, so a claimed or expired mail without
	/// a date is never offered again. For example, a stored 10:00 with Cooldown 60 passes after
	/// 11:00, compared against Util.ToPST of UtcNow.
	/// </summary>
	bool HasCooledDown()
	{
		var u = UserManager.Instance.User;
		var lastDate = u.GetDate (MailObject.LocalName);
		if (lastDate == null)
			return false;
		System.DateTime cooldownEnd = lastDate.Value.AddMinutes (Cooldown);
		bool cooledDown = Util.ToPST (System.DateTime.UtcNow) > cooldownEnd;
		
		return cooledDown;
	}

    /// <summary>
    /// With no stored miss date, rolling is allowed. The comparison uses plain UtcNow, which
    /// matches the value ShouldDrop writes.
    /// </summary>
    bool HasDropMissCooledDown()
    {
        var u = UserManager.Instance.User;
        var lastDate = u.GetDate(Name + "_DropMissCoolDown");
        if (lastDate == null)
            return true;
        System.DateTime cooldownEnd = lastDate.Value.AddMinutes(DropMissCooldown);
        bool cooledDown = System.DateTime.UtcNow > cooldownEnd;

        return cooledDown;
    }
}
