/*
 * Keeps the player's save state in sync between the live Entitas entities, JSON files in Unity's
 * persistent data folder and blobs stored through the game backend's persistence module. Loading
 * runs SetupPlayer, then DoLocalDataLoad, then LoadPlayerData; LoadPlayerData writes a default
 * save first when none exists, and DoLocalDataLoad then applies version update blocks and takes a
 * backup. Saving is debounced: SavePlayerData only marks the data dirty, and Update later calls
 * OnSavePlayerData, which snapshots either the live entities or the default tile map into
 * playerData before SerializeAndSavePlayerData writes the save file and the app settings.
 * Server-side methods build a summary, combat data or inbox JSON from the same entities and send
 * or fetch it by key. The shared state is playerData, the static instance used by the static
 * helpers, and gridController, which must be assigned before any snapshot is collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Entitas;
using Game.Scripts.Data;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.Tracker;
using Newtonsoft.Json;
using UnityEngine;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.Data
{
  /// <summary>
  /// Each construction overwrites the static instance, so the static helpers always act on the most
  /// recently created manager.
  /// </summary>
  public class PersistenceManager : IService
  {
    /// <summary>
    /// Seconds between a deferred save request and the write. For example, a request at Time.time
    /// 12.0 is written on the first Update at or after 17.0.
    /// </summary>
    public static float SAVE_WAIT_TIME = 5;
    /// <summary>
    /// Backend key for the player summary blob. It is a separate value from TargetSaveFilename,
    /// even though the constructor gives both the same text.
    /// </summary>
    public static string PLAYER_DATA = "playerData";
    public static string COMBAT_DATA = "combatData";
    public static string INBOX_DATA = "inboxData";

    /// <summary>
    /// Holds null until a load or a save creates it. Most accessors below dereference it directly,
    /// so call them only after loading.
    /// </summary>
    public PlayerData playerData { get; private set; }

    public Game.Scripts.Data.GameAppSettings gameAppSettings { get; private set; }

    /// <summary>
    /// While true, OnSavePlayerData returns null and writes nothing. This also applies to the
    /// fresh-save step inside LoadPlayerData.
    /// </summary>
    public bool IsLocked { get; set; }
    /// <summary>
    /// Once any version update block reports a reset, this stays true, because the results are ORed
    /// together. It makes DoLocalDataLoad read the save file again.
    /// </summary>
    public bool DidResetPlayerData { get; set; }
    /// <summary>
    /// Set only by LoadPlayerData, when no save exists or a fresh load is forced.
    /// </summary>
    public bool WasFreshInstall { get; set; }

    /// <summary>
    /// Base name for the main save file and for its backups. The static campaign and delete helpers
    /// below build the path from a literal file name instead of this value.
    /// </summary>
    public static string TargetSaveFilename { get; set; }

    /// <summary>
    /// Set true only at the end of a successful DoLocalDataLoad.
    /// </summary>
    private bool isPlayerDataLoaded = false;
    /// <summary>
    /// Filled lazily by the DataProvider property. Some methods read this field directly, so it
    /// holds a value only once the property has been read at least once.
    /// </summary>
    private DataProvider dataProvider;
    /// <summary>
    /// Must be assigned before any snapshot or server save runs. The collectors call
    /// AreAllCellsInEntityFootprintHealed on it, and the cell snapshot walks its rows and columns.
    /// </summary>
    public GridController gridController;

    /// <summary>
    /// Filled by the constructor and run in list order against the loaded save in DoLocalDataLoad.
    /// </summary>
    private List<VersionUpdateBlock> versionUpdateBlocks = new List<VersionUpdateBlock>();

    /// <summary>
    /// Idle timer. Update requests a save once Time.time passes this value while nothing is
    /// pending, then moves it one second ahead.
    /// </summary>
    private float nextIdleSaveWriteTime;
    /// <summary>
    /// Deadline for the pending write, set from Time.time plus SAVE_WAIT_TIME when a save is
    /// requested.
    /// </summary>
    private float nextPlayerDataWriteTime;
    /// <summary>
    /// True between a deferred save request and its write. While true, further requests are
    /// ignored.
    /// </summary>
    private bool playerDataDirty;

    private static PersistenceManager instance;
    /// <summary>
    /// Seconds of TimeController.time between inbox fetches.
    /// </summary>
    private float inboxFetchWaitTime = 10f;
    /// <summary>
    /// Starts at -1, so the first Update fetches at once unless Awake has moved this forward.
    /// </summary>
    private float nextInboxFetchTime = -1;
    /// <summary>
    /// Last inbox list fetched from the server, or an empty list when the server returned no
    /// payload.
    /// </summary>
    private List<InboxMessageData> inboxData;
    private List<RemoteCombatData> combatData;
    /// <summary>
    /// Summary sent under PLAYER_DATA. A server load replaces the whole object.
    /// </summary>
    private PlayerServerData playerServerData = new PlayerServerData();
    private PlayerTrophyData playerTrophyData = new PlayerTrophyData();

    /// <summary>
    /// The success and failure callbacks for the pending combat-data fetch. Starting another fetch
    /// overwrites both.
    /// </summary>
    private Action<List<RemoteCombatData>> onFetchCombatDataSuccess;
    private Action onFetchCombatDataFailure;
    /// <summary>
    /// Serializes file writes in SerializeAndSavePlayerData, so that two saves never interleave
    /// their writes to the same files.
    /// </summary>
    private volatile object persistenceLockObject = new object();

    /// <summary>
    /// Becomes true on the first successful server player-data load and is never reset here.
    /// </summary>
    public bool gotPlayerServerData = false;
    public bool PlayerServerData => gotPlayerServerData;

    /// <summary>
    /// Reads and writes go straight to playerData, so this throws if no save has been loaded.
    /// </summary>
    public double SavedTime
    {
      get => playerData.savedTime;
      set => playerData.savedTime = value;
    }

    public PersistenceManager()
    {
      // The block list is taken once at construction. Blocks added later are not seen.
      versionUpdateBlocks = VersionUpdateBlockManager.GetVersionUpdateBlocks();
      instance = this;
      TargetSaveFilename = "playerData";
    }

    /// <summary>
    /// Looks up the provider through the service locator on first use and caches it. A null lookup
    /// is retried on the next access.
    /// </summary>
    private DataProvider DataProvider
    {
      get
      {
        if (dataProvider == null)
        {
          dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        return dataProvider;
      }
    }

    public int GetNumPlayerTrophies()
    {
      return playerTrophyData.numTrophy;
    }

    public void CacheTrophyCount(int numTrophy)
    {
      playerTrophyData.numTrophy = numTrophy;
    }

    /// <summary>
    /// Changes only the in-memory summary. The name reaches the server on the next
    /// SaveServerPlayerData.
    /// </summary>
    public void SetKingdomName(string kingdomName)
    {
      playerServerData.kingdomName = kingdomName;
    }

    public bool IsKingdomNameSet()
    {
      return !string.IsNullOrEmpty(playerServerData.kingdomName);
    }

    /// <summary>
    /// Missing callbacks default to the logging handlers. Only the inboxMessageData list is
    /// serialized. Unlike SaveServerPlayerData, this does not check whether the backend is
    /// available first.
    /// </summary>
    public void SavePlayerInboxData(InboxMesssageDataRoot inboxData, Action onSuccess = null, Action<GameBackendServiceException> onFail = null)
    {
      onSuccess = onSuccess ?? OnServerSaveSuccess;
      onFail = onFail ?? OnServerSaveError;

      var serverData = JsonConvert.SerializeObject(inboxData.inboxMessageData);
      MergeKingdomServices.GetGBSPersistenceModule().SetData(INBOX_DATA, serverData, onSuccess, onFail);
    }

    /// <summary>
    /// Sums attackPower over game-object entities that are not clouds or coin bags and that have
    /// combat data. Entities placed on a cell whose footprint is not fully healed are skipped.
    /// Example: knights with power 12 and 8, where the second sits on an unhealed footprint, give
    /// 12. Entities without a grid component, or with a null cell, still count.
    /// </summary>
    public float CalculateHeroValue()
    {
      float TotalValue = 0.0f;

      var knights = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject)
                                                                                    .NoneOf(GameMatcher.Cloud,
                                                                                            GameMatcher.CoinBag));
      if (knights == null)
      {
          return 0;
      }

      var targetKnights = knights.GetEntities();

      foreach (var knight in targetKnights)
      {
          // Reads the cached provider field, not the lazy property, so the property must have been
          // used before this runs.
          var combatDataOfKnight = dataProvider.GetCombatData(knight.gameObject.id);

          if (combatDataOfKnight == null)
          {
              continue;
          }
          else if (knight.hasGrid
              && knight.grid.cell != null
              && !gridController.AreAllCellsInEntityFootprintHealed(knight))
          {
              continue;
          }

         
          TotalValue = TotalValue + combatDataOfKnight.attackPower;
      }

      return TotalValue;
    }

    /// <summary>
    /// Sends the combat records built by GetCombatDataForRemoteSave. There is no backend
    /// availability check and no default callbacks, so null callbacks are passed straight through.
    /// </summary>
    public void SavePlayerCombatData(Action onSuccess = null, Action<GameBackendServiceException> onFail = null)
    {
      var remoteCombatData = GetCombatDataForRemoteSave();
      // we don't include null values because the blob extension cannot handle null values coming in.
      // Without it, only the keys arrive but the values are null, resulting in saving data incorrectly.
      var serverData = JsonConvert.SerializeObject(
          remoteCombatData,
          Formatting.None,
          new JsonSerializerSettings()
          {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore
          });
      MergeKingdomServices.GetGBSPersistenceModule().SetData(COMBAT_DATA, serverData, onSuccess, onFail);
    }

    /// <summary>
    /// Stores the callbacks before the availability check. When the backend is unavailable, the
    /// failure callback runs synchronously, before this method returns.
    /// </summary>
    public void FetchCombatData(Action<List<RemoteCombatData>> onSuccess, Action onFailure)
    {
      onFetchCombatDataFailure = onFailure;
      onFetchCombatDataSuccess = onSuccess;
      if (MergeKingdomServices.GetGameBackendService().IsAvailable)
      {
        GGLogger.GetLogWriter().Info("<color=green>Getting " + COMBAT_DATA + " data</color>");
        MergeKingdomServices.GetGBSPersistenceModule().GetData(COMBAT_DATA, OnFetchCombatDataSuccess, OnFetchCombatDataError);
      }
      else if (onFetchCombatDataFailure != null)
      {
        onFetchCombatDataFailure();
      }
    }

    private void OnFetchCombatDataError(GameBackendServiceException gameBackendServiceException)
    {
      GGLogger.GetLogWriter().Warning("Failed to fetch combat data");
      if (onFetchCombatDataFailure != null)
      {
        onFetchCombatDataFailure();
      }
    }

    /// <summary>
    /// The second argument carries the JSON payload. An empty payload becomes an empty list rather
    /// than null, so success handlers can iterate the result without a null check.
    /// </summary>
    private void OnFetchCombatDataSuccess(string arg1, string arg2)
    {
      combatData = !string.IsNullOrEmpty(arg2) ? JsonConvert.DeserializeObject<List<RemoteCombatData>>(arg2) : new List<RemoteCombatData>();
      if (onFetchCombatDataSuccess != null)
      {
        onFetchCombatDataSuccess(combatData);
      }
    }

    /// <summary>
    /// Refreshes every computed field of the summary before serializing, so the upload always
    /// reflects the current entities. Note that the default-value setting drops zero fields; for
    /// example, a totalHeroValue of 0 is not sent.
    /// </summary>
    public void SaveServerPlayerData(Action onSuccess = null, Action<GameBackendServiceException> onFail = null)
    {
      onSuccess = onSuccess ?? OnServerSaveSuccess;
      onFail = onFail ?? OnServerSaveError;

      playerServerData.keepObjectId = GetPlayerKeepId();
      playerServerData.towers = GetTowerDataForRemoteSave();
      playerServerData.units = GetKnightDataForRemoteSave();
      // Reads the cached provider field directly.
      playerServerData.kingdomLevel = dataProvider.GetPlayerLevel();
      playerServerData.totalHeroValue = CalculateHeroValue();
             
      // we don't include null values because the blob extension cannot handle null values coming in.
      // Without it, only the keys arrive but the values are null, resulting in saving data incorrectly.
      var serverData = JsonConvert.SerializeObject(
          playerServerData,
          Formatting.None,
          new JsonSerializerSettings()
          {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore
          });
      // When the backend is unavailable, the summary is still refreshed in memory, but nothing is
      // sent and neither callback runs.
      if (MergeKingdomServices.GetGameBackendService().IsAvailable)
      {
        GGLogger.GetLogWriter().Info("<color=lightblue> Saving " + PLAYER_DATA + " json: " + serverData + " </color>");
        MergeKingdomServices.GetGBSPersistenceModule().SetData(PLAYER_DATA, serverData, onSuccess, onFail);
      }
    }

    /// <summary>
    /// Backend unavailability is silent, because GetData does nothing and neither handler runs. On
    /// success, the trophy load follows automatically.
    /// </summary>
    public void LoadServerPlayerData()
    {
      GetData(PLAYER_DATA, OnLoadPlayerServerDataSuccess, ErrorOnPlayerLoad);
    }

    /// <summary>
    /// Replaces the cached trophy data with the server's JSON and raises the count to at least 1
    /// before publishing it to the UI. Example: a stored count of 0 becomes 1 and is shown as "+1".
    /// Failures are only logged, and the previous cache is kept.
    /// </summary>
    public void LoadServerTrophyData()
    {
        RemoteMessageController.GetNumPlayerTrophy((gsData) =>
        {
            GGLogger.GetLogWriter().Info("<color=green>Loaded player trophy data: " + gsData.JSON + "</color>");
            playerTrophyData = JsonConvert.DeserializeObject<PlayerTrophyData>(gsData.JSON);
            playerTrophyData.numTrophy = Mathf.Clamp(playerTrophyData.numTrophy, 1, int.MaxValue);
            UIDataContext.instance.SetValue("game.ui.player.trophies", (playerTrophyData.numTrophy < 0 ? string.Empty : "+") + playerTrophyData.numTrophy);
        }, (GameBackendServiceException exception) =>
        {
            GGLogger.GetLogWriter().Info($"<color=orange>{exception.GetBaseException()} Error on player data load 1");
        });
    }

    /// <summary>
    /// Same success path as LoadServerTrophyData, but failures are dropped without logging.
    /// </summary>
    public void LoadServerTrophyDataDebug()
    {
        RemoteMessageController.GetNumPlayerTrophy((gsData) =>
        {
            GGLogger.GetLogWriter().Info("<color=green>Loaded player trophy data: " + gsData.JSON + "</color>");
            playerTrophyData = JsonConvert.DeserializeObject<PlayerTrophyData>(gsData.JSON);
            playerTrophyData.numTrophy = Mathf.Clamp(playerTrophyData.numTrophy, 1, int.MaxValue);
            UIDataContext.instance.SetValue("game.ui.player.trophies", (playerTrophyData.numTrophy < 0 ? string.Empty : "+") + playerTrophyData.numTrophy);
        }, (GameBackendServiceException exception) =>
        {
        }); 
    }

    /// <summary>
    /// Returns the id of the first KEEP entity with a grid component whose footprint is fully
    /// healed. Knights, clouds and coin bags are excluded by the matcher. Returns an empty string
    /// when there is no such keep, and the default-value setting then leaves keepObjectId out of
    /// the upload.
    /// </summary>
    private string GetPlayerKeepId()
    {
      var keepGroup = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid)
                                                                                .NoneOf(GameMatcher.Knight,
                                                                                        GameMatcher.Cloud,
                                                                                        GameMatcher.CoinBag));
      if (keepGroup == null)
      {
        return "";
      }

      var keeps = keepGroup.GetEntities();
      foreach (var keep in keeps)
      {
        if (keep.gameObject.type != GameObjectType.KEEP || !gridController.AreAllCellsInEntityFootprintHealed(keep))
        {
          continue;
        }
        return keep.gameObject.id;
      }

      return "";
    }
    /// <summary>
    /// Collects the ids of every entity of the given type that is not a cloud or coin bag. Entities
    /// on an unhealed footprint are left out. Duplicates are kept, one entry per entity.
    /// </summary>
    private List<string> GetPlayerObjectsOfType(GameObjectType targetType)
    {
      var listOfObjectsOfType = new List<string>();
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject)
                                                                                .NoneOf(GameMatcher.Cloud,
                                                                                        GameMatcher.CoinBag));
      if (objects == null)
      {
        return listOfObjectsOfType;
      }

      var targetObjects = objects.GetEntities();
      foreach (var objInFilter in targetObjects)
      {
        if(objInFilter.gameObject.type != targetType)
        {
            continue;
        }
        if(objInFilter.hasGrid && objInFilter.grid.cell != null && !gridController.AreAllCellsInEntityFootprintHealed(objInFilter))
        {
            continue;
        }
        listOfObjectsOfType.Add(objInFilter.gameObject.id);
      }

      return listOfObjectsOfType;
    }

    /// <summary>
    /// Both CASTLE_PIECE and DESTROYED_CASTLE_PIECE entities are reported by the id of the
    /// CASTLE_PIECE definition with the same level. For example, a destroyed piece at level 3
    /// uploads the level-3 castle piece id.
    /// </summary>
    private List<string> GetTowerDataForRemoteSave()
    {
        var listOfTowers = new List<string>();
        var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject)
                                                                                  .NoneOf(GameMatcher.Cloud,
                                                                                          GameMatcher.CoinBag));
      if (objects == null)
      {
        return listOfTowers;
      }

      var castlePieceArray = objects.GetEntities();
      foreach (var objInFilter in castlePieceArray)
      {
            if (objInFilter.gameObject.type != GameObjectType.CASTLE_PIECE && objInFilter.gameObject.type != GameObjectType.DESTROYED_CASTLE_PIECE)
            {
              continue;
            }

            if(objInFilter.hasGrid && objInFilter.grid.cell != null && !gridController.AreAllCellsInEntityFootprintHealed(objInFilter))
            {
                continue;
            }

            // Find returns null when no definition matches the level, so a castle-piece definition
            // must exist for every level present on the map.
            var objectID = dataProvider.GetObjects(GameObjectType.CASTLE_PIECE).Find(o => o.level == objInFilter.gameObject.level).id;
            listOfTowers.Add(objectID);
      }

      return listOfTowers;
    }

    /// <summary>
    /// Records the harvestersId of every entity with a hut component, skipping those on an unhealed
    /// footprint. Two huts with the same harvester id produce two identical entries.
    /// </summary>
    private List<string> GetKnightDataForRemoteSave()
    {
        var listOfUnits = new List<string>();
        var hutsGroup = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject)
                                                                                .NoneOf(GameMatcher.Cloud,
                                                                                        GameMatcher.CoinBag));
        if (hutsGroup == null)
        {
            return listOfUnits;
        }

        var huts = hutsGroup.GetEntities();
        foreach (var hutInScene in huts)
        {
            if(hutInScene.hasGrid && hutInScene.grid.cell != null && !gridController.AreAllCellsInEntityFootprintHealed(hutInScene))
            {
                continue;
            }

            if (hutInScene.hasHut)
            {
                listOfUnits.Add(hutInScene.hut.harvestersId);
            }
        }

      return listOfUnits;
    }

    /// <summary>
    /// The first group only serves as an early exit. The records themselves come from every entity
    /// with Hut, GearHolder and HeroLevel, with no cloud, coin bag or footprint filtering.
    /// </summary>
    private List<RemoteCombatData> GetCombatDataForRemoteSave()
    {
      var objectGroup = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject)
                                                                                .NoneOf(GameMatcher.Cloud,
                                                                                        GameMatcher.CoinBag));
      var listOfData = new List<RemoteCombatData>();
      if (objectGroup == null)
      {
        return listOfData;
      }

      var knightEntities = Pools.sharedInstance.game.GetEntities(
          Entitas.Matcher.AllOf(GameMatcher.Hut, GameMatcher.GearHolder, GameMatcher.HeroLevel));


      foreach (var knight in knightEntities)
      {
        var rData = new RemoteCombatData();
        // The hut's harvester id serves as the record id, and uniqueId tells apart entities that
        // share that id.
        rData.id = knight.hut.harvestersId;
        rData.uniqueId = knight.gameObject.uniqueId;
        rData.equipmentIds = knight.gearHolder.GetAllGearsId();
        rData.experience = knight.heroLevel.experience;
        rData.promotionLevel = knight.heroLevel.promotionLevel;
        rData.starLevel = knight.heroLevel.starLevel;
        listOfData.Add(rData);
      }

      return listOfData;
    }

    private void OnServerSaveSuccess()
    {
      GGLogger.GetLogWriter().Info("Server save data success.");
    }

    private void OnServerSaveError(GameBackendServiceException ex)
    {
      GGLogger.GetLogWriter().Critical(ex.Message);
    }

    public bool IsDataLoadComplete()
    {
      return isPlayerDataLoaded;
    }

    /// <summary>
    /// When the backend is unavailable, nothing is logged and neither callback runs, so callers
    /// waiting on a callback get no answer.
    /// </summary>
    private void GetData(string key, Action<string, string> success = null, Action<GameBackendServiceException> onError = null)
    {
      if (MergeKingdomServices.GetGameBackendService().IsAvailable)
      {
        GGLogger.GetLogWriter().Info("<color=green>Getting " + key + " data</color>");
        MergeKingdomServices.GetGBSPersistenceModule().GetData(key, success, onError);
      }
    }

    /// <summary>
    /// The flag is set before deserializing, so it stays true even if the JSON cannot be parsed. If
    /// the deserialized summary is null, SetupPlayer later replaces it with a fresh object.
    /// </summary>
    private void OnLoadPlayerServerDataSuccess(string arg1, string arg2)
    {
      gotPlayerServerData = true;
      GGLogger.GetLogWriter().Info("<color=green>Loaded player data: " + arg2 + "</color>");
      playerServerData = JsonConvert.DeserializeObject<PlayerServerData>(arg2);

      LoadServerTrophyData();
    }

    /// <summary>
    /// Starts DoLocalDataLoad without awaiting it, so this returns before the load finishes.
    /// Callers should poll IsDataLoadComplete.
    /// </summary>
    public void SetupPlayer()
    {
      if (playerServerData == null)
      {
        playerServerData = new PlayerServerData();
      }
      DoLocalDataLoad();
    }


    private void ErrorOnPlayerLoad(GameBackendServiceException obj)
    {
        GGLogger.GetLogWriter().Info($"<color=orange>{obj.GetBaseException()} Error on player data load 2");
    }

    /// <summary>
    /// The order matters. App settings are read first because LoadPlayerData consults
    /// hasSaveInstance to tell a lost save from a first install. The save is then loaded,
    /// normalized, registered with the provider and upgraded. Only after that is it marked loaded
    /// and backed up. The returned task yields null when the save could not be read.
    /// </summary>
    public async Task<PlayerData> DoLocalDataLoad()
    {
      gameAppSettings = LoadGameAppSettings(GetAppSettingsPath());

      playerData = await LoadPlayerData();
      if (playerData != null)
      {
        // Normalizes values read from disk. The cached trophy count is raised to at least 1, and
        // soft currency is rounded up; for example, 10.2 becomes 11.
        playerData.cachedTrophies = Mathf.Clamp(playerData.cachedTrophies, 1, int.MaxValue);
        playerData.playerSoftCurrency = Math.Ceiling(playerData.playerSoftCurrency);

        // Registers the data before the version blocks run, because the blocks receive the
        // provider and this manager.
        DataProvider.AddData(DataProvider.PLAYER_DATA, playerData);

        // checks if player save data needs to be updated
        foreach (var vub in versionUpdateBlocks)
        {
          // Each block decides for itself from the save's version and the running app version.
          // Blocks that do not apply are skipped without side effects.
          if (!vub.ShouldExecute(playerData.saveVersion, VersionManager.APP_VERSION))
            continue;

          bool didResetPlayerData = false;
          vub.Execute(DataProvider, this, out didResetPlayerData);
          DidResetPlayerData = DidResetPlayerData || didResetPlayerData;
        }

        // reload player data after version update blocks have been executed
        if (DidResetPlayerData)
        {
          playerData = await LoadPlayerData();
          if (playerData == null)
          {
            // When the reloaded file is empty, the backup for this app version replaces it and a
            // new, unawaited load is started. Whatever playerData holds at this moment is
            // returned.
            if (LoadBackupFile())
            {
              SetupPlayer();
            }
            return playerData;
          }

          DataProvider.AddData(DataProvider.PLAYER_DATA, playerData);
        }

        isPlayerDataLoaded = true;

        // Produces TargetSaveFilename_backup_<APP_VERSION>.json, the exact name LoadBackupFile
        // looks for. It is taken after the version blocks, so the backup matches the current app
        // version.
        BackupPlayerData("backup_" + VersionManager.APP_VERSION);
      }
      else
      {
        // Reached when the save file had empty contents. If no backup exists either, null is
        // returned and the data is never marked loaded.
        if (LoadBackupFile())
        {
          SetupPlayer();
        }
      }

      return playerData;
    }

    /// <summary>
    /// Copies this app version's backup over the main save file. The existing target is deleted
    /// first because File.Copy without overwrite throws when the destination exists. Returns false
    /// and leaves the save untouched when no backup exists.
    /// </summary>
    bool LoadBackupFile()
    {
      var backupFileName = $"{TargetSaveFilename}_backup_{VersionManager.APP_VERSION}.json";
      string saveFilePath = Path.Combine(Application.persistentDataPath, backupFileName);
      if (File.Exists(saveFilePath))
      {
        var targetFilePath = GetPlayerSavePath();
        if (File.Exists(targetFilePath))
        {
          File.Delete(targetFilePath);
        }
        File.Copy(saveFilePath, targetFilePath);
        GGLogger.GetLogWriter().Info($"COPY BACKUP from path {saveFilePath} to {targetFilePath}");
        GameTracker.TrackBackupRecovered();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Skipped silently when the backend is unavailable. Update retries on its next interval.
    /// </summary>
    public void FetchInboxData()
    {
      if (MergeKingdomServices.GetGameBackendService().IsAvailable)
      {
        GGLogger.GetLogWriter().Info("<color=green>Getting " + INBOX_DATA + " data</color>");
        MergeKingdomServices.GetGBSPersistenceModule().GetData(INBOX_DATA, OnFetchInboxSuccess, OnFetchInboxError);
      }
    }

    private void OnFetchInboxError(GameBackendServiceException gameBackendServiceException)
    {
      GGLogger.GetLogWriter().Warning("Failed to fetch inbox");
    }

    /// <summary>
    /// An empty payload becomes an empty list. A deferred save is then requested, so the next
    /// scheduled write follows the fetch.
    /// </summary>
    private void OnFetchInboxSuccess(string arg1, string arg2)
    {
      inboxData = !string.IsNullOrEmpty(arg2) ? JsonConvert.DeserializeObject<List<InboxMessageData>>(arg2) : new List<InboxMessageData>();
      SavePlayerData();
    }

    #region CUSTOM_SAVE_METHODS

    /// <summary>
    /// A negative static target, which is the default of -1, falls back to the game config's
    /// default level. LoadPlayerGameHelper can override it.
    /// </summary>
    private int GetTargetLevelNum()
    {
      return targetLevelNum < 0 ? DataProvider.GetGameConfig().defaultLevelNum : targetLevelNum;
    }

    /// <summary>
    /// Runs three independent timers. While the game is not paused, the idle branch keeps
    /// requesting saves, which produces a write roughly every SAVE_WAIT_TIME seconds. Trace: at t=0
    /// a save is requested for t=5; at t=5 it is written; the next frame requests another for about
    /// t=10. A timeScale of 0 stops both save branches, but the inbox timer uses
    /// TimeController.time and keeps running.
    /// </summary>
    public void Update()
    {
      if (!playerDataDirty && Time.timeScale > 0 && Time.time >= nextIdleSaveWriteTime)
      {
        SavePlayerData();
        nextIdleSaveWriteTime = Time.time + 1f;
      }

      if (Time.timeScale > 0 && playerDataDirty && Time.time >= nextPlayerDataWriteTime)
      {
        GGLogger.GetLogWriter().Info("Trying to write player data");
        // The save task is not awaited. The dirty flag is cleared right away, so a request made
        // during the write schedules a new one.
        OnSavePlayerData(VersionManager.APP_VERSION);
        playerDataDirty = false;
      }

      if (TimeController.time >= nextInboxFetchTime)
      {
        FetchInboxData();
        nextInboxFetchTime = TimeController.time + inboxFetchWaitTime;
      }
    }

    /// <summary>
    /// Post-increment returns the current counter and stores the next value. For example, currObjId
    /// 7 returns 7 and leaves 8. Without player data it returns 1 every time and stores nothing.
    /// </summary>
    public int GetNextObjId()
    {
      if (playerData == null)
      {
        return 1;
      }

      return playerData.currObjId++;
    }

    /// <summary>
    /// Copies the main save to TargetSaveFilename_&lt;version&gt;.json, overwriting any earlier
    /// copy with that name. File.Copy throws if the main save does not exist.
    /// </summary>
    public void BackupPlayerData(string version)
    {
      string olderSave = GetPlayerSavePath();
      string backupFileName = TargetSaveFilename + "_" + version + ".json";
      string backupFilePath = Path.Combine(Application.persistentDataPath, backupFileName);
      File.Copy(olderSave, backupFilePath, true);

      GGLogger.GetLogWriter().Info($"BACKUP SAVE FILE at {olderSave} with name {backupFileName}");
    }

    public static string GetPlayerSavePath()
    {
      var saveFile = TargetSaveFilename + ".json";
      return Path.Combine(Application.persistentDataPath, saveFile);
    }

    public static string GetAppSettingsPath()
    {
      var appSettingsFile = "mk_app_settings.json";
      return Path.Combine(Application.persistentDataPath, appSettingsFile);
    }

    /// <summary>
    /// Lists every .json file in the persistent folder without its extension. This includes the app
    /// settings file and the backups, not just player saves.
    /// </summary>
    public List<string> GetSaveFileList()
    {
      var returnList = new List<string>();
      DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
      FileInfo[] info = dir.GetFiles("*.json");
      foreach (FileInfo f in info)
      {
        string fname = f.Name;
        returnList.Add(Path.GetFileNameWithoutExtension(fname));
      }

      return returnList;
    }

    public bool HasSaveFile()
    {
      var savePath = GetPlayerSavePath();
      return File.Exists(savePath);
    }

    /// <summary>
    /// Throws if cameraData was never filled in, for example in a save that has not recorded a
    /// camera position.
    /// </summary>
    public Vector3 GetLastSavedCameraPos()
    {
      return new Vector3(playerData.cameraData.x, playerData.cameraData.y, playerData.cameraData.z);
    }

    /// <summary>
    /// File.Delete does not throw for a missing file. Clearing playerData makes the next
    /// OnSavePlayerData build a fresh PlayerData.
    /// </summary>
    public void DeletePlayerSave()
    {
      var savePath = GetPlayerSavePath();
      File.Delete(savePath);

      playerData = null;
    }

    /// <summary>
    /// A static read-modify-write on the save file that does not touch the in-memory playerData, so
    /// a later save from memory overwrites this change. Because of the default-value setting, a
    /// progression of 0 is left out of the file and reads back as the type's default. A missing
    /// file throws.
    /// </summary>
    public static void ClearPlayerCampaignProgression()
    {
      var saveFilePath = Path.Combine(Application.persistentDataPath, "playerData.json");
      PlayerData pd = null;
      using (var reader = new StreamReader(saveFilePath, System.Text.Encoding.UTF8))
      {
        //Read the json from the stream
        var json = reader.ReadToEnd();

        pd = JsonConvert.DeserializeObject<PlayerData>(json);
        pd.campaignProgression = 0;
      }

      if (pd != null)
      {
        // we don't include null values because the blob extension cannot handle null values coming in.
        // Without it, only the keys arrive but the values are null, resulting in saving data incorrectly.
        var sd = JsonConvert.SerializeObject(
            pd,
            Formatting.None,
            new JsonSerializerSettings()
            {
              NullValueHandling = NullValueHandling.Ignore,
              DefaultValueHandling = DefaultValueHandling.Ignore
            });
        using (var writer = new StreamWriter(saveFilePath))
        {
          writer.Write(sd);
        }
      }
    }

    /// <summary>
    /// Returns true after writing. The false branch is only reached if deserialization yields null,
    /// but in that case the level assignment above throws first.
    /// </summary>
    public static bool SetPlayerDungeonCampaignProgression(int level)
    {
      var saveFilePath = Path.Combine(Application.persistentDataPath, "playerData.json");
      PlayerData pd = null;
      using (var reader = new StreamReader(saveFilePath, System.Text.Encoding.UTF8))
      {
        //Read the json from the stream
        var json = reader.ReadToEnd();

        pd = JsonConvert.DeserializeObject<PlayerData>(json);
        pd.playerDungeonCampaignData.dungeonCampaignLevel = level;
      }

      if (pd != null)
      {
        // we don't include null values because the blob extension cannot handle null values coming in.
        // Without it, only the keys arrive but the values are null, resulting in saving data incorrectly.
        var sd = JsonConvert.SerializeObject(
            pd,
            Formatting.None,
            new JsonSerializerSettings()
            {
              NullValueHandling = NullValueHandling.Ignore,
              DefaultValueHandling = DefaultValueHandling.Ignore
            });
        using (var writer = new StreamWriter(saveFilePath))
        {
          writer.Write(sd);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Throws if the file is missing or the dungeon campaign data is null.
    /// </summary>
    public static int GetPlayerDungeonCampaignProgression()
    {
      var saveFilePath = Path.Combine(Application.persistentDataPath, "playerData.json");
      PlayerData pd = null;
      using (var reader = new StreamReader(saveFilePath, System.Text.Encoding.UTF8))
      {
        //Read the json from the stream
        var json = reader.ReadToEnd();

        pd = JsonConvert.DeserializeObject<PlayerData>(json);
        return pd.playerDungeonCampaignData.dungeonCampaignLevel;
      }
    }

    /// <summary>
    /// Errors are logged rather than thrown, so callers cannot tell whether the delete succeeded.
    /// </summary>
    public static void DeletePlayerSaveHelper()
    {
      var saveFilePath = Path.Combine(Application.persistentDataPath, "playerData.json");
      try
      {
        if (File.Exists(saveFilePath))
        {
          File.Delete(saveFilePath);
          GGLogger.GetLogWriter().Info("Success: deleted player save at location: " + saveFilePath);
        }
        else
        {
          GGLogger.GetLogWriter().Info("Error: file does not exist: " + saveFilePath);
        }
      }
      catch (Exception e)
      {
        GGLogger.GetLogWriter().Info(e.Message);
      }
    }

    /// <summary>
    /// Tries the delete up to three times. After the first successful delete, the remaining passes
    /// log that the file does not exist. An exception stops the loop and is only logged.
    /// </summary>
    public static void DeleteAppSettingsHelper()
    {
      var saveFilePath = GetAppSettingsPath();
      try
      {
        for (var i = 0; i < 3; ++i)
        {
          if (File.Exists(saveFilePath))
          {
            File.Delete(saveFilePath);
            GGLogger.GetLogWriter().Info("Success: deleted player save at location: " + saveFilePath);
          }
          else
          {
            GGLogger.GetLogWriter().Info("Error: file does not exist: " + saveFilePath);
          }
        }
      }
      catch (Exception e)
      {
        GGLogger.GetLogWriter().Info(e.Message);
      }
    }

    /// <summary>
    /// Forces an immediate write of the live state to the given path through the static instance.
    /// The app settings path is left at its default.
    /// </summary>
    public static void SavePlayerGameHelper(string path)
    {
      instance.SavePlayerData(true, path);
    }

    public static bool HasLevelNum(int levelNum)
    {
      return ServiceLocator.Instance.GetService<TiledDataManager>().HasTiledTileMap(levelNum);
    }

    private static int targetLevelNum = -1;

    /// <summary>
    /// Stores the level for GetTargetLevelNum before loading. Note that the default of 0 replaces
    /// the -1 fallback, so any later default map uses level 0 instead of the config default. The
    /// load is started and not awaited.
    /// </summary>
    public static void LoadPlayerGameHelper(string path, bool forceFreshLoad = false, int targetLevelNum = 0)
    {
      PersistenceManager.targetLevelNum = targetLevelNum;

      instance.LoadPlayerData(forceFreshLoad);
    }

    /// <summary>
    /// Sends empty destroyed-knight and destroyed-tower lists. Both results are only logged.
    /// </summary>
    public void ResetPlayerServerData()
    {
      RemoteMessageController.SendDestroyedKnights(new List<string>(),
          (data) => { GGLogger.GetLogWriter().Info("Reset player server data"); }, (exception) => { GGLogger.GetLogWriter().Info(exception.Message); });
      RemoteMessageController.SendDestroyedTowers(new List<string>(),
          (data) => { GGLogger.GetLogWriter().Info("Reset player server data"); }, (exception) => { GGLogger.GetLogWriter().Info(exception.Message); });
    }

    /// <summary>
    /// An existing file is deserialized and returned without updating the gameAppSettings field,
    /// because the local variable shadows it. A missing file yields a new settings object, which is
    /// stored in the field as well as returned.
    /// </summary>
    public Game.Scripts.Data.GameAppSettings LoadGameAppSettings(string path)
    {
      if (File.Exists(path))
      {
        using (var reader = new StreamReader(path, System.Text.Encoding.UTF8))
        {
          //Read the json from the stream
          var json = reader.ReadToEnd();

          var gameAppSettings = JsonConvert.DeserializeObject<Game.Scripts.Data.GameAppSettings>(json);
          return gameAppSettings;
        }
      }

      gameAppSettings = new Game.Scripts.Data.GameAppSettings();
      return gameAppSettings;
    }

    /// <summary>
    /// When there is no save, or a fresh load is forced, a default save is written first and then
    /// read back. Finding no save while the settings say a save existed (hasSaveInstance 1) is
    /// tracked as a lost save file.
    /// </summary>
    public async Task<PlayerData> LoadPlayerData(bool forceFreshLoad = false)
    {
      if (forceFreshLoad || !HasSaveFile())
      {
        if (gameAppSettings?.hasSaveInstance == 1)
        {
          GameTracker.TrackSaveFile("save_data_not_found");
        }

        GGLogger.GetLogWriter().Info("No player data found. Creating.");
        WasFreshInstall = true;
        // Writes the app settings to the real settings path, which marks hasSaveInstance so later
        // launches can detect a missing save.
        await OnSavePlayerData(VersionManager.APP_VERSION, string.Empty, GetAppSettingsPath(), forceFreshLoad);
      }

      playerData = await LoadPlayerDataThread();

      return playerData;
    }

    /// <summary>
    /// Contains no await, so it runs to completion on the calling thread. A missing file throws. An
    /// empty file is tracked and yields null, which lets the callers switch to the backup.
    /// </summary>
    private async Task<PlayerData> LoadPlayerDataThread()
    {
      var saveFilePath = GetPlayerSavePath();
      using (var reader = new StreamReader(saveFilePath, System.Text.Encoding.UTF8))
      {
        //Read the json from the stream
        var json = reader.ReadToEnd();

        if (string.IsNullOrEmpty(json))
        {
          GameTracker.TrackSaveFile("save_data_empty");
          return null;
        }

        playerData = JsonConvert.DeserializeObject<PlayerData>(json);
        return playerData;
      }
    }

    /// <summary>
    /// A forced call writes at once. Otherwise the first request schedules a write SAVE_WAIT_TIME
    /// later, and further requests while one is pending neither add a write nor push the deadline
    /// back.
    /// </summary>
    public void SavePlayerData(bool force = false, string pathOverride = "", string appSettingsPath = "", Action onSaveThreadComplete = null)
    {
      if (force)
      {
        OnSavePlayerData(VersionManager.APP_VERSION, pathOverride, appSettingsPath, false, onSaveThreadComplete);
        return;
      }

      if (playerDataDirty)
      {
        return;
      }

      playerDataDirty = true;
      nextPlayerDataWriteTime = Time.time + SAVE_WAIT_TIME;
    }

    /// <summary>
    /// Builds the snapshot and writes it. A new PlayerData starting at the target level is created
    /// when forced or when none exists. Each call stamps the version and the server time. If the
    /// current world and level already have saved data, it is refreshed from the live entities;
    /// otherwise the default map is generated. Returns null when locked. There is no await, so the
    /// work finishes synchronously.
    /// </summary>
    public async Task<PlayerData> OnSavePlayerData(string versionString, string pathOverride = "", string appSettingsPath = "", bool forceFreshLoad = false, Action onSaveThreadComplete = null)
    {
      if (IsLocked)
      {
        return null;
      }

      var path = string.IsNullOrEmpty(pathOverride) ? GetPlayerSavePath() : pathOverride;

      if (forceFreshLoad || playerData == null)
      {
        playerData = new PlayerData {currLevel = GetTargetLevelNum(), enabledJournal = true};
      }

      playerData.saveVersion = versionString;
      playerData.savedTime = ConnectionManager.GetTime();

      // Once a level has saved data, every later save captures the live entities for it. Default
      // generation happens only for a level that has no saved data yet.
      if (playerData.HasSavedLevel(playerData.currWorld, playerData.currLevel))
      {
        LoadPlayerSavedMap();
      }
      else
      {
        LoadDefaultMap();
      }

      SerializeAndSavePlayerData(path, appSettingsPath, versionString);

      return playerData;
    }

    /// <summary>
    /// Writes the save, then rereads the app settings from disk and sets hasSaveInstance to 1
    /// before writing them back, so the other settings fields are preserved. Both StreamWriters
    /// replace any existing file contents.
    /// </summary>
    private void SerializeAndSavePlayerData(string saveFilePath, string appSettingsPath, string version)
    {
      lock (persistenceLockObject)
      {
        // we don't include null values because the blob extension cannot handle null values coming in.
        // Without it, only the keys arrive but the values are null, resulting in saving data incorrectly.
        var serializedPlayerData = JsonConvert.SerializeObject(
            playerData,
            Formatting.None,
            new JsonSerializerSettings()
            {
              NullValueHandling = NullValueHandling.Ignore,
              DefaultValueHandling = DefaultValueHandling.Ignore
            });
        using (var writer = new StreamWriter(saveFilePath))
        {
          writer.Write(serializedPlayerData);
        }

        var gameAppSettings = LoadGameAppSettings(appSettingsPath);
        gameAppSettings.hasSaveInstance = 1;
        var serializedGameAppSettings = JsonConvert.SerializeObject(
            gameAppSettings,
            Formatting.None,
            new JsonSerializerSettings()
            {
              NullValueHandling = NullValueHandling.Ignore,
              DefaultValueHandling = DefaultValueHandling.Ignore
            });
        using (var writer = new StreamWriter(appSettingsPath))
        {
          writer.Write(serializedGameAppSettings);
        }
      }
    }

    /// <summary>
    /// Copies live entity state into playerData for the current world and level. Each collector
    /// replaces its own slice of the data.
    /// </summary>
    void LoadPlayerSavedMap()
    {
      AddAllPlayerMapObjects(playerData);
      AddAllPlayerMapCellData(playerData);

      AddAllHarvesterObjects(playerData);
      AddAllKnightObjects(playerData);
      AddAllQuestObjects(playerData);
      AddAllLootContainers(playerData);
      AddAllCloudObjects(playerData);
      AddAllMissionObjects(playerData);
      AddAllCoinBagObjects(playerData);
    }

    /// <summary>
    /// Builds the initial level. Map dimensions come from tile map 0, while tile and object ids are
    /// read for the level returned by GetTargetLevelNum. Starting resources are then taken from the
    /// game config, and the feather quantity is set to a fixed value. Object unique ids are drawn
    /// from GetNextObjId in scan order.
    /// </summary>
    void LoadDefaultMap()
    {
      var levelData = MergeKingdomServices.GetTiledDataManager().GetTiledTileMap(0);
      AddAllMapCellData(playerData, levelData);
      AddAllMapObjects(playerData, levelData);
      AddAllKnightMapObjects(playerData, levelData);
      AddAllMapClouds(playerData, levelData);

      var gameConfig = DataProvider.GetData<GameConfig>("game_config");
      playerData.harvesterMaxActions = gameConfig.initialHarvesterMaxActions;
      playerData.harvesterCurrentActions = gameConfig.initialHarvesterActions;
      playerData.starterPackRemainingTime = gameConfig.starterPackTime;
      playerData.currentTokens = gameConfig.maxTokens;
      playerData.playerHardCurrency = gameConfig.initialHardCurrency;
      playerData.currentFeatherQuantity = 10000;
      playerData.AddResource(GameObjectType.WOOD_PILE, 0);
      playerData.rankId = "rank_0";
    }

    /// <summary>
    /// Depends on Camera.main existing when called and stores only its position.
    /// </summary>
    void AddCameraData(PlayerData pd)
    {
      var camPos = Camera.main.gameObject.transform.position;
      pd.cameraData = new VectorAlias {x = camPos.x, y = camPos.y, z = camPos.z};
    }

    /// <summary>
    /// Snapshots every grid cell in row-major order. A 10-row, 12-column grid gives 120 entries,
    /// with cell (i, j) at index i*12+j. Loading relies on this order to match entries back to
    /// cells.
    /// </summary>
    void AddAllPlayerMapCellData(PlayerData pd)
    {
      var pcdArray = new List<PlayerCellData>();
      for (int i = 0; i < gridController.rows; ++i)
      {
        for (int j = 0; j < gridController.columns; ++j)
        {
          Cell c = gridController.GetCell(i, j);
          PlayerCellData pcd = new PlayerCellData(c);
          pcdArray.Add(pcd);
        }
      }
      pd.AddLevelCellData(pd.currWorld, pd.currLevel, pcdArray);
    }

    /// <summary>
    /// Cells come from tile layer 0 in the same row-major order as AddAllPlayerMapCellData. The
    /// dead HP is looked up from each cell's tile type id.
    /// </summary>
    void AddAllMapCellData(PlayerData pd, TiledTileMap levelData)
    {
      var pcdArray = new List<PlayerCellData>();

      int levelNum = GetTargetLevelNum();

      for (int i = 0; i < levelData.height; ++i)
      {
        for (int j = 0; j < levelData.width; ++j)
        {
          PlayerCellData pcd = new PlayerCellData(null);
          pcd.typeId = MergeKingdomServices.GetTiledDataManager().GetTileIDFromTileMap(levelNum, 0, i, j);
          pcd.deadHP = DataProvider.GetDeadHPForTile(pcd.typeId);
          pcdArray.Add(pcd);
        }
      }

      pd.AddLevelCellData(pd.currWorld, pd.currLevel, pcdArray);
    }

    /// <summary>
    /// Captures grid-placed objects, leaving out knights, clouds and coin bags, which are saved
    /// elsewhere. Objects without a cell are skipped. A missing component is stored as a neutral
    /// value; for example, an object without a timed action saves time -1, loops 1 and enabled
    /// true.
    /// </summary>
    void AddAllPlayerMapObjects(PlayerData pd)
    {
      var objectGroup = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid)
                                                                                .NoneOf(GameMatcher.Knight,
                                                                                        GameMatcher.Cloud,
                                                                                        GameMatcher.CoinBag));
      if (objectGroup == null)
      {
        return;
      }

      var objects = objectGroup.GetEntities();
      var pmoArray = new List<PlayerMapObject>();
      foreach (var objInFilter in objects)
      {
        if (objInFilter.grid.cell == null) continue;

        PlayerMapObject pmo = new PlayerMapObject();
        pmo.id = objInFilter.gameObject.id;
        pmo.row = objInFilter.grid.cell.row;
        pmo.col = objInFilter.grid.cell.column;
        pmo.uniqueId = objInFilter.gameObject.uniqueId;
        pmo.currActionTime = (objInFilter.hasTimedAction ? objInFilter.timedAction.targetTime : -1.0f);
        pmo.timeLoops = (objInFilter.hasTimedAction ? objInFilter.timedAction.loops : 1);
        pmo.enableActionTime = (!objInFilter.hasTimedAction || objInFilter.timedAction.enabled);
        pmo.currState = (objInFilter.hasState ? objInFilter.state.stateMachine.GetCurrStateName() : null);
        pmo.containedObjectCount = (objInFilter.hasObjectContainer ? objInFilter.objectContainer.currObjectCount : 0);
        // The recipe's ingredient list is stored by reference, not copied, so it reflects the
        // entity's list at serialization time.
        pmo.ingredients = (objInFilter.hasRecipe ? objInFilter.recipe.ingredients : new List<Ingredient>());
        pmo.recipeCooldown = (objInFilter.hasRecipe ? objInFilter.recipe.cooldown : -1);
        pmo.recipeState = (objInFilter.hasRecipe ? objInFilter.recipe.currentState : RecipeState.ACTIVE);
        pmo.tapSequenceIndex = (objInFilter.hasTapSequenceAction ? objInFilter.tapSequenceAction.index : 0);
        pmo.harvestCharges = (objInFilter.hasHarvestable ? objInFilter.harvestable.harvestCharges : -1);
        pmo.gearSlots = (objInFilter.hasGearHolder ? objInFilter.gearHolder.gearSlots : null);
        pmo.experience = (objInFilter.hasHeroLevel ? objInFilter.heroLevel.experience : 0);
        pmo.promotionLevel = (objInFilter.hasHeroLevel ? objInFilter.heroLevel.promotionLevel : 0);
        pmo.starLevel = (objInFilter.hasHeroLevel ? objInFilter.heroLevel.starLevel : 0);
        pmo.pedestalCharges = (objInFilter.hasHeroPedestal ? objInFilter.heroPedestal.currentCharges : 0);
        pmo.loot = (objInFilter.hasLootContainer ? objInFilter.lootContainer.loot : null);
        pmo.dupeObjectId = (objInFilter.hasDupe ? objInFilter.dupe.dupedObjectId : string.Empty);
        pmo.dupePrice = (objInFilter.hasDupe ? objInFilter.dupe.dupePrice : -1);
        pmo.gemChest30DayValue = (objInFilter.hasGemChest30Day ? objInFilter.gemChest30Day.currentPackValue : -1);
        pmo.gemChest30DayLeft = (objInFilter.hasGemChest30Day ? objInFilter.gemChest30Day.dayLeft : -1);
        pmoArray.Add(pmo);
      }
      pd.AddLevelObjectData(pd.currWorld, pd.currLevel, pmoArray);
    }
    /// <summary>
    /// Requires every harvester with a view to also have position and state components, because
    /// both are read without checks. A missing or non-game-object target is stored as -1.
    /// </summary>
    void AddAllHarvesterObjects(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Harvester, GameMatcher.View));
      if (objects == null)
      {
        return;
      }

      var harvesterObjectArray = objects.GetEntities();
      var psoArray = new List<PlayerHarvesterObject>();
      foreach (var objInFilter in harvesterObjectArray)
      {
        PlayerHarvesterObject pho = new PlayerHarvesterObject();
        pho.id = objInFilter.gameObject.id;
        pho.worldPos = new VectorAlias {x = objInFilter.position.position.x, y = objInFilter.position.position.y, z = objInFilter.position.position.z};
        pho.uniqueId = objInFilter.gameObject.uniqueId;
        pho.homeUniqueId = objInFilter.harvester.hutUniqueId;
        pho.targetUniqueId = objInFilter.harvester.target != null && objInFilter.harvester.target.hasGameObject ? objInFilter.harvester.target.gameObject.uniqueId : -1;
        pho.currState = objInFilter.state.stateMachine.GetCurrStateName();

        psoArray.Add(pho);
      }
      pd.AddHarvesterObjectData(pd.currWorld, pd.currLevel, psoArray);
    }

    /// <summary>
    /// INACTIVE quests are not saved. The actor list is copied, so later changes on the entity do
    /// not alter the stored data.
    /// </summary>
    void AddAllQuestObjects(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Quest, GameMatcher.View));
      if (objects == null)
      {
        return;
      }

      var questArray = objects.GetEntities();
      var psoArray = new List<PlayerQuestObject>();
      foreach (var objInFilter in questArray)
      {
        if (objInFilter.quest.questState == QuestState.INACTIVE)
        {
          continue;
        }

        PlayerQuestObject pqo = new PlayerQuestObject();
        pqo.questId = objInFilter.quest.currQuestId;
        pqo.questState = objInFilter.quest.questState;
        pqo.currUniqueId = objInFilter.gameObject.uniqueId;
        pqo.timeRemaining = objInFilter.quest.remainingTime;
        pqo.currActors = (objInFilter.quest.currActors != null ? new List<long>(objInFilter.quest.currActors) : new List<long>());

        psoArray.Add(pqo);
      }
      pd.AddQuestObjects(pd.currWorld, pd.currLevel, psoArray);
    }

    /// <summary>
    /// Saves only loose containers that have no grid component and hold at least one loot entry.
    /// </summary>
    void AddAllLootContainers(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.LootContainer, GameMatcher.View)
                                                                                .NoneOf(GameMatcher.Grid));
      if (objects == null)
      {
        return;
      }

      var lootArr = objects.GetEntities();
      var lcArray = new List<PlayerLootContainer>();
      foreach (var objInFilter in lootArr)
      {
        // we do not want to save empty loot containers
        if (objInFilter.lootContainer.loot.Count <= 0)
        {
          continue;
        }

        PlayerLootContainer plc = new PlayerLootContainer();
        plc.id = objInFilter.gameObject.id;
        plc.loot = objInFilter.lootContainer.loot;
        plc.worldPos = new VectorAlias {x = objInFilter.position.position.x, y = objInFilter.position.position.y, z = objInFilter.position.position.z};

        lcArray.Add(plc);
      }
      pd.AddLootContainers(pd.currWorld, pd.currLevel, lcArray);
    }

    /// <summary>
    /// Knights flagged excludeFromSave are skipped. Home links are stored as hut unique ids, which
    /// the loader can resolve back to huts.
    /// </summary>
    void AddAllKnightObjects(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Knight, GameMatcher.View));
      if (objects == null)
      {
        return;
      }

      var knightArray = objects.GetEntities();
      var koArray = new List<PlayerKnightObject>();
      foreach (var objInFilter in knightArray)
      {
        if (objInFilter.gameObject.excludeFromSave)
        {
          continue;
        }

        PlayerKnightObject pko = new PlayerKnightObject();
        pko.id = objInFilter.gameObject.id;
        pko.currState = objInFilter.state.stateMachine.GetCurrStateName();
        pko.worldPos = new VectorAlias {x = objInFilter.position.position.x, y = objInFilter.position.position.y, z = objInFilter.position.position.z};
        pko.uniqueId = objInFilter.gameObject.uniqueId;
        pko.homeUniqueId = objInFilter.knight.hutUniqueId;

        koArray.Add(pko);
      }
      pd.AddKnightObjectData(pd.currWorld, pd.currLevel, koArray);
    }

    /// <summary>
    /// Saves every cloud entity, visible or not. Action time and recipe cooldown are always written
    /// as -1.
    /// </summary>
    void AddAllCloudObjects(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(GameMatcher.Cloud);
      if (objects == null)
      {
        return;
      }

      var cloudArray = objects.GetEntities();
      var coArray = new List<PlayerCloudObject>();
      foreach (var objInFilter in cloudArray)
      {
        PlayerCloudObject pco = new PlayerCloudObject();
        pco.id = objInFilter.gameObject.id;
        pco.row = objInFilter.cloud.row;
        pco.col = objInFilter.cloud.col;
        pco.uniqueId = objInFilter.gameObject.uniqueId;
        pco.isVisible = objInFilter.cloud.isVisible;
        pco.castleLevel = objInFilter.cloud.castleLevel;
        pco.currActionTime = -1;
        pco.recipeCooldown = -1;
        coArray.Add(pco);
      }
      pd.AddCloudLevelData(pd.currWorld, pd.currLevel, coArray);
    }

    /// <summary>
    /// Stores each mission's progress state. Note that progressDuration is saved under the name
    /// currentDuration.
    /// </summary>
    void AddAllMissionObjects(PlayerData pd)
    {
      var objects = Entitas.Pools.sharedInstance.game.GetGroup(GameMatcher.Mission);

      if (objects == null)
      {
        return;
      }

      var missionArray = objects.GetEntities();
      var missionDataSoArray = new List<PlayerMissionObject>();
      foreach (var objInFilter in missionArray)
      {
        var missionPso = new PlayerMissionObject();
        missionPso.id = objInFilter.mission.id;
        missionPso.currentState = objInFilter.mission.currentState;
        missionPso.cooldownTime = objInFilter.mission.cooldownTime;
        missionPso.currentGoalCount = objInFilter.mission.currentGoalCount;
        missionPso.currentDuration = objInFilter.mission.progressDuration;

        missionDataSoArray.Add(missionPso);
      }
      pd.AddMissionData(pd.currWorld, pd.currLevel, missionDataSoArray);
    }

    /// <summary>
    /// Only coin bags with a cell are saved, but the call always runs, so an empty list clears the
    /// stored coin bags. heldAmount is cast to int, which drops any fraction; for example, 12.9
    /// becomes 12.
    /// </summary>
    void AddAllCoinBagObjects(PlayerData pd)
    {
      var coinBagEntitiesArray = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.CoinBag, GameMatcher.Grid, GameMatcher.GameObject));
      var PlayerCoinBagObjectArray = new List<PlayerCoinBagObject>();
      if (coinBagEntitiesArray.Length > 0)
      {
        foreach (var entity in coinBagEntitiesArray)
        {
          if (entity.grid.cell != null)
          {
            var pso = new PlayerCoinBagObject();
            pso.id = entity.gameObject.id;
            pso.row = entity.grid.cell.row;
            pso.col = entity.grid.cell.column;
            pso.uniqueId = entity.gameObject.uniqueId;
            pso.heldAmount = (int) entity.coinBag.heldAmount;
            PlayerCoinBagObjectArray.Add(pso);
          }
        }
      }

      pd.AddCoinBagData(pd.currWorld, pd.currLevel, PlayerCoinBagObjectArray);
    }

    /// <summary>
    /// Scans object layer 1 and keeps only KNIGHT definitions. Each knight starts in the first
    /// state of its state list at the tile's row and column. An id with no definition makes the
    /// type check throw.
    /// </summary>
    void AddAllKnightMapObjects(PlayerData pd, BrataRen.MergeKingdom.Data.TiledTileMap levelData)
    {
      var playerKnightArray = new List<PlayerKnightObject>();
      for (int i = 0; i < levelData.height; ++i)
      {
        for (int j = 0; j < levelData.width; ++j)
        {
          // The level is resolved again for every cell, but the static target does not change
          // during the scan.
          var objectID = MergeKingdomServices.GetTiledDataManager().GetObjectIDFromObjectLayer(GetTargetLevelNum(), 1, i, j);
          if (string.IsNullOrEmpty(objectID))
          {
            continue;
          }

          var objectData = DataProvider.GetObject(objectID);
          if (objectData.objectType != GameObjectType.KNIGHT)
          {
            continue;
          }

          AddKnightMapObject(objectData, i, j, playerKnightArray);
        }
      }

      pd.AddKnightObjectData(pd.currWorld, pd.currLevel, playerKnightArray);
    }

    void AddKnightMapObject(ObjectDataVO objectData, int row, int col, List<PlayerKnightObject> pko)
    {
      PlayerKnightObject poKnight = new PlayerKnightObject();
      poKnight.id = objectData.id;
      poKnight.currState = objectData.stateList[0];
      poKnight.row = row;
      poKnight.col = col;
      pko.Add(poKnight);
    }

    /// <summary>
    /// The complement of AddAllKnightMapObjects over the same layer. Every non-knight object gets a
    /// fresh unique id, so the ids follow the row-by-row scan order.
    /// </summary>
    void AddAllMapObjects(PlayerData pd, BrataRen.MergeKingdom.Data.TiledTileMap levelData)
    {
      var pmoArray = new List<PlayerMapObject>();
      for (int i = 0; i < levelData.height; ++i)
      {
        for (int j = 0; j < levelData.width; ++j)
        {
          var objectID = MergeKingdomServices.GetTiledDataManager().GetObjectIDFromObjectLayer(GetTargetLevelNum(), 1, i, j);
          if (string.IsNullOrEmpty(objectID))
          {
            continue;
          }

          var objectData = DataProvider.GetObject(objectID);
          if (objectData.objectType == GameObjectType.KNIGHT)
          {
            continue;
          }

          AddMapObject(objectID, i, j, pmoArray);
        }
      }

      pd.AddLevelObjectData(pd.currWorld, pd.currLevel, pmoArray);
    }

    /// <summary>
    /// Every cell gets a cloud. A cell with no entry on object layer 2 gets an invisible "cloud_0",
    /// and a cell with an entry gets that id and is visible. On a 3-by-3 map with two entries, that
    /// gives nine clouds, two of them visible.
    /// </summary>
    void AddAllMapClouds(PlayerData pd, BrataRen.MergeKingdom.Data.TiledTileMap levelData)
    {
      var coArray = new List<PlayerCloudObject>();
      for (int i = 0; i < levelData.height; ++i)
      {
        for (int j = 0; j < levelData.width; ++j)
        {
          var isVisible = false;
          var objectID = MergeKingdomServices.GetTiledDataManager().GetObjectIDFromObjectLayer(GetTargetLevelNum(), 2, i, j);
          isVisible = !string.IsNullOrEmpty(objectID);
          objectID = string.IsNullOrEmpty(objectID) ? "cloud_0" : objectID;

          var castleLevel = MergeKingdomServices.GetTiledDataManager().GetCastleLevelFromObjectLayer(GetTargetLevelNum(), 2, i, j);
          AddCloudObject(objectID, i, j, castleLevel, coArray, isVisible);
        }
      }

      pd.AddCloudLevelData(pd.currWorld, pd.currLevel, coArray);
    }

    void AddMapObject(string objectId, int row, int col, List<PlayerMapObject> pmo)
    {
      PlayerMapObject po = new PlayerMapObject();
      po.id = objectId;
      po.row = row;
      po.col = col;
      po.enableActionTime = true;
      // Each call advances the counter in playerData, so the ids stay unique within the save.
      po.uniqueId = GetNextObjId();
      pmo.Add(po);
    }

    void AddCloudObject(string objectId, int row, int col, int castleLevel, List<PlayerCloudObject> pco, bool isVisible)
    {
      PlayerCloudObject po = new PlayerCloudObject();
      po.id = objectId;
      po.row = row;
      po.col = col;
      po.uniqueId = GetNextObjId();
      po.castleLevel = castleLevel;
      po.isVisible = isVisible;
      pco.Add(po);
    }

    /// <summary>
    /// Reads the tile map for the save's current level. It throws if no save has been loaded.
    /// </summary>
    public TiledTileMap GetPlayerLevelData()
    {
      return MergeKingdomServices.GetTiledDataManager().GetTiledTileMap(playerData.currLevel);
    }

    /// <summary>
    /// These accessors read or replace only the slice for the current world and level.
    /// </summary>
    public List<PlayerMapObject> GetPlayerMapObjects()
    {
      return playerData.GetPlayerMapObjects(playerData.currWorld, playerData.currLevel);
    }

    public void SetPlayerMapObjects(List<PlayerMapObject> mapObjects)
    {
      playerData.AddLevelObjectData(playerData.currWorld, playerData.currLevel, mapObjects);
    }

    public List<PlayerCellData> GetPlayerCellData()
    {
      return playerData.GetPlayerCellData(playerData.currWorld, playerData.currLevel);
    }

    public List<PlayerHarvesterObject> GetPlayerHarvesterObjects()
    {
      var harvesterObjects = playerData.GetPlayerHarvesterObjects(playerData.currWorld, playerData.currLevel);
      return harvesterObjects;
    }

    public List<PlayerKnightObject> GetPlayerKnightObjects()
    {
      return playerData.GetPlayerKnightObjects(playerData.currWorld, playerData.currLevel);
    }

    public void SetPlayerKnightObjects(List<PlayerKnightObject> knights)
    {
      playerData.AddKnightObjectData(playerData.currWorld, playerData.currLevel, knights);
    }

    public List<PlayerQuestObject> GetPlayerQuestObjects()
    {
      return playerData.GetPlayerQuestObjects(playerData.currWorld, playerData.currLevel);
    }

    public List<PlayerLootContainer> GetPlayerLootContainers()
    {
      return playerData.GetPlayerLootContainers(playerData.currWorld, playerData.currLevel);
    }

    public List<PlayerCloudObject> GetPlayerCloudObjects()
    {
      return playerData.GetPlayerCloudObjects(playerData.currWorld, playerData.currLevel);
    }

    public List<PlayerMissionObject> GetPlayerMissionObjects()
    {
      return playerData.GetPlayerMissionbjects(playerData.currWorld, playerData.currLevel);
    }

    public List<PlayerCoinBagObject> GetPlayerCoinBagObjects()
    {
      return playerData.GetPlayerCoinBagObjects(playerData.currWorld, playerData.currLevel);
    }
    #endregion

    /// <summary>
    /// Pushes the first inbox fetch back one full interval. Without this call, the first Update
    /// fetches at once.
    /// </summary>
    public void Awake()
    {
      nextInboxFetchTime = TimeController.time + inboxFetchWaitTime;
    }

    public void Start()
    {
    }

    public void Destroy()
    {
    }
  }
}
