/*
 * Lays out a scrolling lobby of machine cards in columns and shows only the cards near the focused
 * column. GeneratePage turns a list of LobbyItem entries into PageLayout, giving each entry a
 * column and a row. When unlock costs are configured, unlocked machines are ordered first, and the
 * user's first featured machine is inserted near column 3. Populate creates or reuses LobbyCard
 * instances for the columns in a window around the focus, positions them and tracks them in
 * EnabledCards. Cards leaving that window go back to LobbyCardStore, a pool kept per size, through
 * RecycleCardsOutsideOfFocus or RecycleAllCards. PopulateWithFilter builds the item list for a
 * filter from config and active modifiers, then runs the chain with reorder set, so Config and
 * PageLayout exist before the other Populate calls read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class LobbyPage : MonoBehaviour
{
	/// <summary>
	/// Width of one column in local units: AddCard multiplies a column by it to get x,
	/// GetNearestColumn divides a scroll position by it, and each card's CenterOn adds it to the
	/// card's x.
	/// </summary>
	public float SingleCardWidth;
	/// <summary>
	/// Height of one single-card row: a row 1 single card sits one height below row 0, and tall and
	/// large cards are raised by half a height.
	/// </summary>
	public float SingleCardHeight;
	/// <summary>
	/// Column count produced by the last GeneratePage; ToggleVisibleCards ignores any column
	/// outside 0 to Columns - 1.
	/// </summary>
	public int Columns;
	/// <summary>
	/// Extra y added to single cards after their row placement; tall and large cards use
	/// YOffsetTallCard and deluxe singles use YOffsetDeluxeSmallCard instead.
	/// </summary>
	public float YOffsetSmallCard;
	public float YOffsetTallCard;
	public float YOffsetDeluxeSmallCard = -4.6f;
	public Transform CardParent;
	public LobbyCard SingleCardPrefab;
	public LobbyCard TallCardPrefab;
	public LobbyCard BigCardPrefab;
	public LobbyCard DeluxeSmallCardPrefab;
	public VIPBannerLogic VIPLobbyCard;

	/// <summary>
	/// Favorites string seen on the last Favorites filter run; while UserManager still reports the
	/// same string, PopulateWithFilter reuses FavoriteLobbyItems instead of rebuilding it.
	/// </summary>
	public string CurrentFavoriteMachinesString = string.Empty;
	public List<LobbyItem> FavoriteLobbyItems = new List<LobbyItem>();

	/// <summary>
	/// Column last drawn by Populate, or -1 after a reset, in which case the next Populate draws
	/// its full window instead of only the newly exposed columns.
	/// </summary>
	public int PreviousFocusedColumn = -1;

	/// <summary>
	/// Names of special cards whose downloaded image has already been stored, so a second finished
	/// download for the same name neither stores again nor triggers another refresh.
	/// </summary>
	private List<string> LobbyItemNames = new List<string>();

	/// <summary>
	/// The draw window runs from the focus plus this value up to, but not including, the focus plus
	/// DRAW_OFFSET_RIGHT, which is 8 columns; focus 4 draws columns 1 through 8.
	/// </summary>
	private const int DRAW_OFFSET_LEFT = -3;
	private const int DRAW_OFFSET_RIGHT = 5;

	public LobbyPage()
	{
		// PopulateCard and both recycle methods use EnabledCards without a null check, so it must
		// exist before any card is added.
		EnabledCards = new List<LobbyCard>();
	}
	
	/// <summary>
	/// Receives the card itself when the user clicks it; PopulateCard wires this to each card's
	/// OnClick, and a null value makes clicks do nothing.
	/// </summary>
	public Action<LobbyCard> OnCardClick { get; set; }

	//
	// List of all the cards to populate this lobby page.
	//
	protected List<LobbyItem> Config { get; set; }

	//
	// List of all the cards after they have been run through our layout algorithm.
	//
	protected List<LobbyPageCardData> PageLayout { get; set; }

	protected LobbyCard[] Cards1x1 { get; set; }
	protected LobbyCard[] Cards1x2 { get; set; }
	protected LobbyCard[] Cards2x2 { get; set; }

	/// <summary>
	/// Index into EnabledCards of the card ShineRandom lights next; Populate seeds it at random
	/// whenever reorder is set.
	/// </summary>
	protected int NextShineCardIndex { get; set; }

	// the cards in this page that have been populated with machine metadata.
	// we want to know what its enabled so we can force it to shine.
	public List<LobbyCard> EnabledCards { get; set; }

	/// <summary>
	/// Inactive cards waiting for reuse, keyed by size; RecycleCardInstance adds to the back and
	/// GetCardInstance takes from the front.
	/// </summary>
	private Dictionary<CardSize, List<LobbyCard>> LobbyCardStore = new Dictionary<CardSize, List<LobbyCard>>();	

	/// <summary>
	/// Called with an x position to scroll to; the CenterOn handler from PopulateCard calls it
	/// without a null check, so it must be set before a card asks to be centered.
	/// </summary>
	public Action<float> CenterOnCard { get; set; }

	/// <summary>
	/// Set by PopulateCard to the latest card that could show its lock on the previous visit and
	/// now shows none while WasNaturallyUnlocked holds.
	/// </summary>
	public LobbyCard MostRecentlyUnlockedCard { get; set; }

	/// <summary>
	/// These are static, so every LobbyPage shares them; they hold the three cards Populate builds
	/// for the featured machine, of which only the ones matching its size stay active.
	/// </summary>
	public static LobbyCard FeaturedPointer { get; set; }
	public static LobbyCard FeaturedCardSingle { get; set; }
	public static LobbyCard FeaturedCardTall { get; set; }

	void Start()
	{
	}

	public void ShineRandom()
	{
		if (EnabledCards == null || EnabledCards.Count == 0)
		{
			return;
		}
		
		// Steps the index by a fixed stride, wrapped by the card count; with 10 cards and index 3,
		// (3 + 811) % 10 gives 4. The modulo also brings back into range a seed taken from
		// Config.Count, which can exceed the number of enabled cards.
		NextShineCardIndex = (NextShineCardIndex + 811) % EnabledCards.Count;
		// Entries are checked for null before Shine is called, so a null entry is skipped and the
		// index still advances.
		if (EnabledCards[NextShineCardIndex] != null)
		{
			EnabledCards[NextShineCardIndex].Shine();
		}
	}

	/// <summary>
	/// Redraws from the stored Config; with reorder true the layout is regenerated from that same
	/// list.
	/// </summary>
	public void Populate(int focusedColumn = 1, bool reorder = false)
	{
		Populate(Config, focusedColumn, reorder);
	}

	// Reorder is set when the page contents update from outside sources.
	public virtual void Populate(List<LobbyItem> layoutConfig, int focusedColumn = 1, bool reorder = false)
	{
		//************************************************************************************
		// This function updates the active lobby cards.  After updating it sets the flag
		// that keeps track of what is the last focused column for that page.
		//
		// The first part reorders the layout based on unlocked machines.
		// The second part update or remove the columns of cards that are no longer focused.
		//************************************************************************************

		if (reorder)
		{
			// Runs before the focus column is read, because GetColumnForMachine walks the Config
			// that GeneratePage has just replaced.
			GeneratePage(layoutConfig);
			
			if (ConfigManager.Instance.UnlockMachineCosts != null && !string.IsNullOrEmpty(ConfigManager.Instance.LastMachine))
			{
				// With unlock costs configured and a last played machine known, the focus moves to
				// that machine's column instead of the argument; an unknown name gives column 1.
				focusedColumn = GetColumnForMachine(ConfigManager.Instance.LastMachine);
			}
			
			// Unity's integer Range excludes its upper bound and returns 0 when Config is empty.
			NextShineCardIndex = UnityEngine.Random.Range(0, Config.Count);
		}

		int screenLeft = focusedColumn + DRAW_OFFSET_LEFT;
		int screenRight = focusedColumn + DRAW_OFFSET_RIGHT;

		//
		// If focus did not change, we have nothing to update.
		//
		if (PreviousFocusedColumn != -1)
		{
			// The early return applies even right after a reorder; callers that need the whole
			// window drawn set PreviousFocusedColumn to -1 first, as RecycleAllCards does when
			// resetPosition is true.
			if (focusedColumn == PreviousFocusedColumn)
			{
				return;
			}

			int prevScreenLeft = PreviousFocusedColumn + DRAW_OFFSET_LEFT;
			int prevScreenRight = PreviousFocusedColumn + DRAW_OFFSET_RIGHT;

			// Only newly exposed columns are drawn. From focus 4, window [1, 9), moving to 6 gives
			// [3, 11), clamped by the old right edge to [9, 11). Moving back from 6 to 4 gives [1,
			// 9), clamped by the old left edge 3 to [1, 3).
			if (focusedColumn > PreviousFocusedColumn)
			{
				screenLeft = Math.Max(screenLeft, prevScreenRight);
				screenRight = Math.Max(screenRight, prevScreenRight);
			}
			else
			{
				screenLeft = Math.Min(screenLeft, prevScreenLeft);
				screenRight = Math.Min(screenRight, prevScreenLeft);
			}
		}

		// Recorded before drawing, so the next call compares against this focus even when no entry
		// falls in the window.
		PreviousFocusedColumn = focusedColumn;

		foreach (LobbyPageCardData pageItem in PageLayout)
		{
			if (pageItem.Column >= screenLeft && pageItem.Column < screenRight)
			{
				// A featured entry becomes three cards in one column: a pointer in row 0, a single
				// card in row 1 and a tall card. A tall machine keeps only the tall card active; a
				// single machine keeps the pointer and the single card.
				if (pageItem.IsFeatureMachine)
				{
					if (pageItem.CardSize == CardSize.Single || pageItem.CardSize == CardSize.Tall)
					{
						FeaturedPointer = AddCard(pageItem.Column, new LobbyItem() { Name = pageItem.Name, Size = CardSize.Single, IsNew = false }, pageItem.BundleDescription, 0, LobbyCard.CardState.FeaturedPointer);
						FeaturedCardSingle = AddCard(pageItem.Column, new LobbyItem() { Name = pageItem.Name, Size = CardSize.Single, IsNew = false }, pageItem.BundleDescription, 1, LobbyCard.CardState.Featured);
						FeaturedCardTall = AddCard(pageItem.Column, new LobbyItem() { Name = pageItem.Name, Size = CardSize.Tall, IsNew = false }, pageItem.BundleDescription, 0, LobbyCard.CardState.Featured);

						if (pageItem.CardSize == CardSize.Tall)
						{
							FeaturedPointer.gameObject.SetActive(false);
							FeaturedCardSingle.gameObject.SetActive(false);
						}
						else if (pageItem.CardSize == CardSize.Single)
						{
							FeaturedCardTall.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					// Every other entry gets one card at its stored column and row, with the state
					// chosen during layout.
					AddCard(pageItem.Column, pageItem.LobbyItem, pageItem.BundleDescription, pageItem.Row, pageItem.CardState);
				}
			}
		}
	}

	public virtual void GeneratePage(List<LobbyItem> layoutConfig)
	{
		// Config defaults to the given list and is replaced below by a reordered copy when unlock
		// costs exist.
		Config = layoutConfig;

		PageLayout = new List<LobbyPageCardData>();

		UnlockMachinesModifier unlockMod = Modifier.GetFirstActive<UnlockMachinesModifier>();

		// A modifier whose machine list contains "All" unlocks every machine.
		bool allUnlocked = unlockMod != null && !(unlockMod.Machines.IndexOf("All") == -1);

		// This is a stable partition: each group keeps its relative order and unlocked machines
		// come first, so [A locked, B unlocked, C locked] becomes [B, A, C].
		if (ConfigManager.Instance.UnlockMachineCosts != null)
		{

			Config = new List<LobbyItem>();

			List<LobbyItem> unlockedConfig = new List<LobbyItem>();
			List<LobbyItem> lockedConfig = new List<LobbyItem>();

			foreach (LobbyItem lobbycard in layoutConfig)
			{
				// A machine counts as unlocked when the modifier lists it or the active challenge
				// targets it, as well as when everything is unlocked.
				bool isUnlocked = allUnlocked || 
					(unlockMod != null && unlockMod.Machines.IndexOf(lobbycard.Name) != -1) ||
					(ChallengeManager.Instance.ActiveChallenge != null && 
					 Radical.IndexOf(ChallengeManager.Instance.ActiveChallenge.TargetMachines, lobbycard.Name) != -1);

				// A natural unlock means the user holds a positive count of the resource named
				// "MachineUnlock_" plus the machine name.
				bool isNaturallyUnlocked = 
					UserManager.Instance.User.Resources.ContainsKey("MachineUnlock_" + lobbycard.Name) && 
					UserManager.Instance.User.GetResource("MachineUnlock_" + lobbycard.Name).Count > 0;

				if (isUnlocked || isNaturallyUnlocked)
				{
					unlockedConfig.Add(lobbycard);
				}
				else
				{
					lockedConfig.Add(lobbycard);
				}
			}

			Config.AddRange(unlockedConfig);
			Config.AddRange(lockedConfig);
		}

		var bundles = ConfigManager.Instance.Bundles;

		// Creates a new layout and fills it as needed
		int smallCardYIter = 0;
		// tallCardOffset is the column being filled, and smallCardYIter is the row (0 or 1) that
		// the next single card takes.
		int tallCardOffset = 0;
		bool featuredMachineInserted = false;

		// Generate Page layout based on lobby layout from config.
		// Some cards will be placed/duplicated as needed for waterfall layout.

		for (int ii = 0; ii < Config.Count; ii++)
		{
			// For users above level 7 with featured machines, the first featured machine is
			// dropped from its own place while the column is below 8, because it is inserted at
			// column 3 instead. The drop works by advancing ii once more, or by ending the loop
			// when it is the last item.
			if (UserManager.Instance.User.FeaturedMachines.Count > 0 && UserManager.Instance.User.Level.LevelNum > 7) 
			{
				// Skips the user's first featured machine in the first columns
				if(tallCardOffset < 8 && Config[ii].Name == UserManager.Instance.User.FeaturedMachines[0])
				{
					// Skip the card if its already been added
					if(ii < Config.Count - 1)
					{
						ii++;
					}
					else break;
				}
			}

			LobbyItem lobbycard = Config[ii];


			// The bundle can be null when no bundle has this name; the card is still laid out.
			BundleDescription bundle = bundles.FirstOrDefault(b => b.Name == lobbycard.Name);

			// If the machine is not released, skip adding this machine card.
			if (bundle != null && !string.IsNullOrEmpty(bundle.ReleaseDate))
			{
				// If parsing fails, releaseDate keeps the default DateTime, whose tick count is 0,
				// so the machine counts as released.
				DateTime releaseDate = new DateTime();
				DateTime.TryParse(bundle.ReleaseDate, out releaseDate);
				DateTime releaseDateUTC = Util.ConvertToUTC(releaseDate);
				// A release time at or after now leaves the machine out of the layout, so it takes
				// no column.
				if (DateTime.UtcNow.Ticks <= releaseDate.Ticks)
				{
					//Don't add to list
					if (ii < Config.Count - 1)
					{
						continue;
					}
					else
					{
						break;
					}
				}
			}

			bool finishedSmallColumn = false;
			// A tall or large card cannot share a column with a single card, so a column holding
			// only a row 0 single is closed: the column advances and the row returns to 0.
			if (lobbycard.Size == CardSize.Tall || lobbycard.Size == CardSize.Large)
			{
				if (smallCardYIter == 1)
				{
					// Finish layout on the current column of small cards.
					tallCardOffset++;
					smallCardYIter = 0;
					finishedSmallColumn = true;
				}
			}

			// A single card with a badge event ends up alone in row 1. At column 2 row 0, the row
			// becomes 1 and the card is placed at column 2 row 1; below, the row wraps to 0 and
			// the column advances to 3. After a plain single in row 0, the column first moves on
			// and the card takes row 1 there.
			if (!finishedSmallColumn && CanAttachMachineEvent(lobbycard.Name))
			{
				if (smallCardYIter == 0)
				{
					smallCardYIter = 1;
				}
				else
				{
					tallCardOffset++;
				}
			}

			CardSize cardSize = lobbycard.Size;

			// Determine how we want to populate this card widget.
			LobbyCard.CardState cardState;

			// A VIPTier above 0 selects the VIP states, and IsNew picks the "new" variant in both
			// branches.
			if (lobbycard.VIPTier > 0)
			{
				// Flag this card item as VIP.
				cardState = lobbycard.IsNew ? LobbyCard.CardState.NewVIP : LobbyCard.CardState.VIP;
			}
			else
			{
				cardState = lobbycard.IsNew ? LobbyCard.CardState.New : LobbyCard.CardState.Standard;
			}

			// Inserts the user's first featured machine at column 3
			if (UserManager.Instance.User.FeaturedMachines.Count > 0 && UserManager.Instance.User.Level.LevelNum > 7 && !featuredMachineInserted)
			{
				// The insertion happens at most once, and only when the column is exactly 3 when
				// an item starts; the featured entry takes column 3 and the current item moves to
				// column 4.
				if(tallCardOffset == 3)
				{
					string machine = UserManager.Instance.User.FeaturedMachines[0];
					
					BundleDescription featuredBundle = bundles.FirstOrDefault(b => b.Name == machine);
					// The lookup uses Config, so the featured machine is inserted only if it is
					// among this page's items and is a single or tall card.
					LobbyItem lobbyItem = Config.FirstOrDefault(c => c.Name == machine);
					
					if(lobbyItem != null)
					{
						if(lobbyItem.Size == CardSize.Single || lobbyItem.Size == CardSize.Tall)
						{
							// If the featured card's image is still downloading, nothing is
							// inserted on this pass; the download's completion asks the lobby to
							// refresh.
							bool featuredImageReady = true;
							SpecialLobbyCardItem specialFeatured = lobbyItem as SpecialLobbyCardItem;
							if (specialFeatured != null && specialFeatured.ImageUrl != null && !GameEventManager.Instance.GameEventImages.ContainsKey(specialFeatured.ImageUrl))
							{
								featuredImageReady = false;
								UnityRunner.Instance.StartCoroutine(LoadLobbyCardImage(specialFeatured));
							}

							if (featuredImageReady)
							{
								// The featured entry has no LobbyItem and carries the feature
								// flag, so Populate builds its cards from the name and size alone.
								LobbyPageCardData data = new LobbyPageCardData(machine, tallCardOffset, smallCardYIter, lobbyItem.Size, null, featuredBundle, LobbyCard.CardState.Standard, true);
								PageLayout.Add(data);
								tallCardOffset++;
							}
						}
					}
					// Set even when nothing was inserted, so the attempt is made only once per
					// GeneratePage.
					featuredMachineInserted = true;
				}
			}

			// Special cards wait until their image has been downloaded.
			bool imageReady = true;
			// A special item whose ImageUrl is not yet in GameEventImages starts a download and is
			// left out of this layout, taking no column.
			SpecialLobbyCardItem specialCard = lobbycard as SpecialLobbyCardItem;
			if (specialCard != null && specialCard.ImageUrl != null && !GameEventManager.Instance.GameEventImages.ContainsKey(specialCard.ImageUrl))
			{
				imageReady = false;
				UnityRunner.Instance.StartCoroutine(LoadLobbyCardImage(specialCard));
			}

			if (imageReady)
			{
				// The row stored for the card is the current smallCardYIter; Populate uses it only
				// for single-sized cards.
				LobbyPageCardData pageItem = new LobbyPageCardData(lobbycard.Name, tallCardOffset, smallCardYIter, cardSize, lobbycard, bundle, cardState, false);
				PageLayout.Add(pageItem);
				// Tall and large cards each take a whole column. Single cards fill row 0 and then
				// row 1 before the column advances, so three plain singles from column 0 land at
				// (0,0), (0,1) and (1,0), leaving column 1 at row 1.
				switch (cardSize)
				{
				case CardSize.Tall:
					Debug.Log("Placing lobby card active: " + lobbycard.Name);
					tallCardOffset++;
					break;
				case CardSize.Large:
					tallCardOffset++;
					break;
				default:
					// Index Toggling Here, this increases the "row" to the next.
					// It will only increase after two 1x1's have been placed.
					smallCardYIter = ((smallCardYIter + 1) % 2);

					// A badged single also ends its column, so the next card starts in a new
					// column.
					if (smallCardYIter == 0 || CanAttachMachineEvent(lobbycard.Name))
					{
						tallCardOffset++;
					}

					break;
				}
			}
		}

		// 
		// Add amount last increment, must add a partial single card when `tallCardOffset++`.
		// 
		if (smallCardYIter == 1)
		{
			// A trailing single in row 0 still occupies a column; after the three singles above,
			// Columns becomes 2.
			tallCardOffset++;
		}

		Columns = tallCardOffset;
	}

	/// <summary>
	/// Downloads the card image with Unity's WWW and waits for it to finish. The texture is stored
	/// only when there is no error, the texture exists and this name has not stored one before.
	/// Then the first LobbyOrthoLogic in the scene is asked to refresh. A failed download stores
	/// nothing, so the card stays out and a later GeneratePage starts another download.
	/// </summary>
	private IEnumerator LoadLobbyCardImage(SpecialLobbyCardItem item)
	{
		WWW www = new WWW(item.ImageUrl);
		yield return www;
		
		if (!LobbyItemNames.Contains(item.Name) && string.IsNullOrEmpty(www.error) && www.texture != null)
		{
			GameEventManager.Instance.GameEventImages[item.ImageUrl] = www.texture;
			
			LobbyOrthoLogic logic = FindObjectOfType<LobbyOrthoLogic>();
			
			if (logic != null)
			{
				logic.RefreshLobbyPage();
			}
			
			LobbyItemNames.Add(item.Name);
		}
	}

	/// <summary>
	/// The items are ordered as extra cards, then modifier cards, then the filtered machines. All
	/// shown cards are returned to the pool first. resetPosition focuses column 1 and makes
	/// Populate draw the full window; otherwise the focus comes from the user's last lobby
	/// position.
	/// </summary>
	public void PopulateWithFilter(string filter = "All", bool resetPosition = false)
	{
		// Recycle cards back into the pool so we have an updated layout
		RecycleAllCards(resetPosition);

		// Get all base machines
		List<LobbyItem> layoutConfig = ConfigManager.Instance.LobbyLayout;

		// Get event specific machines, these should go at the top
		List<LobbyItem> allLobbyItems = new List<LobbyItem>();

		// Insert extra lobby cards
		allLobbyItems.AddRange(GetExtraLobbyItems(filter));

		// Modifier based lobby items
		allLobbyItems.AddRange(GetLobbyItemsFromModifiers(filter));

		//
		// Load machines based on the filter
		// "All" means a straight 1:1 layout
		//
		List<LobbyItem> associatedMachines = new List<LobbyItem>();
		
		// Add new machines without any custom metadata.
		if (filter == "All" && UserManager.Instance.GetExperiment("ExplicitAllPage") != 1)
		{
			// With the ExplicitAllPage experiment at 1, "All" skips this branch and also the
			// Favorites branch, so it falls to the else branch and shows only items whose Filters
			// contain "All".
			associatedMachines.AddRange(layoutConfig);
		}
		else if (filter == "Favorites")
		{
			if (CurrentFavoriteMachinesString != UserManager.Instance.GetFavoriteMachinesString())
			{
				//
				// Get list of machines from local storage
				//
				List<string> favoriteMachines = UserManager.Instance.GetFavoriteMachines();
				
				List<LobbyItem> favoriteMachineList = new List<LobbyItem>();
				
				// The result keeps the layout's order, not the favorites order, and keeps only the
				// first entry for each name.
				foreach (LobbyItem lobbyMachine in layoutConfig)
				{
					// Add machine if it is favorited by the user.
					if (favoriteMachines.Contains(lobbyMachine.Name) && 
					    favoriteMachineList.FindAll(c => c.Name == lobbyMachine.Name).Count == 0)
					{
						favoriteMachineList.Add(lobbyMachine);
					}
				}
				
				FavoriteLobbyItems = favoriteMachineList;
				CurrentFavoriteMachinesString = UserManager.Instance.GetFavoriteMachinesString();
			}
			
			associatedMachines.AddRange(FavoriteLobbyItems);
		}
		else
		{
			// Filter based on what cards are in the filter section
			List<LobbyItem> filteredMachines = layoutConfig.FindAll(c => c.Filters.Contains(filter));
			
			// Display no machines for the filter
			if (filteredMachines.Count == 0)
			{
				// This returns after the cards were already recycled, so the page shows nothing,
				// and Config and PageLayout keep their previous values.
				return;
			}
			
			associatedMachines.AddRange(filteredMachines);
		}
		
		// Normal machines come after the generated machines, but before the special machines
		allLobbyItems.AddRange(FilterOutInvalidEventMachines(associatedMachines));

		//
		// Populate the lobby 
		//
		if (resetPosition)
		{
			Populate(allLobbyItems, 1, true);
		}
		else
		{
			// The saved position is turned into a column and clamped at 0; with a card width of 2,
			// a position of -10 gives column 5.
			Populate(allLobbyItems, Math.Max(0, GetNearestColumn((float)UserManager.Instance.User.LastLobbyPosition)), true);
		}
	}

	/// <summary>
	/// Only the "All" filter gets the extra cards; every other filter gets an empty list. Each
	/// extra card is read as a SpecialLobbyCardItem.
	/// </summary>
	public List<LobbyItem> GetExtraLobbyItems(string filter = "All") 
	{
		List<LobbyItem> extraMachines = new List<LobbyItem>();

		if (filter == "All") 
		{
			foreach (SpecialLobbyCardItem item in ConfigManager.Instance.GetExtraLobbyCards()) 
			{
				extraMachines.Add(item);
			}
		}

		return extraMachines;
	}

	/// <summary>
	/// Special cards appear only under "All", in this order: pick bonus, watermark,
	/// feature-and-release, featured machine, jackpot and email bonus.
	/// </summary>
	public List<LobbyItem> GetLobbyItemsFromModifiers(string filter = "All")
	{
		List<LobbyItem> additionalLobbyItems = new List<LobbyItem>();

		List<LobbyItem> layoutConfig = ConfigManager.Instance.LobbyLayout;

		// Special lobby cards don't respect filters
		if (filter == "All") 
		{
			// Create Extra Lobby Items
			AddPickBonusLobbyItem(additionalLobbyItems, layoutConfig);
			AddWatermarkLobbyItem(additionalLobbyItems, layoutConfig);
			AddFeatureAndReleaseLobbyItem(additionalLobbyItems, layoutConfig);
			AddFeatureMachineLobbyItem(additionalLobbyItems, layoutConfig);
			AddJackpotMachineLobbyItem(additionalLobbyItems, layoutConfig);
			AddEmailBonusLobbyItem(additionalLobbyItems, layoutConfig);
		}

		return additionalLobbyItems;
	}

	/// <summary>
	/// Builds a tall card that opens a custom dialog, named after the given layout item and listing
	/// all the machines. The machines list must not be null, because it is copied with ToArray.
	/// </summary>
	private LobbyItem CreateDefaultSpecialLobbyCardItem(LobbyItem lobbyItem, string imageURL, string dialogBGImage, List<string> machines, string prefabToLoadOnClick = "") 
	{
		User user = UserManager.Instance.User;
		
		return new SpecialLobbyCardItem() 
		{
			Name = lobbyItem.Name,
			ImageUrl = imageURL,
			DialogBGImage = dialogBGImage,
			Action = SpecialLobbyCardClickAction.OpenCustomDialog,
			Size = CardSize.Tall,
			PrefabToLoadOnClick = prefabToLoadOnClick,
			DisableSiren = true,
			DisableDownloadIcon = true,
			Machines = machines.ToArray(),
		};
	}
	
	/// <summary>
	/// Adds one card per active email bonus modifier, skipping any whose sweepstakes name plus
	/// "_opted_in" is already a user flag. These cards are not tied to any layout entry.
	/// </summary>
	private void AddEmailBonusLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<EmailBonusFeatureModifier> additionalFeatureMods =
			Modifier.GetAllActive<EmailBonusFeatureModifier>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (EmailBonusFeatureModifier featureMod in additionalFeatureMods) 
			{
				if (UserManager.Instance.User.HasFlag(featureMod.SweepstakesName + "_opted_in"))
				{
					continue;
				}
				SpecialLobbyCardItem item = new SpecialLobbyCardItem() 
				{
					Name = featureMod.SweepstakesName,
					ImageUrl = featureMod.LobbyCard,
					Action = SpecialLobbyCardClickAction.OpenCustomDialog,
					Size = CardSize.Tall,
					PrefabToLoadOnClick = featureMod.PrefabToLoadOnClick,
					DisableSiren = true,
					DisableDownloadIcon = true,
					Sweepstakes = featureMod.Sweepstakes,
					SweepstakesName = featureMod.SweepstakesName
				};
				
				additionalLobbyItems.Add(item);
			}
		}
	}
	
	/// <summary>
	/// For each modifier with machines, the card is added only if its first machine exists in the
	/// layout. The card takes that machine's name, lists every machine and also carries the
	/// modifier's remote image URLs.
	/// </summary>
	private void AddPickBonusLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<MatchXBonusFeatureModifier> additionalFeatureMods =
			Modifier.GetAllActive<MatchXBonusFeatureModifier>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (MatchXBonusFeatureModifier featureMod in additionalFeatureMods) 
			{
				if (featureMod.Machines != null && featureMod.Machines.Count > 0) 
				{
					var item = layoutConfig.FindAll(c => c.Name == featureMod.Machines[0]).FirstOrDefault();
					
					if (item != null) 
					{
						SpecialLobbyCardItem specialCard = CreateDefaultSpecialLobbyCardItem(item, featureMod.LobbyCard, featureMod.DialogBGImage, featureMod.Machines, featureMod.PrefabToLoadOnClick) as SpecialLobbyCardItem;
						specialCard.RemoteImageURLs = featureMod.RemoteImageURLs;

						additionalLobbyItems.Add(specialCard);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Works like the pick bonus card, using the default special card without remote image URLs.
	/// </summary>
	private void AddWatermarkLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<WatermarkBonusFeatureModifier> additionalFeatureMods =
			Modifier.GetAllActive<WatermarkBonusFeatureModifier>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (WatermarkBonusFeatureModifier featureMod in additionalFeatureMods) 
			{
				if (featureMod.Machines != null && featureMod.Machines.Count > 0) 
				{
					var item = layoutConfig.FindAll(c => c.Name == featureMod.Machines[0]).FirstOrDefault();
					
					if (item != null) 
					{
						additionalLobbyItems.Add(CreateDefaultSpecialLobbyCardItem(item, featureMod.LobbyCard, featureMod.DialogBGImage, featureMod.Machines, featureMod.PrefabToLoadOnClick));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds one tall card per active sale modifier. A PromoKey with UseDefaultDialog off opens
	/// the promo dialog; any other case opens the sales dialog.
	/// </summary>
	private void AddSaleLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<StartSaleModifier> additionalFeatureMods =
			Modifier.GetAllActive<StartSaleModifier>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (StartSaleModifier featureMod in additionalFeatureMods) 
			{			
				SpecialLobbyCardItem item = new SpecialLobbyCardItem() 
				{
					Name = featureMod.SaleName,
					ImageUrl = featureMod.LobbyCard,
					Size = CardSize.Tall
				};
				
				if (featureMod.PromoKey != null && !featureMod.UseDefaultDialog) 
				{
					item.PromoKey = featureMod.PromoKey;
					item.Action = SpecialLobbyCardClickAction.OpenPromoDialog;
				} 
				else 
				{
					item.Action = SpecialLobbyCardClickAction.OpenSalesDialog;
				}
				
				additionalLobbyItems.Add(item);
			}
		}
	}
	
	/// <summary>
	/// Adds a tall card that opens the modifier's first machine directly, provided that machine is
	/// in the layout, and copies the modifier's featured and new flags.
	/// </summary>
	private void AddFeatureAndReleaseLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<FeatureAndReleaseMachine> additionalFeatureMods =
			Modifier.GetAllActive<FeatureAndReleaseMachine>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (FeatureAndReleaseMachine featureMod in additionalFeatureMods) 
			{
				if (featureMod.Machines != null && featureMod.Machines.Count > 0) 
				{
					var item = layoutConfig.FindAll(c => c.Name == featureMod.Machines[0]).FirstOrDefault();
					
					if (item != null) 
					{
						SpecialLobbyCardItem specialCard = new SpecialLobbyCardItem()
						{
							Name = item.Name,
							ImageUrl = featureMod.LobbyCard,
							DialogBGImage = featureMod.DialogBGImage,
							Action = SpecialLobbyCardClickAction.OpenMachine,
							Size = CardSize.Tall,
							IsSpecialFeatured = featureMod.IsFeatured,
							IsNew = featureMod.IsNew
						};
						
						additionalLobbyItems.Add(specialCard);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same as the feature-and-release card, but without the featured and new flags.
	/// </summary>
	private void AddFeatureMachineLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<FeatureMachine> additionalFeatureMods =
			Modifier.GetAllActive<FeatureMachine>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			foreach (FeatureMachine featureMod in additionalFeatureMods) 
			{
				if (featureMod.Machines != null && featureMod.Machines.Count > 0) 
				{
					var item = layoutConfig.FindAll(c => c.Name == featureMod.Machines[0]).FirstOrDefault();
					
					if (item != null) 
					{
						SpecialLobbyCardItem specialCard = new SpecialLobbyCardItem()
						{
							Name = item.Name,
							ImageUrl = featureMod.LobbyCard,
							DialogBGImage = featureMod.DialogBGImage,
							Action = SpecialLobbyCardClickAction.OpenMachine,
							Size = CardSize.Tall
						};
						
						additionalLobbyItems.Add(specialCard);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// With more than one active jackpot modifier, an error is logged and no card is added. With
	/// exactly one, its first machine must be in the layout, and the card is named
	/// "JackpotMachine".
	/// </summary>
	private void AddJackpotMachineLobbyItem(List<LobbyItem> additionalLobbyItems, List<LobbyItem> layoutConfig) 
	{
		List<JackpotMachine> additionalFeatureMods =
			Modifier.GetAllActive<JackpotMachine>();
		
		if (additionalFeatureMods != null && additionalFeatureMods.Count > 0) 
		{
			if (additionalFeatureMods.Count > 1) 
			{
				Debug.LogError("Only one progressive jackpot modifier is allowed per event.  Config.txt issue");
			}
			else
			{
				JackpotMachine featureMod = additionalFeatureMods[0];
				
				var item = layoutConfig.FindAll(c => c.Name == featureMod.Machines[0]).FirstOrDefault();
				
				if (item != null) 
				{
					SpecialLobbyCardItem specialCard = new SpecialLobbyCardItem()
					{
						PrefabToLoadOnClick = featureMod.PrefabToLoadOnClick,
						Name = "JackpotMachine",
						ImageUrl = featureMod.LobbyCard,
						DialogBGImage = featureMod.DialogBGImage,
						Machines = featureMod.Machines.ToArray(),
						Action = SpecialLobbyCardClickAction.OpenCustomDialog,
						Size = CardSize.Tall
					};
					
					additionalLobbyItems.Add(specialCard);
				}
			}
		}
	}

	/// <summary>
	/// Items not marked IsPromoReleased always pass. A promo item passes only when it maps to an
	/// event and either the user has seen that event or an active ReleaseMachine lists it; a promo
	/// item with no event mapping is dropped.
	/// </summary>
	public List<LobbyItem> FilterOutInvalidEventMachines(List<LobbyItem> lobbyItems) 
	{
		List<LobbyItem> filteredItems = new List<LobbyItem> ();

		foreach(LobbyItem lobbyItem in lobbyItems) 
		{
			if(lobbyItem.IsPromoReleased) 
			{
				if(GameEventManager.Instance.MachineUnlockToEventDict.ContainsKey(lobbyItem.Name)) 
				{
					string eventName = GameEventManager.Instance.MachineUnlockToEventDict[lobbyItem.Name];

					bool hasValidReleaseMachine = false;

					List<ReleaseMachine> releaseMachines = Modifier.GetAllActive<ReleaseMachine>();
					
					if (releaseMachines != null && releaseMachines.Count > 0) 
					{
						foreach (ReleaseMachine releaseMachine in releaseMachines) 
						{
							if (releaseMachine.Machines.Contains(lobbyItem.Name))
							{
								hasValidReleaseMachine = true;
								break;
							}
						}
					}

					// Is a valid item based on all the above checks.
					if (UserManager.Instance.User.SeenPromotionalEvents.Contains(eventName) || hasValidReleaseMachine)
					{
						filteredItems.Add (lobbyItem);
					}
				}
			}
			else 
			{
				filteredItems.Add (lobbyItem);
			}
		}

		return filteredItems;
	}

	/// <summary>
	/// Places one card from the pool. x is column × width, with large cards shifted by half a
	/// width. Single and deluxe single cards drop one height per row: width 200, height 150, column
	/// 3, row 1 and zero offset give (600, -150). Tall and large cards ignore the row. Any other
	/// size returns null.
	/// </summary>
	private LobbyCard AddCard(int column, LobbyItem card, BundleDescription bundle, int y, LobbyCard.CardState cardState, bool populate = true)
	{
		UnlockMachinesModifier mod = Modifier.GetFirstActive<UnlockMachinesModifier>();
		// The unlock modifier is looked up again for each card, so a change takes effect on the
		// next card placed.
		bool allUnlocked =  mod != null && !(mod.Machines.IndexOf("All") == -1);

		float xPos = 0;
		float yPos = 0;
		UnityEngine.Object prefab = null;

		bool vertical = false;
		LobbyCard lobbyCardWidget = null;
				
		switch (card.Size)
		{
		case CardSize.Large:	// 2X2
			lobbyCardWidget = GetCardInstance(card.Size);
			xPos = column * SingleCardWidth + SingleCardWidth / 2;
			yPos = -SingleCardHeight / 2 + YOffsetTallCard;
			break;
		case CardSize.Tall:		// 2X1
			lobbyCardWidget = GetCardInstance(card.Size);
			xPos = column * SingleCardWidth;
			yPos = -SingleCardHeight / 2 + YOffsetTallCard;
			break;
		case CardSize.DeluxeSingle:
			lobbyCardWidget = GetCardInstance(card.Size);
			xPos = column * SingleCardWidth;
			yPos = y * -SingleCardHeight + YOffsetDeluxeSmallCard;
			AttachMachineEvent(lobbyCardWidget, card.Name);
			break;
		case CardSize.Single:
			lobbyCardWidget = GetCardInstance(card.Size);
			xPos = column * SingleCardWidth;
			yPos = y * -SingleCardHeight + YOffsetSmallCard;
			AttachMachineEvent(lobbyCardWidget, card.Name);
			break;
		}

		if (lobbyCardWidget == null)
		{
			return null;
		}

		if (populate)
		{
			PopulateCard(bundle, card, cardState, lobbyCardWidget, xPos, yPos, allUnlocked, mod);
		}

		lobbyCardWidget.Column = column;
		return lobbyCardWidget;
	}

	private void PopulateCard(BundleDescription bundle, LobbyItem lobbyItem, LobbyCard.CardState cardState, LobbyCard instance, float xPos, float yPos, bool allUnlocked, UnlockMachinesModifier unlockMod)
	{
		// Parenting comes before localPosition, so the position is measured in CardParent's space.
		instance.transform.parent = CardParent;
		instance.transform.localPosition = new Vector3(xPos, yPos);

		// Without a bundle, a card is unlocked only when every machine is unlocked.
		bool isUnlocked = false;

		if (bundle != null)
		{
			isUnlocked = unlockMod != null && !(unlockMod.Machines.IndexOf(bundle.Name) == -1);
			
			if (ChallengeManager.Instance.ActiveChallenge != null)
			{
				isUnlocked = isUnlocked || 
					(Radical.IndexOf(ChallengeManager.Instance.ActiveChallenge.TargetMachines, bundle.Name) != -1);
			}
			// Update unlocked state with all unlocked.
			isUnlocked = isUnlocked || allUnlocked;
		}

		if (allUnlocked)
		{
			isUnlocked = true;
		}

		if (allUnlocked)
		{
			isUnlocked = true;
		}

		// Every card gets the same unlock cost from config, or null when unlock costs are not
		// configured.
		Resource cost = null;
		if (ConfigManager.Instance.UnlockMachineCosts != null)
		{
			cost = ConfigManager.Instance.UnlockMachineCosts.GetUnlockCost();
		}

		instance.Populate(bundle, lobbyItem, isUnlocked, cardState, cost);
		// The handler ignores the bundle it is passed and forwards the card itself to OnCardClick,
		// checking for null at click time.
		instance.OnClick += (BundleDescription b) =>
		{
			if (OnCardClick != null)
			{
				OnCardClick(instance);
			}
		};

		// CenterOn is replaced rather than added to, and scrolls to one card width past the card's
		// local x.
		instance.CenterOn = (t) => 
		{
			CenterOnCard(t.localPosition.x + SingleCardWidth);
		};

		if (bundle != null)
		{
			// LastLobbyStatus records whether each bundle's card could show a lock on the previous
			// population; a change from true to false on a naturally unlocked card marks it as
			// most recently unlocked.
			if (UserManager.Instance.LastLobbyStatus.ContainsKey(bundle.Name))
			{
				bool lastKnownStatus = UserManager.Instance.LastLobbyStatus[bundle.Name];
				if (instance.WasNaturallyUnlocked() && lastKnownStatus && !instance.CanShowLock())
				{
					MostRecentlyUnlockedCard = instance;
				}
			}

			UserManager.Instance.LastLobbyStatus[bundle.Name] = instance.CanShowLock();
		}

		// Every populated card joins EnabledCards, which is how the recycle methods later find it.
		EnabledCards.Add(instance);

		if (UserManager.Instance.GetExperiment("ThirdPartyWebGames") > 0)
		{
			ManageProviders(bundle, instance.gameObject);
		}
	}

	/// <summary>
	/// Attaches the third-party component when the bundle's provider is "Spin" and the
	/// ThirdPartyGames experiment is 1. A bundle without a provider key loses any attached
	/// component, and any other provider leaves the card as it is.
	/// </summary>
	private void ManageProviders(BundleDescription bundle, GameObject target)
	{
		//
		// Set any third party stuffs up if they exist.
		// Note we check that the target and bundle are not null before messing with them.
		//
		if (target != null && bundle != null)
		{
			//
			// Bundles are only available to set up from third party stuff.
			//
			if (bundle != null && bundle.ProviderData.ContainsKey(Provider.PROVIDER_KEY))
			{
				string providerName = bundle.ProviderData[Provider.PROVIDER_KEY];
				string providerId = bundle.ProviderData[Provider.PROVIDER_ID_KEY];
				//
				// Handle integration for the `Spin` provider.
				//
				if (providerName == "Spin" && 
				    UserManager.Instance.GetExperiment("ThirdPartyGames") == 1)
				{
					ThirdPartyLobbyCardComponent.AttachToLobbyCard(providerId, target);
				}
			}
			else 
			{
				// INVARIANT:
				// If the bundle doesn't have third party metadata, detach
				// if there is any.  I am not detaching all components.
				if (target.GetComponent<ThirdPartyLobbyCardComponent>() != null)
				{
					ThirdPartyLobbyCardComponent.DetachFromLobbyCard(target);
				}
			}
		}
	}
	
	/// <summary>
	/// Reuses the oldest pooled card of this size when one exists. Otherwise it instantiates the
	/// matching prefab under this page and copies the prefab's local scale onto the new card.
	/// </summary>
	private LobbyCard GetCardInstance(CardSize size)
	{
		LobbyCard card;

		// Recycle the card if the store has a recycled one.
		if (LobbyCardStore.ContainsKey(size) && LobbyCardStore[size].Count > 0)
		{
			card = LobbyCardStore[size][0];
			LobbyCardStore[size].RemoveAt(0);

			// Pooled cards are inactive, so a reused card has to be turned back on.
			card.gameObject.SetActive(true);
		}
		else
		{
			UnityEngine.Object prefab = null;

			switch (size)
			{
			case CardSize.Large:
				prefab = BigCardPrefab;
				break;
			case CardSize.Tall:
				prefab = TallCardPrefab;
				break;
			case CardSize.DeluxeSingle:
				prefab = DeluxeSmallCardPrefab;
				break;
			case CardSize.Single:
				prefab = SingleCardPrefab;
				break;
			}
			
			// Save the scale in case we want to reset it.
			Vector3 scale = (prefab as LobbyCard).transform.localScale;
			
			// Create new card widget instance
			GameObject cardWidgetObject = Util.InstantiateOnParent((prefab as LobbyCard).gameObject, gameObject.transform);
			
			card = cardWidgetObject.GetComponent<LobbyCard>();
			card.transform.localScale = scale;
		}

		return card;
	}

	public void RecycleCardInstance(LobbyCard card)
	{
		// Creates the pool list for a size the first time a card of that size comes back.
		if (!LobbyCardStore.ContainsKey(card.Size))
		{
			LobbyCardStore[card.Size] = new List<LobbyCard>();
		}

		// Featured Pointers all have Unique Prefabs.
		if (card.IsFeaturePointer())
		{
			// Feature pointers are destroyed rather than pooled; every other card is deactivated
			// and queued for reuse. Callers remove the card from EnabledCards themselves.
			Destroy(card.gameObject);
		}
		else
		{
			LobbyCardStore[card.Size].Add(card);
			card.gameObject.SetActive(false);
		}
	}

	public List<LobbyCard> GetEnabledCards()
	{
		return EnabledCards;
	}

	public int GetNearestColumn(float pos)
	{
		// A scroll position goes negative as the page moves right, so it is negated. Math.Round
		// rounds halves to even: with a width of 2, -9 gives 4 and -10 gives 5.
		return (int)Math.Round(-pos / SingleCardWidth);
	}

	//
	// NOTE: Need to use the same logic from the layouting function in this class to get the
	// correct value for where the machine should be, otherwise
	// it will be off sometimes, specifically when up the featured machine is inserted in
	// the middle of the lobby.
	//
	public int GetColumnForMachine(string name)
	{
		// Replays GeneratePage's skip, column-closing and badge rules over Config. It returns the
		// column reached when the named item comes up, before that item advances it, and returns 1
		// when no item has that name.
		var bundles = ConfigManager.Instance.Bundles;
		
		int tallCardOffset = 0;
		int smallCardYIter = 0;
		
		for (int ii = 0; ii < Config.Count; ii++)
		{
			if (UserManager.Instance.User.FeaturedMachines.Count > 0 && UserManager.Instance.User.Level.LevelNum > 7) 
			{
				// Skips the user's first featured machine in the first columns
				if(tallCardOffset < 8 && Config[ii].Name == UserManager.Instance.User.FeaturedMachines[0])
				{
					// Skip the card if its already been added
					if(ii < Config.Count - 1)
					{
						ii++;
					}
					else break;
				}
			}
			
			LobbyItem lobbycard = Config[ii];
			
			BundleDescription bundle = bundles.FirstOrDefault(b => b.Name == lobbycard.Name);
			
			bool finishedSmallColumn = false;
			if (lobbycard.Size == CardSize.Tall || lobbycard.Size == CardSize.Large)
			{
				if (smallCardYIter == 1)
				{
					// Finish layout on the current column of small cards.
					tallCardOffset++;
					smallCardYIter = 0;
					finishedSmallColumn = true;
				}
			}
			
			if (!finishedSmallColumn && CanAttachMachineEvent(lobbycard.Name))
			{
				if (smallCardYIter == 0)
				{
					smallCardYIter = 1;
				}
				else
				{
					tallCardOffset++;
				}
			}
			
			if (lobbycard.Name == name)
			{
				return tallCardOffset;
			}

			switch (lobbycard.Size)
			{
			case CardSize.Tall:
				tallCardOffset++;
				break;
			case CardSize.Large:
				tallCardOffset++;
				break;
			default:
				smallCardYIter = ((smallCardYIter + 1) % 2);
				if (smallCardYIter == 0 || CanAttachMachineEvent(lobbycard.Name))
				{
					tallCardOffset++;
				}
				break;
			}
		}
		
		return 1;
	}

	public void ToggleVisibleCards(int col)
	{
		// A column outside the current layout changes nothing.
		if (col < 0 || col >= Columns)
		{
			return;
		}
		// Cards outside the new window are pooled first; Populate then draws only the columns the
		// window has just exposed.
		RecycleCardsOutsideOfFocus(col);
		Populate(Config, col);
	}

	private bool CanAttachMachineEvent(string machine)
	{
		// True when the machine has an active event whose metadata shows a badge; the layout code
		// gives such single cards a column of their own.
		MachineEvent machineEvent = MachineEventManager.Instance.GetActiveEventForMachine(machine);

		return (machineEvent != null && machineEvent.Metadata.ShowBadge);
	}

	private void AttachMachineEvent(LobbyCard lobbyCard, string machine)
	{
		// The badge is shown with the event's sprite only when the card has both badge objects.
		// Otherwise it is hidden, which also clears a badge a pooled card may still show from its
		// last use.
		MachineEvent machineEvent = MachineEventManager.Instance.GetActiveEventForMachine(machine);

		if (machineEvent != null && 
		    machineEvent.Metadata.ShowBadge && 
		    lobbyCard.MachineEventBadge != null &&
		    lobbyCard.MachineEventBadgeFront != null)
		{
			lobbyCard.MachineEventBadge.gameObject.SetActive(true);
			lobbyCard.MachineEventBadgeFront.SetSprite(machineEvent.Metadata.LobbyCardBadgeSprite);
		}
		else if (lobbyCard.MachineEventBadge != null)
		{
			lobbyCard.MachineEventBadge.gameObject.SetActive(false);
		}
	}

	public void RecycleAllCards(bool resetPosition)
	{
		if (resetPosition)
		{
			PreviousFocusedColumn = -1;
		}

		// Iterate over the enabled cards and recycle them
		foreach (LobbyCard card in EnabledCards)
		{
			RecycleCardInstance(card);
		}

		EnabledCards.Clear();
	}

	public void RecycleCardsOutsideOfFocus(int focusedColumn)
	{
		int screenLeft = focusedColumn + DRAW_OFFSET_LEFT;
		int screenRight = focusedColumn + DRAW_OFFSET_RIGHT;
		
		// Cards are collected during the loop and removed from EnabledCards afterwards, because
		// changing a List inside its own foreach throws InvalidOperationException.
		List<LobbyCard> removedCards = new List<LobbyCard>();
		foreach (LobbyCard card in EnabledCards)
		{
			// if the card is within the draw area, don't recycle it
			if (card.Column >= screenLeft && card.Column < screenRight)
			{
				continue;
			}
			
			// if the card is outside the draw area, recycle it
			removedCards.Add(card);
			RecycleCardInstance(card);
		}
		
		// Iterate over the to be removed cards and remove them from the list.
		foreach (LobbyCard card in removedCards)
		{
			EnabledCards.Remove(card);
		}
	}

	public List<LobbyItem> GetAllLobbyItems()
	{
		// Returns the Config list itself as last set by GeneratePage, reordered when unlock costs
		// exist, so changes to it affect later Populate calls.
		return Config;
	}
}
