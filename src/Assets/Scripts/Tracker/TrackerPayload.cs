/*
 * Supplies the current player and game state to the analytics service as string values under fixed
 * context keys. Initialize fetches the analytics, persistence and data-provider services from the
 * service locator, then hands each getter to the analytics service as a delegate, so a value is
 * computed only when that delegate is invoked. Most getters read from the data provider, the hero
 * getters query the shared Entitas game pool, and the game index lives in the persistence store.
 * IncreaseGameIndex is the only method here that writes state.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Data;
using Entitas;
using System;

namespace BrataRen.MergeKingdom.Tracker
{
    public static class TrackerPayload 
    {
        static AnalyticsService analytics = null;
        static IPersistencyService dataStore;
        static DataProvider dataProvider;
        static bool initialized = false;
        static PlayerData playerData;
        /// <summary>
        /// Initialize never assigns this, so callers must set it before GetPlayerTrophies runs.
        /// </summary>
        public static PersistenceManager persistenceManager;

        public static void Initialize()
        {
            // Repeated calls are no-ops, so it is safe to call from several entry points such as
            // IncreaseGameIndex.
            if (initialized)
                return;

            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>() as AnalyticsService;
            dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            // The flag is set before the registrations, so if one of them throws, later calls will
            // not retry them.
            initialized = true;

            analytics.AddConfigFromContext("ms_timestamp", GetTimeStamp);
            analytics.AddConfigFromContext("game_index", GetGameIndex);
            analytics.AddConfigFromContext("xp_level", GetPlayerLevel);
            analytics.AddConfigFromContext("h_level", GetHeroLevel);
            analytics.AddConfigFromContext("knowledge_power", GetKnowledgePower);

            //ITEM CONTEXTS
            analytics.AddConfigFromContext("gold", GetGoldAmount);
            analytics.AddConfigFromContext("w_action", GetCurrentHarvesterActions);
            analytics.AddConfigFromContext("w_action_cap", GetHarvesterActionsCap);
            analytics.AddConfigFromContext("b_tokens", GetPlayerBattleTokens);
            analytics.AddConfigFromContext("hero_attack_pow", GetSumAllHeroAttackPower);
            analytics.AddConfigFromContext("gem", GetGems);
            analytics.AddConfigFromContext("curr_trophies", GetPlayerTrophies);
            analytics.AddConfigFromContext("wood", GetPlayerWood);
            analytics.AddConfigFromContext("rank_status", GetPlayerRank);
            analytics.AddConfigFromContext("total_xp", GetPlayerExperience);
        }

        public static string GetPlayerExperience()
        {
            return dataProvider.GetPlayerData().experience.ToString();
        }

        public static string GetPlayerRank()
        {
            return dataProvider.GetData<PlayerData>("playerData", null).rankId;
        }

        public static string GetPlayerTrophies()
        {
            return persistenceManager.GetNumPlayerTrophies().ToString();
        }

        public static string GetPlayerWood()
        {
            return dataProvider.GetResourceOfTypeAmount(GameObjectType.WOOD_PILE).ToString();
        }

        public static string GetGameIndex()
        {
            return dataStore.GetInt("game_index", 0).ToString();
        }

        public static string GetTimeStamp()
        {
            // Milliseconds since the Unix epoch, truncated to a whole number; one and a half
            // seconds past the epoch gives "1500".
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
        }

        public static void IncreaseGameIndex() 
        {
            // Ensures the data store is resolved even if no one has called Initialize yet.
            Initialize();
            // A missing key reads as 0, so the first call ever stores 1.
            int gameCount = dataStore.GetInt("game_index", 0);
            gameCount += 1;
            dataStore.SetInt("game_index", gameCount, false);
            // The new value is flushed explicitly right after the write.
            dataStore.PersistData();
        }
        public static string GetPlayerLevel() 
        {
            return dataProvider.GetPlayerLevelForUI().ToString();
        }
        public static string GetHeroLevel() 
        {
            // Despite the name, this adds up the game-object level of each hero entity in the
            // group, not its hero-level experience.
            Entity[] heroes = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.HeroLevel, GameMatcher.Grid, GameMatcher.GameObject, GameMatcher.EntityIsHealed)).GetEntities();
            float sumLevel = 0f;

            foreach (Entity hero in heroes)
            {
                // Heroes without a grid cell are skipped; placed heroes at levels 3 and 5 give
                // "8".
                if (hero.grid.cell != null)
                    sumLevel += hero.gameObject.level;
                
            }
            
            return sumLevel.ToString();
        }
        public static string GetKnowledgePower() 
        {
            return dataProvider.GetData<PlayerData>("playerData", null).knowledgePower.ToString();
        }

        //ITEM CONTEXTS

        public static string GetGoldAmount() 
        {
            return dataProvider.GetSoftCurrency().ToString();
        }
        
        public static string GetCurrentHarvesterActions() 
        {
            return dataProvider.GetData<PlayerData>("playerData", null).harvesterCurrentActions.ToString();
        }
        
        public static string GetHarvesterActionsCap() 
        {
            return dataProvider.GetData<PlayerData>("playerData", null).harvesterMaxActions.ToString();
        }
        
        public static string GetPlayerBattleTokens() 
        {
            return dataProvider.GetData<PlayerData>("playerData", null).currentTokens.ToString();
        }
        
        public static string GetSumAllHeroAttackPower() 
        {
            int finalAtkPower = 0;
            Entity[] heroes = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(
                    GameMatcher.View,
                    GameMatcher.GameObject,
                    GameMatcher.GearHolder,
                    GameMatcher.HeroLevel));

            foreach (Entity hero in heroes)
            {
                // Hut entities are looked up by their harvesters id, other heroes by their own
                // object id.
                string heroID = hero.hasHut ? hero.hut.harvestersId : hero.gameObject.id;
                ObjectDataVO heroVO = dataProvider.GetObject(heroID);

                // Heroes whose object data is not found add nothing, so an empty pool gives "0";
                // two heroes worth 120 and 80 give "200".
                if (heroVO != null && hero.hasHeroLevel && hero.hasGearHolder)
                {
                    int powerPts = dataProvider.GetHeroPower(heroVO.objectType, hero.heroLevel.experience, hero.heroLevel.promotionLevel, hero.heroLevel.starLevel, hero.gearHolder.GetAllGearsId(true));
                    finalAtkPower += powerPts;
                }
            }
            return finalAtkPower.ToString();
        }

        /// <summary>
        /// Not registered in Initialize; it returns "-1" when no trophy count has been stored.
        /// </summary>
        public static string GetTrophies() 
        {
            return dataStore.GetInt("playerTrophies", -1).ToString();
        }
        
        public static string GetGems() 
        {
            return dataProvider.GetHardCurrency().ToString();
        }
    }
}
