/*
 * Debug and cheat commands for the running game, kept as public methods and settable properties
 * that Category attributes group by topic. Init_Gameplay must run first: it stores the game's
 * controllers in static fields, and nearly every command dereferences one of them. Object spawning
 * runs through one path: a shortcut writes an object id into the shared objectId setting and calls
 * SpawnSingleObject, which builds a SPAWN ActionData and hands it to the action controller.
 * Removal commands query entities from the shared game pool and destroy them through the
 * ObjectFactory. Other services are fetched from the ServiceLocator on every call, and the remote
 * commands only log what the server returns.
 */
using System;
using System.Linq;
using System.ComponentModel;
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.Logger;

/// <summary>
/// All settings except rewardXp live in static fields, so every instance reads and writes the same
/// values that Current exposes.
/// </summary>
public class SROptions
{
	#region Fields (6)
	/// <summary>
	/// Created once when the type initialises and handed out by Current. The constructor is public,
	/// so other instances can exist, but they share all the static state below.
	/// </summary>
	private static readonly SROptions _current = new SROptions();
	
	/// <summary>
	/// This and the other controller fields stay null until Init_Gameplay assigns them. A command
	/// used before then throws NullReferenceException when it touches one.
	/// </summary>
	private static BrataRen.MergeKingdom.Controllers.MergeController mergeController;
	
	private static BrataRen.MergeKingdom.Data.PersistenceManager _persistenceManager;
	
	private static BrataRen.MergeKingdom.Controllers.WorldController worldController;

	private static BrataRen.MergeKingdom.Controllers.Grid.GridController gridController;

	private static BrataRen.MergeKingdom.Rendering.GridRenderController gridRender;

	private static BrataRen.MergeKingdom.Controllers.ActionController actionController;

	private static BrataRen.MergeKingdom.Controllers.FeatherSpawnSystem featherSpawnSystem;

	private static BrataRen.MergeKingdom.Controllers.CloudController cloudController;

	private static BrataRen.MergeKingdom.Controllers.MissionController missionController;

	private static BrataRen.MergeKingdom.Controllers.ObjectRecipeController recipeController;

	private static BrataRen.MergeKingdom.Controllers.BattleController _battleController;

	private static BrataRen.MergeKingdom.Controllers.HealController _healController;

	/// <summary>
	/// The only per-instance setting. xpAmount reads and writes it, and RewardSelectedXP uses it as
	/// the amount to grant.
	/// </summary>
	public int rewardXp;

	/// <summary>
	/// Public hero name constants for other code. BEZERKER_KEY holds "Berzerker", the spelling used
	/// by the Berzerker category and the berzerker_* object ids below.
	/// </summary>
	public const string KNIGHT_KEY = "Knight";
	public const string WIZARD_KEY = "Wizard";
	public const string GIANT_KEY = "Giant";
	public const string BARD_KEY = "Bard";
	public const string BEZERKER_KEY = "Berzerker";
	public const string ALCHEMIST_KEY = "Alchemist";
	public const string DRAGOON_KEY = "Dragoon";
	public const string VAMPIRE_KEY = "Vampire";
	public const string SHINOBI_KEY = "Shinobi";
	public const string PALADIN_KEY = "Paladin";
	public const string HUNTER_KEY = "Hunter";
	#endregion Fields
	
	#region Properties (2)
	/// <summary>
	/// Returns the single shared instance created at type initialisation; it is never null.
	/// </summary>
	public static SROptions Current
	{
		get { return _current; }
	}
	#endregion Properties
	
	#region Events (2)
	
	/// <summary>
	/// Raised only through OnPropertyChanged. The setters in this class assign their fields without
	/// raising it, so a listener hears of a change only when something calls OnPropertyChanged
	/// explicitly.
	/// </summary>
	public event SROptionsPropertyChanged PropertyChanged;
	#endregion Events
	
	#region Methods (112)
	public SROptions()
	{
		// Do nothing
	}

	// Initialisation of managers
	public static void Init_Gameplay(BrataRen.MergeKingdom.Controllers.Grid.GridController gc,BrataRen.MergeKingdom.Rendering.GridRenderController gr, BrataRen.MergeKingdom.Controllers.ActionController ac, BrataRen.MergeKingdom.Controllers.FeatherSpawnSystem fs, BrataRen.MergeKingdom.Controllers.CloudController cld,BrataRen.MergeKingdom.Controllers.MissionController mssc, BrataRen.MergeKingdom.Controllers.WorldController worldController, BrataRen.MergeKingdom.Controllers.MergeController mergeController, BrataRen.MergeKingdom.Controllers.ObjectRecipeController objectRecipeController, BrataRen.MergeKingdom.Data.PersistenceManager persistenceManager, BrataRen.MergeKingdom.Controllers.BattleController battleController, BrataRen.MergeKingdom.Controllers.HealController healController)
	{
		// Parameters arrive in a different order from the field declarations, so each one is
		// matched by type and name here.
		gridController = gc;
		gridRender = gr;
		actionController = ac;
		featherSpawnSystem = fs;
		cloudController = cld;
		missionController = mssc;
		recipeController = objectRecipeController;
		_persistenceManager = persistenceManager;
		_battleController = battleController;
		_healController = healController;

        // The worldController and mergeController parameters hide the static fields of the same
        // names, which is why these two assignments qualify the targets with the class name.
        SROptions.worldController = worldController;
        SROptions.mergeController = mergeController;
	}

	#region Common Functions

    [Category("Starter Pack")]
    public void ResetStarterPack()
    {
        // Marks the starter pack as not bought and restarts its timer at the full configured
        // length. It also sets the UI flag so the pack shows again. No save is made here, so the
        // change lives only in the in-memory player data until something persists it.
        var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
        var playerData = dataProvider.GetPlayerData();
        var gameConfig = dataProvider.GetGameConfig();

        playerData.starterPackPurchase = false;
        playerData.starterPackRemainingTime = gameConfig.starterPackTime;
        UIDataContext.instance.SetValue("game.ui.starter_pack.enabled", true);

    }
    
