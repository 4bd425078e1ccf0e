/*
 * Keeps the local list of damaged towers in step with the server and reports heals back to it. The
 * constructor subscribes to ObjectFactory.OnDestroyEntity, so it listens before Initialize runs.
 * Initialize fetches the server's damaged-tower ids, spawns a destroyed version of each tower that
 * the local PlayerData has not yet recorded, and saves. When a destroyed castle piece entity is
 * removed, the matching castle piece id leaves the local list, and a coroutine sends the heal to
 * the server once the backend is ready.
 */
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

using Entitas;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services.GameBackend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrataRen.MergeKingdom.Controllers
{
    /// <summary>
    /// Ids may repeat, and each copy is counted separately when the lists are reconciled with local
    /// data.
    /// </summary>
    [Serializable]
    public class PlayerDamageData
    {
        public List<string> damagedTowers = new List<string>();
        public List<string> damagedKnights = new List<string>();
    }

    public class TowerHealController : IInitializeSystem
    {
        DataProvider dataProvider;
        IPersistencyService dataStore;
        WorldController worldController;
        ActionController actionController;
        PersistenceManager persistenceManager;

        public TowerHealController(WorldController worldController, ActionController actionController, PersistenceManager persistenceManager)
        {
            ObjectFactory.OnDestroyEntity += HealDestroyedTower;

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
            this.worldController = worldController;
            this.actionController = actionController;
            this.persistenceManager = persistenceManager;
        }

        public void Initialize()
        {
            LoadDamagedTowers();
        }

        public void LoadDamagedTowers()
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            RemoteMessageController.GetLocalPlayerDamagedTower(gsData =>
            {
                PlayerDamageData playerCloudDamageData = JsonConvert.DeserializeObject<PlayerDamageData>(gsData.JSON);
                // Holds the distinct ids in first-seen order, so each id is reconciled only once
                // below.
                List<string> uniqueTowerIds = new List<string>();
                foreach(string towerId in playerCloudDamageData.damagedTowers)
                {
                    if (!uniqueTowerIds.Contains(towerId))
                    {
                        uniqueTowerIds.Add(towerId);
                    }
                }

                List<string> remainingDamagedTowers = new List<string>();
                foreach (string towerId in uniqueTowerIds)
                {
                    // Only the surplus of cloud copies over local copies is new: cloud [a, a, b]
                    // against local [a] yields [a, b]. A surplus of zero or less adds nothing.
                    int localPlayerCopiesCount = playerData.damagedTowers.FindAll(t => t.Equals(towerId)).Count;
                    int cloudPlayerCopiesCount = playerCloudDamageData.damagedTowers.FindAll(t => t.Equals(towerId)).Count;
                    for(int i=0; i< (cloudPlayerCopiesCount - localPlayerCopiesCount); i++)
                    {
                        remainingDamagedTowers.Add(towerId);
                    }
                }

                foreach (string towerId in remainingDamagedTowers)
                {
                    ActionData spawnDestroyedTower = new ActionData();
                    spawnDestroyedTower.type = ActionType.SPAWN;
                    spawnDestroyedTower.resultCount = 1;
                    spawnDestroyedTower.id = "destroy_tower";
                    spawnDestroyedTower.resultId = "destroyed_" + towerId;
                    spawnDestroyedTower.destroyTrigger = true;
                    // Only the first scene entity with that id receives the spawn. Ids with no
                    // entity in the scene are still added to the local list below.
                    List<Entity> listOfEntities = worldController.GetEntitiesInSceneFast(towerId);
                    if (listOfEntities.Count > 0)
                    {
                        Entity castle = listOfEntities[0];
                        actionController.HandleAction(spawnDestroyedTower, castle.grid.cell.row, castle.grid.cell.column, castle.GetPosition(), castle);
                    }
                }
                // Recording the new copies locally means a later load counts them as already seen.
                playerData.damagedTowers.AddRange(remainingDamagedTowers);
                persistenceManager.SavePlayerData();
            }, exception =>
            {
                Debug.LogError(exception.Message);
            });
        }

        private void HealDestroyedTower(Entity destroyed)
        {
            if (destroyed.hasGameObject)
            {
                if (destroyed.gameObject.type.Equals(GameObjectType.DESTROYED_CASTLE_PIECE))
                {
                    int level = destroyed.gameObject.level;
                    // Maps the destroyed piece to its intact CASTLE_PIECE by level. List.Remove
                    // then drops only one copy of that id.
                    string castlePieceId = dataProvider.GetObjects(GameObjectType.CASTLE_PIECE).Find(o => o.level == level).id;
                    PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
                    playerData.damagedTowers.Remove(castlePieceId);
                    // The server call runs as a coroutine so it can wait for authentication, while
                    // the local save happens right away.
                    SceneAttachment.AttachCoroutine(SetTowerHealed(castlePieceId));
                    persistenceManager.SaveServerPlayerData();
                }
            }
        }

        private IEnumerator SetTowerHealed(string castlePieceId)
        {
            // Polls every half second of real time, unaffected by timeScale, until the backend is
            // both available and authenticated.
            while (!MergeKingdomServices.GetGameBackendService().IsAvailable || !MergeKingdomServices.GetGameBackendService().IsAuthenticated)
            {
                yield return new WaitForSecondsRealtime(0.5f);
            }
            
            string playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            List<string> towerIds = new List<string>();
            towerIds.Add(castlePieceId);

            // Sends a one-element list holding the healed piece's id.
            RemoteMessageController.SetTowersHealed(playerId, towerIds, gsData =>
            {
                Debug.Log("Successfully healed " + castlePieceId);
            }, exception =>
            {
                Debug.LogError(exception.Message + " will retry");
            });
        }
    }
}
