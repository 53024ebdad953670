/*
 * Keeps the player-facing text in one static dictionary, keyed by name and filled by the static
 * constructor before anything can read it through GameStrings. Entries come in sets for each
 * incentive: a title, a subtitle and a combined title-and-subtitle. Some values carry a {0}
 * placeholder for one formatted argument. Rate-app, penthouse, mailbox, invite and mail-in-entry
 * texts follow.
 */
using System.Collections.Generic;
using Engine;

public class GameStrings {
	/// <summary>
	/// The dictionary is public and mutable, so any code can add or replace entries at runtime.
	/// Assigning through the indexer overwrites an existing key instead of throwing, so a repeated
	/// key keeps its last value.
	/// </summary>
	public static Dictionary<string,string> StringList = new Dictionary<string,string>();

	// Strings
	static GameStrings() {
		StringList["HourlyBonusIncentiveTitle"]			= "Your credit bonus is ready to collect!";
		StringList["HourlyBonusIncentiveSubtitle"] 		= "Get your free credits now!";
		// The combined texts are written out in full rather than joined from the title and
		// subtitle. An edit to one part has to be copied into the combined text by hand.
		StringList["HourlyBonusIncentiveTitleAndSub"]	= "Your credit bonus is ready to collect! Get your free credits now!";
	    
		StringList["DailyBonusIncentiveTitle"]			= "Your credit bonus is ready to collect!";
		StringList["DailyBonusIncentiveSubtitle"] 		= "Get your free credits now!";
		StringList["DailyBonusIncentiveTitleAndSub"]	= "Your credit bonus is ready to collect! Get your free credits now!";

		// {0} takes one argument through string.Format. For example, formatting with 5000 gives
		// "5000 FREE credits are waiting to be claimed."
		StringList["WelcomeBackBonusIncentiveTitle"]	= "{0} FREE credits are waiting to be claimed.";
		StringList["WelcomeBackBonusIncentiveSubtitle"] = "Play Hollywood Jackpot Slots today!";
		StringList["WelcomeBackBonusIncentiveTitleAndSub"]	= "{0} FREE credits are waiting to be claimed. Play Hollywood Jackpot Slots today!";

		StringList["RetentionIncentiveTitle"]			= "You won {0} FREE bonus credits!";
		StringList["RetentionIncentiveSubtitle"] 		= "Play Hollywood Jackpot Slots and win big!";
		StringList["RetentionIncentiveTitleAndSub"]		= "You won {0} FREE bonus credits! Play Hollywood Jackpot Slots and win big!";
	    
		StringList["NoonIncentiveTitle"] 				= "Free Credits! Hollywood Jackpot Slots, baby!";
		StringList["NoonIncentiveSubtitle"] 			= "You've already won free credits!";
		StringList["NoonIncentiveTitleAndSub"] 			= "Hollywood Jackpot Slots, baby! Here's some free credits!";
	    
		StringList["SaleIncentiveTitle"] 				= "A sale just started!";
		StringList["SaleIncentiveSubtitle"] 			= "Play now for great deals on credits!";
		StringList["SaleIncentiveTitleAndSub"] 			= "A sale just started! Play now for great deals on credits!";
	    
		StringList["RateAppDialogText"]					= "Share your love of and rate this game!";
		StringList["RateAppFeedbackText"]				= "If you have any suggestions or trouble with the game, please contact us!";		
		StringList["RateAppRequestText1"]				= "Lady luck treating you well? Give Hollywood Jackpot Slots a review!";
		StringList["RateAppRequestText2"]				= "5 Star reviews help us keep free updates coming.";
	 
		// The {0} here receives the credit threshold, so formatting with 1000000 yields "You
		// require at least 1000000 credits to enter the Penthouse."
		StringList["HighRollerRequirementText"]			= "You require at least {0} credits to enter the Penthouse.";

		//LocalMailbox
		StringList["LocalMailboxLimitedTimeOfferIncentiveTitle"]	= "Your limited time offer is now available!";

		//SMS Invite
		StringList["SMSInviteText"] = "I'm on a hot streak in Hollywood Jackpot Slots! Join me and get extra coins!";
		
		//Alternate Entry By Mail
		StringList[ "AlternateEntryTitle" ] = "For Washington State Residents Only";
		// The escaped quotes produce the inch marks of the postcard size, and each \n\n starts a
		// new paragraph in the displayed text.
		StringList[ "AlternateEntryText" ] = "Washington State residents only may obtain additional free credits by sending a stamped 3\" x 5\" postcard containing your hand-printed full name, complete Washington State address, email address, name of the game you are playing, player ID and which Credit package you would like (number of credits and price as described in our credits packages) P.O. Box 100 Sampleton, PA 00000 . Postcard must be mailed from Washington State and contains a Washington State postmark. Credits will be awarded within 30 days of receipt.\n\nIf you do not know your player ID, tap the Settings Menu and make a support request. Our dedicated customer service team will provide you with your ID.\n\nNo facsimiles or mechanical reproductions of postcards allowed. Milavex Interactive Ventures is not responsible for lost, stolen, mutilated, misdirected, mis-delivered, postage due, illegible, incomplete, improperly postmarked, or late entries. LIMITED TO WASHINGTON STATE RESIDENTS ONLY. No duplicate or reproduced postcards will be accepted. Mail-in entries will become property of Milavex Interactive Ventures and will not be returned.";
	}
}
