using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Engine;
using UnityEngine.Networking;

/// <summary>
/// Lobby banner carousel: builds cards from LobbyCarouselItem entries, advances one page every
/// DisplayDuration, and supports swipe, arrows and tap-to-open when the "CarouselArrows" experiment
/// equals 1.
/// </summary>
public class LobbyCarousel : MonoBehaviour
{
	public Action<CrossPromotion> OnCrossPromoClick { get; set; }

	/// <summary>
	/// How long each carousel card is shown before the carousel advances.
	/// </summary>
	static TimeSpan DisplayDuration = TimeSpan.FromSeconds(6);

	public tk2dUIScrollableArea ScrollArea;
	public tk2dUIItem ClickableArea;
	public tk2dUIItem LeftArrow;
	public tk2dUIItem RightArrow;
	public GameObject InitialBanner;
	public float Spacing = 18;

	static LobbyCarouselBannerDataObj s_lastMachineInCarousel;

	private bool IsScrolling { get; set; }
	private GameObject m_initialMachineBanner;
	private Tweener m_carouselTween;
	private List<GameObject> Cards { get; set; }
	private CarouselCrossPromoLogic CrossPromoCard { get; set; }
	private DateTime LastAdvanced { get; set; }
	private IEnumerator CarouselCoroutine { get; set; }

	private bool m_carouselPressed = false;
	private DateTime m_carouselPressedStart { get; set; }
	private bool m_carouselHeld = false;

	/// <summary>
	/// Runs before Populate builds Cards; it only places the last-played machine banner at local x
	/// 0 and pushes InitialBanner out by one Spacing so StartCarousel can slot them in.
	/// </summary>
	void Start()
	{
		if(UserManager.Instance.GetExperiment("DisableCarousel") > 0)
		{
			gameObject.SetActive(false);
			return;
		}
		ClickableArea.OnClick += ClickCurrentCarouselItem;
		// check to see if we have a last machine to show in the default carousel position (0)
		if (s_lastMachineInCarousel != null &&
			s_lastMachineInCarousel.ImageData != null &&
			ScrollArea != null &&
			ScrollArea.contentContainer != null)
		{
			// The last machine is shown only if it still appears among the lobby cards; any early
			// return leaves the carousel without it.
			var availableCards = Util.FindAllLobbyCards();
			bool include = false;
			// add the last machine to the carousel ONLY if it is on the list, otherwise it doesn't show up
			foreach(var card in availableCards)
			{
				if(card.MachineName == s_lastMachineInCarousel.MachineName)
				{
					include = true;
					break;
				}
			}

			if(include == false)
			{
				return;
			}

			// Moving InitialBanner to x = Spacing leaves x 0 free for the last-machine banner.
			float carouselOffset = Spacing;

			var carouselBanner = Resources.Load<GameObject>("CarouselPrefabs/" + s_lastMachineInCarousel.Prefab);
			if (carouselBanner == null)
				return;

			GameObject copy = Util.InstantiateOnParent(carouselBanner, ScrollArea.contentContainer.transform);
			if (copy == null)
				return;

			// parent change doesn't reset local position; have to manually do it
			copy.transform.localPosition = new Vector3(0, 0 , 0);

			var logic = copy.GetComponent<CarouselLogic>();
			if(logic != null)
			{
				logic.StatsSource = s_lastMachineInCarousel.Prefab;
			}

			// check to see if this is a machine banner
			var machineBanner = copy.GetComponent<MachineCarouselLogic>();
			if (machineBanner == null)
				return;

			// switch out the machine banner
			machineBanner.Init(s_lastMachineInCarousel);

			// now get the banner sprite
			var sprite = copy.GetComponentInChildren<tk2dSprite>();
			if (sprite == null || s_lastMachineInCarousel.ImageData == null)
				return;

			// create the tk2d sprite from the image
			tk2dSpriteCollectionData collection = tk2dSpriteCollectionData.CreateFromTexture(s_lastMachineInCarousel.ImageData, tk2dSpriteCollectionSize.PixelsPerMeter(32), new string[] { "Image" }, new Rect[] { new Rect(0, 0, s_lastMachineInCarousel.ImageData.width, s_lastMachineInCarousel.ImageData.height) }, new Vector2[] { new Vector2(s_lastMachineInCarousel.ImageData.width / 2.0f, s_lastMachineInCarousel.ImageData.height / 2.0f) });
			sprite.SetSprite(collection, "Image");
			m_initialMachineBanner = copy;

			// move the initial banner further out for the purpose of having something for the last machine in the carousel
			if (InitialBanner == null)
				return;

			InitialBanner.transform.localPosition = new Vector3(carouselOffset, 0, 0);

			// just in case, disable collider
			BoxCollider collider = InitialBanner.GetComponent<BoxCollider>();
			if (collider != null)
			{
				collider.enabled = false;
			}
		}
	}

