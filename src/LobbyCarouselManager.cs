/*
 * Turns a list of config dictionaries into LobbyCarouselItem objects held by a lazily created
 * shared manager. Each ParseLobbyCarousel call replaces the stored list, and entries whose type
 * can't be read are logged and dropped.
 */
using System.Collections.Generic;

public class LobbyCarouselItem
{
	public CarouselType CarouselType { get; set; }
	public List<Condition> Conditions { get; set; }
	public string CarouselPrefab { get; set; }
	public Dictionary<string, object> Data { get; set; }
}

public class LobbyCarouselManager
{
	protected static LobbyCarouselManager instance = null;

	public static LobbyCarouselManager Instance
	{
		get { return instance ?? (instance = new LobbyCarouselManager()); }
	}

	public List<LobbyCarouselItem> LobbyCarouselItems { get; private set; }

	public LobbyCarouselManager()
	{
		LobbyCarouselItems = new List<LobbyCarouselItem>();
	}

	public void ParseLobbyCarousel(List<object> lobbyCarouselData)
	{
		// A new list is made on each call, so items from an earlier parse are discarded rather
		// than merged.
		LobbyCarouselItems = new List<LobbyCarouselItem>();

		foreach (Dictionary<string, object> o in lobbyCarouselData)
		{
			// Parse config data found in generic o
			LobbyCarouselItem parsedData = new LobbyCarouselItem();
			string type = o["Type"] as string;

			try
			{
				CarouselType carouselType = (CarouselType)System.Enum.Parse(typeof(CarouselType), type);

				parsedData.CarouselType = carouselType;
				// When "Conditions" is absent the item gets an empty list, not null.
				parsedData.Conditions = (o.ContainsKey("Conditions")) ? Condition.ParseConditions(o["Conditions"] as List<object>, string.Empty) : new List<Condition>();
				parsedData.CarouselPrefab = o["Prefab"] as string;
				parsedData.Data = o["Data"] as Dictionary<string, object>;

				LobbyCarouselItems.Add(parsedData);
			}
			catch (System.Exception ex)
			{
				// Any exception raised inside the try, not only a failed enum parse, lands here
				// and skips just that entry.
				UnityEngine.Debug.LogError("Unknown LobbyCarousel type " + type + " found in config.txt. See CarouselType enum for valid entries. \n" + ex.Message);
			}
		}

	}
}
