/*
 * Loads the game's JSON data tables from Unity Resources into one in-memory dictionary keyed by
 * file name, and answers typed queries over them along with reads and writes of the player's saved
 * state. Awake picks the data folder, which may be an A/B variant subfolder, deserializes each
 * table with Newtonsoft.Json, and then builds dictionary caches for the most frequent id lookups.
 * Start resolves the persistence services, so the save, clear and saved-time methods only work
 * once Start has run. Player-facing methods read the PlayerData stored under PLAYER_DATA and
 * change it in place; many then save through PersistenceManager and push the new values to
 * UIDataContext. Most table queries are linear List.Find scans that return null or a stated
 * default when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.Helpers;
using BrataRen.MergeKingdom.Controllers;
using Entitas;
using BrataRen.MergeKingdom.Battle;
using Newtonsoft.Json;
using Game.Scripts.Data;
using Random = UnityEngine.Random;

namespace BrataRen.MergeKingdom.Data
{
    /// <summary>
    /// Acts as a service: Awake loads and caches the tables, Start wires the persistence services,
    /// and Destroy releases the loaded data. After Destroy, every accessor fails, because
    /// loadedData is set to null.
    /// </summary>
    public class DataProvider : IService, IHasOPDependency<IPersistencyService>
    {
        /// <summary>
        /// Each key below does two jobs. It is the file name loaded from Resources under DATA_DIR,
        /// and it is also the key of that table in loadedData, which is why GetData is called with
        /// these same constants. TUTORIAL_CONFIG carries a subfolder in its key. PLAYER_DATA is not
        /// loaded by Awake, so an entry under it has to be supplied through AddData before any
        /// player accessor runs.
        /// </summary>
        public const string GAME_CONFIG = "game_config";
        public const string OBJECT_DATA = "object_data";
        public const string LEVEL_DATA = "level_data";
        public const string MERGE_TIER_DATA = "merge_tier_data";
        public const string MERGE_COMBO_DATA = "merge_combo_data";
        public const string TILESET_DATA = "tileset_data";
        public const string PARTICLE_FX_DATA = "particle_fx_data";
        public const string PLAYER_DATA = "playerData";
        public const string TUTORIAL_CONFIG = "Tutorial/tutorial_config";
        public const string TUTORIAL_EVENTS = "tutorial_events";
        public const string ACTION_DATA = "action_data";
        public const string QUEST_DATA = "quest_data";
        public const string LOOT_DATA = "loot_data";
        public const string LOOT_POOL_DATA = "loot_pool_data";
        public const string LOOT_PREVIEW_DATA = "loot_preview_data";
        public const string CONTEXT_UI_DATA = "context_ui_data";
        public const string DISCOVERY_JOURNAL_DATA = "discovery_journal_data";
        public const string VIAL_KNOWLEDGE_DATA = "vial_knowledge_data";
        public const string DISCOVERY_ELEMENT_PROPERTIES = "discovery_element_properties_data";
        public const string MISSION_DATA = "mission_data";
        public const string SHOP_ITEM_DATA = "shop_data";
        public const string FOOTPRINT_DATA = "footprint_data";
        public const string AUDIO_DATA = "audio_data";
        public const string FOOTPRINT_EFFECT_DATA = "footprint_effect_data";
        public const string PLAYER_PROG_DATA = "player_progression_data";
        public const string OBJECT_RECIPE = "object_recipe_data";
        public const string COMBAT_DATA = "combat_data";
        public const string EVENT_REWARD_TIERS = "event_reward_data";
        public const string BATTLE_REWARD_TIERS = "battle_reward_data";
        public const string STORE_CURRENCY_ITEM = "shop_currency_data";

        /// <summary>
        /// Hero, gear, rank, quest and dungeon tables follow the same pattern: each string is both
        /// the resource file name and the dictionary key.
        /// </summary>
        public const string HERO_LEVEL_DATA = "hero_level_data";
        public const string HERO_STATS_INCRESE_LEVEL_DATA = "hero_stats_increse_level_data";
        public const string HERO_SKILL_DATA = "hero_skill_data";
        public const string STAR_LEVEL_DATA = "star_level_data";
        public const string EFFECTOR_DATA = "effector_data";
        public const string CAMPAIGN_DATA = "campaign_data";
        public const string GEAR_DATA = "gear_data";
        public const string CRAFTING_DATA = "crafting_data";
        public const string RESOURCE_COST_DATA = "resource_cost_data";
        public const string RANK_DATA = "rank_data";
        public const string LEVEL_UP_TRACKER = "level_up_tracker_data";
        public const string HERO_QUEST_DATA = "hero_quests";
        public const string AFFINITY_DATA = "affinity_data";
        public const string EXPEDITION_ITEM_DATA = "expedition_items";
        public const string EXPEDITION_BUILDING = "expedition_building_data";
        public const string DUNGEON_CAMPAIGN_DATA = "dungeon_campaign_data";
        /// <summary>
        /// Boss combat stats use the same CombatDataRoot type as COMBAT_DATA but sit under their
        /// own key, so GetCombatData and GetBossCombatData read separate tables.
        /// </summary>
        public const string DUNGEON_BOSS_COMBAT_DATA = "boss_combat_data";
        public const string ABTEST_CONFIG_DATA = "ab_test_config_data";

        /// <summary>
        /// Database key under which SaveGameTime stores the last quit time.
        /// GetElapseSecondsFromLastSave reads it back.
        /// </summary>
        public const string QUIT_TIME_KEY = "quit_time";
        /// <summary>
        /// The "O" round-trip format writes the full date and time, including fractional seconds
        /// and the offset, in a form that ParseExact can read back exactly.
        /// </summary>
        private const string FMT = "O";

        public static int MAX_FOOTPRINT_ROWS = 4;
        public static int MAX_FOOTPRINT_COLS = 4;

        /// <summary>
        /// A 1x1 footprint template. GetObjectFootPrint hands out clones of it, so a caller that
        /// edits its returned array never changes the template.
        /// </summary>
        private readonly int[,] defaultFootPrintData = new int[,] { { 1 } };

        /// <summary>
        /// Relative path inside Resources. The field is static, so the variant suffix that Awake
        /// appends stays in place for every later LoadData call in the process.
        /// </summary>
        public static string DATA_DIR = "Data/";

        /// <summary>
        /// Holds each table as its deserialized root object, or as an array for folder loads, under
        /// the key it was loaded with. GetData casts entries back to the type the caller names.
        /// </summary>
        private Dictionary<string, System.Object> loadedData;
        /// <summary>
        /// Both services are null until Start runs. Any method that persists data or saves the
        /// player depends on them.
        /// </summary>
        private IPersistencyService database;
        private PersistenceManager persistenceManager;

        private DataProviderPostProcess dataProviderPostProcess = new DataProviderPostProcess();
        //Fast lookup
        private Dictionary<string, ObjectDataVO> fastObjectLookup = new Dictionary<string, ObjectDataVO>();
        private Dictionary<int, PlayerProgressionData> fastPlayerLevelLookup = new Dictionary<int, PlayerProgressionData>();
        private Dictionary<string, ActionData> fastActionLookup = new Dictionary<string, ActionData>();
        private Dictionary<string, AudioClipDataVO> fastAudioLookup = new Dictionary<string, AudioClipDataVO>();
        private Dictionary<string, ParticleFX> fastParticleFXLookup = new Dictionary<string, ParticleFX>();
        private Dictionary<int, MergeTier> fastMergeTierLookup = new Dictionary<int, MergeTier>();
        private Dictionary<string, MergeCombo> fastMergeComboLookup = new Dictionary<string, MergeCombo>();


        //Register Dependencies
        public void RegisterProvider(IPersistencyService database)
        {
        }

        /// <summary>
        /// The load order matters. loadedData must exist before the first LoadData call, and
        /// BuildLookupCache must come last because it reads tables that were already loaded. A
        /// missing file throws UnityException from LoadData, and that stops Awake before the caches
        /// are built.
        /// </summary>
        public void Awake()
        {
            // When an A/B variant key is present, DATA_DIR becomes "Data/<key>/", so every table
            // below is read from the variant folder instead of the base one.
            string dataKey = ABTestHelpers.GetABTestVariantDataKey();
            if (!string.IsNullOrEmpty(dataKey))
                DataProvider.DATA_DIR += ABTestHelpers.GetABTestVariantDataKey() + "/";

            // LoadData adds entries with Dictionary.Add, so each key can be loaded only once per
            // dictionary instance; a second load under the same key throws ArgumentException.
            this.loadedData = new Dictionary<string, object>();
            this.LoadData<GameConfig>(GAME_CONFIG);
            this.LoadData<ObjectDataRoot>(OBJECT_DATA);
            this.LoadData<MergeTierRoot>(MERGE_TIER_DATA);
            this.LoadData<MergeComboRoot>(MERGE_COMBO_DATA);
            this.LoadData<TilesetDataRoot>(TILESET_DATA);
            this.LoadData<ParticleFXRoot>(PARTICLE_FX_DATA);
            this.LoadData<TutorialConfig>(TUTORIAL_CONFIG);
            this.LoadData<TutorialEvents>(TUTORIAL_EVENTS);
            this.LoadData<ActionDataRoot>(ACTION_DATA);
            this.LoadData<QuestDataRoot>(QUEST_DATA);
            this.LoadData<LootDataRoot>(LOOT_DATA);
            this.LoadData<ContextUIItemRoot>(CONTEXT_UI_DATA);
            this.LoadData<DiscoveryChainRoot>(DISCOVERY_JOURNAL_DATA);
            this.LoadData<VialOfKnowledgeRoot>(VIAL_KNOWLEDGE_DATA);
            this.LoadData<ElementUIPropertyRoot>(DISCOVERY_ELEMENT_PROPERTIES);
            this.LoadData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA);
            this.LoadData<MissionDataVORoot>(MISSION_DATA);
            this.LoadData<ShopItemDataVORoot>(SHOP_ITEM_DATA);
            this.LoadData<FootprintDataVORoot>(FOOTPRINT_DATA);
            this.LoadData<AudioClipDataVORoot>(AUDIO_DATA);
            this.LoadData<FootprintEffectDataVORoot>(FOOTPRINT_EFFECT_DATA);
            this.LoadData<ObjectRecipeDataVORoot>(OBJECT_RECIPE);
            this.LoadData<CombatDataRoot>(COMBAT_DATA);
            this.LoadData<BattleRewardsRoot>(BATTLE_REWARD_TIERS);
            this.LoadData<EventRewardTierRoot>(EVENT_REWARD_TIERS);
            this.LoadData<StoreItemDataRoot>(STORE_CURRENCY_ITEM);
            this.LoadData<HeroLevelDataRoot>(HERO_LEVEL_DATA);
            this.LoadData<HeroStatsIncresePerLevelDataRoot>(HERO_STATS_INCRESE_LEVEL_DATA);
            this.LoadData<HeroSkillDataRoot>(HERO_SKILL_DATA);
            this.LoadData<LootPoolDataRoot>(LOOT_POOL_DATA);
            this.LoadData<LootPreviewDataRoot>(LOOT_PREVIEW_DATA);
            this.LoadData<EffectDataRoot>(EFFECTOR_DATA);
            this.LoadData<StarLevelDataRoot>(STAR_LEVEL_DATA);
            this.LoadData<GearDataRoot>(GEAR_DATA);
            this.LoadData<CraftingDataRoot>(CRAFTING_DATA);
            this.LoadData<ResourceCostDataRoot>(RESOURCE_COST_DATA);
            this.LoadData<RankDataRoot>(RANK_DATA);
            this.LoadData<LevelUpTrackerRoot>(LEVEL_UP_TRACKER);
            this.LoadData<HeroQuestRoot>(HERO_QUEST_DATA);
            this.LoadData<AffinityDataRoot>(AFFINITY_DATA);
            this.LoadData<ExpeditionItemRoot>(EXPEDITION_ITEM_DATA);
            this.LoadData<ExpeditionBuildingDataRoot>(EXPEDITION_BUILDING);
            this.LoadData<DungeonCampaignDataRoot>(DUNGEON_CAMPAIGN_DATA);
            // The same root type as COMBAT_DATA, loaded from a different file under its own key.
            this.LoadData<CombatDataRoot>(DUNGEON_BOSS_COMBAT_DATA);
            this.LoadData<CampaignDataRoot>(CAMPAIGN_DATA);
            this.LoadData<ABTestConfig>(ABTEST_CONFIG_DATA);

            // The caches are built only after every table is in loadedData.
            BuildLookupCache();
        }

        /// <summary>
        /// Builds dictionary caches keyed by id, level, size or mergeId. ToDictionary throws
        /// ArgumentException on a repeated key, so a duplicate id in the object, audio, particle,
        /// merge tier, merge combo or progression tables stops initialization. The action table is
        /// the exception: it is added one entry at a time, and duplicates are logged and skipped.
        /// </summary>
        private void BuildLookupCache()
        {
            GGLogger.GetLogWriter().Debug("BUILDING FAST OBJECT LOOKUP");
            fastObjectLookup = GetAllObjectData().ToDictionary(key => key.id, 
                                                               value => value);

            GGLogger.GetLogWriter().Debug("BUILDING FAST ACTION LOOKUP");

            // Keyed by progression level. CalculateKingdomLevel iterates this cache rather than
            // the list.
            fastPlayerLevelLookup = GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root.ToDictionary(key => key.level,
                                                                                     value => value);

            GGLogger.GetLogWriter().Debug("BUILDING FAST AUDIO LOOKUP");
            fastAudioLookup = GetData<AudioClipDataVORoot>(AUDIO_DATA).root.ToDictionary(key => key.id,
                                                                                     value => value);
            GGLogger.GetLogWriter().Debug("BUILDING FAST PARTICLE FX LOOKUP");
            fastParticleFXLookup = GetData<ParticleFXRoot>(PARTICLE_FX_DATA).root.ToDictionary(key => key.id,
                                                                                     value => value);

            GGLogger.GetLogWriter().Debug("BUILDING FAST MERGE TIER LOOKUP");
            // Keyed by tier size, so GetMergeResultCount and IsBonusMerge only find a tier whose
            // size matches exactly.
            fastMergeTierLookup = GetData<MergeTierRoot>(MERGE_TIER_DATA).root.ToDictionary(key => key.size,
                                                                                     value => value);

            GGLogger.GetLogWriter().Debug("BUILDING FAST MERGE COMBO LOOKUP");
            // Keyed by mergeId, the id of the object being merged. HasMergeResult uses this cache
            // to test whether any combo exists for an object.
            fastMergeComboLookup = GetData<MergeComboRoot>(MERGE_COMBO_DATA).root.ToDictionary(key => key.mergeId,
                                                                                     value => value);

            var actionList = GetData<ActionDataRoot>(ACTION_DATA).root;
            fastActionLookup = new Dictionary<string, ActionData>();

            // If two actions share an id, the first one in the file is kept and each later
            // duplicate is only logged.
            foreach (var action in actionList)
            {
                if(fastActionLookup.ContainsKey(action.id))
                    Debug.LogError("Error: Action already exists: " + action.id);
                else
                    fastActionLookup.Add(action.id, action);
            }
        }

        /// <summary>
        /// Must run before PersistData, ClearData, IsDataSaved, SaveGameTime or any method that
        /// saves the player, because those calls dereference database or persistenceManager.
        /// </summary>
        public void Start()
        {
            this.persistenceManager = ServiceLocator.Instance.GetService<PersistenceManager>();
            this.database = ServiceLocator.Instance.GetService<IPersistencyService>();
        }

        /// <summary>
        /// Clears and drops the table dictionary. Any accessor called afterwards throws
        /// NullReferenceException. The id caches are not cleared here.
        /// </summary>
        public void Destroy()
        {
            loadedData.Clear();
            loadedData = null;
        }

        /// <summary>
        /// Inserts a new key, or replaces the value under an existing key. The replacement goes
        /// through OverrideData with object as the type, so any non-null stored value gets
        /// replaced, while a stored null stays as it is because a null value fails the type test.
        /// </summary>
        public void AddData(string key, System.Object value)
        {
            if (this.loadedData.ContainsKey(key))
            {
                this.OverrideData<System.Object>(key, value);
            }
            else
            {
                this.loadedData.Add(key, value);
            }
        }

        /// <summary>
        /// Reads the TextAsset at DATA_DIR + fileName from Resources, without a file extension, and
        /// deserializes it as T. The result is stored under the bare fileName rather than the full
        /// path, so lookups stay the same whichever variant folder was used. A missing asset throws
        /// UnityException.
        /// </summary>
        public T LoadData<T>(string fileName)
        {
            string path = DATA_DIR + fileName;
            TextAsset file = Resources.Load<TextAsset>(path);
            if (file != null)
            {
                T data = JsonConvert.DeserializeObject<T>(file.text);
                loadedData.Add(fileName, data);
                return data;
            }
            else
            {
                throw new UnityException("File not found: " + path);
            }
        }

        /// <summary>
        /// Deserializes every TextAsset in the folder as T and stores the whole array under
        /// folderPath. The array can only be read back through GetDataArray, because GetData would
        /// cast the array to T.
        /// </summary>
        public T[] LoadMultipleData<T>(string folderPath)
        {
            TextAsset[] files = Resources.LoadAll<TextAsset>(folderPath);
            if (files != null)
            {
                var data = new T[files.Length];
                for (int i = 0; i < files.Length; i++)
                {
                    data[i] = JsonConvert.DeserializeObject<T>(files[i].text);
                }
                loadedData.Add(folderPath, data);
                return data;
            }
            else
            {
                throw new UnityException("Directory not found: " + folderPath);
            }
        }

        /// <summary>
        /// Returns def, which is null for reference types, when the key is absent. Most callers in
        /// this class chain .root directly onto the result, so a missing table shows up there as a
        /// NullReferenceException. Asking for a type that does not match the stored value throws
        /// InvalidCastException.
        /// </summary>
        public T GetData<T>(string path, T def = default(T))
        {
            if (loadedData.ContainsKey(path))
            {
                return (T)loadedData[path];
            }
            return def;
        }

        /// <summary>
        /// The array counterpart of GetData, meant for entries stored by LoadMultipleData.
        /// </summary>
        public T[] GetDataArray<T>(string path, T[] def = null)
        {
            if (loadedData.ContainsKey(path))
            {
                return (T[])loadedData[path];
            }
            return def;
        }

        /// <summary>
        /// Serializes the value to JSON, writes it under the key, and then asks the database to
        /// flush. Every call therefore costs a full persist.
        /// </summary>
        public void PersistData(string key, System.Object value)
        {
            var data = JsonConvert.SerializeObject(value);
            this.database.SetString(key, data);
            this.database.PersistData();
        }

        /// <summary>
        /// Persists whatever is currently in memory under the key, serialized as T. If the key was
        /// never loaded, the default of T is serialized instead.
        /// </summary>
        public void PersistData<T>(string key)
        {
            T data = this.GetData<T>(key);   
            var json = JsonConvert.SerializeObject(data);
            this.database.SetString(key, json);
            this.database.PersistData();
        }

        public bool IsDataSaved(string key)
        {
            return this.database.HasKey(key);
        }

        /// <summary>
        /// Replaces the value only when the key exists and its current value is a T; in any other
        /// case it does nothing. The loop breaks right after changing the dictionary, because
        /// continuing a foreach over a Dictionary that was just modified would throw
        /// InvalidOperationException.
        /// </summary>
        public void OverrideData<T>(string key, T value)
        {
            foreach (var dataPair in loadedData)
            {
                if (string.Equals(key, dataPair.Key) && dataPair.Value is T)
                {
                    this.loadedData.Remove(key);
                    this.loadedData.Add(key, value);
                    break;
                }
            }
        }

        public bool HasData(string path)
        {
            return this.loadedData.ContainsKey(path);
        }

        /// <summary>
        /// Wipes both the persistence service's stored keys and Unity's PlayerPrefs. The in-memory
        /// tables and the PlayerData object are left as they are.
        /// </summary>
        public void ClearData()
        {
            this.database.DeleteAll();
            this.database.PersistData();

            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// A culture-sensitive string comparison of object ids, in the shape of a Comparison
        /// delegate that List.Sort accepts.
        /// </summary>
        private int ObjectDataComparer(ObjectDataVO a, ObjectDataVO b)
        {
            return a.id.CompareTo(b.id);
        }

        /*
         * GENERIC DATA ACCESS
        */

        private TValue GetObjectOfType<TValue>(string id, Dictionary<string, TValue> store)
        {
            // Null or empty ids return the default value before the dictionary is touched;
            // Dictionary.ContainsKey throws ArgumentNullException for a null key.
            if (string.IsNullOrEmpty(id))
                return default(TValue);

            return GetObjectOfType<string, TValue>(id, store);
        }


        /// <summary>
        /// Uses a ContainsKey check and then the indexer, so a missing key gives default(TValue)
        /// instead of a KeyNotFoundException.
        /// </summary>
        private TValue GetObjectOfType<TKey, TValue>(TKey key, Dictionary<TKey, TValue> store)
        {
            if (!store.ContainsKey(key))
                return default(TValue);

            return store[key];
        }

        /*
         * SPECIFIC DATA ACCESS
        */

        //Player DATA
        public PlayerData GetPlayerData()
        {
            // Returns null if no PlayerData has been added under PLAYER_DATA. Nearly every player
            // method below dereferences the result without checking it.
            return GetData<PlayerData>(PLAYER_DATA);
        }



        //Object Data
        public ObjectDataVO GetObject(string id, SpawnType s_type)
        {
            // Scans the full object list instead of using the cache, because the spawn type has to
            // match too. Objects whose spawnType is NONE never match, even when NONE is the type
            // passed in.
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var item = objectData.root.Find(o => o.spawnType != SpawnType.NONE && o.spawnType == s_type
                                     && string.Equals(id, o.id));
            return item;
        }

        /// <summary>
        /// An O(1) cache lookup. It returns null for a null or empty id and for any id that was not
        /// in the object table at Awake.
        /// </summary>
        public ObjectDataVO GetObject(string id)
        {
            return GetObjectOfType(id, fastObjectLookup);
        }

        public List<ObjectDataVO> GetObjects(GameObjectType type)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var items = objectData.root.FindAll(o => o.objectType == type);
            return items;
        }

        /// <summary>
        /// The results follow the order of the object table, not the order of ids. A repeated id in
        /// ids does not produce a repeated result.
        /// </summary>
        public List<ObjectDataVO> GetObjects(List<string> ids)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var items = objectData.root.FindAll(o => ids.Contains(o.id));
            return items;
        }

        public List<ObjectDataVO> GetAllObjectData()
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            return objectData.root;
        }

        public List<ObjectDataVO> GetAllObjectsOfType(GameObjectType type)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            return objectData.root.FindAll(o => o.objectType == type);
        }

        /// <summary>
        /// True when at least one object of the same type sits exactly one level higher; for
        /// example, level 2 checks for a level-3 object. FindAll never returns null, so the null
        /// test always passes.
        /// </summary>
        public bool HasNextLevelObject(GameObjectType type, int level)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var items = objectData.root.FindAll(o => o.objectType == type && o.level == level + 1);
            
            return items != null && items.Count > 0;
        }
        
        /// <summary>
        /// Returns the first object in table order with this type and level, or null.
        /// GetMissingResourceListForCraftingItem uses level 1 of a resource type to get that
        /// resource's display data.
        /// </summary>
        public ObjectDataVO GetObjectOfTypeAndLevel(GameObjectType type, int level)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var item = objectData.root.Find(o => o.objectType == type && o.level == level);
            
            return item;
        }

        /// <summary>
        /// NONE short-circuits to an empty list, so non-spawnable objects are never returned.
        /// </summary>
        public List<ObjectDataVO> GetSpawnableObjects(SpawnType s_type)
        {
            if (s_type == SpawnType.NONE)
                return new List<ObjectDataVO>();
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var list = new List<ObjectDataVO>(objectData.root.FindAll(o => o.spawnType == s_type));
            return list;
        }

        /// <summary>
        /// Matches any spawn type except NONE. It differs from the two-argument GetObject in that
        /// the spawn type is not fixed.
        /// </summary>
        public ObjectDataVO GetSpawnableObject(string id)
        {
            var objectData = GetData<ObjectDataRoot>(OBJECT_DATA);
            var item = objectData.root.Find(o => o.spawnType != SpawnType.NONE && string.Equals(id, o.id));
            return item;
        }

        /// <summary>
        /// Looks up through the id cache and then reads the field directly, so the id has to exist
        /// in the object table.
        /// </summary>
        public int GetObjectResourceCount(string id)
        {
            ObjectDataVO data = this.GetObject(id);
            return data.resourceCount;
        }

        

        //TileSet meta
        public TilesetDataRoot GetTileSetData()
        {
            return GetData<TilesetDataRoot>(TILESET_DATA);
        }

        /// <summary>
        /// The ids are compared with object.Equals on boxed ints, which amounts to plain integer
        /// equality. Returns null when no tile has this id.
        /// </summary>
        public TileDataVO GetTileData(int id)
        {
            var tilesetData = GetTileSetData();
            var tdata = tilesetData.root.Find(tileset => {
                return object.Equals(tileset.id, id);
            });
            return tdata;
        }

        /// <summary>
        /// The next four helpers fall back to defaults for an unknown tile id: an empty string, -1,
        /// 0 and an empty string.
        /// </summary>
        public string GetPrefabPathForTileID(int id)
        {
            var tdata = this.GetTileData(id);
            return (tdata != null) ? tdata.prefabPath : string.Empty;
        }

        public int GetDeadLevelForTile(int id)
        {
            var tdata = this.GetTileData(id);
            return (tdata != null) ? tdata.deadLevel : -1;
        }

        public float GetDeadHPForTile(int id)
        {
            var tdata = this.GetTileData(id);
            return (tdata != null) ? tdata.deadHP : 0.0f;
        }

        public string GetTileHealEffectPathForTile(int id)
        {
            var tdata = this.GetTileData(id);
            return (tdata != null) ? tdata.landHealFX : string.Empty;
        }

        /// <summary>
        /// Reads the tile id from the ELEVATION layer of the given level's tile map at the given
        /// row and column, then returns that tile's deadHP. An unknown tile id gives 0.
        /// </summary>
        public float GetTileDeadHPFromLevelData(int level, int row, int col)
        {
            int id = ServiceLocator.Instance.GetService<TiledDataManager>().GetTileIDFromTileMap(level, (int)TileMapType.ELEVATION, row, col);
            return this.GetDeadHPForTile(id);
        }

        public GameConfig GetGameConfig()
        {
            return GetData<GameConfig>(GAME_CONFIG);
        }

        /// <summary>
        /// Returns the first tile in table order whose deadHP is at least the requested value. With
        /// tiles listed at deadHP 0, 0.5 and 1, a request of 0.3 gives the 0.5 tile, and a request
        /// of 2 matches nothing and falls back to the first tile. This needs at least one tile, or
        /// root[0] throws.
        /// </summary>
        public TileDataVO GetTileDataForDeadHP(float deadHP)
        {
            var tilesetData = GetTileSetData();
            for (int i = 0; i < tilesetData.root.Count; ++i)
            {
                TileDataVO data = tilesetData.root[i];
                if (data.deadHP >= deadHP)
                {
                    return data;
                }
            }

            return tilesetData.root[0];
        }

        //Land healing
        public float GetLandHealingPowerForObjectID(string id)
        {
            var objectDataRoot = GetData<ObjectDataRoot>(OBJECT_DATA);
            foreach (ObjectDataVO vo in objectDataRoot.root)
            {
                if (vo.id.Equals(id))
                {
                    return vo.landHealingPower;
                }
            }
            return 0.0f;
        }

        //Object Action Data
        public ActionData GetAction(string id)
        {
            // A cache lookup; null or empty ids and unknown ids give null.
            return GetObjectOfType(id, fastActionLookup);
        }


        //Quest Data
        public List<QuestDataVO> GetAllQuestData()
        {
            var questData = this.GetData<QuestDataRoot>(QUEST_DATA);
            return questData.root;
        }

        public QuestDataVO GetQuestData(string id)
        {
            // Returns the first quest whose id equals the given id, or null.
            var item = this.GetAllQuestData().Find(o => string.Equals(o.id, id));
            return item;
        }

        /// <summary>
        /// Collects every quest whose questObjectIDs list contains the object id, in quest table
        /// order. An object that appears in no quest gets an empty list.
        /// </summary>
        public List<QuestDataVO> GetAllQuestsForObjectID(string objectId)
        {
            var list = GetAllQuestData();
            List<QuestDataVO> retList = new List<QuestDataVO>();
            foreach (QuestDataVO questData in list)
            {
                if (questData.questObjectIDs.Contains(objectId))
                {
                    retList.Add(questData);
                }
            }
            return retList;
        }

        /// <summary>
        /// Follows quest to its actionOnTapComplete action, and from there to that action's
        /// spawnLootId loot entry. Each link is assumed to exist.
        /// </summary>
        public LootDataVO GetLootDataForQuest(string id)
        {
            QuestDataVO quest = this.GetQuestData(id);
            ActionData action = this.GetAction(quest.actionOnTapComplete);
            return this.GetLootData(action.spawnLootId);
        }

        //Loot Data
        public LootDataVO GetLootData(string id)
        {
            // Returns the first loot entry with the id, or null.
            var lootData = this.GetData<LootDataRoot>(LOOT_DATA);
            var item = lootData.root.Find(o => string.Equals(o.id, id));
            return item;
        }

        /// <summary>
        /// An entry is kept when its tag matches, its minPlayerLevel is no higher than the stored
        /// kingdom level, and its discovery gate allows it. With no prerequisite, the entry is
        /// always allowed. With a prerequisite, the prerequisite must be discovered and the
        /// disableOnDiscovery item must not be; for example, prerequisite "a" discovered and
        /// disable item "b" not yet discovered passes, and discovering "b" later removes the entry.
        /// disableOnDiscovery is only checked when a prerequisite is set.
        /// </summary>
        public List<LootDataVO> GetLootDatasByTag(string tag)
        {
            var lootData = this.GetData<LootDataRoot>(LOOT_DATA);
            var loot = lootData.root.FindAll(o => string.Equals(o.tag, tag)                                                 
                                                        && o.minPlayerLevel <= this.GetPlayerLevel()//player level restriction
                                                        && (string.IsNullOrEmpty(o.prerequisiteDiscovery) 
                                                            || (this.HasDiscoveredItem(o.prerequisiteDiscovery) 
                                                                    && !this.HasDiscoveredItem(o.disableOnDiscovery))));
            return loot;
        }

        //FootPrint Data
        public FootprintDataVO GetObjectFootPrint(string id)
        {
            // When no footprint entry exists for the id, a new default footprint is returned with
            // an empty id and isDefault set. Its array is a clone of the 1x1 template, so callers
            // may edit it freely.
            FootprintDataVO foundData = this.GetData<FootprintDataVORoot>(FOOTPRINT_DATA).root.Find(o => o.id.Equals(id));
            return foundData ?? new FootprintDataVO { id = string.Empty, isDefault = true,
                footprint = (int[,]) defaultFootPrintData.Clone() };
        }

        //FootPrint EffectsData
        public FootprintEffectData GetFootprintEffectDataWithId(string id)
        {
            // Returns the first footprint effect with the id, or null.
            return this.GetData<FootprintEffectDataVORoot>(FOOTPRINT_EFFECT_DATA)
                .root.Find(o => string.Equals(o.id, id));
        }

        //Currency
        public void AddSoftCurrency(double amount, bool overflow = false)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);

            //Cap at maxCurrencyCapacity
            double limit = GetMaxSoftCurrCapacity();
            // The limit is never lower than the current balance, so a balance already above
            // capacity is not cut back. For example, with capacity 1000 and balance 1200, adding
            // 50 leaves the balance at 1200.
            limit = (playerData.playerSoftCurrency > limit) ? playerData.playerSoftCurrency : limit;
            // With capacity 1000 and balance 900, adding 150 reaches 1050, which is at or above
            // the limit, so the balance is set to 1000. Adding 50.5 instead gives 950.5, which
            // Ceiling then turns into 951.
            if ((playerData.playerSoftCurrency + amount) >= limit && !overflow)
            {
                playerData.playerSoftCurrency = limit;
            }
            else
            {
                playerData.playerSoftCurrency = playerData.playerSoftCurrency + amount;
            }
            playerData.playerSoftCurrency = System.Math.Ceiling(playerData.playerSoftCurrency);
            // The new balance is saved before the UI is told about it.
            persistenceManager.SavePlayerData();
            UIDataContext.SetAvailableSoftCurr(playerData.playerSoftCurrency);

            UIDataContext.UpdateNumPurchasableItems();
            UIDataContext.UpdateShopItemAmountNotifications();

            UIDataContext.UpdateAvailableSoftCurrState();
        }

        public double GetSoftCurrency()
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            return playerData.playerSoftCurrency;
        }
        
        /// <summary>
        /// Capacity is the config's initialCoinMax plus softCurrContainAmount for every entity
        /// matched by the GameObject matcher that sits on a grid cell that is not dead. The matcher
        /// is not limited to castles, so each matching object's own value is added.
        /// </summary>
        public double GetMaxSoftCurrCapacity()
        {
            //Max capacity starts with default, GameConfigVO
            double maxCurrCapacity = this.GetGameConfig().initialCoinMax;
            //Loop through all castles, sum up everyone max capacity
            var castles = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);
            for (int i = 0; i < castles.Length; ++i)
            {
                var entity = castles[i];
                ObjectDataVO data = this.GetObject(entity.gameObject.id);
                // Objects that are off the grid or on a dead cell add nothing to capacity.
                if (entity.hasGrid && entity.grid.cell != null && !entity.grid.cell.IsDead())
                {
                    maxCurrCapacity += data.softCurrContainAmount;
                }
            }
            return maxCurrCapacity;
        }

        /// <summary>
        /// Recomputes capacity on every call by scanning all game entities.
        /// </summary>
        public bool IsSoftCurrFull()
        {
            return (GetSoftCurrency() >= GetMaxSoftCurrCapacity());
        }

        /// <summary>
        /// The amount is truncated to an int before it is added, so 2.7 adds 2. The balance is
        /// saved before the UI is refreshed.
        /// </summary>
        public void AddHardCurrency(double amount)
        {
            var playerData = GetData<PlayerData>(PLAYER_DATA);
            playerData.playerHardCurrency += (int)amount;
            persistenceManager.SavePlayerData(true);

            UIDataContext.SetAvailableHardCurr(playerData.playerHardCurrency);
            UIDataContext.UpdateAvailableSoftCurrState();
            UIDataContext.UpdateNumPurchasableItems();
            UIDataContext.UpdateShopItemAmountNotifications();
            UIDataContext.UpdateAvailableSoftCurrState();
        }

        public double GetHardCurrency()
        {
            var playerData = GetData<PlayerData>(PLAYER_DATA);
            // Casts the stored balance to int before widening it back to double.
            return (int)playerData.playerHardCurrency;
        }
        /// <summary>
        /// Both sides are truncated to int, so a cost of 4.9 is met by a balance of 4.
        /// </summary>
        public bool HasHC(double cost)
        {
            var playerData = GetData<PlayerData>(PLAYER_DATA);

            return (int)playerData.playerHardCurrency >= (int)cost;
        }

        //Resources
        public void AddResourceOfType(GameObjectType type, int amount)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            playerData.AddResource(type, amount);
            UIDataContext.SetResourceAmount(type, playerData.GetResTotal(type));
        }

        public int GetResourceOfTypeAmount(GameObjectType type)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            return playerData.GetResTotal(type);
        }

        /// <summary>
        /// Removes the amount through PlayerData.RemoveResource and updates the UI total. Nothing
        /// is saved here.
        /// </summary>
        public void SpendCraftingResourceAmount(GameObjectType type, int amount)
        {
            var playerData = this.GetPlayerData();

            playerData.RemoveResource(type, amount);

            UIDataContext.SetResourceAmount(type, playerData.GetResTotal(type));
        }


        // Timed shop items
        public void ResetAllTimedShopItemPurchaseAmounts()
        {
            var playerData = this.GetPlayerData();
            var timedShopItems = this.GetPlayerData().timedShopSlots;
            if (playerData.objectPurchaseCount != null)
            {
                foreach (TimedShopSlotData ts in timedShopItems)
                {
                    if (playerData.objectPurchaseCount.ContainsKey(ts.shopItemId))
                        playerData.objectPurchaseCount[ts.shopItemId] = 0;
                }
            }
        }

        /// <summary>
        /// Returns the first slot whose slotNumber matches, or null. GetNumTimedObjectRemaining
        /// turns a missing slot into 0 remaining.
        /// </summary>
        public TimedShopSlotData GetTimedShopSlot(int slotNum)
        {
            var s = GetPlayerData().timedShopSlots.Find(o => o.slotNumber == slotNum);
            return s;
        }

        public int GetNumTimedObjectRemaining(int slotNum)
        {
            var s = GetTimedShopSlot(slotNum);
            if (s != null)
            {
                return s.numRemaining;
            }
            return 0;
        }

        /// <summary>
        /// Decrements the remaining count of the slot without checking its value, then saves the
        /// player.
        /// </summary>
        public void DeductTimedItemCount(int slotNum)
        {
            var s = GetTimedShopSlot(slotNum);
            --s.numRemaining;

            this.persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Purchase counts are reset before the slots are cleared, because the reset walks the slot
        /// list to find which items to zero. Clearing first would leave those counts in place.
        /// </summary>
        public void ClearTimedShopItems()
        {
            ResetAllTimedShopItemPurchaseAmounts();
            var playerData = this.GetPlayerData();
            if (playerData.timedShopSlots != null)
            {
                this.GetPlayerData().timedShopSlots.Clear();
            }
            persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Appends a new slot and re-sorts the list by slotNumber, so GetTimedShopSlotData returns
        /// slots in slot order. When the slot list is null, nothing is added, but the player is
        /// still saved.
        /// </summary>
        public void SetTimedShopItemSlot(int slotNum, ShopItemDataVO data, int numRemaining)
        {
            PlayerData playerData = this.GetPlayerData();
            if (playerData.timedShopSlots != null)
            {
                var item = new TimedShopSlotData();
                item.slotNumber = slotNum;
                item.shopItemId = data.id;
                item.numRemaining = numRemaining;
                playerData.timedShopSlots.Add(item);
                playerData.timedShopSlots.Sort((x,y) => x.slotNumber.CompareTo(y.slotNumber));
            }
            persistenceManager.SavePlayerData();
        }

        public List<TimedShopSlotData> GetTimedShopSlotData()
        {
            var playerData = this.GetPlayerData();
            return playerData.timedShopSlots;
        }

        public float GetTimedShopItemsRemainingTime()
        {
            var playerData = this.GetPlayerData();
            return playerData.timedShopRegenRemainTime;
        }

        /// <summary>
        /// Stores the regen timer on PlayerData without saving; it is written out with the next
        /// player save.
        /// </summary>
        public void SetTimedShopItemsRemainingTime(float remainingTime)
        {
            var playerData = this.GetPlayerData();
            playerData.timedShopRegenRemainTime = remainingTime;
        }

        public bool HasUnlockedItemInShop(string id)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            return playerData.unlockedShopObjectsId.Contains(id);
        }

        /// <summary>
        /// The id is added and the player saved only on the first unlock; repeat calls return
        /// early.
        /// </summary>
        public void SetHasUnlockedItemInShop(string id)
        {
            PlayerData playerData = this.GetPlayerData();
            if (playerData.unlockedShopObjectsId.Contains(id))
                return;
            playerData.unlockedShopObjectsId.Add(id);
            persistenceManager.SavePlayerData();
        }

        //ShopItems
        public ShopItemDataVORoot GetAllShopItems()
        {
            ShopItemDataVORoot shopItemData = GetData<ShopItemDataVORoot>(SHOP_ITEM_DATA);
            return shopItemData;
        }

        public ShopItemDataVO GetShopItemById(string id)
        {
            // Searches the shop table by id and returns the result of Clone on the match.
            ShopItemDataVO item = this.GetData<ShopItemDataVORoot>(SHOP_ITEM_DATA).root.Find(o => string.Equals(o.id, id)).Clone();
            return item;
        }

        /// <summary>
        /// A COIN item compares the player's gold with the current inflated price. A GEM item goes
        /// through HasHC, which truncates both values to int. An item of any other currency type is
        /// never buyable here.
        /// </summary>
        public bool CanBuyShopItem(ShopItemDataVO item)
        {
            var playerData = this.GetData<PlayerData>(PLAYER_DATA);
            bool canBuyWithSoftCurr = (item.currencyType == CurrencyType.COIN
                                        && playerData.playerSoftCurrency >= this.GetPurchaseCostOfObjectId(item.id));
            bool canBuyWithHardCurr = (item.currencyType == CurrencyType.GEM
                                       && this.HasHC(this.GetPurchaseCostOfObjectId(item.id)));

            if (canBuyWithSoftCurr || canBuyWithHardCurr)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only the gold cost of the crafting item; items and resources are checked
        /// elsewhere.
        /// </summary>
        public bool HasGoldToCraftItem(CraftingData item)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            bool canBuyWithSoftCurr = (playerData.playerSoftCurrency >= item.goldCost);

            return canBuyWithSoftCurr;
        }

        /// <summary>
        /// Returns false if player has not enough gold
        /// </summary>
        public bool SpendGold(double amount)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            if (playerData.playerSoftCurrency < amount)
            {
                return false;
            }
            playerData.playerSoftCurrency -= amount;
            if (playerData.playerSoftCurrency < 0)
            {
                playerData.playerSoftCurrency = 0;
            }
            UIDataContext.UpdateNumPurchasableItems();
            UIDataContext.SetAvailableSoftCurr(playerData.playerSoftCurrency);
            persistenceManager.SavePlayerData();
            return true;
        }

        /// <summary>
        /// Does not check the balance first. Spending more than the player has clamps the balance
        /// at zero, so callers test HasHC beforehand. The amount is truncated to int.
        /// </summary>
        public void SpendGem(double amount)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            playerData.playerHardCurrency -= (int)amount;
            if (playerData.playerHardCurrency < 0)
            {
                playerData.playerHardCurrency = 0;
            }

            UIDataContext.UpdateNumPurchasableItems();
            UIDataContext.SetAvailableHardCurr(playerData.playerHardCurrency);
            persistenceManager.SavePlayerData(true);
        }

        /// <summary>
        /// An item is listed when every discovery it requires is discovered and its castle unlock
        /// level has been reached.
        /// </summary>
        public List<ShopItemDataVO> GetAllDiscoveredShopItems()
        {
            List<ShopItemDataVO> result = new List<ShopItemDataVO>();
            List<ShopItemDataVO> shopList = this.GetAllShopItems().root;
            foreach (ShopItemDataVO shopItem in shopList)
            {
                if (HasSatisfiedDiscoveryList(shopItem) && HasSatisfiedCastleUnlockLevel(shopItem))
                    result.Add(shopItem);
            }
            return result;
        }

        public List<ShopItemDataVO> GetAllDiscoveredShopItemsOfCategory(ShopItemCategory category)
        {
            List<ShopItemDataVO> result = new List<ShopItemDataVO>();
            List<ShopItemDataVO> shopList = this.GetAllShopItems().root;
            foreach (ShopItemDataVO shopItem in shopList)
            {
                if (shopItem.shopCategory == category && HasSatisfiedDiscoveryList(shopItem) 
                    && HasSatisfiedCastleUnlockLevel(shopItem))
                    result.Add(shopItem);
            }
            return result;
        }

        /// <summary>
        /// castleLevelUnlock is compared against the stored level plus one, the same value
        /// GetPlayerLevelForUI shows. A stored level of 4 therefore unlocks items with
        /// castleLevelUnlock of 5 or less.
        /// </summary>
        public bool HasSatisfiedCastleUnlockLevel(ShopItemDataVO item)
        {
            if (item.castleLevelUnlock <= (GetPlayerLevel() + 1))
                return true;
            return false;
        }

        /// <summary>
        /// An item with an empty requiresDiscovery list always passes.
        /// </summary>
        public bool HasSatisfiedDiscoveryList(ShopItemDataVO item)
        {
            foreach (string disIds in item.requiresDiscovery)
            {
                
                if (!this.HasDiscoveredItem(disIds))
                    return false;
            }
            return true;
        }

        //object purchase count
        public void AddObjectIdPurchaseCount(string objectId, int amount)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            if (!playerData.objectPurchaseCount.ContainsKey(objectId))
            {
                playerData.objectPurchaseCount.Add(objectId, amount);
            }
            else
            {
                playerData.objectPurchaseCount[objectId] += amount;
            }
            persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Applies inflation once for each past purchase. Linear inflation adds inflationCostPP as
        /// a flat amount each time; otherwise it compounds by inflationCostPP percent. With base
        /// 100, inflation 10 and two purchases, linear gives 100, then 110, then 120, while
        /// compounding gives 100, then 110, then 121. A count of zero or no count at all returns
        /// the base cost.
        /// </summary>
        public double GetPurchaseCostOfObjectId(string id)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            double startCost = GetItemBasePurchaseCostFromId(id);

            if (!playerData.objectPurchaseCount.ContainsKey(id))
            {
                return startCost;
            }
            int pCount = playerData.objectPurchaseCount[id];
            if (pCount == 0)
            {
                return startCost;
            }
            double percentageIncrease = GetPercentageIncreasePerPurchase(id);
            bool isLinear = GetIsShopItemInflationLinear(id);
            double cost = startCost;
            double p = percentageIncrease / 100d;
            for (var i = 0; i < pCount; ++i)
            {
                if (isLinear)
                {
                    cost += percentageIncrease;
                }
                else
                {
                    cost += cost * p;
                }
            }
            return cost;
        }

        /// <summary>
        /// The next three helpers read the base cost, the inflation value and the linear flag from
        /// the shop item, defaulting to 0, 0 and false.
        /// </summary>
        public double GetItemBasePurchaseCostFromId(string id)
        {
            ShopItemDataVO shopData = this.GetShopItemById(id);
            if (shopData != null)
            {
                return shopData.costAmount;
            }
            return 0.0f;
        }

        public double GetPercentageIncreasePerPurchase(string id)
        {
            ShopItemDataVO shopData = this.GetShopItemById(id);
            if (shopData != null)
            {
                return shopData.inflationCostPP; 
            }
            return 0.0f;
        }

        public bool GetIsShopItemInflationLinear(string id)
        {
            ShopItemDataVO shopData = this.GetShopItemById(id);
            return shopData != null ? shopData.inflationIsLinear : false;
        }

        //Object search
        public List<ShopItemDataVO> GetAllShopItemsOfCategory(ShopItemCategory shopItemCategory)
        {
            var objectData = this.GetAllShopItems();
            return objectData.root.FindAll(o => o.shopCategory == shopItemCategory);
        }

        //Merge data access
        public bool HasMergeResult(string id)
        {
            return this.GetObjectOfType(id, fastMergeComboLookup) != null;
        }

        /// <summary>
        /// Merging needs at least the smallest tier's size and a combo defined for the object.
        /// </summary>
        public bool CanMerge(string id, int size)
        {
            return size >= GetMinMergeSize() && HasMergeResult(id);
        }

        /// <summary>
        /// Treats the first tier as the smallest, so the tier table is expected in ascending size
        /// order.
        /// </summary>
        public int GetMinMergeSize()
        {
            var mergeTierData = GetData<MergeTierRoot>(MERGE_TIER_DATA);
            MergeTier t = mergeTierData.root[0];
            return t.size;
        }

        /// <summary>
        /// Treats the last tier as the largest, under the same ascending-order assumption. An empty
        /// tier table throws.
        /// </summary>
        public int GetMaxMergeSize()
        {
            var mergeTierData = GetData<MergeTierRoot>(MERGE_TIER_DATA);
            var tlist = mergeTierData.root;
            return tlist[tlist.Count - 1].size;
        }

        /// <summary>
        /// Needs an exact tier size match from the cache. A size between two defined tiers, or
        /// below the minimum, yields 0 results.
        /// </summary>
        public int GetMergeResultCount(int size)
        {
            int count = 0;
            if (size >= this.GetMinMergeSize())
            {
                MergeTier d = this.GetObjectOfType(size, fastMergeTierLookup);
                if (d != null)
                {
                    count = d.resultCount;
                }
            }
            return count;
        }

        /// <summary>
        /// Follows the same exact-size lookup as GetMergeResultCount; sizes without a tier are not
        /// bonus merges.
        /// </summary>
        public bool IsBonusMerge(int size)
        {
            bool res = false;
            if (size >= this.GetMinMergeSize())
            {
                MergeTier d = this.GetObjectOfType(size, fastMergeTierLookup);
                if (d != null)
                {
                    res = d.isBonus;
                }
            }
            return res;
        }

        /// <summary>
        /// Unlike the two methods above, this one does not need an exact match. It keeps the
        /// leftover of the last tier, in table order, whose size does not exceed the merge size.
        /// With tiers of size 3 and 5, a merge of 4 gets the size-3 tier's leftover, and a merge of
        /// 7 gets the size-5 tier's.
        /// </summary>
        public int GetMergeLeftover(int size)
        {
            int leftover = 0;
            if (size >= this.GetMinMergeSize())
            {
                var mergeTierData = GetData<MergeTierRoot>(MERGE_TIER_DATA);
                var tiers = mergeTierData.root;
                foreach (MergeTier tier in tiers)
                {
                    if (tier.size <= size)
                    {
                        leftover = tier.leftover;
                    }
                }
            }
            return leftover;
        }

        /// <summary>
        /// Without a combo the id becomes empty, and GetObject returns null for an empty id, so
        /// objects that cannot merge give null instead of an exception.
        /// </summary>
        public ObjectDataVO GetMergeResultObject(string id)
        {
            string mergeResultId = this.HasMergeResult(id) ? //find only if there is merge result
                                                this.GetData<MergeComboRoot>(MERGE_COMBO_DATA)
                                                .root.Find(combo => string.Equals(id, combo.mergeId))
                                                .resultId : string.Empty;

            return this.GetObject(mergeResultId);
        }

        /// <summary>
        /// Gives an empty string for objects with no merge combo.
        /// </summary>
        public string GetMergeComboAudioAction(string id)
        {
            string audioActionId = this.HasMergeResult(id) ? //find only if there is merge result
                                                this.GetData<MergeComboRoot>(MERGE_COMBO_DATA)
                                                .root.Find(combo => string.Equals(id, combo.mergeId))
                                                .onMergeAudioAction : string.Empty;
            return audioActionId;
        }

        public MergeCombo GetMergeComboData(string mergeId)
        {
            var mergeComboData = GetData<MergeComboRoot>(MERGE_COMBO_DATA);
            return mergeComboData.root.Find(o => o.mergeId == mergeId);
        }

        /// <summary>
        /// Searches by the resulting object id rather than the merge input, returning the first
        /// combo that produces it.
        /// </summary>
        public MergeCombo GetMergeComboDataWithResult(string mergeId)
        {
            var mergeComboData = GetData<MergeComboRoot>(MERGE_COMBO_DATA);
            return mergeComboData.root.Find(o => o.resultId == mergeId);
        }

        public string GetFXIdForMergeId(string mergeId)
        {
            var mergeComboData = GetData<MergeComboRoot>(MERGE_COMBO_DATA);
            return mergeComboData.root.Find(o => o.mergeId == mergeId).mergeFXId;
        }

        //Gets the effect prefab data
        public ParticleFX GetParticleFX(string id)
        {
            return GetObjectOfType(id, fastParticleFXLookup);
        }

        //Gets prefab path for the effect
        public string GetParticleFXPath(string id)
        {
            // Reads prefabPath straight off the cache result, so the id has to exist in the
            // particle table.
            var item = GetParticleFX(id);
            return item.prefabPath;
        }

        /// <summary>
        /// Returns true whenever the id was not already in the list. A null or empty id is never
        /// stored, so such a call returns true every time. Nothing is saved here.
        /// </summary>
        public bool DiscoverItem(string id)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            
            if (playerData.discoveredObjectsId == null)
                playerData.discoveredObjectsId = new List<string>();

            if (!playerData.discoveredObjectsId.Contains(id))
            {
                if(!string.IsNullOrEmpty(id))
                    playerData.discoveredObjectsId.Add(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Discoveries are appended in order, so the last entry is the most recent one. With no
        /// discoveries the result is null.
        /// </summary>
        public string GetLastDiscoveredItemId()
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            
            if (playerData.discoveredObjectsId.Count > 0)
                return playerData.discoveredObjectsId[playerData.discoveredObjectsId.Count - 1];
            else
                return null;                
        }

        /// <summary>
        /// Walks discoveries from newest to oldest and returns the first one that belongs to any
        /// journal discovery chain. Discoveries outside every chain are skipped, and if none
        /// qualify the result is an empty string.
        /// </summary>
        public string GetLastDiscoveredItemForJournal()
        {
            List<DiscoveryChain> dcRoot = this.GetData<DiscoveryChainRoot>(DISCOVERY_JOURNAL_DATA).root;
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);

            //loop through discovery info
            for (int i = playerData.discoveredObjectsId.Count-1; i >= 0; i--)
            {
                string discoverId = playerData.discoveredObjectsId[i];

                //search for correct discovery chain  
                foreach (DiscoveryChain d in dcRoot)
                {
                    if (d.elementsId.Contains(discoverId))
                    {
                        return discoverId;
                    }
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// Creates the discovery list on first access, so later reads and DiscoverItem can rely on
        /// it being non-null.
        /// </summary>
        public bool HasDiscoveredItem(string id)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            if (playerData.discoveredObjectsId == null)
                playerData.discoveredObjectsId = new List<string>();

            return playerData.discoveredObjectsId.Contains(id);
        }

        /// <summary>
        /// An item can only be unlocked after it has been discovered. The method returns true only
        /// when the unlock is newly recorded.
        /// </summary>
        public bool UnlockDiscoveredItem(string id)
        {
            bool hasDiscovered = HasDiscoveredItem(id);
            if (hasDiscovered)
            {
                PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
                if (playerData.unlockedDiscoveredObjectsId == null)
                    playerData.unlockedDiscoveredObjectsId = new List<string>();

                if (!playerData.unlockedDiscoveredObjectsId.Contains(id))
                {
                    playerData.unlockedDiscoveredObjectsId.Add(id);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// True only when the id is both discovered and unlocked.
        /// </summary>
        public bool HasUnlockDiscoveredItem(string id)
        {
            bool hasDiscovered = HasDiscoveredItem(id);
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            if (playerData.unlockedDiscoveredObjectsId == null)
                playerData.unlockedDiscoveredObjectsId = new List<string>();

            return hasDiscovered && playerData.unlockedDiscoveredObjectsId.Contains(id);
        }

        /// <summary>
        /// Uses the first journal chain whose elements include the object, or 0 when no chain does.
        /// </summary>
        public float GetDiscoveryChainRarityForId(string objectId)
        {
            DiscoveryChain dj = this.GetData<DiscoveryChainRoot>(DISCOVERY_JOURNAL_DATA).root.Find(o => o.elementsId.Contains(objectId));
            if (dj == null)
            {
                return 0.0f;
            }
            return dj.chainRarity;
        }

        /// <summary>
        /// Looks up the progression entry for the exact stored level; a missing entry means no
        /// review prompt.
        /// </summary>
        public bool GetAskForReview()
        {
            int playerLevel = this.GetPlayerLevel();
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            PlayerProgressionData pData = pdata.Find(o => o.level == playerLevel);
            return (pData != null ? pData.askForReview : false);
        }

        /// <summary>
        /// Keeps the cooldown of the last progression entry, in table order, whose experience
        /// threshold the player has reached. With thresholds 0, 100 and 300 and 150 experience, the
        /// 100 entry is used. When no threshold is reached the result is 0.
        /// </summary>
        public float GetMissionCooldown()
        {
            PlayerData player = this.GetData<PlayerData>(PLAYER_DATA);
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
   
            float result = 0.0f;

            //go through all levels, keep the last one whose experience the player has reached
            foreach (PlayerProgressionData p in pdata)
            {
                if (p.exp <= player.experience)
                {
                    result = p.missionsCooldownTime;
                }
            }
            
            return result;
        }
        
        //Kingdom Level Stuff
        public int GetPlayerLevel()
        {
            return this.GetPlayerData().kingdomLevel;
        }

        /// <summary>
        /// Walks the progression cache and keeps the level of the last entry reached during the
        /// walk. With ascending thresholds 0, 100 and 300 at levels 0, 1 and 2, an experience of
        /// 150 gives level 1. If no threshold is reached, kingdomLevel is left unchanged. Nothing
        /// is saved here.
        /// </summary>
        public void CalculateKingdomLevel()
        {
            var playerData = this.GetData<PlayerData>(PLAYER_DATA);

            int level = -1;
            foreach(KeyValuePair<int, PlayerProgressionData> kvp in fastPlayerLevelLookup)
            {
                var p = kvp.Value;
                if (p.exp <= playerData.experience)
                {
                    level = p.level;
                }
            }


            if (level >= 0)
            {
                playerData.kingdomLevel = level;
            }
        }

        /// <summary>
        /// Returns the level-up action of the first entry for exactly this level, or an empty
        /// string.
        /// </summary>
        public string GetPlayerActionForLevel(int level)
        {
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            foreach (PlayerProgressionData p in pdata)
            {
                if (p.level == level)
                {
                    return p.onLevelUpAction;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The stored level plus one, the value shown to the player.
        /// </summary>
        public int GetPlayerLevelForUI()
        {
            return this.GetPlayerLevel() + 1;
        }

        public string GetPlayerAudioActionForLevel(int level)
        {
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            string audioActionName = string.Empty;
            // With audio entries at levels 10 and 20, a level of 15 plays the level-10 audio and a
            // level of 25 the level-20 audio. Below the first entry the result is empty.
            foreach (PlayerProgressionData p in pdata) //for levels such as reachLevel 10 - 20 could also be called for level 11
            {
                if (p.level <= level)
                {
                    audioActionName = p.onLevelReachedAudioAction;
                }
            }
            
            return audioActionName;
        }

        /// <summary>
        /// Compares against the last progression entry, so the table is expected to end with the
        /// top level.
        /// </summary>
        public bool HasReachedMaxLevel()
        {
            int level = this.GetPlayerLevel();
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            return level == pdata[pdata.Count - 1].level;
        }

        /// <summary>
        /// Returns -1 when the level has no entry. When several entries share a level, the last one
        /// wins.
        /// </summary>
        public double GetExperienceRequired(int level)
        {
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            double res = -1;
            foreach (PlayerProgressionData p in pdata)
            {
                if (p.level == level)
                {
                    res =  p.exp;
                }  
            }
            return res;
        }

        /// <summary>
        /// Only adds to experience; the kingdom level is not recalculated. CalculateKingdomLevel
        /// has to be called to move the level. Nothing is saved here.
        /// </summary>
        public int GainExperience(int expGain)
        {
            PlayerData playerData = GetPlayerData();
            playerData.experience += expGain;
            return playerData.experience;
        }

        /// <summary>
        /// Overwrites the total without saving or recalculating the level.
        /// </summary>
        public int SetExperience(int totalExperience)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            playerData.experience = totalExperience;
            return playerData.experience;
        }

        //KnowledgePower
        public int GainKnowledgePower(int knowledge)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            playerData.knowledgePower += knowledge;
            return playerData.knowledgePower;
        }

        public int SetKnowledgePower(int totalKnowledge)
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            playerData.knowledgePower = totalKnowledge;
            return playerData.knowledgePower;
        }

        //KnowledgeLevel
        public int GetKnowledgeLevel()
        {
            PlayerData playerData = this.GetData<PlayerData>(PLAYER_DATA);
            List<VialOfKnowledge> voKnowledge = this.GetData<VialOfKnowledgeRoot>(VIAL_KNOWLEDGE_DATA).root;
            int level = 0;
            foreach (VialOfKnowledge kData in voKnowledge)
            {
                if (kData.knowledgePower <= playerData.knowledgePower)
                {
                    level = kData.level;
                }
            }
            return level;
        }

        /// <summary>
        /// The last vial entry is treated as the maximum level.
        /// </summary>
        public bool HasReachedMaxKnowledgeLevel()
        {
            int level = this.GetKnowledgeLevel();
            List<VialOfKnowledge> voKnowledge = this.GetData<VialOfKnowledgeRoot>(VIAL_KNOWLEDGE_DATA).root;
            return level == voKnowledge[voKnowledge.Count - 1].level;
        }

        /// <summary>
        /// The three HUD toggles each save the player right after changing the flag.
        /// </summary>
        public void SetJournalHUDActiveState(bool enable)
        {
            this.GetPlayerData().enabledJournal = enable;
            persistenceManager.SavePlayerData();
        }

        public void SetShopHUDActiveState(bool enable)
        {
            this.GetPlayerData().enabledShop = enable;
            persistenceManager.SavePlayerData();
        }

        public void SetCraftingHUDActiveState(bool enable)
        {
            this.GetPlayerData().enabledCrafting = enable;
            persistenceManager.SavePlayerData();
        }

        public bool IsShopEnabled()
        {
            var player = this.GetPlayerData();
            return (player.enabledShop);
        }

        public bool IsCraftingEnabled()
        {
            var player = this.GetPlayerData();
            return (player.enabledCrafting);
        }

        public bool IsJournalEnabled()
        {
            var player = this.GetPlayerData();
            return (player.enabledJournal);
        }

        public VialOfKnowledge GetKnowledgeData(int level)
        {
            List<VialOfKnowledge> voKnowledge = this.GetData<VialOfKnowledgeRoot>(VIAL_KNOWLEDGE_DATA).root;
            return voKnowledge.Find(o => o.level == level);
        }

        /// <summary>
        /// Returns the prefab path of the first context UI entry with the id; the id must exist.
        /// </summary>
        public string GetContextUIPrefabPath(string id)
        {
            List<ContextUIItem> contextUIItems = this.GetData<ContextUIItemRoot>(CONTEXT_UI_DATA).root;
            return contextUIItems.Find(o => string.Equals(id, o.id)).prefabPath;
        }

        public ElementUIProperty GetElementUIProperty(string id)
        {
            List<ElementUIProperty> elementProperties = this.GetData<ElementUIPropertyRoot>(DISCOVERY_ELEMENT_PROPERTIES).root;
            return elementProperties.Find(o => o.id.Equals(id));
        }

        /// <summary>
        /// When an entry lists randomSelection ids, an index from 0 to Count inclusive is drawn,
        /// because the int overload of Random.Range excludes its upper bound. Any index below Count
        /// picks that variant, and Count itself keeps the base entry. With three variants, each of
        /// the four outcomes has a 1 in 4 chance. The chosen variant goes through the same process
        /// again, so it can branch further.
        /// </summary>
        public AudioClipDataVO GetAudioData(string id)
        {
            var audioData = GetObjectOfType(id, fastAudioLookup);
            if (audioData != null && audioData.randomSelection != null)
            {
                int randomIndex = UnityEngine.Random.Range(0, audioData.randomSelection.Count + 1);
                if (randomIndex < audioData.randomSelection.Count)
                {
                    var randomData = this.GetAudioData(audioData.randomSelection[randomIndex]);
                    return randomData;
                }
            }
            return audioData;
        }

        //Level Up
        public List<string> GetPlayerLevelUpDetailsForLevel(int level)
        {
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            return pdata.Find(o => o.level == level).levelUpgradeText;
        }

        public List<string> GetPlayerLevelUpImagePathsForLevel(int level)
        {
            List<PlayerProgressionData> pdata = this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root;
            return pdata.Find(o => o.level == level).levelUpgradeImage;
        }

        public int GetMaxFeatherQuantityForLevel(int level)
        {
            return this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root.Find(o => o.level == level).maxFeatherQuantity;
        }

        public bool IgnoreWorkerActionsForSpawningFeathers(int level)
        {
            return this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root.Find(o => o.level == level).ignoreWorkerActions;
        }

        public bool PauseFeathersAtlevel(int level)
        {
            return this.GetData<PlayerProgressionDataRoot>(PLAYER_PROG_DATA).root.Find(o => o.level == level).pauseFeathersWhenHasWActions;
        }

        public MissionDataVO GetMissionData(string missionId)
        {
            return (this.GetData<MissionDataVORoot>(MISSION_DATA).root.Find(o => o.id.Equals(missionId)));
        }

        /// <summary>
        /// Requires that the mission is not a completed one-shot, that its prerequisite is either
        /// absent or completed, and that the stored level lies within [playerLevel, maxPlayerLevel]
        /// inclusive. For example, a mission for levels 3 to 5 is open at stored levels 3, 4 and 5.
        /// With no player data it allows every mission.
        /// </summary>
        public bool CanStartMission(string missionId)
        {
            MissionDataVO mData = this.GetMissionData(missionId);
            PlayerData player = GetPlayerData();

            if (player == null)
            {
                return true;
            }
            if (player.completedMissions == null)
            {
                player.completedMissions = new List<string>();
            }
            if (player.completedOneShotMissions == null)
            {
                player.completedOneShotMissions = new List<string>();
            }
            if (player.completedOneShotMissions.Contains(missionId))
            {
                return false;
            }

            bool hasPrereqCompleted = (string.IsNullOrEmpty(mData.prerequisiteMissionId) 
                                        || player.completedMissions.Contains(mData.prerequisiteMissionId));

            bool hasPlayerReachedLevel = (this.GetPlayerLevel() >= mData.playerLevel) && (this.GetPlayerLevel() <= mData.maxPlayerLevel);

            return hasPrereqCompleted && hasPlayerReachedLevel;
        }

        /// <summary>
        /// Creates the completed list on first access and then checks it.
        /// </summary>
        public bool HasCompletedMission(string missionId)
        {
            PlayerData player = GetPlayerData();
            if (player.completedMissions == null)
            {
                player.completedMissions = new List<string>();
            }

            return player.completedMissions.Contains(missionId);
        }

        /// <summary>
        /// Records the completion once. A one-shot mission is also added to the one-shot list,
        /// which from then on blocks it in CanStartMission. Nothing is saved here.
        /// </summary>
        public void AddCompletedMission(string missionId)
        {
            var mData = this.GetMissionData(missionId);
            PlayerData player = this.GetData<PlayerData>(PLAYER_DATA);
            if (player.completedMissions == null)
            {
                player.completedMissions = new List<string>();
            }
            if (player.completedOneShotMissions == null)
            {
                player.completedOneShotMissions = new List<string>();
            }

            if (!player.completedMissions.Contains(missionId))
            {
                player.completedMissions.Add(missionId);
            }
            if (mData.oneShot)
            {
                if (!player.completedOneShotMissions.Contains(missionId))
                {
                    player.completedOneShotMissions.Add(missionId);
                }
            }
        }

        /// <summary>
        /// Results follow the mission table order, which is the order GetNextMissionData steps
        /// through. Only missions that can start now and are not ignored are included.
        /// </summary>
        public List<MissionDataVO> GetMissionsInChain(string chainId, List<string> ignoreMissions = null)
        {
            if (ignoreMissions == null) ignoreMissions = new List<string>();
            var missionList = new List<MissionDataVO>(this.GetData<MissionDataVORoot>(MISSION_DATA).root
                .FindAll(o => !string.IsNullOrEmpty(o.chainId) && !ignoreMissions.Contains(o.id)
                && o.chainId.Equals(chainId) && CanStartMission(o.id)));
            return missionList;
        }

        /// <summary>
        /// Picks uniformly at random among startable, non-ignored missions that have no chain id.
        /// Returns null when none qualify.
        /// </summary>
        public MissionDataVO GetPooledMission(List<string> ignoreMissions = null)
        {
            if (ignoreMissions == null) ignoreMissions = new List<string>();
            var missionList = new List<MissionDataVO>(this.GetData<MissionDataVORoot>(MISSION_DATA).root
                .FindAll(o => string.IsNullOrEmpty(o.chainId) && !ignoreMissions.Contains(o.id)
                                                        && CanStartMission(o.id)));
            if (missionList.Count == 0)
                return null;
            int index = Random.Range(0, missionList.Count);
            return missionList[index];
        }

        /// <summary>
        /// Finds the current mission in its chain's startable list and returns the next one. When
        /// the current mission is last, a pooled mission is returned instead. The current mission
        /// is only found while it still passes CanStartMission; when it is absent from the list, or
        /// no pooled mission is available, the error is logged and null is returned.
        /// </summary>
        public MissionDataVO GetNextMissionData(string currentMissionId, List<string> ignoreMissions = null)
        {
            if (ignoreMissions == null) ignoreMissions = new List<string>();
            MissionDataVO currMission = this.GetMissionData(currentMissionId);

            var missionList = this.GetMissionsInChain(currMission.chainId);
            for (int i = 0; i < missionList.Count; ++i)
            {
                string id = missionList[i].id;
                if (id.Equals(currentMissionId))
                {
                    if (i < missionList.Count - 1)
                    {
                        return missionList[i + 1];
                    }
                    else
                    {
                        MissionDataVO pMission = this.GetPooledMission(ignoreMissions);
                        if (pMission != null)
                        {
                            return pMission;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            Debug.LogError("No mission available, put more missions or wait for a pooled mission to complete, error for mission: " + currentMissionId);
            return null;
        }

        /// <summary>
        /// Returns the first startable chained mission whose id and chain are not ignored, and
        /// falls back to a pooled mission when there is none.
        /// </summary>
        public MissionDataVO GetMissionInAChain(List<string> ignoreMissions = null, List<string> ignoreChain = null)
        {
            if (ignoreMissions == null) ignoreMissions = new List<string>();
            if (ignoreChain == null) ignoreChain = new List<string>();

            MissionDataVO result = this.GetData<MissionDataVORoot>(MISSION_DATA).root
                                    .Find(o => !string.IsNullOrEmpty(o.chainId) && !ignoreMissions.Contains(o.id) 
                                    && !ignoreChain.Contains(o.chainId) && CanStartMission(o.id));
            return (result != null ? result : GetPooledMission(ignoreMissions));
        }

        /// <summary>
        /// A pooled mission is one with an empty chain id; IsMissionChained below is the opposite
        /// test.
        /// </summary>
        public bool IsMissionInPool(string missionId)
        {
            bool result = this.GetData<MissionDataVORoot>(MISSION_DATA).root
                                    .Find(o => o.id.Equals(missionId) && string.IsNullOrEmpty(o.chainId)) != null;
            return result;
        }

        public bool IsMissionChained(string missionId)
        {
            bool result = this.GetData<MissionDataVORoot>(MISSION_DATA).root
                                    .Find(o => o.id.Equals(missionId) && !string.IsNullOrEmpty(o.chainId)) != null;
            return result;
        }

        //New Recipe Object
        public bool DoesObjectHoldRecipe(string id)
        {
            var objRecipeData = this.GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE);
            var item = objRecipeData.root.Find(o => !string.IsNullOrEmpty(id) && string.Equals(id, o.id));
            
            return item != null;
        }

        public ObjectRecipeDataVO GetRecipeData(string id)
        {
            var objRecipeData = this.GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE);
            var item = objRecipeData.root.Find(o => !string.IsNullOrEmpty(id) && string.Equals(id, o.id));
            return item;
        }

        /// <summary>
        /// Finds every recipe whose ingredient list contains the id.
        /// </summary>
        public List<ObjectRecipeDataVO> GetAllRecipeDataWithIngredient(string id)
        {
            var objRecipeData = this.GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE);
            var item = objRecipeData.root.FindAll(o => !string.IsNullOrEmpty(id) && o.ingredient.Contains(id));
            
            return item;
        }

        public List<string> GetAllRecipeHoldersIdWithIngredient(string id)
        {
            var recipeDataList = this.GetAllRecipeDataWithIngredient(id);
            var retList = new List<string>();
            if(recipeDataList != null)
            {
                foreach(ObjectRecipeDataVO data in recipeDataList)
                {
                    retList.Add(data.id);
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns the ids of all recipe holders in table order.
        /// </summary>
        public List<string> GetAllRecipeHoldersIds()
        {
            var lRecipeData = this.GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE).root;
            var retList = new List<string>();
            foreach(ObjectRecipeDataVO recipeData in lRecipeData)
            {
                retList.Add(recipeData.id);
            }
            return retList;
        }

        public string GetRecipeOnCompleteAction(string id)
        {
            var item = this.GetRecipeData(id);
            return item.actionOnComplete;
        }

        public string GetRecipeOnSelectAudioAction(string id)
        {
            var item = this.GetRecipeData(id);
            return item.onSelectAudioAction;
        }

        /// <summary>
        /// Removes null or empty ingredient entries from the list the recipe returns and then hands
        /// that list back. The loop runs backwards so RemoveAt never shifts an index that has not
        /// been visited yet.
        /// </summary>
        public List<string> GetRecipeIngredients(string id)
        {
            var item = this.GetRecipeData(id);
            var ingredients = item.ingredient;
            if(ingredients != null)
            {
                for (int i = ingredients.Count - 1; i >= 0; i--)
                {
                    var ing = ingredients[i];
                    if(string.IsNullOrEmpty(ing))
                    {
                        ingredients.RemoveAt(i);
                    }
                }
            }
            return ingredients;
        }

        public bool DoesRecipeContainIngredient(string id, string ingredientId)
        {
            var list = GetRecipeIngredients(id);
            return list != null && list.Contains(ingredientId);
        }

        public List<int> GetRecipeIngredientsAmount(string id)
        {
            var item = this.GetRecipeData(id);
            return item.amount;
        }

        public int GetRecipeCost(string id)
        {
            var item = this.GetRecipeData(id);
            return item.goldCost;
        }

        /// <summary>
        /// Relies on the ingredients list and the amounts list lining up by index. The amount for
        /// the first matching ingredient is returned, or 0 if there is no match.
        /// </summary>
        public int GetRecipeIngredientAmount(string id, string ingredient)
        {
            List<string> ingredients = this.GetRecipeIngredients(id);
            List<int> amounts = this.GetRecipeIngredientsAmount(id);
            for (int i = 0; i < ingredients.Count; ++i)
            {
                if (ingredient.Equals(ingredients[i]))
                {
                    return amounts[i];
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the position of the first matching ingredient after empty entries have been
        /// removed, or -1.
        /// </summary>
        public int GetRecipeIngredientIndex(string id, string ingredient)
        {
            var ingredients = this.GetRecipeIngredients(id);           
            for (int i = 0; i < ingredients.Count; ++i)
            {
                if (ingredient.Equals(ingredients[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The recipe flag getters below return false, an empty string or Mathf.Epsilon when the
        /// holder has no recipe.
        /// </summary>
        public bool ShowContextUIForSelectedRecipeHolder(string id)
        {
            ObjectRecipeDataVO recipeData = this.GetRecipeData(id);
            return (recipeData == null ? false : recipeData.showContextUI);
        }

        public bool CanSpeedUpRecipeHolder(string id)
        {
            ObjectRecipeDataVO recipeData = this.GetRecipeData(id);
            return recipeData == null ? false : recipeData.canSpeedUp;
        }

        public bool RecipeRequiresConfirmationToComplete(string id)
        {
            ObjectRecipeDataVO recipeData = this.GetRecipeData(id);
            return recipeData == null ? false : recipeData.requestCompleteConfirmation;
        }

        public string GetRecipeUnselectUIContext(string id)
        {
            ObjectRecipeDataVO recipeData = this.GetRecipeData(id);
            return (recipeData != null ? recipeData.unselectedUIContext : string.Empty);
        }

        public string GetIngredientContextUI(string id)
        {
            ObjectRecipeDataVO recipeData = GetRecipeData(id);
            return (recipeData != null ? recipeData.ingrUIContext : string.Empty);
        }

        public float GetIngredientContextTimeout(string id)
        {
            ObjectRecipeDataVO recipeData = GetRecipeData(id);
            // The fallback is Mathf.Epsilon, the smallest positive float, rather than zero.
            return (recipeData != null ? recipeData.ingrUITimeout : Mathf.Epsilon);
        }

        public float GetRecipeCompletionCooldown(string id)
        {
            ObjectRecipeDataVO recipeData = this.GetRecipeData(id);
            return (recipeData != null ? recipeData.completionCooldown : Mathf.Epsilon);
        }

        public List<string> GetRecipeHoldersWithIngredient(string id)
        {
            var returnList = new List<string>();
            var itemsRData = this.GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE).root.FindAll(o => !string.IsNullOrEmpty(id) && o.ingredient.Contains(id));
            if(itemsRData != null)
            {
                foreach(ObjectRecipeDataVO oData in itemsRData)
                {
                    returnList.Add(oData.id);
                }
            }
            return returnList;
        }

        //Clear Player's Progress
        public void ClearPlayerCampaignProgression()
        {
            PlayerData playerData = this.GetPlayerData();
            playerData.campaignProgression = 0;
            this.persistenceManager.SavePlayerData(true);
        }


        /// <summary> Do not call too often. It overrides last saved localTime
        /// In order to save and load time we are Serializing Unique Culture string and parsing it
        /// Saving regular long time might yield out of precision</summary>
        public void SaveGameTime()
        {
            // Uses local time and the invariant culture, so the stored string can be parsed the
            // same way on any device locale.
            string time = DateTime.Now.ToString(FMT, CultureInfo.InvariantCulture);
            this.database.SetString(QUIT_TIME_KEY, time);
            this.database.PersistData();
        }

        /*
        * Old approach to timer: the time was saved as a binary long value.
        * This method is still left to maintain compatibility with old versions
        */
        public DateTime GetOldTimerTime()
        {
            try
            {
                var strData = database.GetString(QUIT_TIME_KEY, DateTime.Now.ToBinary().ToString());
                long data = System.Convert.ToInt64(strData);
                var dateData = DateTime.FromBinary(data);
                return dateData;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Error: Could not parse time.");

            }
        }

        public DateTime GetNewTimerTime()
        {
            try
            {
                // The default value is in binary form and so cannot parse as "O"; a key that is
                // missing or holds old binary data makes ParseExact throw, and this method
                // rethrows. GetElapseSecondsFromLastSave relies on that throw to try the old
                // format.
                var strData = database.GetString(QUIT_TIME_KEY, DateTime.Now.ToBinary().ToString());
                DateTime dateData = DateTime.ParseExact(strData, FMT, CultureInfo.InvariantCulture);
                return dateData;
            }
            catch (Exception e)
            {
                GGLogger.GetLogWriter().Fatal(e.Message);
                throw new Exception("Error: Could not parse time. Must be old format.");
            }
        }

        /// <summary>
        /// Tries the round-trip format first and then the old binary format. If both fail, now
        /// still holds the DateTime.Now captured before the attempts, so the result is close to
        /// zero seconds. With no saved key the result is exactly 0.
        /// </summary>
        public float GetElapseSecondsFromLastSave()
        {
            if (database.HasKey(QUIT_TIME_KEY))
            {
                var now = DateTime.Now;
                try
                {
                    now = GetNewTimerTime();
                }
                catch(Exception)
                {
                    GGLogger.GetLogWriter().Debug("Failed to get new time, trying old.");
                    try
                    {
                        now = GetOldTimerTime();
                    }
                    catch(Exception e)
                    {
                        GGLogger.GetLogWriter().Fatal(e.Message);
                    }
                }
                // Elapsed time is measured as the current local time minus the saved local time.
                var diff = DateTime.Now.Subtract(now);
                return (float)diff.TotalSeconds;
            }
            else
            {
                return 0.0f;
            }
        }

        //Combat data

        public float GetAttackPower(string id)
        {
            var root = GetData<CombatDataRoot>(COMBAT_DATA);

            var data = root.root.Find(c => !string.IsNullOrEmpty(id) && c.id.Equals(id));
            return data != null ? data.attackPower : 0.0f;
        }

        public float GetDefencePower(string id)
        {
            var root = GetData<CombatDataRoot>(COMBAT_DATA);

            var data = root.root.Find(c => !string.IsNullOrEmpty(id) && c.id.Equals(id));
            return data != null ? data.defencePower : 0.0f;
        }

        /// <summary>
        /// Sums per-id defence, so an unknown id simply adds 0; GetTotalAttackPower does the same
        /// for attack.
        /// </summary>
        public float GetTotalDefencePower(List<string> ids)
        {
            float value = 0.0f;
            foreach (string id in ids)
            {
                value += this.GetDefencePower(id);
            }
            return value;
        }

        public float GetTotalAttackPower(List<string> ids)
        {
            float value = 0.0f;
            foreach (string id in ids)
            {
                value += this.GetAttackPower(id);
            }
            return value;
        }

        /// <summary>
        /// These three lookups match leaderboard positions by exact score equality.
        /// </summary>
        public string GetActionForLeaderboardPosition(int pos)
        {
            return GetData<EventRewardTierRoot>(EVENT_REWARD_TIERS)
                .root.Find(e => e.score == pos).rewardAction;
        }

        public string GetChestIdForLeaderboardPosition(int pos)
        {
            return GetData<EventRewardTierRoot>(EVENT_REWARD_TIERS)
                .root.Find(e => e.score == pos).id;
        }

        public EventRewardTier GetRewardDataLeaderboardPosition(int pos)
        {
            return GetData<EventRewardTierRoot>(EVENT_REWARD_TIERS)
               .root.Find(e => e.score == pos);
        }

        /// <summary>
        /// The next four helpers read one field from the first matching row, so the id must exist
        /// in the table.
        /// </summary>
        public bool CanSpeedUp(string id)
        {
            return GetData<ObjectDataRoot>(OBJECT_DATA).root.Find(o => o.id.Equals(id)).showSpeedUpHUD;
        }

        public float GetHCPerMinuteCost(string id)
        {
            return GetData<ObjectDataRoot>(OBJECT_DATA).root.Find(o => o.id.Equals(id)).HCperMinute;
        }

        public float GetHCPerMinuteCostForRecipe(string id)
        {
            return GetData<ObjectRecipeDataVORoot>(OBJECT_RECIPE).root.Find(o => o.id.Equals(id)).HCperMinute;
        }

        public float GetHCCostPerMinuteForCrafting(string id)
        {
            return GetData<CraftingDataRoot>(CRAFTING_DATA).root.Find(o => o.id.Equals(id)).HCperMinute;
        }

        /// <summary>
        /// A weighted random pick. With weights 1 and 3, the total is 4 and the draw is 0 to 3; a
        /// draw of 0 picks the first reward and 1 to 3 pick the second. If every weight is zero, no
        /// reward can match and the result is null.
        /// </summary>
        public BattleReward GetWeightedBattleReward()
        {
            int totalWeights = 0;
            List<BattleReward> battleRewards = this.GetData<BattleRewardsRoot>(BATTLE_REWARD_TIERS).root;
            foreach (BattleReward br in battleRewards)
            {
                totalWeights += br.weight;
            }

            int randWeight = UnityEngine.Random.Range(0, totalWeights);

            totalWeights = 0;
            foreach (BattleReward b in battleRewards)
            {
                totalWeights += b.weight;
                if (randWeight < totalWeights)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// An object counts as a hero when its id also appears in the combat table. Each object
        /// therefore costs a full scan of the combat data.
        /// </summary>
        public List<ObjectDataVO> GetAllHeroObjects()
        {
            var heroObjects = new List<ObjectDataVO>();
            var objectData = this.GetAllObjectData();
            foreach (ObjectDataVO data in objectData)
            {
                if (this.IsHero(data.id))
                {
                    heroObjects.Add(data);
                }
            }
            return heroObjects;
        }

        /// <summary>
        /// Returns hut objects of exactly the given level.
        /// </summary>
        public List<ObjectDataVO> GetAllHeroHutsOfLevel(int level)
        {
            var heroObjects = new List<ObjectDataVO>();
            var objectData = this.GetAllObjectData();
            foreach (ObjectDataVO data in objectData)
            {
                if (data.level == level && data.isHutObject)
                {
                    heroObjects.Add(data);
                }
            }
            return heroObjects;
        }

        /// <summary>
        /// Returns pedestal objects whose id contains "cracked" and whose tap action has a resultId
        /// that no current hut entity from the world controller carries. Pedestals without a known
        /// tap action are excluded.
        /// </summary>
        public List<ObjectDataVO> GetAllCrackedPedestals(int level, WorldController worldController)
        {
            var ObjectData = this.GetAllObjectData();
            var entities = worldController.GetAllHutObjects(true);

            return ObjectData.FindAll(o =>
            {
                if (o.isHeroPedestal && o.id.Contains("cracked"))
                {
                    ActionData actionData = GetAction(o.actionOnTap);
                    if (actionData == null)
                        return false;
                    Entitas.Entity[] result = Array.FindAll(entities, entity => { return entity.gameObject.id == actionData.resultId; });
                    if (result.Length > 0)
                        return false;
                    else
                        return true;
                }
                return false;
            });
        }

        public List<ObjectDataVO> GetAllSummoningStones()
        {
            var objectData = this.GetAllObjectData();
            return objectData.FindAll(o => o.objectType == GameObjectType.SUMMONING_STONE);
        }

        /// <summary>
        /// Null combat rows and empty ids never match.
        /// </summary>
        public bool IsHero(string id)
        {
            var heroRoot = this.GetData<CombatDataRoot>(COMBAT_DATA);
            var hero = heroRoot.root.Find(h => h != null && !string.IsNullOrEmpty(h.id) && !string.IsNullOrEmpty(id) && h.id.Equals(id));
            return hero != null;
        }

        public HeroSkillData GetHeroSkillData(string id)
        {
            var skillRoot = this.GetData<HeroSkillDataRoot>(HERO_SKILL_DATA);
            var skill = skillRoot.root.Find(s => !string.IsNullOrEmpty(id) && s.id.Equals(id));
            return skill;
        }

        public  EffectorData GetEffectorData(string id)
        {
            var effectorData = this.GetData<EffectDataRoot>(EFFECTOR_DATA);
            var item = effectorData.root.Find(o => o.id == id);
            return item;
        }

        /// <summary>
        /// Reads the skill list from the main combat table, so the id must exist there.
        /// </summary>
        public List<string> GetHeroSkillList(string id)
        {
            var heroData = this.GetCombatData(id);
            return heroData.skill;
        }

        public CombatData GetCombatData(string id)
        {
            var heroData = this.GetData<CombatDataRoot>(COMBAT_DATA).root.Find(o => o.id == id);
            return heroData;
        }

        /// <summary>
        /// Splits the span between the config's minimum and maximum into equal bands, one per
        /// SegmentSize name, and returns the first band whose upper bound exceeds the value. The
        /// value is compared with multiples of the band width without subtracting the minimum. For
        /// example, with min 10, max 70 and three names, the width is 20, so a value of 25 is below
        /// 40 and gives index 1.
        /// </summary>
        public SegmentSize GetSegmentType(int value)
        {
            int enumLength = System.Enum.GetNames(typeof(SegmentSize)).Length;
            int minRange = this.GetGameConfig().minWheelSegmentSize;
            int maxRange = this.GetGameConfig().maxWheelSegmentSize;
            float segmentRange = (float)(maxRange - minRange) / (float)enumLength;

            for (int i = 0; i < enumLength; i++)
            {
                if (value < (segmentRange * (i + 1)))
                {
                    return (SegmentSize)i;
                }
            }

            //returns the highest possible enum type
            return SegmentSize.LARGE;
        }

        /// <summary>
        /// Each tag in the pool has a parallel weight. Only tags that currently have loot available
        /// through GetLootDatasByTag take part, and each tag may appear once, since Dictionary.Add
        /// rejects a repeated key. A float draw picks a tag by cumulative weight, then one loot
        /// entry of that tag is picked uniformly. With no eligible tag, the pool's fallback loot is
        /// used if it has one; otherwise the result is null.
        /// </summary>
        public LootDataVO GetWeightedLootDataFromPool(string id)
        {
            LootPoolDataVO poolData = GetLootPoolData(id);
            if (poolData == null)
            {
                return null;
            }

            Dictionary<string, int> weightedValues = new Dictionary<string, int>();
            float totalWeights = 0;
            for (int i = 0; i < poolData.tag.Count; i++)
            {
                string myTag = poolData.tag[i];
                int weight = poolData.weight[i];
                List<LootDataVO> data = this.GetLootDatasByTag(myTag);

                if (data != null && data.Count > 0)
                {
                    weightedValues.Add(myTag, weight);
                    totalWeights += weight;
                }
            }

            string id_ = string.Empty;
            // Subtracting Epsilon keeps the draw below the total, because the float overload of
            // Random.Range can return its upper bound.
            float randWeight = UnityEngine.Random.Range(0, totalWeights - Mathf.Epsilon);
            totalWeights = 0;
            foreach (KeyValuePair<string, int> kPair in weightedValues)
            {
                totalWeights += kPair.Value;
                if (totalWeights > randWeight)
                {
                    id_ = kPair.Key;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(id_))
            {
                // The tag's loot list is queried again here, using the same filters as during
                // weighting.
                List<LootDataVO> d = GetLootDatasByTag(id_);
                int i = UnityEngine.Random.Range(0, d.Count);
                return d[i];
            }
            else if (!string.IsNullOrEmpty(poolData.fallbackLootId))
            {
                return GetLootData(poolData.fallbackLootId);
            }
            Debug.LogError("Could not find any tag or default loot for the pool " + id + ", weight " + randWeight);
            return null;
        }

        public LootPoolDataVO GetLootPoolData(string id)
        {
            return GetData<LootPoolDataRoot>(LOOT_POOL_DATA).root.Find(l => l.id.Equals(id));
        }

        public bool CanShowUnlockContextHUD(string id)
        {
            return GetData<ObjectDataRoot>(OBJECT_DATA).root.Find(o => o.id.Equals(id)).showUnlockHUD;
        }

        public LootPreviewDataVO GetLootPreview(string objectId)
        {
            return GetData<LootPreviewDataRoot>(LOOT_PREVIEW_DATA).root.Find(o => o.objectId.Equals(objectId));
        }

        /// <summary>
        /// Token counts live on PlayerData; consuming one decrements it without a floor and without
        /// saving.
        /// </summary>
        public int GetNumBattleTokens()
        {
            return GetPlayerData().currentTokens;
        }

        public void ConsumeBattleToken()
        {
            GetPlayerData().currentTokens--;
        }

        /*Quests and progression*/
        public int GetPlayerCampaignProgression()
        {
            return GetPlayerData().campaignProgression;
        }

        /// <summary>
        /// Stores the campaign step and saves at once.
        /// </summary>
        public void SetPlayerCampaignProgression(int level)
        {
            PlayerData playerData = this.GetPlayerData();
            playerData.campaignProgression = level;
            this.persistenceManager.SavePlayerData();
        }

        /// <summary>
        /// Matches campaign entries by their order field, not by list position.
        /// </summary>
        public CampaignData GetCampaignDataForLevel(int level)
        {
            return GetData<CampaignDataRoot>(CAMPAIGN_DATA).root.Find(c => c.order == level);
        }

        public int GetTotalCampaignMissions()
        {
            return GetData<CampaignDataRoot>(CAMPAIGN_DATA).root.Count;
        }

        /// <summary>
        /// Complete once progression reaches the number of campaign entries.
        /// </summary>
        public bool HasCompletedAllCampaignMisions()
        {
            return GetPlayerCampaignProgression() >= GetTotalCampaignMissions();
        }

        public GearData GetGearData(string objectId)
        {
            return GetData<GearDataRoot>(GEAR_DATA).root.Find(g => g.gearId == objectId);
        }

        /// <summary>
        /// Both overloads return the icon of the first gear entry matching the slot type or
        /// crafting type.
        /// </summary>
        public string GetGearTypeIcon(GearSlotType gearSlotType)
        {
            return GetData<GearDataRoot>(GEAR_DATA).root.Find(g => g.gearSlotType == gearSlotType).typeIcon;
        }

        public string GetGearTypeIcon(CraftingType craftingType)
        {
            return GetData<GearDataRoot>(GEAR_DATA).root.Find(g => g.type == craftingType).typeIcon;
        }

        //Hero and Gear stuff

        public HeroStatsIncresePerLevelData GetHeroStatsIncresePerLevelData(GameObjectType type)
        {
            return
                GetData<HeroStatsIncresePerLevelDataRoot>(HERO_STATS_INCRESE_LEVEL_DATA)
                    .root.Find(s => s.heroType == type);
        }

        public StarLevelData GetStarLevelData(int starLevel)
        {
            return
                GetData<StarLevelDataRoot>(STAR_LEVEL_DATA)
                    .root.Find(s => s.starLevel == starLevel);
        }

        /// <summary>
        /// Returns the first level entry whose threshold lies above the experience, or the last
        /// entry once every threshold is passed. The 0.01 margin counts experience within 0.01
        /// below a threshold as having reached it. With thresholds 0, 100 and 250, an experience of
        /// 99.995 yields the 250 entry.
        /// </summary>
        public HeroLevelData GetHeroLevelData(float experience)
        {
            List<HeroLevelData> heroLevelRoot = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root;
            for (int i = 0; i < heroLevelRoot.Count; ++i)
            {
                HeroLevelData data = heroLevelRoot[i];
                if (data.exp > (experience + .01f))
                {
                    return data;
                }
            }
            return heroLevelRoot[heroLevelRoot.Count - 1];
        }

        /// <summary>
        /// Returns null when the level is not in the table, unlike GetHeroLevelDataByLevel, which
        /// falls back to the last entry.
        /// </summary>
        public HeroLevelData GetHeroLevelData(int level)
        {
            List<HeroLevelData> heroLevelRoot = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root; for (int i = 0; i < heroLevelRoot.Count; ++i)
            {
                HeroLevelData data = heroLevelRoot[i];
                if (data.level == level)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cap entry at position promotionLevel among the entries flagged isCap,
        /// counting from zero. With caps at levels 10, 20 and 30, promotion 1 gives the level-20
        /// cap and promotion 5 gives the last cap, level 30. With no caps at all the result is
        /// null.
        /// </summary>
        public HeroLevelData GetHeroLevelCap(int promotionLevel)
        {
            HeroLevelData lastCap = null;
            List<HeroLevelData> heroLevelRoot = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root;
            for (int i = 0; i < heroLevelRoot.Count; ++i)
            {
                HeroLevelData data = heroLevelRoot[i];
                if (data.isCap && promotionLevel == 0)
                {
                    return data;
                }
                else if (data.isCap)
                {
                    promotionLevel--;
                    lastCap = data;
                }
            }
            return lastCap;
        }

        public HeroLevelData GetHeroLevelDataByLevel(int level)
        {
            List<HeroLevelData> heroLevelRoot = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root;
            for (int i = 0; i < heroLevelRoot.Count; ++i)
            {
                HeroLevelData data = heroLevelRoot[i];
                if (data.level == level)
                {
                    return data;
                }
            }
            return heroLevelRoot[heroLevelRoot.Count - 1];
        }

        /// <summary>
        /// Starts from the attack of the first object of the hero's type. It adds the per-level
        /// bonus once for each level entry reached, counted in table order until the first
        /// threshold above the experience. It then adds each earlier promotion object's promotion
        /// bonus and scales by the star percentage. For example, base 50 with two levels reached at
        /// +5 gives 60, one promotion of +10 gives 70, and a 0.2 star bonus gives 84.
        /// </summary>
        public float CalculateTotalAttackPowerForHero(GameObjectType heroType, float experience, int promotionLevel, int starLevel)
        {
            // All objectData of hero make up the promotion chain
            List<ObjectDataVO> heroes = GetObjects(heroType);
            CombatData cdata = GetCombatData(heroes[0].id);
            float dmg = cdata.attackPower;

            //calculate each level of experience
            List<HeroLevelData> heroLevelData = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root;
            HeroStatsIncresePerLevelData heroPerLevelStats = GetHeroStatsIncresePerLevelData(heroType);
            foreach (HeroLevelData hld in heroLevelData)
            {
                if (hld.exp > experience)
                {
                    break;
                }
                dmg += heroPerLevelStats.addedDamagePerLevelUp;
            }

            //calculate each level of promotion
            for (int i = 0; i < promotionLevel; i++)
            {
                // Object order from GetObjects defines the promotion chain, so promotionLevel must
                // not exceed the number of objects of that type.
                float promotionDmg = GetCombatData(heroes[i].id).addedDamageOnPromotion;
                dmg += promotionDmg;
            }

            //calculate star level increase
            StarLevelData starLevelDatas = GetStarLevelData(starLevel);
            // The star bonus is applied last, so it also scales the level and promotion gains.
            dmg += dmg * starLevelDatas.statsPercIncrease;

            return dmg;
        }

        /// <summary>
        /// Follows the same sequence as the attack calculation, using health, the per-level HP
        /// bonus and the promotion HP bonus.
        /// </summary>
        public float CalculateTotalHpForHero(GameObjectType heroType, float experience, int promotionLevel, int starLevel)
        {
            // All objectData of hero make up the promotion chain
            List<ObjectDataVO> heroes = GetObjects(heroType);
            CombatData cdata = GetCombatData(heroes[0].id);
            float hp = cdata.health;

            //calculate each level of experience
            List<HeroLevelData> heroLevelData = this.GetData<HeroLevelDataRoot>(HERO_LEVEL_DATA).root;

            HeroStatsIncresePerLevelData heroPerLevelStats = GetHeroStatsIncresePerLevelData(heroType);
            foreach (HeroLevelData hld in heroLevelData)
            {
                if (hld.exp > experience)
                {
                    break;
                }
                hp += heroPerLevelStats.addedHpPerLevelUp;
            }

            //calculate each level of promotion
            for (int i = 0; i < promotionLevel; i++)
            {
                float promotedHp = GetCombatData(heroes[i].id).addedHpOnPromotion;
                hp += promotedHp;
            }

            //calculate star level increase
            StarLevelData starLevelDatas = GetStarLevelData(starLevel);
            hp += hp * starLevelDatas.statsPercIncrease;

            return hp;
        }

        /// <summary>
        /// The result is the dungeon level's attackPowerMod for the given level.
        /// </summary>
        public float CalculateTotalAttackPowerForDungeonBoss(GameObjectType heroType, float experience, 
            int promotionLevel, int starLevel, int dungeonLevel)
        {
            List<ObjectDataVO> heroes = GetObjects(heroType);
            var dungeonData = this.GetDungeonDataByLevel(dungeonLevel);
            var combatData = GetBossCombatData(heroes[0].id);
            return dungeonData.attackPowerMod;
        }

        /// <summary>
        /// The result is the dungeon level's healthMod for the given level.
        /// </summary>
        public float CalculateTotalHpForDungeonBoss(GameObjectType heroType, float experience,
           int promotionLevel, int starLevel, int dungeonLevel)
        {
            List<ObjectDataVO> heroes = GetObjects(heroType);
            var dungeonData = this.GetDungeonDataByLevel(dungeonLevel);
            var combatData = GetCombatData(heroes[0].id);
            return dungeonData.healthMod;
        }

        /// <summary>
        /// Builds the base stats from level, promotion and star, sets current HP to max HP, and
        /// then applies every property of each equipped gear piece through
        /// HeroStats.ApplyGearModifier. Null or empty gear ids and unknown gear are skipped.
        /// </summary>
        public HeroStats CalculateHeroStats(GameObjectType heroType, float experience, 
            int promotionLevel, int starLevel, List<string> gearIds)
        {
            HeroStats heroStats = new HeroStats();

            float attackPower = this.CalculateTotalAttackPowerForHero(heroType, experience, promotionLevel, starLevel);
            float maxHP = this.CalculateTotalHpForHero(heroType, experience, promotionLevel, starLevel);

            heroStats.totalFlatDamage = attackPower;
            heroStats.maxHP = maxHP;
            heroStats.currHP = maxHP;
            heroStats.experience = experience;
            heroStats.promotionLevel = promotionLevel;
            heroStats.starLevel = starLevel;

            // apply all gear mods
            if (gearIds != null)
            {
                int gearSlot = 0;
                foreach (string gearId in gearIds)
                {
                    if (!string.IsNullOrEmpty(gearId))
                    {
                        GearData gearData = this.GetGearData(gearId);
                        if (gearData != null)
                        {
                            for (int i = 0; i < gearData.propertyType.Count; i++)
                            {
                                heroStats.ApplyGearModifier(gearData, i);
                            }
                        }
                    }
                    gearSlot++;
                }
            }

            return heroStats;
        }

        /// <summary>
        /// Power mixes normalised HP and damage per attack-speed unit, each weighted by the hero
        /// type's factors, and then multiplies by the skill multiplier. For example, HP 1000 with
        /// normaliser 100 and weight 2 gives 20, and damage 50 with attack speed 2 and weight 4
        /// gives 100; with a multiplier of 1.5 the power is 180. The final cast truncates toward
        /// zero.
        /// </summary>
        public int GetHeroPower(GameObjectType heroType, float experience, int promotionLevel, int starLevel, List<string> gearIds)
        {
            HeroStats hs = CalculateHeroStats(heroType, experience, promotionLevel, starLevel, gearIds);
            HeroStatsIncresePerLevelData heroStatsIncrese = GetHeroStatsIncresePerLevelData(heroType);

            float heroPowerHP = hs.maxHP / heroStatsIncrese.hpNormaliser * heroStatsIncrese.heroPowerPerNormalisedHP;
            float heroPowerDMG = hs.totalFlatDamage / heroStatsIncrese.attackSpeed * heroStatsIncrese.heroPowerPerDPS;
            float heroPower = (heroPowerHP + heroPowerDMG) * heroStatsIncrese.heroPowerSkillMultiplier;
            return (int)heroPower;
        }

        /// <summary>
        /// top up the hero power calculation with additional powers gained from other sources apart from Hero Level, Quality/Star Level, 
        /// HeroPromotion, Gear and Skills
        /// </summary>
        public int GetHeroPower(GameObjectType heroType, float totalFlatDamage, float maxHP)
        {
            // Uses the same formula as the overload above, but on stats the caller has already
            // computed.
            HeroStatsIncresePerLevelData heroStatsIncrese = GetHeroStatsIncresePerLevelData(heroType);

            float heroPowerHP = maxHP / heroStatsIncrese.hpNormaliser * heroStatsIncrese.heroPowerPerNormalisedHP;
            float heroPowerDMG = totalFlatDamage / heroStatsIncrese.attackSpeed * heroStatsIncrese.heroPowerPerDPS;
            float heroPower = (heroPowerHP + heroPowerDMG) * heroStatsIncrese.heroPowerSkillMultiplier;
            return (int)heroPower;
        }

        /// <summary>
        /// Formats the integer hero power for display through
        /// MergeKingdomUtils.GetFormattedCeilingValue.
        /// </summary>
        public string GetFormattedHeroPower(GameObjectType heroType, float experience, int promotionLevel,
            int starLevel, List<string> gearIds)
        {
            int heroPower = GetHeroPower(heroType, experience, promotionLevel, starLevel, gearIds);
            return MergeKingdomUtils.GetFormattedCeilingValue(heroPower);
        }

        //Crafting
        public List<CraftingData> GetAllCraftingData()
        {
            var root = GetData<CraftingDataRoot>(CRAFTING_DATA);
            return root.root;
        }
        public CraftingData GetCraftingData(string id)
        {
            var data = GetAllCraftingData().Find(o => o.id == id);
            return data;
        }

        /// <summary>
        /// Records an in-progress craft on the persistence manager's player data and saves at once.
        /// The unique id comes from the caller.
        /// </summary>
        public void SaveCraftingItem(string objectId, double remainingTime, long uniqueId)
        {
            this.persistenceManager.playerData.AddCraftingObject(objectId, remainingTime, uniqueId);
            this.persistenceManager.SavePlayerData(true);
        }

        /// <summary>
        /// Removes the craft entry by its unique id and saves at once.
        /// </summary>
        public void RemoveCraftingItem(long uniqueId)
        {
            this.persistenceManager.playerData.RemoveCraftingObject(uniqueId);
            this.persistenceManager.SavePlayerData(true);
        }

        public List<PlayerCraftingObject> GetAllSavedCraftingData()
        {
            return this.persistenceManager.playerData.GetPlayerCraftingObjects();
        }

        /// <summary>
        /// Every required item must be present in the world in enough copies, except items that
        /// UIDataContext reports as warrior requirements, which are not checked.
        /// </summary>
        public bool HasAllRequiredItems(CraftingData data)
        {
            foreach (string requiredItem in data.craftingItem)
            {
                //dont check on warrior crafting requirements
                if (!this.HasRequireItemInWorld(data, requiredItem)
                    && !UIDataContext.GetIsCraftingReqOnWarrior(requiredItem))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares how many times the id appears in the recipe with how many live copies exist. A
        /// recipe that needs "a" twice passes only when two or more placed "a" objects stand on
        /// living cells.
        /// </summary>
        public bool HasRequireItemInWorld(CraftingData data, string id)
        {
            return data.craftingItem.FindAll(o => o == id).Count <= this.GetNumEntityWithId(id);
        }

        /// <summary>
        /// Counts entities that carry Grid, View and GameObject components, have this object id,
        /// and sit on a cell that is not dead.
        /// </summary>
        public int GetNumEntityWithId(string id)
        {
            var entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Grid, GameMatcher.View, GameMatcher.GameObject));
            var result = Array.FindAll(entities, o => (o.gameObject.id == id) && o.grid.cell != null && !o.grid.cell.IsDead());
            return result.Length;
        }

        /// <summary>
        /// A crafting item with no prerequisite is always allowed.
        /// </summary>
        public bool HasCraftingItemDiscoveryPreReqs(string id)
        {
            var cData = this.GetCraftingData(id);
            return string.IsNullOrEmpty(cData.preReqDiscovered) || this.HasDiscoveredItem(cData.preReqDiscovered);
        }

        public int GetNumItemsBeingCrafted()
        {
            return this.persistenceManager.playerData.GetPlayerCraftingObjects().Count;
        }

        /// <summary>
        /// Checks player's required list against world items. Searches for resources in case not found or given quantity is not up to date.
        /// </summary>
        public List<CraftingResourceData> GetMissingResourceListForCraftingItem(CraftingData craftingData)
        {
            // first check object resources
            // second check basic resources
            // check gold costs

            var retList = new List<CraftingResourceData>();
            //check castle objects
            foreach (string res in craftingData.craftingItem)
            {
                var objData = GetObject(res);
                // An object id that is repeated in the recipe is counted once, the first time it
                // is missing.
                if (retList.Find(o => o.id == res) != null)
                    continue;
                int missingItem = GetNumEntityWithId(res) -
                    craftingData.craftingItem.FindAll(o => o == res).Count;
                if (missingItem < 0)
                {
                    var crData = new CraftingResourceData();
                    crData.id = objData.id;
                    crData.imagePath = objData.imagePath;
                    crData.itemCount = Mathf.Abs(missingItem).ToString();
                    crData.missing = Mathf.Abs(missingItem);
                    crData.isObjectResource = true;
                    crData.itemState = missingItem < 0 ? "invalidState" : "validState";
                    retList.Add(crData);
                }
            }

            //check basic resources
            for (int i = 0; i < craftingData.requiredResource.Count; i++)
            {
                var res = craftingData.requiredResource[i];
                // Display data for a basic resource comes from the level-1 object of that resource
                // type.
                var objData = this.GetObjectOfTypeAndLevel(res, 1);

                var crData = new CraftingResourceData();
                crData.id = objData.id;
                crData.imagePath = objData.imagePath;

                // requiredResource and resourceCost are parallel lists, so index i gives the cost
                // of resource i.
                int basicResIndex = this.GetResourceOfTypeAmount(res) - craftingData.resourceCost[i];
                if (basicResIndex < 0)
                {
                    crData.itemCount = Mathf.Abs(basicResIndex).ToString();

                    crData.missing = Mathf.Abs(basicResIndex);
                    crData.itemState = basicResIndex < 0 ? "invalidState" : "validState";
                    retList.Add(crData);
                }
            }

            // check gold costs
            double goldRes = this.GetSoftCurrency() - craftingData.goldCost;
            if (goldRes < 0)
            {
                var crd = new CraftingResourceData();
                var oData = GetObject("coin_4");
                crd.id = oData.id;
                crd.imagePath = oData.imagePath;
                crd.missing = (int)Math.Floor(Math.Abs(goldRes));
                crd.itemCount = Mathf.Abs(crd.missing).ToString();
                crd.itemState = goldRes < 0 ? "invalidState" : "validState";
                retList.Add(crd);
            }

            return retList;
        }

        //always assume spending 
        public double GetResourceGemCost(CraftingResourceData crd)
        {
            ObjectDataVO objectData = this.GetObject(crd.id);
            if (crd.isObjectResource)
            {
                return objectData.gemCostPerUnit;
            }
            else
            {
                return this.GetData<ResourceCostDataRoot>(RESOURCE_COST_DATA)
                    .root.Find(o => o.type == objectData.objectType).gemCostPerUnit;
            }
        }

        //Stored Action
        public List<ActionData> GetStoredActionData()
        {
            var pData = this.GetPlayerData();
            return pData.storedActionData;
        }

        /// <summary>
        /// Empties the stored action list in memory without saving.
        /// </summary>
        public void ClearStoredActionData()
        {
            var pData = this.GetPlayerData();
            pData.storedActionData.Clear();
        }
        
        //Rank Data
        public RankData GetRankData(string id)
        {
            return this.GetData<RankDataRoot>(RANK_DATA).root.Find(o => o.rankId == id);
        }

        /// <summary>
        /// Trophy ranges are half-open: a rank with min 500 and max 1000 covers 500 to 999.
        /// </summary>
        public List<RankData> GetRanks(int trophyCount)
        {
            return this.GetData<RankDataRoot>(RANK_DATA).root.FindAll(o => o.minTrophyLevel <= trophyCount && o.maxTrophyLevel > trophyCount);
        }

        /// <summary>
        /// Clamps the trophy count into [1, max rank's maxTrophyLevel - 1], so counts beyond the
        /// top fall into the highest range. Exactly one matching rank is returned as is. When two
        /// ranks share the range, the player's saved rank decides: the matching one is returned, or
        /// the second one if the saved rank is neither. Any other number of matches is logged and
        /// gives the max rank.
        /// </summary>
        public RankData GetCurrentRank(int trophyCount)
        {
            RankData maxRank = this.GetMaxRankData();
            trophyCount = Mathf.Clamp(trophyCount, 1, maxRank.maxTrophyLevel - 1);
            var tRanks = this.GetRanks(trophyCount);
            if (tRanks.Count == 1)
                return tRanks[0];
            else if (tRanks.Count == 2)
            {
                //this is where it gets a bit confusing 2 ranks can have same minMax trophy levels
                //ex: "Blue", "Green" minMax[500,999] -- Green is just promotion of Blue
                //ex: "Iron", "DiamondOne" minMax[3000,3999] -- Iron is shown player has reached its max rank and promoted to DiamondOne
                //covering the second case here
                //get player current rank
                var playerData = this.GetPlayerData();
                RankData currRank = this.GetRankData(playerData.rankId);

                //if nothing found
                if (currRank.rankId != tRanks[0].rankId && currRank.rankId != tRanks[1].rankId)
                {
                    return tRanks[1];
                }
                //if match found, send that as it it.
                else if (currRank.rankId == tRanks[0].rankId)
                {
                    return tRanks[0];
                }
                else if (currRank.rankId == tRanks[1].rankId)
                {
                    return tRanks[1];
                }
            }

            Debug.LogError("[RANK] something went wrong with the rank selection " +trophyCount+ " will return max rank");
            return maxRank;
        }

        /// <summary>
        /// The last rank in the table is treated as the highest.
        /// </summary>
        public RankData GetMaxRankData()
        {
            var rRoot = this.GetData<RankDataRoot>(RANK_DATA).root;
            return rRoot[rRoot.Count - 1];
        }

        public RankData GetRankDataByIndex(int index)
        {
            return this.GetData<RankDataRoot>(RANK_DATA).root.Find(o => o.index == index);
        }

        /// <summary>
        /// Moves indexDiff steps from the current rank by its index field. The result is null when
        /// no rank has that index.
        /// </summary>
        public RankData GetRankData(string currentRankId, int indexDiff)
        {
            var rd = GetRankData(currentRankId);
            return GetRankDataByIndex(rd.index + indexDiff);
        }


        //Hero Quests
        public List<HeroQuest> GetAllHeroQuests()
        {
            var root = GetData<HeroQuestRoot>(HERO_QUEST_DATA);
            return root.root;
        }

        public HeroQuest GetHeroQuestById(string id)
        {
            var data = GetAllHeroQuests().Find(o => o.id == id);
            return data;
        }

        public List<PlayerHeroQuestObject> GetAllSavedHeroQuestData()
        {
            return this.persistenceManager.playerData.GetPlayerHeroQuestObjects();
        }

        public PlayerHeroQuestObject GetPlayerQuestObjectByID(string id)
        {
            return this.persistenceManager.playerData.GetPlayerHeroQuestObjects().Find(o => o.id == id);
        }

        /// <summary>
        /// Adds a quest at most once per id, with a fresh object id from the persistence manager.
        /// It starts "unlocked" when the quest level is at or below the displayed player level, and
        /// "locked" otherwise. Nothing is saved here.
        /// </summary>
        public void AddInProgressHeroQuest(HeroQuest questData)
        {
            if (GetPlayerQuestObjectByID(questData.id) != null)
                return;

            this.persistenceManager.playerData.AddHeroQuestObject(questData.id, questData.completionTime,
                                                                    this.persistenceManager.GetNextObjId(), questData.slotType,
                                                                    questData.level <= GetPlayerLevelForUI() ? "unlocked" : "locked");
        }

        public void RemovePlayerHeroQuest(string id)
        {
            this.persistenceManager.playerData.RemoveHeroQuestObject(id);
        }

        /// <summary>
        /// Returns the first saved quest whose definition has any slot type other than "none", or
        /// null.
        /// </summary>
        public PlayerHeroQuestObject GetExistingPlayerAffinityQuest()
        {
            var pHeroQuestData = GetAllSavedHeroQuestData();
            foreach (PlayerHeroQuestObject pd in pHeroQuestData)
            {
                HeroQuest hqd = GetHeroQuestById(pd.id);
                var hasSlots = hqd.slotType.Find(o => o != "none");
                if (hasSlots != null)
                    return pd;
            }

            return null;
        }

        /// <summary>
        /// True when any saved quest has an assigned hero of this type.
        /// </summary>
        public bool IsHeroWithTypeInQuestObject(GameObjectType type)
        {
            var pHeroQuestData = GetAllSavedHeroQuestData();
            foreach (PlayerHeroQuestObject pd in pHeroQuestData)
            {
                if (pd.assignedHeroIds.Find(o => o.type == type) != null)
                    return true;
            }
            return false;
        }

        //Affinity
        public List<AffinityData> GetAllAffinityData()
        {
            return this.GetData<AffinityDataRoot>(AFFINITY_DATA).root;
        }

        public AffinityData GetAffinityData(string id)
        {
            return GetAllAffinityData().Find(o => o.affinityId == id);
        }


        //Expedition Building stuff
        public ExpeditionBuildingData GetExpeditionBuildingData(string id)
        {
            return GetData<ExpeditionBuildingDataRoot>(EXPEDITION_BUILDING).root.Find(e => e.id == id);
        }

        /// <summary>
        /// The number of building entries, which serves as the upgrade count.
        /// </summary>
        public int GetExpeditionBuildingUpgradeCount()
        {
            return GetData<ExpeditionBuildingDataRoot>(EXPEDITION_BUILDING).root.Count;
        }

        //Expedition Items
        public ExpeditionItem GetExpeditionItemData(string id)
        {
            return GetData<ExpeditionItemRoot>(EXPEDITION_ITEM_DATA).root.Find(o => o.id == id);
        }

        public List<string> GetPlayerExpeditionItems()
        {
            return this.persistenceManager.playerData.expeditionItems;
        }

        //Dungeon Campaign
        public DungeonCampaignDataRoot GetAllDungeonData()
        {
            return this.GetData<DungeonCampaignDataRoot>(DUNGEON_CAMPAIGN_DATA);
        }

        public DungeonCampaignData GetDungeonDataByLevel(int level)
        {
            return GetAllDungeonData().root.Find(d => d.dungeonLevel == level);
        }

        public int GetCurrPlayerDungeonCampaignLevel()
        {
            return GetPlayerData().playerDungeonCampaignData.dungeonCampaignLevel;
        }

        //BossCombatData
        public CombatDataRoot GetAllBossCombatData()
        {
            return this.GetData<CombatDataRoot>(DUNGEON_BOSS_COMBAT_DATA);
        }

        public CombatData GetBossCombatData(string id)
        {
            return GetAllBossCombatData().root.Find(o => o.id.Equals(id));
        }

        public int GetMaxDungeonCampaignLevel()
        {
            // Sorts by dungeon level and takes the highest. An empty dungeon table throws
            // InvalidOperationException from First.
            var maxLevel = GetAllDungeonData().root.OrderByDescending(i => i.dungeonLevel).First();
            return maxLevel.dungeonLevel;
        }

        /// <summary>
        /// Clamps the level into [1, highest dungeon level] before storing and saving.
        /// </summary>
        public void SetPlayerDungeonLevel(int level)
        {
            level = Mathf.Clamp(level, 1, GetMaxDungeonCampaignLevel());
            GetPlayerData().playerDungeonCampaignData.dungeonCampaignLevel = level;
            this.persistenceManager.SavePlayerData();
        }

        public DungeonCampaignData GetDungeonCampaignData(int level)
        {
            return GetAllDungeonData().root.Find(d => d.dungeonLevel == level);
        }

        /// <summary>
        /// Both health setters store a percentage on player data without saving.
        /// </summary>
        public void SetHeroDungeonCampaignHealth(string heroId, float healthPerc)
        {
            this.persistenceManager.playerData.SetHeroHpPerc(heroId, healthPerc);
        }

        public void SetBossDungeonCampaignHealth(string heroId, float healthPerc)
        {
            this.persistenceManager.playerData.SetBossHpPercentage(heroId, healthPerc);
        }

        /// <summary>
        /// The three flags below read booleans from the A/B config table loaded in Awake, which
        /// means from the variant folder when one is active.
        /// </summary>
        public bool GetIsPre_1_29_0_ExperienceSystem()
        {
            var config = this.GetData<ABTestConfig>(ABTEST_CONFIG_DATA);
            return config.pre_1_29_0_ExperienceSystem;
        }

        public bool GetIsPre_1_29_0_BattleRewardsSystem()
        {
            var config = this.GetData<ABTestConfig>(ABTEST_CONFIG_DATA);
            return config.pre_1_29_0_BattleRewardsSystem;
        }

        public bool GetIsPre_1_29_0_ExperienceFloatingUISystem()
        {
            var config = this.GetData<ABTestConfig>(ABTEST_CONFIG_DATA);
            return config.pre_1_29_0_ExperienceFloatingUISystem;
        }
    }
}
