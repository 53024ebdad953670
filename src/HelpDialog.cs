using System;
using UnityEngine;

/// <summary>
/// Builds a scrolling paytable from the slot config; closing it from any path raises OnPlayClicked.
/// </summary>
public class HelpDialog : DialogView
{
	public LoadingPanelEntry	LoadingPanelEntryPrefab;
	public GameObject 			LoadingPanelSeperatorPrefab;
	public GameObject			Content;
	public tk2dUIScrollableArea Scroll;
	public tk2dUIItem			PlayButton;

	public event Action OnPlayClicked;

	private void Start()
	{
		PlayButton.OnClick += Close;
	}

	public override void Close()
	{
		base.Close();

		if (OnPlayClicked != null)
		{
			OnPlayClicked();
		}	
	}

	public void BuildDialog(Engine.SlotConfig config, tk2dSpriteCollectionData spriteSource)
	{
		if (config.PaytableLayout !=  null)
		{
			// Entries are laid out top down from y = 70: a separator takes 20 units and a text or
			// symbol row takes 70.
			float y = 70.0f;
			int count = 0;

			foreach (Engine.PaytableEntry entry in config.PaytableLayout)
			{
				// Skip entries where no experiment is defined or the correct experiment does not match the chosen experiment.
				if (!String.IsNullOrEmpty(entry.Experiment) && UserManager.Instance.GetExperiment(entry.Experiment) != entry.Variant)
				{
					continue;
				}

				// The uvHeight and scale to scale an object with UV coordinates.
				float uvHeight = 1.0f;
				float uvY = 0.0f;
				int imageRow = 1;
				int imageRows = 1;

				switch (entry.Type)
				{
				case "Seperator":
					y -= 10;
					GameObject go = (GameObject)Instantiate(LoadingPanelSeperatorPrefab);
					go.transform.parent = Content.transform;
					go.transform.localPosition = new Vector3(127.0f, y, -5.0f);
					y -= 10;
					break;

				case "Text":		
					LoadingPanelEntry panel = (LoadingPanelEntry)Instantiate(LoadingPanelEntryPrefab);
					panel.Text.text = entry.Text ?? String.Empty;
					panel.Text.Commit();

					string spriteName = entry.Image;
					// Image must not be null here; a name of the form Sprite:Row:Rows shows only
					// one row of a sprite sheet.
					if (entry.Image.Contains(":"))
					{
						// Image argument contains row information. Expected is Spritename:ImageRow:ImageRows, ie. ProgressBar:1:2
						// SplitString returns 0 = Spritename, 1 = FrameNow, 2 = FrameCount
						string[] imageString = entry.Image.Split(':');
						spriteName = imageString[0];
						imageRow = Convert.ToInt32(imageString[1]);
						imageRows = Convert.ToInt32(imageString[2]);
						uvHeight = 1.0f / imageRows;
						// With row 1 of 2, uvHeight is 0.5 and uvY is 0.5, which clips the sprite
						// to its upper half.
						uvY = 1.0f - (uvHeight * imageRow);
						panel.Sprite.SetSprite(spriteSource, spriteName);
						// Moves the sprite so the chosen row sits where the whole sprite's centre
						// was: offset = -height/2 + (height/rows) * (row - 0.5).
						panel.Sprite.transform.localPosition = new Vector3(panel.Sprite.transform.localPosition.x, panel.Sprite.transform.localPosition.y - (panel.Sprite.GetBounds().size.y / 2.0f) + ((panel.Sprite.GetBounds().size.y / imageRows) * (imageRow - 0.5f)), panel.Sprite.transform.localPosition.z);
					}
					else
					{
						panel.Sprite.SetSprite(spriteSource, spriteName);
					}
					
					panel.Sprite.ClipRect = new Rect(0.0f, uvY, 1.0f, 1.0f * uvHeight);
					
					// Scale an object accoriding to its size WITH UVCoordinates, as this changes the actual width and height, not just the depiction of the texture.
					float scale = 7.5000005f / panel.Sprite.GetBounds().size.x;
					if (panel.Sprite.GetBounds().size.y * uvHeight > panel.Sprite.GetBounds().size.x)
					{
						scale = 7.5000005f / (panel.Sprite.GetBounds().size.y * uvHeight);
					}
					panel.Sprite.scale = new Vector3(scale, scale, scale);

					panel.transform.parent = Content.transform;
					panel.transform.localPosition = new Vector3(133.0f, y, -5.0f);
					y -= 70;
					count++;
					break;

				case "Symbol":
					LoadingPanelEntry symbolPanel = (LoadingPanelEntry)Instantiate(LoadingPanelEntryPrefab);
					symbolPanel.Text.text = GenerateSymbolText(entry.Symbol, config);
					symbolPanel.Text.Commit();

					spriteName = entry.Image;
					if (entry.Image.Contains(":"))
					{
						// Image argument contains row information. Expected is Spritename:ImageRow:ImageRows, ie. ProgressBar:1:2
						// SplitString returns 0 = Spritename, 1 = FrameNow, 2 = FrameCount
						string[] imageString = entry.Image.Split(':');
						spriteName = imageString[0];
						imageRow = Convert.ToInt32(imageString[1]);
						imageRows = Convert.ToInt32(imageString[2]);
						uvHeight = 1.0f / imageRows;
						uvY = 1.0f - (uvHeight * imageRow);
						symbolPanel.Sprite.SetSprite(spriteSource, spriteName);
						symbolPanel.Sprite.transform.localPosition = new Vector3(symbolPanel.Sprite.transform.localPosition.x, symbolPanel.Sprite.transform.localPosition.y - (symbolPanel.Sprite.GetBounds().size.y / 2.0f) + ((symbolPanel.Sprite.GetBounds().size.y / imageRows) * (imageRow - 0.5f)), symbolPanel.Sprite.transform.localPosition.z);
					}
					else
					{
						symbolPanel.Sprite.SetSprite(spriteSource, spriteName);
					}
					
					symbolPanel.Sprite.ClipRect = new Rect(0.0f, uvY, 1.0f, 1.0f * uvHeight);
					
					// Scale an object accoriding to its size WITH UVCoordinates, as this changes the actual width and height, not just the depiction of the texture.
					float symbolScale = 7.5000005f / symbolPanel.Sprite.GetBounds().size.x;
					if (symbolPanel.Sprite.GetBounds().size.y * uvHeight > symbolPanel.Sprite.GetBounds().size.x)
					{
						symbolScale = 7.5000005f / (symbolPanel.Sprite.GetBounds().size.y * uvHeight);
					}
					symbolPanel.Sprite.scale = new Vector3(symbolScale, symbolScale, symbolScale);

					symbolPanel.transform.parent = Content.transform;
					symbolPanel.transform.localPosition = new Vector3(133.0f, y, -5.0f);			
					y -= 70;
					count++;
					break;
				}
			}

			// Scroll length counts 100 per row although rows are spaced 70 apart, and separators
			// add nothing.
			Scroll.ContentLength = count * 100;
		}
	}

	/// <summary>
	/// Convert the symbol into a sensefull text (5x = 10 Credits etc)
	/// </summary>
	public string GenerateSymbolText(Engine.Symbol symbol, Engine.SlotConfig slot)
	{
		if (symbol == null)
		{
			return String.Empty;
		}

		string text = String.Empty;
		int count = 0;

		double multiply = slot.HelpDialogMultiplier;
		if (multiply <= 0)
		{
			multiply = 10.0;
		}

		foreach (Engine.Payout payout in slot.Payouts)	
		{
			if (payout.Symbol == symbol)
			{
				// Generate the text to be used.
				if (count > 0)
				{
					text += "\n";
				}

				text += payout.Count + "x = " + Util.CreditFormat(payout.Amount * multiply, false, false, Util.DecimalFormat.OptionalDecimals, false);
				count++;
			}
		}

		return text;
	}
}
