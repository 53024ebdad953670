using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// An event on some machines (MachineEvents.Events in the remote config): qualifying spins may
/// drop its Resource; once the raffle's token count is collected, its bonus round opens.
/// </summary>
public class MachineEvent
{
    /// <summary>
    /// The art and texts of the event's badge, dialogs and bonus ("Metadata").
    /// </summary>
    public class EventMetadata
    {
        public bool ShowBadge;
        public string LobbyCardBadgeSprite;
        public string InfoDialogBackgroundSprite;
        public string InfoDialogLogoSprite;
        public string InfoDialogGraphicSprite;
        public string InfoDialogCallToActionText;
        public string InfoDialogSubtitleText;

        /// <summary>
        /// The Resources path of the bonus round's prefab.
        /// </summary>
        public string BonusPrefab;
    }

    private readonly Dictionary<MachineEventSound, string> m_sounds = new Dictionary<MachineEventSound, string>();
    private Dictionary<string, object> m_roundData;

    public MachineEvent(Dictionary<string, object> value)
    {
        Key = value["Name"] as string;
        Machines = (value["Machines"] as List<object>).Select(m => m as string).ToList();
        Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>, Key) : new List<Condition>();
        Resource = value["Resource"] as string;
        DropChance = Convert.ToDouble(value["DropChance"]);
        DropAmount = value.ContainsKey("DropAmount") ? Convert.ToDouble(value["DropAmount"]) : 1;
        MinBet = value.ContainsKey("MinBet") ? Convert.ToDouble(value["MinBet"]) : 0;
        InfoBets = value.ContainsKey("InfoBets") ? (value["InfoBets"] as List<object>).Select(Convert.ToDouble).ToList() : new List<double>();
        Raffle = new RaffleEventTrigger(value["Raffle"] as Dictionary<string, object>);
        var metadata = value.ContainsKey("Metadata") ? value["Metadata"] as Dictionary<string, object> : new Dictionary<string, object>();
        Func<string, string> text = k => metadata.ContainsKey(k) ? metadata[k] as string : string.Empty;
        Metadata = new EventMetadata
        {
            ShowBadge = metadata.ContainsKey("ShowBadge") && Convert.ToBoolean(metadata["ShowBadge"]),
            LobbyCardBadgeSprite = text("LobbyCardBadgeSprite"),
            InfoDialogBackgroundSprite = text("InfoDialogBackgroundSprite"),
            InfoDialogLogoSprite = text("InfoDialogLogoSprite"),
            InfoDialogGraphicSprite = text("InfoDialogGraphicSprite"),
            InfoDialogCallToActionText = text("InfoDialogCallToActionText"),
            InfoDialogSubtitleText = text("InfoDialogSubtitleText"),
            BonusPrefab = text("BonusPrefab")
        };
        if (value.ContainsKey("Sounds"))
        {
            foreach (var sound in value["Sounds"] as Dictionary<string, object>)
            {
                m_sounds[(MachineEventSound)Enum.Parse(typeof(MachineEventSound), sound.Key)] = sound.Value as string;
            }
        }
    }

    public string Key { get; private set; }
    public List<string> Machines { get; private set; }
    public List<Condition> Conditions { get; private set; }
    public string Resource { get; private set; }

    /// <summary>
    /// The chance that a qualifying spin drops DropAmount of the resource.
    /// </summary>
    public double DropChance { get; private set; }
    public double DropAmount { get; private set; }

    /// <summary>
    /// The lowest bet that collects the resource.
    /// </summary>
    public double MinBet { get; private set; }
    public List<double> InfoBets { get; private set; }
    public RaffleEventTrigger Raffle { get; private set; }
    public EventMetadata Metadata { get; private set; }

    /// <summary>
    /// The three bets the info dialog offers; a missing one is 0, which hides its button.
    /// </summary>
    public List<double> GetInfoBets()
    {
        return InfoBets.Concat(Enumerable.Repeat(0.0, 3)).Take(3).ToList();
    }

    /// <summary>
    /// The last round drawn: "Raffle" holds its RaffleData (before any, the tokens held and no
    /// winnings).
    /// </summary>
    public Dictionary<string, object> RoundData()
    {
        if (m_roundData != null)
        {
            return m_roundData;
        }
        int tokens = (int)UserManager.Instance.User.GetResource(Resource).Count;
        return new Dictionary<string, object> { { "Raffle", new RaffleEventTrigger.RaffleData { Total = tokens, Winnings = new List<Resource>() } } };
    }

    /// <summary>
    /// Spends every token held on the raffle, at the given qualifying bet.
    /// </summary>
    public void StartRound(double bet, Random random)
    {
        User user = UserManager.Instance.User;
        int tokens = (int)user.GetResource(Resource).Count;
        user.SetResource(Resource, 0);
        m_roundData = new Dictionary<string, object> { { "Raffle", Raffle.Draw(tokens, bet, random) } };
    }

    /// <summary>
    /// The winnings of the last round drawn.
    /// </summary>
    public List<Resource> RoundWinnings()
    {
        return ((RaffleEventTrigger.RaffleData)RoundData()["Raffle"]).Winnings;
    }

    /// <summary>
    /// Plays the clip the config names for the sound, looked up in the event's audio folder
    /// ("&lt;Key&gt;Audio/") then in Audio/.
    /// </summary>
    public void PlaySound(MachineEventSound sound)
    {
        string clip;
        if (m_sounds.TryGetValue(sound, out clip))
        {
            SlotsAudioManager.Instance.PlaySound(clip, Key);
        }
    }
}
