/*
 * Reports knights as healed to the game backend. Initialize subscribes to
 * ObjectFactory.OnDestroyEntity. When an empty knight hut entity is destroyed, its context UI is
 * removed, the knight object of the same level is looked up, and a coroutine waits for the backend
 * before sending that knight's id.
 */
using Entitas;
using BrataRen.Framework;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GameBackend;
using System;
using GameSparks.Core;
using BrataRen.MergeKingdom.Controllers.Grid;
using System.Collections;
using System.Collections.Generic;
using BrataRen.Framework.Services;
using GameSparks.Api.Requests;

namespace BrataRen.MergeKingdom.Controllers
{
    public class KnightHealController : IInitializeSystem
    {
        private ContextUIController contextUIController;
        private DataProvider dataProvider;
        private IPersistencyService dataStore;

        public KnightHealController(ContextUIController contextUIController)
        {
            this.contextUIController = contextUIController;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
            ObjectFactory.OnDestroyEntity += HealKnight;
        }

        private void HealKnight(Entity destroyed)
        {
            if (destroyed.hasGameObject && destroyed.gameObject.type.Equals(GameObjectType.EMPTY_KNIGHT_HUT))
            {
                contextUIController.DisableContextUI(destroyed.transform);
                int level = destroyed.gameObject.level;
                // The knight is matched on level alone, and Find returns the first knight object
                // with the hut's level.
                string knightObjectId = dataProvider.GetObjects(GameObjectType.KNIGHT).Find(o => o.level == level).id;
                SceneAttachment.AttachCoroutine(SetTowerHealed(knightObjectId));
            }
        }

        private IEnumerator SetTowerHealed(string knightId)
        {
            // Polls every half second of real time, unaffected by time scale, until the backend is
            // both available and authenticated.
            while(!MergeKingdomServices.GetGameBackendService().IsAvailable || !MergeKingdomServices.GetGameBackendService().IsAuthenticated)
            {
                yield return new WaitForSecondsRealtime(0.5f);
            }

            string playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            // Sends a one-element list. Both callbacks only log, and the error path starts no new
            // request here.
            RemoteMessageController.SetKnightsHealed(playerId, new List<string> { knightId }, (GSData gsData) =>
            {
                Debug.Log("Successfully healed " + knightId);
            }, (GameBackendServiceException exception) =>
            {
                Debug.LogError("Could not heal " + knightId + " " + exception.Message + " will try again");
            });
        }
    }
}