	void OnEnable()
	{
		if(UserManager.Instance.GetExperiment("CarouselArrows") == 1)
		{
			ScrollArea.backgroundUIItem.OnDown += ScrollDown;
			ScrollArea.backgroundUIItem.OnRelease += ScrollRelease;
			ScrollArea.allowSwipeScrolling = true;
			if(LeftArrow != null && RightArrow != null)
			{
				LeftArrow.OnClick += ScrollLeft;
				RightArrow.OnClick += ScrollRight;
			}
		}
		else
		{
			ScrollArea.allowSwipeScrolling = false;
			if (LeftArrow != null && RightArrow != null)
			{
				LeftArrow.gameObject.SetActive(false);
				RightArrow.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Coroutine. Cards is rebuilt from scratch here, so any earlier list is dropped.
	/// </summary>
	public IEnumerator Populate(List<LobbyCarouselItem> carouselItems)
	{
		Cards = new List<GameObject>();

		foreach (LobbyCarouselItem content in carouselItems)
		{
			// Load source from prefabs
			GameObject carouselBanner;

			if (content.CarouselType == CarouselType.CrossPromo)
			{
				// always display cross promos
				carouselBanner = ResourceCache.Get<GameObject>(content.CarouselPrefab);
				if (carouselBanner == null)
				{
					Debug.LogError("Unable to find cross promo carousel prefab: " + content.CarouselPrefab);
					continue;
				}
			}
			else
			{
				// Make sure content is still available
				List<LobbyCard> availableContent = Util.FindAllLobbyCards();
				// Throws if a non-cross-promo item's Data lacks "MachineName", which stops the
				// coroutine.
				string machineName = (string)content.Data["MachineName"];
				if (availableContent.Find(lob => lob.MachineName == machineName) == null)
				{
					continue;
				}

				carouselBanner = ResourceCache.Get<GameObject>("CarouselPrefabs/" + content.CarouselPrefab);
				if (carouselBanner == null)
				{
					Debug.LogError("Unable to find carousel prefab: " + content.CarouselPrefab);
					continue;
				}
			}

			GameObject copy = Util.InstantiateOnParent(carouselBanner, ScrollArea.contentContainer.transform);
			if (copy == null)
			{
				continue;
			}

			Cards.Add(copy);

			var tk2ds = copy.GetComponentsInChildren<tk2dSprite>();

			var banner = copy.GetComponentInChildren<MachineCarouselLogic>();
			if (banner != null)
			{
				// set data
				if ((bool)banner.MachineName)
				{
					banner.MachineName.text = (string)content.Data["MachineName"];
				}

				if (content.Data.ContainsKey("isPurchase") && (bool)banner.Action)
				{
					banner.Action.text = (string)content.Data["isPurchase"];
				}

				if (content.Data.ContainsKey("ImageURL") && banner.Background != null)
				{
					string path = (string)content.Data["ImageURL"];

					GUIManager.UINewsCaching newsCache = GUIManager.UINewsCaching.Instance;
					bool isCached = newsCache.IsImageAvailable(path);

					if (isCached)
					{
						Texture2D cachedImage = newsCache.GetCachedImage(path);
						// Assumes the prefab has at least one tk2dSprite and that the first one is
						// the background.
						tk2ds[0].SetSprite(Util.ConvertTextureToSprite(cachedImage), "Background");
					}
					else
					{
						using (UnityWebRequest loader = UnityWebRequest.Get(Util.SUPER_HTTPS_URL_BEGIN + path))
						{
							// Yields per uncached image, so banners load one after another and a
							// slow download delays StartCarousel for the whole carousel.
							yield return loader.SendWebRequest();

							if (!loader.isNetworkError)
							{
								Texture2D frame = new Texture2D(256, 256, TextureFormat.RGBA4444, false);
								if ((copy != null) && (banner != null)) // Between the yield above and coming back to here, the object might be destroyed
								{
									if (frame.LoadImage(loader.downloadHandler.data))
									{
										newsCache.CacheOrRetrieveImage(path, frame);
										tk2ds[0].SetSprite(Util.ConvertTextureToSprite(frame), "Background");
									}
									else
									{
										// A card whose image fails to decode is removed and
										// destroyed so no blank page is left.
										Cards.Remove(copy);
										Destroy(copy);
									}
								}
							}
						}
					}

					Transform target = Util.RecursiveFindChild(copy, "Background");
					if (target != null && ScrollArea != null)
					{
						BoxCollider coll = target.GetComponent<BoxCollider>();
						if (coll != null)
						{
							Vector3 size = coll.size;
							// E.g. PageSize 18 gives a collider width of 20.
							size.x = ScrollArea.PageSize + 2; // make it slightly large than the display area so we don't get screen wrapping during transitions
							coll.size = size;
						}
					}
				}
			}
			else if ((bool)copy.GetComponent<CarouselCrossPromoLogic>())
			{
				// If it's a cross promo, let's set the image
				var cross = copy.GetComponent<CarouselCrossPromoLogic>();
				cross.SetCrossPromo((CrossPromotion)content.Data["CrossPromotion"]);
				CrossPromoCard = cross;
			}
		}

		// Runs the timer loop from inside this coroutine, so Populate never completes while the
		// carousel is running.
		yield return StartCarousel();
	}

	/// <summary>
	/// Final order: InitialBanner at index 0, the last-machine banner (if any) at index 1, then the
	/// shuffled cards.
	/// </summary>
	private IEnumerator StartCarousel()
	{
		if (Cards.Count > 0)
		{
			// randomize the content carousel
			Cards.Shuffle();
			if (InitialBanner != null)
			{
				Cards.Insert(0, InitialBanner);
				InitialBanner.transform.parent = ScrollArea.contentContainer.transform;
			}

			//special case for having one machine in the carousel
			if (m_initialMachineBanner)
			{
				foreach (var card in Cards)
				{
					var machineCarousel = card.GetComponent<MachineCarouselLogic>();
					if (machineCarousel != null)
					{
						machineCarousel.Init(machineCarousel.LobbyCarouselBannerData);
						Cards.Remove(card);
						Destroy(card);
						Cards.Insert(1, m_initialMachineBanner);
						break;
					}
				}
			}

			for (int i = 0; i < Cards.Count; ++i)
			{
				// Card i sits at x = Spacing * i; paging uses PageSize, so the two values must
				// match for pages to line up with cards.
				Cards[i].transform.localPosition = new Vector3(Spacing * i, 0, 0);
			}

			// we want to make sure we use all game objects in the carousel before looping around
			ScrollArea.ContentLength = Cards.Count * Spacing;

			// Load up the next carousel object
			TryAdvancePage();
		}
		else
		{
			// not enough objects; add the default banner as the sole banner
			if (InitialBanner != null)
			{
				Cards.Add(InitialBanner);
				InitialBanner.transform.parent = ScrollArea.contentContainer.transform;
			}
		}

		yield return UpdateCarousel();
	}

	/// <summary>
	/// Polls once per DisplayDuration. A swipe or press resets LastAdvanced and skips that tick, so
	/// the delay before the next advance can stretch up to about twice the duration.
	/// </summary>
	IEnumerator UpdateCarousel()
	{
		// Check periodically whether the carousel needs to advance
		while (true)
		{
			yield return new WaitForSeconds((float)DisplayDuration.TotalSeconds);
			if (DateTime.Now - LastAdvanced >= DisplayDuration)
			{
				TryAdvancePage();
			}
		}
	}

	/// <summary>
	/// direction is +1 or -1. It wraps at both ends: with 4 cards, page 3 + 1 goes to 0 and page 0
	/// - 1 goes to 3.
	/// </summary>
	private void TryAdvancePage(int direction = 1)
	{
		// block new requests if we're scrolling
		if (IsScrolling)
			return;

		// A single card never scrolls, and this also stops the timer from doing anything.
		if (Cards == null || Cards.Count <= 1 || ScrollArea == null)
		{
			return;
		}

		Transform card = ScrollArea.contentContainer.transform;
		// Current page is taken from the container offset: x = -36 with PageSize 18 gives page 2.
		int page = (int)Mathf.Round((-card.localPosition.x / ScrollArea.PageSize));
		int newPage = page + direction;
		if (newPage >= Cards.Count) // for going right arrows
		{
			newPage = 0;
		}

		if (newPage < 0) // for doing left arrows
		{
			newPage = Cards.Count - 1;
		}

		LastAdvanced = DateTime.Now;
		IsScrolling = true;
		var newPosition = new Vector3(-newPage * ScrollArea.PageSize, card.localPosition.y, card.localPosition.z);

		if(m_carouselTween != null)
		{
			// reset
			m_carouselTween.Kill();
		}

		m_carouselTween = HOTween.To(card, .2f, new TweenParms().Prop("localPosition", newPosition).OnComplete(() =>
		{
			OnTweenComplete();
		}));
		// log this here to prevent cases where the tween isn't complete when the scene gets exited, causing the event not to be logged
		StatsManager.Instance.LogEvent("LobbyBannerView", new Dictionary<string, object> { { "source", Cards[newPage].ToString() } });
	}

	/// <summary>
	/// Also called directly from ScrollDown and ScrollRelease to clear IsScrolling after a tween is
	/// killed.
	/// </summary>
	void OnTweenComplete()
	{
		IsScrolling = false;
		// Removes InitialBanner after the first page change and shifts every card left by one
		// Spacing, so each card's index and page keep matching.
		if (Cards != null && InitialBanner != null && Cards.Count > 1 && Cards[0] == InitialBanner && ScrollArea != null)
		{
			Cards.RemoveAt(0);
			Destroy(InitialBanner);
			ScrollArea.ContentLength = Cards.Count * Spacing;

			// reposition the remaining cards
			foreach (var card in Cards)
			{
				Vector3 position = card.transform.localPosition;
				position.x -= Spacing;
				card.transform.localPosition = position;
			}

			// shift the container by the same amount so the same card stays in view
			Transform container = ScrollArea.contentContainer.transform;
			Vector3 containerPosition = container.localPosition;
			containerPosition.x = Mathf.Min(containerPosition.x + Spacing, 0f);
			container.localPosition = containerPosition;
		}
	}

	[Serializable]
	public class CarouselPrefabMap
	{
		public CarouselType CarouselType;
		public GameObject Prefab;
	}

	void ClickCurrentCarouselItem()
	{
		if (ScrollArea != null && ScrollArea.contentContainer != null && !m_carouselHeld)
		{
			Transform container = ScrollArea.contentContainer.transform;
			if (container != null)
			{
				// Works out the page the same way TryAdvancePage does; a held press (over 200 ms)
				// blocks the click so a swipe does not open a banner.
				int page = (int)Mathf.Round((-container.localPosition.x / ScrollArea.PageSize));
				// Cards is null until Populate runs, so a click before that will throw here.
				if (Cards.Count > page)
				{
					CarouselLogic card = Cards[page].GetComponent<CarouselLogic>();
					if (card != null)
					{
						card.TriggerClick();
					}
				}
			}
		}
	}

	void ScrollLeft()
	{
		TryAdvancePage(-1);
	}

	void ScrollRight()
	{
		TryAdvancePage(1);
	}

	/// <summary>
	/// Killing the tween leaves the container wherever it stopped; clearing IsScrolling lets the
	/// next advance start from that position.
	/// </summary>
	void ScrollDown()
	{
		LastAdvanced = DateTime.Now;
		m_carouselPressedStart = DateTime.Now;
		m_carouselPressed = true;
		m_carouselHeld = false;

		// kills the tween and goes to the nearest card
		if (m_carouselTween != null)
		{
			// reset
			m_carouselTween.Kill();
		}
		OnTweenComplete();
	}

	void ScrollRelease()
	{
		LastAdvanced = DateTime.Now;
		m_carouselPressed = false;
		m_carouselHeld = false;

		// kills the tween and goes to the nearest card
		if (m_carouselTween != null)
		{
			// reset
			m_carouselTween.Kill();
		}
		OnTweenComplete();
	}

	private void Update()
	{
		// check to see if we've had a press for a duration
		// if so, set our held bool
		// this will stop us from clicking a carousel image
		if(m_carouselPressed == true)
		{
			LastAdvanced = DateTime.Now;
			TimeSpan span = DateTime.Now - m_carouselPressedStart;
			// A press longer than 200 ms counts as a hold, which turns it into a swipe instead of
			// a tap.
			if (span.TotalMilliseconds > 200.0)
			{
				m_carouselHeld = true;
			}
		}
	}

	void OnDestroy()
	{
		// Unsubscribes under the same experiment check as OnEnable, so this relies on the
		// experiment value being unchanged between the two calls.
		if(UserManager.Instance.GetExperiment("CarouselArrows") == 1)
		{
			ScrollArea.backgroundUIItem.OnDown -= ScrollDown;
			ScrollArea.backgroundUIItem.OnRelease -= ScrollRelease;
			if (LeftArrow != null && RightArrow != null)
			{
				LeftArrow.OnClick -= ScrollLeft;
				RightArrow.OnClick -= ScrollRight;
			}
		}
	}
}
