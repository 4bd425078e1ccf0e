/*
 * Defines the saved player state as serializable classes, along with the helpers that read and
 * change it. PlayerData is the root: it holds settings, currencies, counters and id lists, and it
 * owns one PlayerCampaignData and a list of PlayerMapData records, one per world and level pair.
 * The per-level setters find or create the record for currWorld and currLevel, then replace one of
 * its lists in full. The matching getters scan the records and return the stored list itself, or
 * null when no record matches. Keyed records such as resources, hero stones and hero HP are found
 * by key and then increased, created, or reduced with a floor of zero, and the map object classes
 * use Newtonsoft attributes to leave default values out of the JSON and restore them on load.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.Data {

    // Serialized class, do not change format without also making conversions in PlayerDataService.cs
    public class VectorAlias {
        /// <summary>
        /// Holds a position as three separate floats; PlayerData.cameraData and the worldPos fields
        /// of harvester, knight and loot container records use this type.
        /// </summary>
        public float x;
        public float y;
        public float z;
    };

    /// <summary>
    /// One entry per stone id in PlayerData.cummulativeHeroStones. AddHeroStone merges repeat ids
    /// into the existing entry, and ConsumeHeroStone clamps the amount at zero instead of removing
    /// the entry.
    /// </summary>
    [Serializable]
    public class CummulativeHeroStone
    {
        public string stoneId;
        public int amount;
    }

    /// <summary>
    /// One entry per type in PlayerData.resources, as long as entries are only added through
    /// AddResource, which merges into an existing entry before it creates a new one.
    /// </summary>
    [Serializable]
    public class Resource
    {
        public GameObjectType type;
        public int amount;
    }

    [Serializable]
    public class PlayerServerData   
    {
        public string keepObjectId;
        public List<string> towers;
        public List<string> units;
        public string kingdomName;
        public int kingdomLevel;
        public float totalHeroValue;
    }

    [Serializable]
    public class PlayerTrophyData
    {
        public int numTrophy;
    }

    [Serializable]
    public class TimedShopSlotData 
    {
        public int slotNumber;
        public int numRemaining;
        public string shopItemId;
    }
    
    
    [Serializable]
    public class ServerObjectData
    {
        public string id = null;
    }

    [Serializable]
    public class StoredActionData
    {
        public string id;
        public ActionType actionType;
        public string resultId;
        public int resultCount;
    };

    /// <summary>
    /// HP is stored as a fraction where 1 is full. A hero with no entry reads as 1, because
    /// GetHeroHpPerc falls back to 1 when its search finds nothing.
    /// </summary>
    [Serializable]
    public class DungeonCampaingHeroeHp
    {
        public string heroId;
        public float hpPercentage;
    };

    /// <summary>
    /// Root of the save. Lists and nested objects are created by field initializers, so a new
    /// instance can be used at once without null checks.
    /// </summary>
    [Serializable]
    public class PlayerData {

        // Serialized class, do not change format without also making conversions in PlayerDataService.cs

        public string saveVersion;

        public int currObjId = 1;

        public List<string> discoveredObjectsId = new List<string>();
        public List<string> unlockedDiscoveredObjectsId = new List<string>();

        public List<string> unlockedShopObjectsId = new List<string>();

        public List<string> completedMissions = new List<string>();

        public List<string> completedOneShotMissions = new List<string>();

        public Dictionary<string, int> objectPurchaseCount = new Dictionary<string, int>();
        public Dictionary<string, int> packsPurchaseCount = new Dictionary<string, int>();

        public double playerSoftCurrency;
        public double playerHardCurrency;

        /// <summary>
        /// currWorld and currLevel choose the PlayerMapData record that every per-level setter
        /// below writes into. Set both to the target level before calling those setters.
        /// </summary>
        public int currLevel;
        public int currWorld;

        public int experience;

        public int kingdomLevel;

        public double savedTime;

        public bool audioEnabled = true;
        public bool localNotifications = true;

        public int knowledgePower;

        /// <summary>
        /// Created empty, so a new save starts with the camera at 0, 0, 0.
        /// </summary>
        public VectorAlias cameraData = new VectorAlias();

        public bool enabledJournal;
        public bool enabledShop;
        public bool enabledCrafting;
        
        public bool enableOnlineHUD;
        
        public bool isSfxOn = true;
        public bool isMusicOn = true;

        //Harvester Data
        public int harvesterCurrentActions;
        public int harvesterMaxActions;
        public float harvesterCurrentActionRegenTime;

        /// <summary>
        /// Each lookup below takes the first record whose worldId and levelId both match. If two
        /// records ever carry the same pair, the later one is never read.
        /// </summary>
        public List<PlayerMapData> playerMapData = new List<PlayerMapData>();

        //Starter Pack Data
        public bool starterPackPurchase;
        public bool hasShownStarterPack;
        public float starterPackRemainingTime;

        // Tournament ID
        public int currentTournamentId = -1;

        // Arena Token Data
        public int currentTokens;
        public float currentTokenRegenTime;

        public int currentFeatherQuantity;

        public float currentFeatherRegenTime;

        public List<string> damagedTowers = new List<string>();

        public List<CummulativeHeroStone> cummulativeHeroStones = new List<CummulativeHeroStone>();

        public List<PlayerCraftingObject> craftingObjects = new List<PlayerCraftingObject>();

        public List<Resource> resources = new List<Resource>();

        public List<PlayerHeroQuestObject> heroQuestObjects = new List<PlayerHeroQuestObject>();

        /// <summary>
        /// Created by its initializer. The boss helpers below also rebuild its boss record when
        /// that record is null, for example after loading JSON that stored null there.
        /// </summary>
        public PlayerCampaignData playerDungeonCampaignData = new PlayerCampaignData();

        public int campaignProgression;

        public List<TimedShopSlotData> timedShopSlots = new List<TimedShopSlotData>();

        public float timedShopRegenRemainTime;

        public int refreshCountDilyShop; 
        
        public string rankId = "rank_0";
        public int cachedTrophies = 1;
        public List<string> passedRanks = new List<string>();

        public List<string> teamHeroes = new List<string>();

        public List<string> expeditionItems = new List<string>();
                
        public List<ActionData> storedActionData = new List<ActionData>();

        public bool hasPurchased30DayGemPack;
        #region Dungeon Campaign Data
        /// <summary>
        /// Only one boss is tracked at a time. Both the id and the HP fraction of the single
        /// current record are overwritten. A null record is first rebuilt with an empty id and full
        /// HP of 1, so the previous boss is never kept.
        /// </summary>
        public void SetBossHpPercentage( string bossId, float hpPercentage )
        {
            if ( playerDungeonCampaignData.currentBossCampaingData == null ) {
                playerDungeonCampaignData.currentBossCampaingData = new CurrentBossCampaingData( string.Empty, 1 );
            }
            playerDungeonCampaignData.currentBossCampaingData.bossId = bossId;
            playerDungeonCampaignData.currentBossCampaingData.hpPercentage = hpPercentage;
        }

        // -------------------------------------------------------------------
        public CurrentBossCampaingData GetCurrentBossCampaingData()
        {
            // Rebuilds the record on demand, so callers never get null. The stored object itself
            // is returned, so any change a caller makes to it ends up in the save.
            if ( playerDungeonCampaignData.currentBossCampaingData == null ) {
                playerDungeonCampaignData.currentBossCampaingData = new CurrentBossCampaingData( string.Empty, 1 );
            }
            return playerDungeonCampaignData.currentBossCampaingData;
        }

        // -------------------------------------------------------------------
        public void ResetBossHpPerc()
        {
            // Goes through the getter so that a null record is created first. Only HP is set back
            // to 1 and the boss id is kept. For example, boss "b" at 0.4 becomes boss "b" at 1.
            CurrentBossCampaingData bossData = GetCurrentBossCampaingData();
            bossData.hpPercentage = 1f;
        }

        // -------------------------------------------------------------------
        public float GetHeroHpPerc( string heroId ) {
            // Linear search by hero id. When no entry has been stored for the hero through
            // SetHeroHpPerc, this returns 1, meaning full health.
            DungeonCampaingHeroeHp heroData = playerDungeonCampaignData.dungeonCampaingHeroeHps.Find( d => d.heroId == heroId );
            if ( heroData != null ) {
                return heroData.hpPercentage;
            }
            return 1f;
        }

        // -------------------------------------------------------------------
        public void UpdateHeroIdForDungeonHp( string oldHeroId, string newHeroId )
        {
            // Moves a stored HP fraction to another hero id by renaming the first matching entry.
            // An unknown old id does nothing. If newHeroId already has an entry, both entries now
            // share that id and lookups return whichever comes first in the list.
            DungeonCampaingHeroeHp heroData = playerDungeonCampaignData.dungeonCampaingHeroeHps.Find( d => d.heroId == oldHeroId );
            if ( heroData != null ) {
                heroData.heroId = newHeroId;
            }
        }

        // -------------------------------------------------------------------
        public void SetHeroHpPerc( string heroId, float percentage )
        {
            // Updates the first entry for the hero or appends a new one, so repeated calls for one
            // id keep a single entry. For example, setting 0.5 and then 0.2 leaves one entry
            // holding 0.2.
            DungeonCampaingHeroeHp heroData = playerDungeonCampaignData.dungeonCampaingHeroeHps.Find( d => d.heroId == heroId );
            if ( heroData != null ) {
                heroData.hpPercentage = percentage;
            } else {
                playerDungeonCampaignData.dungeonCampaingHeroeHps.Add( new DungeonCampaingHeroeHp {heroId = heroId,
                                                                            hpPercentage = percentage} );
            }
        }

        // -------------------------------------------------------------------
        public void ResetAllHeroHpPerc()
        {
            // Sets every entry back to 1 but keeps them in the list, so the hero ids stay
            // recorded. On an empty list it does nothing.
            foreach ( DungeonCampaingHeroeHp heroHpData in playerDungeonCampaignData.dungeonCampaingHeroeHps ) {
                heroHpData.hpPercentage = 1f;
            }
        }
        #endregion
        #region Resource
        /// <summary>
        /// Adds to the existing entry for the type or appends a new one. With the default amount of
        /// 0, a call only makes sure an entry exists. For example, AddResource(t, 5) followed by
        /// AddResource(t, 3) leaves one entry holding 8.
        /// </summary>
        public void AddResource( GameObjectType type, int amount = 0 ) {
            Resource res = resources.Find( r => r.type == type );
            if ( res != null ) {
                res.amount += amount;
            } else {
                resources.Add( new Resource { type = type, amount = amount } );
            }
        }
        
        // -------------------------------------------------------------------
        public void RemoveResource( GameObjectType type, int amount = 1 ) {
            // Subtracts and clamps at zero: removing 5 from 3 leaves 0, not -2. A type with no
            // entry stays absent and nothing happens. The default amount is 1.
            Resource res = resources.Find( r => r.type == type );
            if ( res != null ) {
                res.amount -= amount;
                if ( res.amount < 0 )
                    res.amount = 0;
            }
        }

        // -------------------------------------------------------------------
        public int GetResTotal( GameObjectType type ) {
            // Returns 0 for a type with no entry, so the result is the same for an absent resource
            // and for one whose amount is 0.
            Resource res = resources.Find( r => r.type == type );
            if ( res != null ) {
                return res.amount;
            }
            return 0;
        }
        #endregion
        // -------------------------------------------------------------------
        public void AddCraftingObject( string id, double remainingTime, long uniqueId ) {
            // totalTime is copied from the starting remainingTime, so both begin equal. lerpTime
            // and the two JSON-ignored display strings keep their defaults. Nothing here checks
            // uniqueId for duplicates.
            PlayerCraftingObject craftingObj = new PlayerCraftingObject();
            craftingObj.id = id;
            craftingObj.remainingTime = remainingTime;
            craftingObj.uniqueId = uniqueId;
            craftingObj.totalTime = remainingTime;

            craftingObjects.Add( craftingObj );
        }
        
        // -------------------------------------------------------------------
        public void RemoveCraftingObject( long uniqueId ) {
            // Removes only the first object with the given uniqueId. An unknown id is ignored.
            PlayerCraftingObject obj = craftingObjects.Find( o => o.uniqueId == uniqueId );
            if ( obj != null ) {
                craftingObjects.Remove( obj );
            }
        }

        // -------------------------------------------------------------------
        public void AddHeroQuestObject( string id, double remainingTime, long uniqueId, List<string> slots, string state ) {
            // Builds a quest record with totalTime equal to the starting remainingTime and a new
            // assigned-hero list. powerLevel stays 0 and isCompleted stays false.
            PlayerHeroQuestObject heroQuestObj = new PlayerHeroQuestObject();
            heroQuestObj.id = id;
            heroQuestObj.remainingTime = remainingTime;
            heroQuestObj.uniqueId = uniqueId;
            heroQuestObj.totalTime = remainingTime;
            heroQuestObj. assignedHeroIds = new List<PlayerHeroQuestAssignedHero>();
            heroQuestObj.questState = state;

            // Only the number of strings in slots matters. Each one adds an empty assignment of
            // type NONE with slot index 0, 1, 2 and so on, so three strings give slots 0, 1 and 2.
            // Passing null for slots throws when the loop starts, and the quest is then not added.
            int counter = 0;
            foreach ( string unused in slots ) {
                heroQuestObj.assignedHeroIds.Add( new PlayerHeroQuestAssignedHero() { slot = counter, type = GameObjectType.NONE } );
                counter++;
            }

            heroQuestObjects.Add( heroQuestObj );
        }

        // -------------------------------------------------------------------
        public void RemoveHeroQuestObject( string id ) {
            // Matches on the quest id, not on uniqueId, and removes only the first match. Several
            // quests that share an id need one call each.
            PlayerHeroQuestObject obj = heroQuestObjects.Find( o => o.id == id );
            if ( obj != null ) {
                heroQuestObjects.Remove( obj );
            }
        }

        // -------------------------------------------------------------------
        public List<PlayerCraftingObject> GetPlayerCraftingObjects() {
            // Returns the stored list, not a copy, so adding or removing through the result
            // changes the saved data.
            return craftingObjects;
        }

        // -------------------------------------------------------------------
        public List<PlayerHeroQuestObject> GetPlayerHeroQuestObjects() {
            // Returns the stored list, not a copy; changes made by the caller are saved.
            return heroQuestObjects;
        }

        // -------------------------------------------------------------------
        public void AddHeroStone( string stoneId, int amount = 1 ) {
            // Merges into the entry for the stone id or appends a new one. The default amount is
            // 1.
            CummulativeHeroStone cStone = cummulativeHeroStones.Find( c => c.stoneId == stoneId );
            if ( cStone != null ) {
                cStone.amount += amount;
            } else {
                cStone = new CummulativeHeroStone();
                cStone.stoneId = stoneId;
                cStone.amount = amount;

                cummulativeHeroStones.Add( cStone );
            }
        }

        // -------------------------------------------------------------------
        public void ConsumeHeroStone( string id, int amount = 1 ) {
            // Clamps at zero, for example consuming 3 of 2 leaves 0. The entry stays in the list
            // even when it reaches 0, and an unknown id is ignored.
            CummulativeHeroStone currentStone = cummulativeHeroStones.Find( c => c.stoneId == id );
            if ( currentStone != null ) {
                currentStone.amount -= amount;
                if ( currentStone.amount < 0 ) {
                    currentStone.amount = 0;
                }
            }
        }

        // -------------------------------------------------------------------
        public PlayerMapData GetMapData( int worldId, int levelId ) {
            // Returns the first record matching both ids, or null. Unlike the private
            // GetPlayerMapData, it never creates a record.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data;
                }
            }

            return null;
        }
        // -------------------------------------------------------------------
        public void ClearCurrLevelMapObjects() {
            // Empties only the plain map object list of the current level. Cells, harvesters,
            // knights and the other lists in that record are kept. Does nothing if the level has
            // no record.
            PlayerMapData data = GetMapData( currWorld, currLevel );
            if ( data != null ) {
                data.ClearMapObjects();
            }
        }

        // -------------------------------------------------------------------
        private PlayerMapData GetPlayerMapData() {
            // Find-or-create for currWorld and currLevel. A new record is appended with worldId
            // and levelId both 0, so a caller must write both ids afterwards, or later lookups for
            // the current level will not find it. Every setter below does so right after this
            // call.
            PlayerMapData data = GetMapData( currWorld, currLevel );

            if ( data == null ) {
                data = new PlayerMapData();
                playerMapData.Add( data );
            }

            return data;
        }

        // -------------------------------------------------------------------
        public void AddHarvesterObjectData( int worldId, int levelId, List<PlayerHarvesterObject> playerHarvesterObjects ) {
            // Replaces the list rather than appending to it: the current level's harvester list is
            // cleared and then refilled, so an empty argument erases all harvesters. The record is
            // chosen by currWorld and currLevel before its ids are written. A null list throws
            // from AddRange after the old entries are already cleared.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearHarvesterObjects();
            mapData.playerHarvesterObjects.AddRange( playerHarvesterObjects );
        }

        // -------------------------------------------------------------------
        public void AddKnightObjectData( int worldId, int levelId, List<PlayerKnightObject> playerKnightObjects ) {
            // Same replace pattern as the harvester setter, applied to knight records of the
            // current level.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearPlayerKnightObjects();
            mapData.playerKnightObjects.AddRange( playerKnightObjects );
        }

        // -------------------------------------------------------------------
        public void AddLevelObjectData( int worldId, int levelId, List<PlayerMapObject> playerMapObjects ) {
            // Same replace pattern, applied to the plain map objects. ClearCurrLevelMapObjects
            // empties this same list.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearMapObjects();
            mapData.playerMapObjects.AddRange( playerMapObjects );
        }

        // -------------------------------------------------------------------
        public void AddCloudLevelData( int worldId, int levelId, List<PlayerCloudObject> playerCloudObjects ) {
            // Same replace pattern, applied to clouds. ClearCloudObjects and
            // ClearPlayerCloudObjects empty the same list.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearCloudObjects();
            mapData.playerCloudObjects.AddRange( playerCloudObjects );
        }

        // -------------------------------------------------------------------
        public void AddMissionData( int worldId, int levelId, List<PlayerMissionObject> playerMissionObjects ) {
            // Same replace pattern, applied to mission records of the current level.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearPlayerMissionObjects();
            mapData.playerMissionObjects.AddRange( playerMissionObjects );
        }

        // -------------------------------------------------------------------
        public void AddCoinBagData( int worldId, int levelId, List<PlayerCoinBagObject> coinBagObjects ) {
            // Same replace pattern, applied to coin bag records of the current level.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.ClearPlayerCoinBagObjects();
            mapData.playerCoinBagObjects.AddRange( coinBagObjects );
        }

        // -------------------------------------------------------------------
        public void AddLevelCellData( int worldId, int levelId, List<PlayerCellData> playerCellDatas ) {
            // Same replace pattern. The cell list is cleared directly, because PlayerMapData has
            // no clear helper for cells.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = worldId;
            mapData.levelId = currLevel;
            mapData.playerCellData.Clear();
            mapData.playerCellData.AddRange( playerCellDatas );
        }

        // -------------------------------------------------------------------
        public void AddQuestObjects( int world, int levelId, List<PlayerQuestObject> playerQuestObjects ) {
            // Same replace pattern. The list is cleared directly here, which has the same effect
            // as ClearPlayerQuestObjects.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = world;
            mapData.levelId = currLevel;
            mapData.playerQuestObjects.Clear();
            mapData.playerQuestObjects.AddRange( playerQuestObjects );
        }

        // -------------------------------------------------------------------
        public void AddLootContainers( int world, int levelId, List<PlayerLootContainer> playerLootContainers ) {
            // Same replace pattern. The list is cleared directly here, which has the same effect
            // as ClearPlayerLootContainers.
            PlayerMapData mapData = GetPlayerMapData();
            mapData.worldId = world;
            mapData.levelId = currLevel;
            mapData.playerLootContainers.Clear();
            mapData.playerLootContainers.AddRange( playerLootContainers );
        }

        // -------------------------------------------------------------------
        public bool HasSavedLevel( int worldId, int levelId ) {
            // True as soon as any record carries both ids, even if all of its lists are empty, so
            // a level stored with nothing on it still counts as saved.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return true;
                }
            }

            return false;
        }

        // -------------------------------------------------------------------
        public List<PlayerMapObject> GetPlayerMapObjects( int worldId, int levelId ) {
            // Returns the stored list itself, or null when no record matches, so callers must
            // check for null before use.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerMapObjects;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerCellData> GetPlayerCellData( int worldId, int levelId ) {
            // Same lookup as for map objects: the stored cell list, or null when the level has no
            // record.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerCellData;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerHarvesterObject> GetPlayerHarvesterObjects( int worldId, int levelId ) {
            // The stored harvester list of the matching record, or null when none matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerHarvesterObjects;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerKnightObject> GetPlayerKnightObjects( int worldId, int levelId ) {
            // The stored knight list of the matching record, or null when none matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerKnightObjects;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerQuestObject> GetPlayerQuestObjects( int worldId, int levelId ) {
            // The stored quest list of the matching record, or null when none matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerQuestObjects;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerLootContainer> GetPlayerLootContainers( int worldId, int levelId ) {
            // The stored loot container list of the matching record, or null when none matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerLootContainers;
                }
            }

            return null;
        }

        // -------------------------------------------------------------------
        public List<PlayerCloudObject> GetPlayerCloudObjects( int worldId, int levelId ) {
            // The stored cloud list of the matching record, or null when none matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    return data.playerCloudObjects;
                }
            }

            return null;
        }
        // -------------------------------------------------------------------
        public List<PlayerMissionObject> GetPlayerMissionbjects( int worldId, int levelId ) {
            // Three outcomes are possible. With a matching record and a non-null list, the stored
            // list comes back. With a matching record whose list is null, for example after
            // loading JSON that held null, a new empty list comes back that is not attached to the
            // record, so adding to it saves nothing. With no matching record, the result is null.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {

                    if ( data.playerMissionObjects != null ) {
                        return data.playerMissionObjects;
                    } else {
                        return new List<PlayerMissionObject>();
                    }
                }
            }
            return null;
        }
        // -------------------------------------------------------------------
        public List<PlayerCoinBagObject> GetPlayerCoinBagObjects( int worldId, int levelId ) {
            // Same three outcomes as the mission getter: the stored list, a detached empty list
            // when the stored one is null, or null when no record matches.
            foreach ( PlayerMapData data in playerMapData ) {
                if ( data.worldId == worldId && data.levelId == levelId ) {
                    
                    if ( data.playerCoinBagObjects != null ) {
                        return data.playerCoinBagObjects;
                    } else {
                        return new List<PlayerCoinBagObject>();
                    }
                }
            }

            return null;
        }
        // -------------------------------------------------------------------
        public int GetPlayerDungeonCampaignLevel( int world, int levelId ) {
            // Reads the single campaign level stored in playerDungeonCampaignData. The world and
            // level arguments do not change the result.
            return playerDungeonCampaignData.dungeonCampaignLevel;
        }        
    }

    /// <summary>
    /// One saved map object at a grid row and column. A field marked IgnoreAndPopulate is left out
    /// of the JSON when it equals its DefaultValue attribute, and is set to that value when it is
    /// missing on load. This keeps saves small and gives fields missing from older JSON a defined
    /// value.
    /// </summary>
    [Serializable]
    public class PlayerMapObject
    {
        public string id;
        public int row;
        public int col;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public long uniqueId;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int timeLoops;
        /// <summary>
        /// The initializer and the attribute both use -1, so -1 is never written and a missing
        /// value loads as -1. The same holds for recipeCooldown below.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( -1f )]
        public float currActionTime = -1;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( -1f )]
        public float recipeCooldown = -1;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( "" )]
        public string currState;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int containedObjectCount;
        /// <summary>
        /// Default -1 in both places, so -1 is omitted from the JSON and a missing value loads back
        /// as -1.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( -1 )]
        public int harvestCharges = -1;
        /// <summary>
        /// Written only when ShouldSerializeingredients returns true, that is when the list is
        /// non-null and has at least one entry.
        /// </summary>
        public List<Ingredient> ingredients;

        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public RecipeState recipeState;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int tapSequenceIndex;
        public List<GearSlot> gearSlots;
        /// <summary>
        /// Default true matches the initializer, so only false is ever written and a missing value
        /// loads as true.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( true )]
        public bool enableActionTime = true;

        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0f )]
        public float experience;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int promotionLevel;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int starLevel;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int pedestalCharges;

        /// <summary>
        /// With no DefaultValue attribute, the default used for comparison is null, so a null list
        /// is left out of the JSON and an empty list is still written.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate )]
        public List<string> loot;
        public string dupeObjectId;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int dupePrice;

        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int gemChest30DayValue = -1;
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( 0 )]
        public int gemChest30DayLeft = -1;

        /// <summary>
        /// Newtonsoft calls a public method named ShouldSerialize plus the member name before
        /// writing that member. Because an empty list is dropped, it loads back as null, not as an
        /// empty list.
        /// </summary>
        public bool ShouldSerializeingredients()
        {
            return ingredients != null && ingredients.Count > 0;
        }
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerCoinBagObject : PlayerMapObject {
        /// <summary>
        /// Has no JsonProperty attribute, so it is written on every save, including 0.
        /// </summary>
        public int heldAmount;
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerHarvesterObject : PlayerMapObject
    {
        /// <summary>
        /// These three fields have no attributes, so they are always written, with worldPos written
        /// as null when unset.
        /// </summary>
        public VectorAlias worldPos;
        public long homeUniqueId;
        public long targetUniqueId;
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerKnightObject : PlayerMapObject
    {
        public float sleepTime;
        /// <summary>
        /// Always written, as null when unset, since no attribute is applied.
        /// </summary>
        public VectorAlias worldPos;
        public long homeUniqueId;
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerQuestObject : PlayerMapObject
    {
        public string questId;
        /// <summary>
        /// StringEnumConverter writes questState by its enum name rather than its number, so stored
        /// values do not depend on the numeric order of QuestState.
        /// </summary>
        [JsonConverter( typeof( StringEnumConverter ) )]
        public QuestState questState;
        public float timeRemaining;
        public long currUniqueId;
        public List<long> currActors;    
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerCloudObject : PlayerMapObject
    {
        /// <summary>
        /// Default true matches the initializer, so only hidden clouds write this field, and a
        /// missing value loads as visible.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate ), System.ComponentModel.DefaultValueAttribute( true )]
        public bool isVisible = true;
        public int castleLevel;
    }

    // To benefit from new vars added above, make sure all subclasses are marked with jsonproperty attributes
    [Serializable]
    public class PlayerLootContainer : PlayerMapObject
    {
        public VectorAlias worldPos;
    }

    [Serializable]
    public class PlayerCellData {
        public int typeId;
        public int row;
        public int column;
        public float deadHP;

        /// <summary>
        /// Copies the four values from the grid cell. With a null cell, every field keeps its
        /// default of 0.
        /// </summary>
        public PlayerCellData( Cell cell ) {
            if ( cell != null ) {
                this.typeId = cell.typeId;
                this.row = cell.row;
                this.column = cell.column;
                this.deadHP = cell.deadHP;
            }
        }
    }

    [Serializable]
    public class PlayerMissionObject
    {
        public string id;
        public MissionState currentState;
        public float cooldownTime;
        public int currentGoalCount;
        public float currentDuration;
    }

    [Serializable]
    public class PlayerCraftingObject {
        public string id;
        public double remainingTime;
        public long uniqueId;
        public double totalTime;
        public double lerpTime;

        /// <summary>
        /// Both display strings are left out of the JSON, so they are null after a load until
        /// something sets them again.
        /// </summary>
        [JsonIgnore]
        public string remainTimeFriendly;
        [JsonIgnore]
        public string imagePath;
    }

    [Serializable]
    public class PlayerHeroQuestAssignedHero {
        public int slot;
        public GameObjectType type;
    };

    [Serializable]
    public class PlayerHeroQuestObject {
        public string id;
        public double remainingTime;
        public long uniqueId;
        public double totalTime;

        public int powerLevel;
        /// <summary>
        /// Left out of the JSON; it is null after a load.
        /// </summary>
        [JsonIgnore]
        public string remainTimeFriendly;

        public bool isCompleted = false;

        public string questState;

        /// <summary>
        /// Created by the initializer here; AddHeroQuestObject still replaces it with a new list
        /// before filling in the slots.
        /// </summary>
        public List<PlayerHeroQuestAssignedHero> assignedHeroIds = new List<PlayerHeroQuestAssignedHero>();
    }

    [Serializable]
    public class PlayerCampaignData {
        public float dungeonCampaignRefreshRemaining;
        public bool dungeonCampaignCollectReward;
        public int dungeonCampaignLevel;
        public List<string> dungeonTeamHeroes = new List<string>();
        public List<DungeonCampaingHeroeHp> dungeonCampaingHeroeHps = new List<DungeonCampaingHeroeHp>();
        /// <summary>
        /// Starts with an empty boss id and full HP of 1, the same state PlayerData rebuilds when
        /// this record is null.
        /// </summary>
        public CurrentBossCampaingData currentBossCampaingData = new CurrentBossCampaingData( string.Empty, 1 );
        public List<string> cachedLevelRewards = new List<string>();
    }

    [Serializable]
    public class CurrentBossCampaingData {
        public string bossId;
        public float hpPercentage;

        /// <summary>
        /// This is the only constructor, so every instance is built with both a boss id and an HP
        /// fraction.
        /// </summary>
        public CurrentBossCampaingData( string bossId, float hpPercentage ) {
            this.bossId = bossId;
            this.hpPercentage = hpPercentage;
        }
    }

    [Serializable]
    public class PlayerMapData {
        /// <summary>
        /// worldId and levelId identify the record; every lookup in PlayerData must match both.
        /// </summary>
        public int levelId;
        public int worldId;

        public List<PlayerMapObject> playerMapObjects = new List<PlayerMapObject>();
        public List<PlayerCellData> playerCellData = new List<PlayerCellData>();
        public List<PlayerHarvesterObject> playerHarvesterObjects = new List<PlayerHarvesterObject>();
        public List<PlayerKnightObject> playerKnightObjects = new List<PlayerKnightObject>();
        public List<PlayerQuestObject> playerQuestObjects = new List<PlayerQuestObject>();
        public List<PlayerLootContainer> playerLootContainers = new List<PlayerLootContainer>();
        public List<PlayerCloudObject> playerCloudObjects = new List<PlayerCloudObject>();
        public List<PlayerMissionObject> playerMissionObjects = new List<PlayerMissionObject>();
        public List<PlayerCoinBagObject> playerCoinBagObjects = new List<PlayerCoinBagObject>();

        /// <summary>
        /// Empties only the plain map object list. The other lists in the record are not touched.
        /// </summary>
        public void ClearMapObjects() {
            playerMapObjects.Clear();
        }
        public void ClearCloudObjects() {
            playerCloudObjects.Clear();
        }
        public void ClearHarvesterObjects()
        {
            playerHarvesterObjects.Clear();
        }
        public void ClearPlayerKnightObjects()
        {
            playerKnightObjects.Clear();
        }
        public void ClearPlayerQuestObjects()
        {
            playerQuestObjects.Clear();
        }
        public void ClearPlayerLootContainers()
        {
            playerLootContainers.Clear();
        }
        /// <summary>
        /// Same effect as ClearCloudObjects: both empty playerCloudObjects.
        /// </summary>
        public void ClearPlayerCloudObjects()
        {
            playerCloudObjects.Clear();
        }
        public void ClearPlayerMissionObjects()
        {
            playerMissionObjects.Clear();
        }
        public void ClearPlayerCoinBagObjects()
        {
            playerCoinBagObjects.Clear();
        }
    }
}
