/*
 * Mailbox contents for GetMailboxRequest: a list of MailResult records with read, claimed and
 * hidden flags and string timestamps. Each message body stays a raw string in payload, tagged with
 * schemaVersion. MailPayload is a separate shape listing the content fields, such as title,
 * message, credit and coupon amounts, a package with its amount override and multiplier, an end
 * time and a machine list.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api.Requests;

namespace Talvirio.Api.Responses
{
    public class GetMailboxResponse : ITalvirioResponse
    {
        public List<MailResult> messages { get; set; }
    }

    public struct MailResult
    {
        public String id { get; set; }
        public Int32 schemaVersion { get; set; }
        public String payload { get; set; }

        public String createdAt { get; set; }
        public String updatedAt { get; set; }

        public bool read { get; set; }
        public bool claimed { get; set; }
        public bool hidden { get; set; }
    }

    public struct MailPayload
    {
        public String ObjectId { get; set; }
        public String Type { get; set; }
        public String Title { get; set; }
        public String CustomIconLink { get; set; }
        public String FullImageLink { get; set; }
        public String Message { get; set; }

        public double FreeCredits { get; set; }
        public double Coupon { get; set; }

        public String PackageName { get; set; }
        public float PackageAmountOverride { get; set; }
        public float PackageMultiplier { get; set; }

        public String EndTimestampString { get; set; }
        public double ResourceAmount { get; set; }

        public String MachineList { get; set; }
        public double BetAmount { get; set; }

        public String StatsKey { get; set; }

        public bool IsUseBonusValue { get; set; }
    }
}
