/*
 * Draws the user's VIP card border. Init looks up the user's tier in VIPConfig and hides the
 * optional pieces. For the none level it shows only the become-VIP text; otherwise it shows the
 * tier icon, the player picture and the VIP text image. Both backgrounds are tinted with the tier
 * color. A shine sweep starts 1.2 seconds later and reschedules itself 10 seconds after each sweep
 * ends.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;

public class VIPCardBorder : MonoBehaviour 
{
	public tk2dSlicedSprite BackgroundSprite;
	public tk2dSlicedSprite BackgroundSpriteBack;	
	public tk2dSprite Icon;
	public tk2dSprite PlayerIcon;
	public tk2dSprite VIPTextImg;
	public tk2dSprite ShineImg;

	public tk2dTextMesh BecomeVIPText;
	
	private PlayerImage PlayerImageObj;

	public void Init(User user)
	{
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null)
		{
			throw new System.InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
		}
		
		int tierIndex = user.GetVIPTierIndex(vipConfig.Tiers);
		VIPTier currentTier = vipConfig.Tiers[tierIndex];

		// set everything to hidden first
		if (Icon != null)
		{
			Icon.gameObject.SetActive(false);
		}

		if (PlayerIcon != null)
		{
			PlayerIcon.gameObject.SetActive(false);
		}

		if (VIPTextImg != null)
		{
			VIPTextImg.gameObject.SetActive(false);
		}

		if (BecomeVIPText != null)
		{
			BecomeVIPText.gameObject.SetActive(false);
		}

		// check if current user is nonvip
		if (currentTier.Name == VIPUserEx.VIPLevelNone)
		{
			if (BecomeVIPText != null)
			{
				BecomeVIPText.gameObject.SetActive(true);
			}
		}
		// otherwise it is vip status so assign proper icons
		else
		{
			if (Icon != null)
			{
				Icon.gameObject.SetActive(true);
				Icon.SetSprite(currentTier.Name);
			}
			
			if (PlayerIcon != null)
			{
				PlayerIcon.gameObject.SetActive(true);
			}
			
			if (VIPTextImg != null)
			{
				VIPTextImg.gameObject.SetActive(true);
			}
		}

		if (BackgroundSprite != null)
		{
			BackgroundSprite.color = currentTier.TierColor;
		}
		
		if (BackgroundSpriteBack != null)
		{
			BackgroundSpriteBack.color = currentTier.TierColor;
		}

		if (PlayerIcon != null && user.TournamentCollection.UserPlayer != null)
		{
			PlayerImageObj = new PlayerImage();
			PlayerImageObj.SetupProfilePic("VIPYou", user.TournamentCollection.UserPlayer.FacebookId, PlayerIcon);
		}

		if (ShineImg != null)
		{
			// Alpha zero keeps the shine invisible until the first sweep.
			Color warm = new Color(1f,1f,1f,0f);
			ShineImg.color = warm;
			// Invoke looks the method up by name, so renaming ShineAnimation breaks the loop.
			Invoke("ShineAnimation", 1.2f);
		}
	}
	
	void ShineAnimation()
	{
		// A destroyed or unassigned shine returns here and ends the repeating cycle.
		if (ShineImg == null)
		{
			return;
		}

		float speed = 1f;
		Color warm = new Color(1, 1, 1, 0);
		Color cool = new Color(1, 1, 1, 1);

		ShineImg.color = warm;
		ShineImg.transform.localPosition = new Vector3(-20, -13.5f, 0);
		// The fade-in runs for 0.5s and the fade-out starts after a 0.5s delay, so the shine is
		// fully opaque at mid-sweep.
		HOTween.To(ShineImg, speed / 2f, new TweenParms().Prop("color", cool));
		HOTween.To(ShineImg, speed / 2f, new TweenParms().Prop("color", warm).Delay(speed / 2f));
		HOTween.To(ShineImg.transform, speed, new TweenParms().Prop("localPosition", new Vector3(-20, 11.5f, 0), false));

		// This repeats the position tween above with the same absolute target (false means not
		// relative) and adds OnComplete to queue the next sweep.
		HOTween.To(ShineImg.transform, speed, new TweenParms().Prop("localPosition", new Vector3(-20, 11.5f, 0), false).OnComplete(() => 
		{ 
			Invoke("ShineAnimation", 10f);
		})); 
	}
}
