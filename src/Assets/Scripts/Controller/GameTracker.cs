/*
 * Builds string-keyed parameter dictionaries for gameplay analytics events. Each dictionary is
 * sent through the IAnalyticsService that the ServiceLocator returns at the time of the call. The
 * Track methods map their arguments to fixed keys, converting numbers, bools and enums with
 * ToString. Some keys are optional: they are left out when the caller passes a sentinel such as a
 * negative number or an empty string. The only shared state is mergeCount, which TrackMerge
 * increments and Reset clears.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Tracker
{
	public static class GameTracker
	{
		/// <summary>
		/// Number of TrackMerge calls since startup or the last Reset. It is static, so every
		/// caller shares it, and it is sent with each merge event as merge_count.
		/// </summary>
		public static int mergeCount = 0;

		/// <summary>
		/// Resolves the analytics service on every call rather than caching it, so each event goes
		/// to whichever service the locator holds at that moment.
		/// </summary>
		private static void Track(string eventName, Dictionary<string, string> args)
		{
			ServiceLocator.Instance.GetService<IAnalyticsService>().TrackEvent(eventName, args);
		}

		public static void Reset()
		{
			mergeCount = 0;
		}

		public static void TrackMerge(string type, string id, int level, int mergeSize)
		{
			// Incremented before the event is built, so the first merge after a Reset reports
			// merge_count 1.
			mergeCount++;

			// Dictionary.Add throws on a repeated key, so each method uses a distinct key for
			// every value it sends.
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("item", id);
			args.Add("level", level.ToString());
			args.Add("merge_size", mergeSize.ToString());
			args.Add("merge_count", mergeCount.ToString());

			Track("merge", args);
		}

		public static void TrackDiscovery(string type, string id, int level, int xp)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("item", id);
			args.Add("level", level.ToString());
			args.Add("xp_gained", xp.ToString());

			Track("discovery", args);
		}

		public static void TrackDiscoveryUIInteraction(string itemId, string chainName, string screen)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			// The item key is left out when no item id is given; chain and screen are always
			// added.
			if (!string.IsNullOrEmpty(itemId))
				args.Add("item", itemId);
			args.Add("chain", chainName);
			args.Add("screen", screen);

			Track("discovery_ui", args);
		}

		public static void TrackHarvest(string type, string id, int level, int xp)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("item", id);
			args.Add("level", level.ToString());
			args.Add("xp_gained", xp.ToString());

			Track("harvest", args);
		}

		public static void TrackHarvesterActionFillUp(string type, int amount = -1)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			// The default of -1 means no amount. Any negative value omits the key, while 0 is
			// still sent.
			if (amount >= 0)
				args.Add("amount", amount.ToString());

			Track("worker_action", args);
		}

		public static void TrackCloudZoneUnlock(int zone)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("zone", zone.ToString());

			Track("cloud_zone_unlock", args);
		}

		/// <summary>
		/// Parameterless events still send an empty dictionary.
		/// </summary>
		public static void TrackLevelUp()
		{
			Track("level_up", new Dictionary<string, string>());
		}

		public static void TrackKnowledgeLevelUp()
		{
			Track("knowledge_level_up", new Dictionary<string, string>());
		}

		public static void TrackRecipeCompletion(string id, int xp)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("recipe", id);
			args.Add("xp_gained", xp.ToString());

			Track("recipe_complete", args);
		}

		public static void TrackCrafting(string id, string type, int level)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("item", id);
			args.Add("type", type);
			args.Add("level", level.ToString());

			Track("crafting", args);
		}

		public static void TrackChest(string type, string state, string id, string source = "null")
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("state", state);
			args.Add("item", id);
			// Omission is keyed to the literal text "null", which is also the default. Any other
			// value is sent as source.
			if (source != "null")
				args.Add("source", source);

			Track("chest", args);
		}

		public static void TrackDupe(string state, int time, string type, string id, int level, int price, long uniqueId, bool discovered = false)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("state", state);
			args.Add("time", time.ToString());
			args.Add("type", type);
			args.Add("item", id);
			args.Add("level", level.ToString());
			args.Add("price", price.ToString());
			args.Add("unique_id", uniqueId.ToString());
			// bool.ToString sends True or False.
			args.Add("discovered", discovered.ToString());

			Track("dupe", args);
		}

		public static void TrackQuest(string state, long uniqueId, int level, string id, int minPower)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("state", state);
			args.Add("unique_id", uniqueId.ToString());
			args.Add("level", level.ToString());
			args.Add("quest", id);
			args.Add("min_power", minPower.ToString());

			Track("quest", args);
		}

		/// <summary>
		/// The mission type is sent as its enum member name, e.g. HEAL_LAND.
		/// </summary>
		public static void TrackMissionReward(string id, string state, MissionType missionType, string loot, float duration, int xp)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("mission", id);
			args.Add("state", state);
			args.Add("type", missionType.ToString());
			args.Add("loot", loot);
			// A negative duration or xp leaves that key out; zero is kept.
			if (duration >= 0f)
				args.Add("duration", duration.ToString());
			if (xp >= 0)
				args.Add("xp_gained", xp.ToString());

			Track("mission", args);
		}

		public static void TrackOpenHeroQuest()
		{
			Track("hero_quest_open", new Dictionary<string, string>());
		}

		public static void TrackHeroQuest(string type, string questId, float rewardPower, float heroPower, float cumulativeLevel, string reward,
		                                  string heroId1, string heroId2, string heroId3,
		                                  int promotionLevel1, int promotionLevel2, int promotionLevel3,
		                                  int starLevel1, int starLevel2, int starLevel3, int totalHeroes)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("quest", questId);
			args.Add("reward_power", rewardPower.ToString());
			args.Add("hero_power", heroPower.ToString());
			// Formatted to two decimals, e.g. 3.456 becomes 3.46, unlike the other floats, which
			// use plain ToString.
			args.Add("cumulative_level", cumulativeLevel.ToString("0.00"));
			args.Add("reward", reward);
			// Packing the three heroes into arrays lets one loop build numbered keys. An empty
			// hero id skips that slot's three keys but keeps the numbering, so a hero in slot 3
			// alone is sent as hero_3.
			string[] heroIds = { heroId1, heroId2, heroId3 };
			int[] promotionLevels = { promotionLevel1, promotionLevel2, promotionLevel3 };
			int[] starLevels = { starLevel1, starLevel2, starLevel3 };
			for (int i = 0; i < heroIds.Length; i++)
			{
				if (string.IsNullOrEmpty(heroIds[i]))
					continue;
				args.Add(string.Format("hero_{0}", i + 1), heroIds[i]);
				args.Add(string.Format("hero_{0}_promotion", i + 1), promotionLevels[i].ToString());
				args.Add(string.Format("hero_{0}_star_level", i + 1), starLevels[i].ToString());
			}
			// total_heroes is the caller's value, not a count of the slots sent.
			args.Add("total_heroes", totalHeroes.ToString());

			Track("hero_quest", args);
		}

		public static void TrackHeroExperience(string type, string heroId, string itemId, float value, float experience, bool reachedNextLevel, int promotionLevel)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("hero", heroId);
			args.Add("item", itemId);
			args.Add("value", value.ToString());
			args.Add("experience", experience.ToString());
			args.Add("level_up", reachedNextLevel.ToString());
			args.Add("promotion_level", promotionLevel.ToString());

			Track("hero_experience", args);
		}

		/// <summary>
		/// Sends the hero's enum type name rather than an id string.
		/// </summary>
		public static void TrackHeroPromotion(GameObjectType type, int promotionLevel)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type.ToString());
			args.Add("promotion_level", promotionLevel.ToString());

			Track("hero_promotion", args);
		}

		/// <summary>
		/// The -1 defaults mean not given; a negative star level or hero power is left out.
		/// </summary>
		public static void TrackHeroStone(GameObjectType type, string state, int amount, int starLevel = -1, int heroPower = -1)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type.ToString());
			args.Add("state", state);
			args.Add("amount", amount.ToString());
			if (starLevel >= 0)
				args.Add("star_level", starLevel.ToString());
			if (heroPower >= 0)
				args.Add("hero_power", heroPower.ToString());

			Track("hero_stone", args);
		}

		public static void TrackExpeditionBuilding(string type, int cellCount, int spentGold, int level, List<string> items, int xp)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("cells", cellCount.ToString());
			if (spentGold >= 0)
				args.Add("gold", spentGold.ToString());
			args.Add("level", level.ToString());
			// Items become item_1, item_2 and so on in list order; items must not be null.
			for (int i = 0; i < items.Count; i++)
			{
				args.Add(string.Format("item_{0}", i + 1), items[i]);
			}
			if (xp >= 0)
				args.Add("xp_gained", xp.ToString());

			Track("expedition_building", args);
		}

		public static void TrackTimedShop(string type, string slot1, string slot2, string slot3, string itemId, string itemType, float remainingTime, int refreshCount)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("slot_1", slot1);
			args.Add("slot_2", slot2);
			args.Add("slot_3", slot3);
			if (!string.IsNullOrEmpty(itemId))
				args.Add("item", itemId);
			if (!string.IsNullOrEmpty(itemType))
				args.Add("item_type", itemType);
			// Remaining time is sent as a whole number using the "0" format, e.g. 12.6 becomes 13.
			args.Add("time_left", remainingTime.ToString("0"));
			args.Add("refresh_count", refreshCount.ToString());

			Track("timed_shop", args);
		}

		public static void TrackUI(string type, string screen)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);
			args.Add("screen", screen);

			Track("ui", args);
		}

		public static void TrackSaveFile(string type)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", type);

			Track("save_file", args);
		}

		/// <summary>
		/// Sent as a save_file event with type backup_recovered.
		/// </summary>
		public static void TrackBackupRecovered()
		{
			TrackSaveFile("backup_recovered");
		}
	}
}
