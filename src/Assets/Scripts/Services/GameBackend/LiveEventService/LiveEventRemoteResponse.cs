/*
 * Describes a live event as plain objects that Json.NET fills from backend JSON; each class has a
 * parameterless constructor and public setters or fields for that purpose. LiveEventRO is the
 * root. It holds reward tiers through LiveEventRewardRO and gacha tiers through LiveEventGachaRO,
 * whose tiers are keyed by name. Each gacha tier lists its weighted entries as
 * LiveEventGachaEntryRO.
 */
namespace BrataRen.Framework.Services.GameBackend.LiveEvent {
	using System.Collections.Generic;

	public class LiveEventGachaEntryRO{
		public LiveEventGachaEntryRO(){}

		public LiveEventGachaEntryRO(string i_rewardId, int i_weight, int i_quantity){
			RewardId = i_rewardId;
			Weight = i_weight;
			Quantity = i_quantity;
		}

		public string RewardId  { get; set; }
		public int Weight { get; set; }
		public int Quantity { get; set; }
	}
	
	
	public class LiveEventGachaRO{
		public LiveEventGachaRO(){
			// Starts with an empty map, so a gacha built without arguments, or deserialized
			// without this member, has no tiers rather than null.
			GachaTierMap = new Dictionary<string, LiveEventGachaTierRO>();
		}

		/// <summary>
		/// Keeps the caller's dictionary itself, so later changes to it show up here.
		/// </summary>
		public LiveEventGachaRO(Dictionary<string, LiveEventGachaTierRO> i_gachaTierMap){
			GachaTierMap = i_gachaTierMap;
		}

		public Dictionary<string, LiveEventGachaTierRO> GachaTierMap { get; set; }
		
	}


	public class LiveEventGachaTierRO{

		public LiveEventGachaTierRO(){}

		/// <summary>
		/// Each minimum and maximum is stored as given; nothing here checks that a minimum does not
		/// exceed its maximum.
		/// </summary>
		public LiveEventGachaTierRO(string i_prefabName, int i_cost, int i_minResource, int i_maxResource, int i_minRewards, int i_maxRewards,LiveEventGachaEntryRO[] i_items){
			PrefabName = i_prefabName;
			Cost = i_cost;
			MinResource = i_minResource;
			MaxResource =  i_maxResource;
			MinRewards = i_minRewards;
			MaxRewards = i_maxRewards;
			Items = i_items;
		}

		public string PrefabName  { get; set; }
		public int Cost  { get; set; }
		public int MinResource { get; set; }
		public int MaxResource { get; set; }
		public int MinRewards { get; set; }
		public int MaxRewards { get; set; }
		/// <summary>
		/// A public field rather than a property; Json.NET fills both kinds.
		/// </summary>
		public LiveEventGachaEntryRO[] Items;

	}


	public class LiveEventRewardRO{
		/// <summary>
		/// The parameterless constructor and the ID-only constructor leave Tiers null.
		/// </summary>
		public LiveEventRewardRO(){}

		public LiveEventRewardRO(string i_id){
			ID = i_id;
		}

		public LiveEventRewardRO(string i_id,  List<LiveEventRewardTierRO> i_tiers){
			ID = i_id;
			Tiers = i_tiers;
		}

		public string ID  { get; set; }
		public List<LiveEventRewardTierRO> Tiers { get; set; }
	}



	public class LiveEventRewardTierRO{
		public LiveEventRewardTierRO(){}

		public LiveEventRewardTierRO(int i_tier, string i_rewardObjectID){
			Tier = i_tier;
			RewardObjectID = i_rewardObjectID;
		}

		public int Tier { get; set; }
		public string RewardObjectID { get; set; }


	}

	public class LiveEventRO{

		public LiveEventRO(){}

		/// <summary>
		/// The timestamp parameters come in the order start, end, teaser, while the properties list
		/// the teaser first. Only customData is optional, and it defaults to null.
		/// </summary>
		public LiveEventRO(string i_id, string i_name, string i_description, bool i_isActive, EnumLiveEventStatus i_status, string i_platform, string i_appId, string i_minAppVersion, long i_startDateTimstamp, long i_endDateTimestamp, long i_teaserStartDateTimestamp, LiveEventRewardRO i_rewardData, LiveEventGachaRO i_gachaData, string i_resourceIcon, Dictionary<int, string> i_currencyToPrefabNameDict, string i_customData = null){
			ID = i_id;
			Name = i_name;
			Description = i_description;
			IsActive = i_isActive;
			Status = i_status;
			Platform = i_platform;
			AppId = i_appId;
			MinAppVersion = i_minAppVersion;
			TeaserStartDateTimestamp = i_teaserStartDateTimestamp;
			StartDateTimestamp = i_startDateTimstamp;
			EndDateTimestamp = i_endDateTimestamp;
			RewardData = i_rewardData;
			GachaData = i_gachaData;
			ResourceIcon = i_resourceIcon;
			CurrencyToPrefabNameDict = i_currencyToPrefabNameDict;
			CustomData = i_customData;
		}

		public string ID  { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool IsActive { get; set; }
		public EnumLiveEventStatus Status { get; set; }
		public string Platform { get; set; }
		public string AppId { get; set; }
		public string MinAppVersion { get; set; }
		public long TeaserStartDateTimestamp { get; set; }
		public long StartDateTimestamp { get; set; }
		public long EndDateTimestamp { get; set; }
		public LiveEventRewardRO RewardData { get; set; }
		public LiveEventGachaRO GachaData { get; set; }
		public string ResourceIcon;
		/// <summary>
		/// The integer keys come from the JSON object's string keys, which Json.NET converts when
		/// deserializing.
		/// </summary>
		public Dictionary<int, string> CurrencyToPrefabNameDict;
		public string CustomData;

	}
}
