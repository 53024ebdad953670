/*
 * Base class for tournament cards, holding the icon collections and the profile sprite.
 * SetupProfilePic builds a PlayerImage from both collections and loads the player's picture by
 * name and Facebook id, but does nothing while the card is not active and enabled.
 */
using UnityEngine;
using Engine;

public class TournamentCardBase : MonoBehaviour {

    public tk2dSpriteCollectionData FallbackFakePlayerIconCollection { get; set; }
    public tk2dSpriteCollectionData DefaultIconCollection { get; set; }
    public tk2dSprite ProfilePic;
    public PlayerImage PlayerImageObj;
	
    protected void SetupProfilePic(TournamentPlayer player)
    {
        if (!isActiveAndEnabled)
        {
            // Do not proceed. This card is probably hidden
            return;
        }

        PlayerImageObj = new PlayerImage() { FallbackFakePlayerIconCollection = FallbackFakePlayerIconCollection, DefaultIconCollection = DefaultIconCollection };
        PlayerImageObj.SetupProfilePic(player.Name, player.FacebookId, ProfilePic);
    }
}
