using UnityEngine;

/// <summary>
/// A carousel banner for a machine: shows its name and image; a tap opens the machine through its
/// lobby card.
/// </summary>
public class MachineCarouselLogic : CarouselLogic
{
    public tk2dTextMesh MachineName;
    public tk2dTextMesh Action;
    public tk2dSprite Background;

    public LobbyCarouselBannerDataObj LobbyCarouselBannerData { get; private set; }

    public void Init(LobbyCarouselBannerDataObj data)
    {
        LobbyCarouselBannerData = data;
        if (data == null)
        {
            return;
        }
        if (MachineName != null)
        {
            MachineName.text = string.IsNullOrEmpty(data.FriendlyName) ? data.MachineName : data.FriendlyName;
        }
        if (StatsSource == null)
        {
            StatsSource = data.Prefab;
        }
    }

    protected override void OnClick()
    {
        string machine = LobbyCarouselBannerData != null ? LobbyCarouselBannerData.MachineName : (MachineName != null ? MachineName.text : null);
        LobbyCard card = Util.FindAllLobbyCards().Find(c => c.MachineName == machine);
        if (card != null)
        {
            card.LaunchMachine();
        }
    }
}
