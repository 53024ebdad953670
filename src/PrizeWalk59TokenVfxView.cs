/// <summary>
/// Effect view whose optional number label can be set from its token.
/// </summary>
public class PrizeWalk59TokenVfxView : PrizeWalk59ElementView
{
	public tk2dTextMesh NumberText;

	public void SetNumberText(string text)
	{
		if (this.NumberText != null)
		{
			this.NumberText.text = text;
		}
	}
}