    [Category("XP")]
	public void ForceLevelUp()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// Asks for the XP needed for the next level and subtracts current XP. For example, 1000
		// required and 850 held gives 150 remaining, which is granted as 151. The int cast drops
		// any fraction, and the +1 makes sure the grant still reaches the threshold.
		double exp = dataProvider.GetExperienceRequired(dataProvider.GetPlayerLevel() + 1);
		var playerData = dataProvider.GetPlayerData();
		double remainingXP = exp - playerData.experience;
		// When current XP already meets the next level's requirement, nothing is granted.
		if (remainingXP > 0)
		{
			var action = new BrataRen.MergeKingdom.Data.ActionData();
			action.id = "debug_xp_reward";
			action.resultCount = (int)remainingXP + 1;
			action.type = BrataRen.MergeKingdom.Data.ActionType.EXPERIENCE;
			action.destroyTrigger = false;
			// No cell or position is passed, so only the action's own fields decide how the XP is
			// applied.
			actionController.HandleAction(action, null, null);
		}
	}
    
	/// <summary>
	/// Exposes rewardXp as an editable setting; RewardSelectedXP reads the value back when it runs.
	/// </summary>
	[Category("XP")]
	public int xpAmount  {
		get { return rewardXp; }
		set { rewardXp = value; }
	}

	[Category("XP")]
	public void RewardSelectedXP() {

		// Zero or negative amounts are ignored. A positive value is granted as given, with no +1
		// adjustment like ForceLevelUp.
		if (rewardXp > 0)
		{
			var action = new BrataRen.MergeKingdom.Data.ActionData();
			action.id = "debug_xp_reward";
			action.resultCount = rewardXp;
			action.type = BrataRen.MergeKingdom.Data.ActionType.EXPERIENCE;
			action.destroyTrigger = false;
			actionController.HandleAction(action, null, null);
		}
	}

    /// <summary>
    /// Each Kill* command calls KillHeroInSlot with a side and a slot index from 0 to 2. The
    /// two-slot variants simply make two calls in a row, lower index first.
    /// </summary>
    [Category("Combat Debug")]
    public void KillEnemySlot0()
    {
        _battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 0);
    }
    [Category("Combat Debug")]
	public void KillEnemySlot1()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 1);
	}

    [Category("Combat Debug")]
	public void KillEnemySlot2()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 2);
	}

    [Category("Combat Debug")]
	public void KillPlayerSlot0()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 0);
	}
    [Category("Combat Debug")]
	public void KillPlayerSlot1()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 1);
	}

    [Category("Combat Debug")]
	public void KillPlayerSlot2()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 2);
	}

    [Category("Combat Debug")]
	public void KillEnemySlot01()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 0);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 1);
	}

    [Category("Combat Debug")]
	public void KillEnemySlot12()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 1);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 2);
	}

    [Category("Combat Debug")]
	public void KillEnemySlot02()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 0);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.ENEMY, 2);

	}

    [Category("Combat Debug")]
	public void KillPlayerSlot01()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 0);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 1);

	}

    [Category("Combat Debug")]
	public void KillPlayerSlot12()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 1);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 2);
	}

    [Category("Combat Debug")]
	public void KillPlayerSlot02()
	{
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 0);
		_battleController.KillHeroInSlot(BrataRen.MergeKingdom.Controllers.BattleSide.PLAYER, 2);
	}

    [Category("Combat Debug")]
    public void SetupDebugBattle()
    {
        // Only flips the battle controller's debug flag; whether and when it takes effect is up to
        // the battle controller.
        _battleController.debugHeroesInBattle = !_battleController.debugHeroesInBattle;
    }

	/// <summary>
	/// Static backing for LevelNumToLoad; it defaults to 0 until the setting is edited.
	/// </summary>
	private static int loadLevelNum = 0;
    
    [Category("Level Loading")]
	public int LevelNumToLoad {
		get { return loadLevelNum; }
		set { loadLevelNum = value; }
	}
    
    [Category("Level Loading")]
	public void LoadLevel()
	{
		// If the level number isn't known, nothing happens, not even the teardown. Otherwise the
		// systems are torn down, which locks persistence. The lock is released before the load
		// helper runs, and the systems are then initialised again in that order.
		if(BrataRen.MergeKingdom.Data.PersistenceManager.HasLevelNum(loadLevelNum)) {
			TeardownEverything();	
			_persistenceManager.IsLocked = false;
			BrataRen.MergeKingdom.Data.PersistenceManager.LoadPlayerGameHelper(string.Empty, true, loadLevelNum);
			BrataRen.MergeKingdom.SystemsAdapter.Initialise();
		}
	}

    [Category("Level Loading")]
	public void TeardownEverything() {
		// The systems are torn down before persistence is locked. Called on its own, this leaves
		// the game torn down and locked until LoadLevel runs.
		BrataRen.MergeKingdom.SystemsAdapter.TearDown();
		_persistenceManager.IsLocked = true;
	}

	[Category("Remote Functions")]
	public void GetRequiredClientVersion() {

		// The reply JSON goes to the Unity console. On failure only the exception message is
		// logged.
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetRequiredClientVersion((data) => {
			UnityEngine.Debug.Log(data.JSON);
		}, (exception) => {
			UnityEngine.Debug.Log(exception.Message);
		});
	}

	[Category("Remote Functions")]
	public void GetTournamentDataById() {
		// Always asks for the tournament with id 1. Any error is discarded by the empty failure
		// callback.
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetTournamentDataByID(1, (data) => {
			UnityEngine.Debug.Log(data.JSON);
		}, (exception) => {});
	}

	/// <summary>
	/// Null until the KingdomName setting is edited; SetKingdomName treats null and empty the same.
	/// </summary>
	private static string kingdomName = null;
	[Category("Remote Functions")]
	public string KingdomName {
		get { return kingdomName; }
		set { kingdomName = value; }
	}

	[Category("Remote Functions")]
	public void SetKingdomName() {
		// A null or empty name is ignored. Otherwise the name is set locally first, then pushed to
		// the server.
		if(string.IsNullOrEmpty(KingdomName)) {
			return;
		}
		_persistenceManager.SetKingdomName(KingdomName);
		_persistenceManager.SaveServerPlayerData();
	}

	[Category("Remote Functions")]
	public void GetCurrentPlayerAwards() {
	    // The award data is formatted into the Global log writer. Failures are swallowed by the
	    // empty callback.
	    BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetCurrentPlayerAwards((data) => {
			GGLogger.GetLogWriter("Global").Info(string.Format("Award data: {0}", data));
            
        },(exception) => {});
	}

    [Category("Remote Functions")]
    public void GetCurrentTournamentData()
    {
        BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetTournamentData((data) => {
            GGLogger.GetLogWriter("Global").Info(string.Format("Tournament data: {0}", data));

        }, (exception) => { });
    }

    [Category("Remote Functions")]
	public void ForceSaveUserData() {
        // Pushes the current player data to the server without changing anything first.
        _persistenceManager.SaveServerPlayerData();
    }

    /// <summary>
    /// Shared target id for StartAttackOnPlayerId, GetPlayerDefenceData and GetPlayerMapData. It is
    /// null until set, and each of those commands passes it through unchecked.
    /// </summary>
    private static string _userId;
	[Category("Remote Functions")]
	public string userId {
		get { return _userId; }
		set { _userId = value; }
	}
	[Category("Remote Functions")]
	public void StartAttackOnPlayerId() {
		// Sends an empty list as the second argument. The reply is logged under the same "Inbox
		// data" label that GetPlayerInboxData uses.
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.StartAttackOnPlayer(userId, new System.Collections.Generic.List<string>(), (json) => {
			GGLogger.GetLogWriter("Global").Info(string.Format("Inbox data: {0}", json));
		}, () => {
			Debug.Log("Error");
		});
	}
	
	[Category("Remote Functions")]
	public void GetPlayerInboxData() {
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetPlayerInboxData((json) => {
			GGLogger.GetLogWriter("Global").Info(string.Format("Inbox data: {0}", json));
		}, () => {
			Debug.Log("Error");
		});
	}

	[Category("Remote Functions")]
	public void GetPlayerDefenceData() {
		// The failure callbacks here take an exception, a message or nothing at all, following
		// each RemoteMessageController method's signature. All of them log only the word Error.
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetPlayerDefenceData(userId, (gsData) => {
			Debug.Log(gsData.JSON);
		}, (message) => {
			Debug.Log("Error");
		});
	}
	[Category("Remote Functions")]
	public void GetPlayerMapData() {
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetPlayerMapDetails(userId, (gsData) => {
			Debug.Log(gsData.JSON);
		}, (ex) => {
			Debug.Log("Error");
		});
	}
	[Category("Remote Functions")]
	public void GetPlayerTeamData() {
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.GetPlayerTeam((gsData) => {
			Debug.Log(gsData.JSON);
		}, () => {
			Debug.Log("Error");
		});
	}

    [Category("Remote Functions")]
    public void ResetTrophyData()
    {
        // On success the local trophy data is reloaded from the server so it reflects the reset.
        // Failures are ignored.
        BrataRen.MergeKingdom.Controllers.RemoteMessageController.ResetPlayerTrophyCount((data) =>
        {
            GGLogger.GetLogWriter("Global").Info("Success: trophies reset.");
            _persistenceManager.LoadServerTrophyDataDebug();
        }, (exception) => { });
    }

	/// <summary>
	/// Static backing for TrophyCount, 0 by default.
	/// </summary>
	private static int trophyCount;
	[Category("Remote Functions")]
	public int TrophyCount
	{
		get { return trophyCount; }
		set { trophyCount = value; }
	}

    [Category("Remote Functions")]
	public void SetTrophyCount()
	{
		// The success callback reads the static trophyCount when the reply arrives, not when the
		// request is sent. Editing TrophyCount in between changes the logged number, but not the
		// value already sent.
		BrataRen.MergeKingdom.Controllers.RemoteMessageController.SetPlayerTrophyCount(trophyCount, (data) =>
		{
            GGLogger.GetLogWriter("Global").Info("Success: trophy count set to: " + trophyCount);
            _persistenceManager.LoadServerTrophyDataDebug();
		}, (exception) => {});
	}

    /// <summary>
    /// Writes a GSData reply's JSON to the Unity console.
    /// </summary>
    private void OnClearPlayerData(GameSparks.Core.GSData data)
    {
        UnityEngine.Debug.Log(data.JSON);
    }

    [Category("Clear Player Data")]
    public void ClearPlayerPrefs()
    {
        // Wipes every PlayerPrefs key and then the local save through the persistence helper.
        // In-memory game state is left as it is.
        UnityEngine.PlayerPrefs.DeleteAll();
        BrataRen.MergeKingdom.Data.PersistenceManager.DeletePlayerSaveHelper();

        UnityEngine.Debug.Log("All the data in PlayerPrefs is cleared!");
    }

    [Category("Force Upgrade Keep")]
    public void ForceUpgradeKeep()
    {
        // Acts on whatever object the recipe controller currently has selected.
        recipeController.ForceCompleteRecipeForSelected();
    }

	/// <summary>
	/// Shared input for SpawnSingleObject and FillBoardWithObjects. Every spawn shortcut overwrites
	/// it, so after Add_Level_0_Treasury_Building the objectId setting reads "treasury_building_0".
	/// </summary>
	private static string selectedId;
	[Category("Object id")]
	public string objectId  {
		get { return selectedId; }
		set { selectedId = value; }
	}

	[Category("Object Functions")]
	public void Spawn_All_Level_1_Hero_HUTS() {

		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// For each level-1 hero hut definition, searches the spawned huts for one with the same id
		// and skips the spawn if there is a match. Each search scans every hut, so the cost grows
		// with heroes times huts.
		var heroes = dataProvider.GetAllHeroHutsOfLevel(1);

		var entitiesInWorld = worldController.GetAllHutObjects(spawnedOnly: true);

		foreach(var heroData in heroes) {
			if(Array.FindAll(entitiesInWorld, (entity) => entity.gameObject.id == heroData.id ).Length > 0) {
				continue;
			} else {
				var action = new BrataRen.MergeKingdom.Data.ActionData();
				action.resultCount = 1;
				action.resultId = heroData.id;
				action.type = BrataRen.MergeKingdom.Data.ActionType.SPAWN;
				// The SPAWN action has no cell or position, so the action controller chooses where
				// the hut goes.
				SROptions.actionController.HandleAction(action, null, null);
			}
		}

	}

    [Category("Object Functions")]
	public void Spawn_All_Level_Cracked_Pedestals()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// Unlike the hut spawner, nothing here checks whether a pedestal is already in the world,
		// so running it twice spawns the set twice.
		var pedestals = dataProvider.GetAllCrackedPedestals(1, worldController);

		foreach (var pedestalData in pedestals)
		{
			var action = new BrataRen.MergeKingdom.Data.ActionData();
			action.resultCount = 1;
			action.resultId = pedestalData.id;
			action.type = BrataRen.MergeKingdom.Data.ActionType.SPAWN;
			SROptions.actionController.HandleAction(action, null, null);
		}
	}

    [Category("Object Functions")]
    public void Remove_All_Heros()
    {
        var objFactory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();

		// Matches every entity with a Hut component. Only those sitting on a grid cell are
		// destroyed.
		var entitiesInWorld = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Hut));

        foreach(var entity in entitiesInWorld) {
            if((entity.hasGrid) && (entity.grid.cell != null)) {
				objFactory.DestroyGameEntity(entity);
            }
        }
    }

	[Category("Object Functions")]
	public void Unlock_All_Pedestals()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

        // For each spawned pedestal, looks up its definition and runs the action listed for a
        // filled pedestal, as though a hero had been placed on it.
        var pedestals = worldController.GetAllHeroPedestalObjects(spawnedOnly: true);

		foreach (var pedestal in pedestals) {
			
			var objectData = dataProvider.GetObject(pedestal.gameObject.id);

			var ad = dataProvider.GetAction(objectData.actionOnPedestalFilled);

			actionController.HandleAction(ad, null, null);
		}
	}

    [Category("Object Functions")]
	public void Remove_All_Hero_Stones()
	{
		var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
		var provider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

		var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);

		foreach (var game in entities)
		{
			// The definition is fetched for every GameObject entity, including ones off the grid,
			// before the grid test filters them.
			var gameData = provider.GetObject(game.gameObject.id);

			if ((game.hasGrid) && (game.grid.cell != null) && (gameData.objectType == BrataRen.MergeKingdom.Data.GameObjectType.SUMMONING_STONE))
			{
				factory.DestroyGameEntity(game);
			}
		}
	}

	[Category("Object Functions")]
	public void Remove_All_Pedestals()
	{
		var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
		var provider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

		var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);

		foreach (var game in entities)
		{
			var gameData = provider.GetObject(game.gameObject.id);

			if ((game.hasGrid) && (game.grid.cell != null) && (gameData.isHeroPedestal))
			{
				factory.DestroyGameEntity(game);
			}
		}
	}

    [Category("Object Functions")]
	public void RemoveAllChests()
	{
        var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
        var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);

        foreach(var entity in entities) {
            if((entity.hasGrid) && (entity.grid.cell != null)) {
                // Reads the type stored on the entity itself, while the removers above read it
                // from the data provider's definition. Both CHEST and TIME_CHEST count.
                if((entity.gameObject.type == BrataRen.MergeKingdom.Data.GameObjectType.CHEST) || (entity.gameObject.type == BrataRen.MergeKingdom.Data.GameObjectType.TIME_CHEST) ) {
                    factory.DestroyGameEntity(entity);
                }
            }
        }
	}

    [Category("Object Functions")]
	public void RemoveAllBubbles()
	{
		var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
		// Starts from LootContainer entities and keeps only LOOT_BUBBLE types. There is no grid
		// check, so off-grid bubbles are destroyed too.
		var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.LootContainer);

		foreach (var entity in entities)
		{
			if ((entity.gameObject.type == BrataRen.MergeKingdom.Data.GameObjectType.LOOT_BUBBLE))
			{
				factory.DestroyGameEntity(entity);
			}
		}
	}

	[Category("MERGE ALL THE THINGS")]
	public void MergeAllTheThings() {
		// All merge logic lives in the debug helper; this only supplies the two controllers.
		BrataRen.MergeKingdom.DebugUtils.MergeKingdomDebug.MergeAllTheThings(worldController, mergeController);
	}

    [Category("Currency Cheats")]
    public void RefillTokens()
    {
        var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

		// Sets currentTokens straight to the configured maximum, overwriting any higher or lower
		// value, and does not save.
		BrataRen.MergeKingdom.Data.PlayerData playerData = dataProvider.GetData<BrataRen.MergeKingdom.Data.PlayerData>("playerData");

		var gameConfig = dataProvider.GetGameConfig();

		playerData.currentTokens = gameConfig.maxTokens;
    }

	[Category("Currency Cheats")]
	public void Add100HardCurrency() {
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// The amount is added through the data provider's own currency method, not by editing
		// player data here.
		dataProvider.AddHardCurrency(100);
	}

	[Category("Currency Cheats")]
	public void Add100SoftCurrency()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		dataProvider.AddSoftCurrency(100);
	}

	[Category("Currency Cheats")]
	public void Add1000SoftCurrency()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		dataProvider.AddSoftCurrency(1000);
	}

	[Category("Currency Cheats")]
	public void Add10000SoftCurrency()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		dataProvider.AddSoftCurrency(10000);
	}

    [Category("Currency Cheats")]
    public void Add_Level_0_Treasury_Building()
    {
        // The treasury shortcuts set the shared objectId and reuse SpawnSingleObject, so its
        // placement rules apply and a failed placement does nothing.
        objectId = "treasury_building_0";
		SpawnSingleObject();
    }

	[Category("Currency Cheats")]
	public void Add_Level_1_Treasury_Building()
	{
		objectId = "treasury_building_1";
		SpawnSingleObject();
	}

	[Category("Currency Cheats")]
	public void Add_Level_2_Treasury_Building()
	{
		objectId = "treasury_building_2";
		SpawnSingleObject();
	}

	[Category("Currency Cheats")]
	public void Add_Level_3_Treasury_Building()
	{
		objectId = "treasury_building_3";
		SpawnSingleObject();
	}

	[Category("Currency Cheats")]
	public void Add_Level_4_Treasury_Building()
	{
		objectId = "treasury_building_4";
		SpawnSingleObject();
	}

	[Category("Fill board with objects")]
	public void FillBoardWithObjects() {

        var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
        BrataRen.Framework.IsoMath.IsoTransform tr = ServiceLocator.Instance.GetService<BrataRen.Framework.IsoMath.IsoTransform>();

		// Visits every cell, columns in the outer loop and rows in the inner loop, and spawns one
		// objectId object into each cell that is alive, empty and not void.
		for (int col = 0; col < gridController.columns; col++)
		{
			for (int row = 0; row < gridController.rows; row++)
			{
				BrataRen.MergeKingdom.Controllers.Grid.Cell cell = gridController.GetCell(row, col);
				if (!cell.IsDead() && cell.IsEmpty() && !cell.IsVoidCell())
				{
					// The definition lookup repeats for each cell even though objectId never
					// changes. If it is missing or not an ONGROUND spawn, no cell is filled.
					BrataRen.MergeKingdom.Data.ObjectDataVO objectData = dataProvider.GetObject(objectId);
					if(objectData != null && objectData.spawnType.Equals(BrataRen.MergeKingdom.Data.SpawnType.ONGROUND)) {
						BrataRen.MergeKingdom.Data.ActionData actionData = new BrataRen.MergeKingdom.Data.ActionData();
						actionData.type = BrataRen.MergeKingdom.Data.ActionType.SPAWN;
						actionData.id = "Spawn_Debug";
						actionData.resultId = objectData.id;
						actionData.resultCount = 1;
						// The cell's cartesian row and column are turned into the isometric centre
						// that the spawn action is placed at.
						Vector2 cellTransform = tr.CartToIsoCenter(cell.row, cell.column);
						actionController.HandleAction(actionData, cell, cellTransform);
					}
				}
			}
		}       
	}

	[Category("Spawn single object")]
	public void SpawnSingleObject() {

        var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
        BrataRen.Framework.IsoMath.IsoTransform tr = ServiceLocator.Instance.GetService<BrataRen.Framework.IsoMath.IsoTransform>();
		// The object's footprint is used to ask for the nearest empty cell that fits it. The spawn
		// goes ahead only if a cell was found, the cell is alive and empty, and the object is an
		// ONGROUND spawn. Otherwise the call returns without any message.
		BrataRen.MergeKingdom.Data.ObjectDataVO objectData = dataProvider.GetObject(objectId);
		BrataRen.MergeKingdom.Data.FootprintDataVO footPrintData = dataProvider.GetObjectFootPrint(objectId);
		BrataRen.MergeKingdom.Controllers.Grid.Cell cell = worldController.GetClosestEmptyCellForEntity(footPrintData);
		if(cell != null && !cell.IsDead() && cell.IsEmpty() && (objectData != null && objectData.spawnType.Equals(BrataRen.MergeKingdom.Data.SpawnType.ONGROUND))) {
			BrataRen.MergeKingdom.Data.ActionData actionData = new BrataRen.MergeKingdom.Data.ActionData();
			actionData.type = BrataRen.MergeKingdom.Data.ActionType.SPAWN;
			actionData.id = "Spawn_Debug";
			actionData.resultId = objectData.id;
			actionData.resultCount = 1;
			Vector2 cellTransform = tr.CartToIsoCenter(cell.row, cell.column);
			actionController.HandleAction(actionData, cell, cellTransform);
            // Spawning a CASTLE_PIECE or KNIGHT type also pushes player data to the server
            // straight away; other types are not saved here.
            if ((objectData.objectType == BrataRen.MergeKingdom.Data.GameObjectType.CASTLE_PIECE) ||
                (objectData.objectType == BrataRen.MergeKingdom.Data.GameObjectType.KNIGHT))
            {
                _persistenceManager.SaveServerPlayerData();
            }
		}
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_0_WoodPile()
	{
		// Like every spawn shortcut below, writes a fixed id into the shared objectId and calls
		// SpawnSingleObject.
		objectId = "wood_pile_0";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_1_WoodPile()
	{
		objectId = "wood_pile_1";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_2_WoodPile()
	{
		objectId = "wood_pile_2";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_0_DarkWoodPile()
	{
		objectId = "dark_wood_pile_0";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_1_DarkWoodPile()
	{
		objectId = "dark_wood_pile_1";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_2_DarkWoodPile()
	{
		objectId = "dark_wood_pile_2";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_0_ElderWoodPile()
	{
		objectId = "elder_wood_pile_0";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_1_ElderWoodPile()
	{
		objectId = "elder_wood_pile_1";
		SpawnSingleObject();
	}

	[Category("GOT WOOD?")]
	public void SpawnLevel_2_ElderWoodPile()
	{
		objectId = "elder_wood_pile_2";
		SpawnSingleObject();
	}

	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_0_PhoenixSpirit()
	{
		// These ids are the ground versions, which matters because SpawnSingleObject only accepts
		// ONGROUND objects.
		objectId = "phoenix_spirit_ground_0";
		SpawnSingleObject();
	}

	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_1_PhoenixSpirit()
	{
		objectId = "phoenix_spirit_ground_1";
		SpawnSingleObject();
	}

	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_2_PhoenixSpirit()
	{
		objectId = "phoenix_spirit_ground_2";
		SpawnSingleObject();
	}
	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_3_PhoenixSpirit()
	{
		objectId = "phoenix_spirit_ground_3";
		SpawnSingleObject();
	}

	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_4_PhoenixSpirit()
	{
		objectId = "phoenix_spirit_ground_4";
		SpawnSingleObject();
	}

	[Category("Spawn phoenix spirits")]
	public void SpawnLevel_5_PhoenixSpirit()
	{
		objectId = "phoenix_spirit_ground_5";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_0_CastlePiece()
	{
		// Castle piece ids count up from 0 in step with the method names. When the definition's
		// type is CASTLE_PIECE, SpawnSingleObject also saves to the server.
		objectId = "castle_piece_0";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_1_CastlePiece()
	{
		objectId = "castle_piece_1";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_2_CastlePiece()
	{
		objectId = "castle_piece_2";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_3_CastlePiece()
	{
		objectId = "castle_piece_3";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_4_CastlePiece()
	{
		objectId = "castle_piece_4";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_5_CastlePiece()
	{
		objectId = "castle_piece_5";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_6_CastlePiece()
	{
		objectId = "castle_piece_6";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_7_CastlePiece()
	{
		objectId = "castle_piece_7";
		SpawnSingleObject();
	}

	[Category("Spawn Castle Piece")]
	public void Spawn_Level_8_CastlePiece()
	{
		objectId = "castle_piece_8";
		SpawnSingleObject();
	}

	[Category("Heal all lands")]
	public void HealAllLands() {

		// Heals every dead cell that has no visible cloud. A cloud entity that isn't visible does
		// not block healing.
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		for (int col = 0; col < gridController.columns; col++)
		{
			for (int row = 0; row < gridController.rows; row++)
			{
				BrataRen.MergeKingdom.Controllers.Grid.Cell cell = gridController.GetCell(row, col);
				var cloudEntity = cloudController.GetCloudEntityAt(row, col);
				var hasVisibleCloud = (cloudEntity != null && cloudEntity.cloud.isVisible);

				if (cell.IsDead() && !hasVisibleCloud) {
					// float.MaxValue is passed as the amount to both the logic heal and the visual
					// heal.
					gridRender.HealCell(cell, float.MaxValue);
					gridRender.HealCellVisually(cell, float.MaxValue);

		            //Extra - Apply on heal effects
					var cellTransform = worldController.GetWorldPosOfCell(cell);
		            // After healing, the heal controller's effects run at the cell's world
		            // position. If the cell holds a game object, that object's actionOnHeal also
		            // runs, with the occupant passed as both of the trailing arguments.
		            _healController.ExecuteOnHealAction(cell, cellTransform);
		            if (!cell.IsEmpty() && cell.GetOccupant().hasGameObject) {
		                var objectData = dataProvider.GetObject(cell.GetOccupant().gameObject.id);
		                actionController.HandleAction(objectData.actionOnHeal, cell, cell.GetOccupant().GetPosition(), cell.GetOccupant(), cell.GetOccupant());
		            }
				}
			}
		}
	}

	[Category("Destroy all Objects on unlocked land")]
	public void DestroyAllObjectsOnUnlockedLand() {
		var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
		var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);
		foreach(var entity in entities) {
            if((entity.hasGrid) && (entity.grid.cell != null)) {
				// Here any cloud entity at the cell counts, visible or not, which differs from
				// HealAllLands. Entities with no grid cell are destroyed unconditionally in the
				// else branch.
				var cloundEntity = cloudController.GetCloudEntityAt(entity.grid.cell.row, entity.grid.cell.column);
				bool hasVisibleCloud = (cloundEntity != null);

				if(!hasVisibleCloud) {
					factory.DestroyGameEntity(entity);
				}
			} else {
				factory.DestroyGameEntity(entity);
			}
		}

	}

	[Category("Force spawn feathers")]
	public void ForceSpawn()
	{
		// Asks the feather system for a fixed batch of 100.
		featherSpawnSystem.ForceSpawnFeathers(100);
	}

	[Category("Toggle time scale")]
	public void ToggleTimeScale()
	{
		// Any scale below 50, including 0 while paused, jumps to 50; otherwise it returns to 1.
		Time.timeScale = (Time.timeScale < 50.0f) ? 50.0f : 1.0f;
	}

	[Category("Toggle time scale")]
	public void PauseResumeGame()
	{
		// Any scale below 1 goes back to 1; anything else pauses at 0. Used right after
		// ToggleTimeScale, 50 becomes 0, not 1.
		Time.timeScale = (Time.timeScale < 1.0f) ? 1.0f : 0.0f;
	}

	[Category("Discover all chains")]
	public void DiscoverAllChains() {

		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

		// Marks every element id of every chain in the discovery journal data as discovered, one
		// call per element.
		var dataChains = dataProvider.GetData<BrataRen.MergeKingdom.Data.DiscoveryChainRoot>("discovery_journal_data").root;

		foreach (var chain in dataChains) {
			foreach (var elementId in chain.elementsId) {
				dataProvider.DiscoverItem(elementId);
			}
		}
	}

	/// <summary>
	/// Static id shared by LoadMissionById and CompleteMissionById; null until set.
	/// </summary>
	private static string selectedMissionId;
	[Category("Mission id")]
	public string missionId  {
		get { return selectedMissionId; }
		set { selectedMissionId = value; }
	}

	[Category("Load mission by id")]
	public void LoadMissionById() {
		missionController.OverrideRandomMission(selectedMissionId);
	}

	[Category("Missions")]
	public void CompleteMissionById()
	{
		missionController.ForceComplete(selectedMissionId);		
	}

	[Category("Missions")]
	public void CompleteAllMissions()
	{
		// Force-completes each mission id that GetActiveMissionsId returns, one at a time in list
		// order.
		var list = missionController.GetActiveMissionsId();
		foreach (var id in list)
		{
			missionController.ForceComplete(id);
		}
	}

	[Category("Complete all recipies")]
	public void CompleteAllRecipies() {

		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();

		// For each entity with a Recipe component, adds every named ingredient with its matching
		// amount. Blank ingredient slots are skipped. Amounts are read by the same index, so the
		// amount list must be at least as long as the ingredient list.
		var entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Recipe);
		foreach (var entity in entities)
		{
			var objectRecipeData = dataProvider.GetRecipeData(entity.gameObject.id);
			for (int i = 0; i < objectRecipeData.ingredient.Count; i++)
			{
				if (!String.IsNullOrEmpty(objectRecipeData.ingredient[i]))
				{
					var id = objectRecipeData.ingredient[i];
					var amount = objectRecipeData.amount[i];
					entity.recipe.AddIngredient(id, amount);
				}
			}
		}
	}

	[Category("Tutorial")]
	public void SkipTutorialStep() {
		BrataRen.Framework.Tutorial.TutorialSystem.SkipCurrentTutorial();
	}

	[Category("Tutorial")]
	public void SpawnDiscoveryParticle() {
		var factory = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.ObjectFactory>();
		// Spawns the effect at the world origin. After 3 seconds it is deactivated, not destroyed.
		var discovery = factory.CreateParticleFX("discoveryFX", Vector3.zero);
		MergeKingdomUtils.DelayedCall(3.0f, () => {
			discovery.SetActive(false);
		});
	}

	[Category("Turn Off Tutorial")]
	public void TurnOffTutorial() {

		//Force complete first Tutorial
		SkipTutorialStep();

		//Disable Tutorial System
		BrataRen.Framework.Tutorial.TutorialSystem.enable = false;

		//Enable buttons
		UIDataContext.instance.SetValue("game.ui.onlineHUD.enable", true);
		// The current step is skipped before the tutorial system is disabled. The online HUD is
		// then enabled both in the UI context and in saved player data, and crafting and the shop
		// are made available.
		ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>().GetData<BrataRen.MergeKingdom.Data.PlayerData>("playerData").enableOnlineHUD = true;
		UIDataContext.SetCraftingAvailable(true);
		UIDataContext.SetShopAvailable(true, 0);
	}

    [Category("Dupe")]
    public void ToggleGaranteeDupe()
    {
        // Flips the merge controller's flag; nothing else changes.
        mergeController.garanteeDupe = !mergeController.garanteeDupe;
    }
    /// <summary>
    /// One shared generator, so repeated calls continue a single random sequence.
    /// </summary>
    private static System.Random random = new System.Random();
	public static string RandomString(int length)
	{
		// Picks length characters, each drawn from the 36 lowercase letters and digits. For
		// example, 8 gives an 8-character string. 0 gives an empty string, and a negative length
		// makes Enumerable.Repeat throw ArgumentOutOfRangeException.
		return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz0123456789", length).Select(s => s[random.Next(s.Length)]).ToArray());
	}

    [Category("HERO QUESTS")]
	public void OpenHeroQuestPanel() {
		var gui = ServiceLocator.Instance.GetService<BrataRen.Framework.GUI.DraneDex>();
		// Opens the panel by its string name through the GUI service.
		gui.OpenPanelView("hero_quest_panel_popup");
	}

    [Category("HERO QUESTS")]
    public void RemoveAffinityQuest()
    {
        var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// Removes the player's current affinity quest if one exists. Player data is saved either
		// way.
		var affinityQuestData = dataProvider.GetExistingPlayerAffinityQuest();
		
		if (affinityQuestData != null)
		{
			dataProvider.RemovePlayerHeroQuest(affinityQuestData.id);
		}
        _persistenceManager.SavePlayerData();
    }

    [Category("HERO QUESTS")]
	public void ResetHeroQuests()
	{
		// Empties the saved hero quest list and then persists it.
		_persistenceManager.playerData.heroQuestObjects.Clear();
		_persistenceManager.SavePlayerData();
	}

    [Category("HERO QUESTS")]
	public void CompleteHeroQuests()
	{
		// Sets remainingTime to 0 for quests whose state is exactly "in_progress", leaving their
		// state as it is. Nothing is saved here.
		var playerData = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>().GetData<BrataRen.MergeKingdom.Data.PlayerData>("playerData");

		foreach (BrataRen.MergeKingdom.Data.PlayerHeroQuestObject pData in playerData.heroQuestObjects)
		{
			if (pData.questState == "in_progress")
			{
				pData.remainingTime = 0;
			}
		}
	}

    [Category("HERO QUESTS")]
	public void LockAllHeroQuests()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// Every saved quest is set to "locked" and its timer is reset to the full completionTime
		// from its definition. The changes are then saved.
		var savedQuestData = dataProvider.GetAllSavedHeroQuestData();

		foreach (BrataRen.MergeKingdom.Data.PlayerHeroQuestObject pData in savedQuestData)
		{
			pData.questState = "locked";
			pData.remainingTime = dataProvider.GetHeroQuestById(pData.id).completionTime;
		}

		_persistenceManager.SavePlayerData();
	}

    [Category("HERO QUESTS")]
	public void ResetDeepestDungeon()
	{
		var dataProvider = ServiceLocator.Instance.GetService<BrataRen.MergeKingdom.Data.DataProvider>();
		// Only zeroes the dungeon campaign refresh countdown; nothing is saved.
		dataProvider.GetPlayerData().playerDungeonCampaignData.dungeonCampaignRefreshRemaining = 0;
	}
    #region Hero Seeking

    [Category("Knight")]
	public void SpawnLevel_1_KnightHut() {
		// Hut methods count levels from 1 while the ids end in _0; this knight stone uses the
		// plain "summoning_stone_0" id with no hero prefix.
		objectId = "knight_hut_0";
		SpawnSingleObject();
	}

    [Category("Knight")]
	public void SpawnLevel_0_KnightStone()
	{
        objectId = "summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Knight")]
    public void Force_Upgrade_Knight_Star_Level()
    {
		// Leaves objectId set to "knight_hut_0" afterwards. The two HeroStats objects are passed
		// by ref to the helper, and whatever it writes into them is discarded here.
		objectId = "knight_hut_0";
		var oldStats = new BrataRen.MergeKingdom.Battle.HeroStats();
		var newStats = new BrataRen.MergeKingdom.Battle.HeroStats();
		BrataRen.MergeKingdom.Helpers.HeroHelpers.IncreaseHeroStarLevel(objectId, worldController, _persistenceManager, ref oldStats, ref newStats, true);
    }


    [Category("Giant")]
	public void SpawnLevel_1_GiantHut()
	{
		objectId = "giant_hut_0";
		SpawnSingleObject();
	}

	[Category("Giant")]
	public void SpawnLevel_0_GiatnStone()
	{
		objectId = "giant_summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Wizard")]
	public void SpawnLevel_1_WizardHut()
	{
		objectId = "wizard_hut_0";
		SpawnSingleObject();
	}

    [Category("Wizard")]
	public void SpawnLevel_0_WizardStone()
	{
		objectId = "wizard_summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Berzerker")]
	public void SpawnLevel_1_BerzerkerHut()
	{
		objectId = "berzerker_hut_0";
		SpawnSingleObject();
	}

    [Category("Berzerker")]
	public void SpawnLevel_0_BerzerkerStone()
	{
		objectId = "berzerker_summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Alchemist")]
	public void SpawnLevel_1_AlchemistHut()
	{
		objectId = "alchemist_hut_0";
		SpawnSingleObject();
	}

    [Category("Alchemist")]
	public void SpawnLevel_0_AlchemistStone()
	{
		objectId = "alchemist_summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Dragoon")]
	public void SpawnLevel_1_DragoonHut()
	{
		objectId = "dragoon_hut_0";
		SpawnSingleObject();
	}

    [Category("Dragoon")]
	public void SpawnLevel_0_DragoonStone()
	{
		objectId = "dragoon_summoning_stone_0";
		SpawnSingleObject();
	}

    [Category("Bard")]
	public void SpawnLevel_1_BardHut()
	{
		objectId = "bard_hut_0";
		SpawnSingleObject();
	}

    [Category("Bard")]
	public void SpawnLevel_0_BardStone()
	{
		objectId = "bard_summoning_stone_0";
		SpawnSingleObject();
	}
    #endregion

    [Category("Vampire")]
    public void SpawnLevel_0_VampireStone()
    {
        objectId = "vampire_summoning_stone_0";
        SpawnSingleObject();
    }

    [Category("Vampire")]
    public void SpawnLevel_1_VampireHut()
    {
        objectId = "vampire_hut_0";
        SpawnSingleObject();
    }


    [Category("Shinobi")]
    public void SpawnLevel_0_ShinobiStone()
    {
        objectId = "shinobi_summoning_stone_0";
        SpawnSingleObject();
    }

    [Category("Shinobi")]
    public void SpawnLevel_1_ShinobiHut()
    {
        objectId = "shinobi_hut_0";
        SpawnSingleObject();
    }


    [Category("Paladin")]
    public void SpawnLevel_0_PaladinStone()
    {
        objectId = "paladin_summoning_stone_0";
        SpawnSingleObject();
    }

    [Category("Paladin")]
    public void SpawnLevel_1_PaladinHut()
    {
        objectId = "paladin_hut_0";
        SpawnSingleObject();
    }

    [Category("Hunter")]
    public void SpawnLevel_0_HunterStone()
    {
        objectId = "hunter_summoning_stone_0";
        SpawnSingleObject();
    }

    [Category("Hunter")]
    public void SpawnLevel_1_HunterHut()
    {
        objectId = "hunter_hut_0";
        SpawnSingleObject();
    }   

	[Category("Shop Debug")]
	public void UnbindShopPlugin()
	{
		// Unbinds the in-app billing service through the plugin's static call, without going
		// through the store provider.
		Prime31.GoogleIAB.unbindService();
	}

	[Category("Shop Debug")]
	public void InitShop()
	{
		var storeProvider = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Store.StoreProvider>();
		// Only logs when the store provider reports that Init has finished; the result itself is
		// ignored.
		storeProvider.Init((result) => {
			UnityEngine.Debug.Log("@@@ Shop Debug Init Complete");
		});

		
	}

    #region MyRegion
    [Category("Shop_Debug")]
	public void ForceCloseLoadingScreen()
	{
		var gui = ServiceLocator.Instance.GetService<BrataRen.Framework.GUI.DraneDex>();
		// Closes the transparent loading panel by name, whatever opened it.
		gui.ClosePanelView("loading_transparent");
	}

	[Category("Shop_Debug")]
	public void OutputAllRemainingRestorePurchases()
	{
		var storeProvider = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Store.StoreProvider>();

		// Logs the id of each consumable the store provider currently holds, without changing
		// anything.
		foreach (var item in storeProvider.Consumables)
		{
			UnityEngine.Debug.Log("@@@ Consumable For Restore: " + item.itemData.id);
		}
	}

	[Category("Shop_Debug")]
	public void DoFetchAndRestore() { 
		var storeProvider = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Store.StoreProvider>();

		// After a fetch, asks the store to consume each consumable. Each callback logs its own
		// item, since the foreach variable is a fresh one per iteration. The failure callback does
		// nothing.
		storeProvider.FetchStoreItem((result) =>
			{
				foreach (var item in storeProvider.Consumables)
				{
					storeProvider.ConsumeItem(item, (data) => { UnityEngine.Debug.Log("Consuming Item: " + item.itemData.id); });
				}
			},
			(data) => { }
		);
	}


    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_1()
	{
		// Trophy levels are numbered from 1 in the method names, while the ids start at trophy_0,
		// so Level N spawns trophy_(N-1).
		objectId = "trophy_0";
		SpawnSingleObject();
	}

    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_2()
	{
		objectId = "trophy_1";
		SpawnSingleObject();
	}

    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_3()
	{
		objectId = "trophy_2";
		SpawnSingleObject();
	}
    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_4()
	{
		objectId = "trophy_3";
		SpawnSingleObject();
	}
    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_5()
	{
		objectId = "trophy_4";
		SpawnSingleObject();
	}
    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_6()
	{
		objectId = "trophy_5";
		SpawnSingleObject();
	}
    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_7()
	{
		objectId = "trophy_6";
		SpawnSingleObject();
	}
    [Category("TROPHY CHEATS")]
	public void Create_Trophy_Level_8()
	{
		objectId = "trophy_7";
		SpawnSingleObject();
	}


    #endregion

    #endregion Common Functions

	/// <summary>
	/// Holds only the Min and Max bounds for a property. Nothing in this class reads them or checks
	/// that min is no greater than max.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NumberRangeAttribute : System.Attribute
	{
		#region Fields (2)

		/// <summary>
		///  The maximum allowable value
		/// </summary>
		public readonly double Max;
		/// <summary>
		///  The minimum allowable value
		/// </summary>
		public readonly double Min;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		///  Initializes a new instance of the Attribute class.
		/// </summary>
		/// <param name="min">
		///  The minimum allowable value
		/// </param>
		/// <param name="max">
		///  The maximum allowable value
		/// </param>
		public NumberRangeAttribute(double min, double max)
		{
			Min = min;
			Max = max;
		}
		#endregion Constructors
	}

    /// <summary>
    /// Stores a step size for properties; the attribute itself does no rounding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : System.Attribute
    {
        #region Fields (1)
        /// <summary>
        /// (Optional) Increment for cleaner value sliding
        /// </summary>
        public readonly double Increment;
        #endregion Fields
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        /// <param name="increment">
        /// (Optional) Increment for cleaner value sliding
        /// </param>
        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
        #endregion Constructors
    }

    /// <summary>
    /// Stores an integer priority and can be placed on both properties and methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : System.Attribute
    {
        #region Fields (1)

        /// <summary>
        ///  The sorting priority
        /// </summary>
        public readonly int SortPriority;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        ///  Initializes a new instance of the Attribute class.
        /// </summary>
        /// <param name="priority">
        ///  The sorting priority
        /// </param>
        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }

        #endregion Constructors
    }

    /// <summary>
    /// Inside SROptions an unqualified DisplayName resolves to this nested class rather than
    /// System.ComponentModel.DisplayNameAttribute, because nested types take precedence over
    /// imported ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : System.Attribute
    {
        #region Fields (1)

        /// <summary>
        ///  The display name
        /// </summary>
        public readonly string Name;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        ///  Initializes a new instance of the Attribute class.
        /// </summary>
        /// <param name="name">
        ///  The display name
        /// </param>
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        #endregion Constructors
    }

    /// <summary>
    /// Raises PropertyChanged with this instance and the given name. With no subscribers, the null
    /// check makes it do nothing.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
    }

    #endregion Methods
}
