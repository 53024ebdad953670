/*
 * Shows a non-modal menu dialog with the local player's name and, for a logged-in Facebook user,
 * their profile picture. Init places the dialog at an X position scaled from the 4:3 layout to the
 * current screen aspect. The base class lays out rows through the PositionButton and
 * UpdateDialogSize overrides, which use the same row step. Because of that shared step, the
 * stretched backgrounds and the bottom portion move in step with the stacked rows.
 */
using Engine;
using UnityEngine;
using Holoville.HOTween;

public class MenuDialogV2 : MenuDialog
{
	[Header("V2")]
	public tk2dSlicedSprite StretchyBG;
	public tk2dSlicedSprite StretchyBG2;
	public GameObject BottomPortion;
	public GameObject Pointer;


	[Header("V2 Header")]
	public tk2dTextMesh Name;
	public tk2dSprite Image;
	public LevelView LevelView;

	const float DIALOG_POSITION_X = 305f;
	const float DIALOG_POSITION_Y = 25f;
	const float DIALOG_HALF_WIDTH = 105f;

	const float DIALOG_BUTTON_OFFSET = 0.52f;
	const float DIALOG_DIALOG_START_SIZE = 148;
	const float DIALOG_BOTTOM_START_Y = 3.09f;
	const float DIALOG_BUTTON_HEIGHT = 52;

	PlayerImage PlayerImageObj;

    public override void Init (string source)
	{
		base.Init (source);
		User user = UserManager.Instance.User;
		// The name stays "Unknown", and the Image sprite is left as it is, unless the user is a
		// Facebook user, is logged in and the local Facebook user is loaded.
		this.Name.text = "Unknown";
		if (user.IsFBUser && Facebook.Unity.FB.IsLoggedIn && FacebookManager.Instance.LocalUser != null)
		{
			FBUser fbUser = FacebookManager.Instance.LocalUser;
			this.Name.text = fbUser.Name;

			this.PlayerImageObj = new PlayerImage();
			this.PlayerImageObj.SetupProfilePic("You", fbUser.Id, this.Image);

		}
		if (this.LevelView != null)
		{
			this.LevelView.ListenForChanges(UserManager.Instance.User);
		}

		float screenHeight = Screen.height;
		float screenWidth = Screen.width;
		float gameRatio = (float)Screen.width / (float)Screen.height;
		float slotsIdealRatio = (4.0f / 3.0f);

		//position dialog for the current aspect ratio - assume we're building for 4:3 for now.
		float dialogXPosition = DIALOG_POSITION_X * (gameRatio/ slotsIdealRatio);
		// The half width is taken off after scaling. At 4:3 the factor is 1, so X = 305 − 105 =
		// 200. At 16:9 the factor is about 1.778 / 1.333 ≈ 1.333, so X ≈ 406.7 − 105 ≈ 301.7.
		dialogXPosition -= DIALOG_HALF_WIDTH;
		gameObject.transform.localPosition = new Vector3(dialogXPosition, DIALOG_POSITION_Y, 0);

		// These flags are set after base.Init, so these values are the ones in effect once Init
		// returns.
		this.modal = false;
		this.destroyOnNewDialogQueued = true;
	}

	protected override void PositionButton(tk2dUIItem row, int index)
	{
		float dialogButtonAmount = -DIALOG_BUTTON_OFFSET;
		Vector3 position = row.transform.localPosition;
		// Rows stack downward from y = 0 by 0.52 each: index 0 sits at 0 and index 3 at −1.56. X
		// and z keep their prefab values.
		position.y = dialogButtonAmount * index;
		row.transform.localPosition = position;
	}

	protected override void UpdateDialogSize(int rowCount)
	{
		float dialogBottomHeight = DIALOG_DIALOG_START_SIZE;
		float dialogBottomY = DIALOG_BOTTOM_START_Y;
		float dialogButtonHeight = DIALOG_BUTTON_HEIGHT;
		float dialogButtonAmount = -DIALOG_BUTTON_OFFSET; //needs to match with PositionButton

		Vector2 size = StretchyBG.dimensions;
		// Both backgrounds get the same height, and their width is unchanged. For 3 rows the
		// height is 148 + 3 × 52 = 304.
		size.y = dialogBottomHeight + (rowCount * dialogButtonHeight) ;
		StretchyBG.dimensions = size;
		StretchyBG2.dimensions = size;

		Vector3 bottomPosition = BottomPortion.gameObject.transform.localPosition;
		// The bottom portion drops by the same step as each row so it stays under the last row.
		// For 3 rows it sits at 3.09 − 1.56 = 1.53.
		bottomPosition.y = dialogBottomY + (rowCount) * dialogButtonAmount;
		BottomPortion.gameObject.transform.localPosition = bottomPosition;

	}

	public void ExternalClose()
	{
		this.Close();
	}
}
