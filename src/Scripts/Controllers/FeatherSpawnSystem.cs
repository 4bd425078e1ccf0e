/*
 * Keeps a stream of floating feather entities on screen and regenerates the player's feather
 * supply over time. Execute runs every frame. It moves each floating entity and expires it,
 * accumulates a regen timer that fires the configured regen action, and accumulates a spawn timer
 * that adds feathers when fewer are on screen than the player's feather quantity. Spawning pauses
 * while lockSpawning is set, or while workers are busy at levels configured to pause. After the
 * quantity hits zero, spawning waits until it refills to a configured threshold.
 */
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class FeatherSpawnSystem : Entitas.IInitializeSystem, Entitas.IExecuteSystem, Entitas.ITearDownSystem, Entitas.ICleanupSystem
    {
        /// <summary>
        /// FILL_THRESHOLD holds spawning after the feather quantity reaches zero. NORMAL spawns
        /// every period.
        /// </summary>
        private enum FeatherSystemState
        {
            FILL_THRESHOLD,
            NORMAL
        }

        /// <summary>
        /// The per-second drift direction. It is scaled by each entity's moveSpeed.
        /// </summary>
        private UnityEngine.Vector3 moveDirection = new UnityEngine.Vector3(1f, 0.3f, 0f);
        public bool lockSpawning;
        private DataProvider dataProvider;
        private ObjectFactory objectFactory;

        private float currentSpawnPeriod;
        private GameConfig gameConfig;
        private PlayerData playerData;
        private FeatherSystemState currentState;
        private ActionController actionController;

        public FeatherSpawnSystem(ActionController actionController)
        {
            this.actionController = actionController;
        }

        /// <summary>
        /// The two ends of the segment along which new feathers appear.
        /// </summary>
        private UnityEngine.Vector3 firstPos { get { return new Vector3(-18.5f, 27, 0f); } }
        private UnityEngine.Vector3 secondPos { get { return new Vector3(-17.5f, 25, 0f); } }

        public void Initialize()
        {
            lockSpawning = false;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            currentState = FeatherSystemState.NORMAL;
            gameConfig = dataProvider.GetGameConfig();
            playerData = dataProvider.GetData<PlayerData>("playerData", null);
            
            int maxFeathers = dataProvider.GetMaxFeatherQuantityForLevel(dataProvider.GetPlayerLevel());
            // The stored feather quantity is clamped to the maximum for the current player level
            // before the first batch is force-spawned.
            playerData.currentFeatherQuantity = Mathf.Clamp(playerData.currentFeatherQuantity, 0, maxFeathers);

            ForceSpawnFeathers();
        }

        private bool IgnoreSpawnPeriodEffectWhenNoWorker()
        {
            return dataProvider.IgnoreWorkerActionsForSpawningFeathers(dataProvider.GetPlayerLevel());
        }

        public void Execute()
        {
            // Feathers keep moving and expiring even while spawning is locked or paused.
            MoveFloatingObjects();
            
            bool pauseFeatherSpawn = dataProvider.PauseFeathersAtlevel(dataProvider.GetPlayerLevel());
            
            if (lockSpawning || (playerData.harvesterCurrentActions > 0 && pauseFeatherSpawn))
            {
                return;
            }
            
            if(playerData.currentFeatherQuantity == 0)
            {
                currentState = FeatherSystemState.FILL_THRESHOLD;
            }
            
            // The spawn timer runs at noWorkersFeatherSpawnPeriodMult speed when the level ignores
            // worker actions, when no harvester exists, or when harvesters are idle. Otherwise it
            // runs at normal speed.
            bool ignoreWorkerActions = IgnoreSpawnPeriodEffectWhenNoWorker() || 
                (!HasHarvester() || playerData.harvesterCurrentActions == 0);
            currentSpawnPeriod += Time.deltaTime * (ignoreWorkerActions ? gameConfig.noWorkersFeatherSpawnPeriodMult : 1);
            
            playerData.currentFeatherRegenTime += Time.deltaTime;
            if (playerData.currentFeatherRegenTime > gameConfig.featherRegenTime)
            {
                // Regen consumes whole periods and keeps the remainder. For example, with a regen
                // time of 10 and 25 accumulated, it fires 2 regen actions and keeps 5. The number
                // of actions is capped at featherOnSceneMaxAmount.
                float newTime = playerData.currentFeatherRegenTime % gameConfig.featherRegenTime;
                int regenAmount = (int)(playerData.currentFeatherRegenTime / gameConfig.featherRegenTime);

                newTime = Mathf.Clamp(newTime, 0f, gameConfig.featherRegenTime);
                regenAmount = Mathf.Clamp(regenAmount, 0, gameConfig.featherOnSceneMaxAmount);

                for (int i = 0; i < regenAmount; i++)
                {
                    actionController.HandleAction(gameConfig.featherOnRegenAction);
                }
                playerData.currentFeatherRegenTime = newTime;
            }
            
            if (currentSpawnPeriod > gameConfig.featherSpawnPeriod)
            {
                // In FILL_THRESHOLD, the timer keeps growing until the quantity reaches
                // featherMinQuantityThreshold. The state then returns to NORMAL and a spawn is
                // attempted at once.
                if (currentState.Equals(FeatherSystemState.NORMAL) ||
                   (currentState.Equals(FeatherSystemState.FILL_THRESHOLD) && playerData.currentFeatherQuantity >= gameConfig.featherMinQuantityThreshold)
                   )
                {
                    currentState = FeatherSystemState.NORMAL;
                    currentSpawnPeriod = 0f;
                    // A batch spawns only when fewer floating entities exist than the player's
                    // feather quantity. The batch size is not limited to the difference.
                    if (Entitas.Pools.sharedInstance.game.GetGroup(GameMatcher.Floating).count < playerData.currentFeatherQuantity)
                    {
                        SpawnFeathers();
                    }
                }
            }
        }

        public void ForceSpawnFeathers(int quantity = -1)
        {
            SpawnFeathers(quantity);
        }

        private void SpawnFeathers(int spawnQuantity = -1)
        {
            // -1 means a random batch from featherSpawnQuantity, scaled by
            // noWorkersFeatherQuantityMult when there are no harvesters or they are idle. The
            // result is truncated to an int, so 3 × 1.5 gives 4.
            if (spawnQuantity == -1)
            {
                spawnQuantity = gameConfig.featherSpawnQuantity.GetRange();
                spawnQuantity = (int)(spawnQuantity * ((!HasHarvester() || playerData.harvesterCurrentActions == 0) ? gameConfig.noWorkersFeatherQuantityMult : 1f));
            }
            
            int featherOnSceneQuantity = Entitas.Pools.sharedInstance.game.GetGroup(GameMatcher.Floating).count;
            // The batch is trimmed so the on-screen total does not exceed featherOnSceneMaxAmount.
            // For example, with a max of 10 and 7 present, 5 becomes 3. If the count is already
            // over the max, the batch becomes negative and nothing spawns.
            if (spawnQuantity + featherOnSceneQuantity >= gameConfig.featherOnSceneMaxAmount)
            {
                spawnQuantity = gameConfig.featherOnSceneMaxAmount - featherOnSceneQuantity;
            }

            for (var i = 0; i < spawnQuantity; i++)
            {
                var objectInfo = dataProvider.GetObject(gameConfig.featherObjectId);
                var newFeather = objectFactory.CreateFloatingEntity(objectInfo);

                // Each feather is placed at a random point on the segment between the two
                // positions, shifted left by a random amount of up to 3 units.
                var position = (secondPos - firstPos) * UnityEngine.Random.Range(0f, 1f);
                newFeather.SetPosition(firstPos + position + new Vector3(UnityEngine.Random.Range(0f, -3f), 0, 0));
                objectFactory.CreateParticleFX("featherSpawn", newFeather.GetPosition());
            }
        }

        private void MoveFloatingObjects()
        {
            var floatingObjects = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.Floating);
            foreach (var floatingObject in floatingObjects)
            {
                if (floatingObject.hasView)
                {
                    floatingObject.SetPosition(floatingObject.GetPosition() + moveDirection * Time.deltaTime * floatingObject.floating.moveSpeed);
                }

                // Lifetime counts down for every floating entity. An entity is destroyed only once
                // its lifetime is below zero and it is off screen.
                floatingObject.floating.lifeTime -= Time.deltaTime;
                if (floatingObject.floating.lifeTime < 0f && !MergeKingdomUtils.IsPosInScreen(floatingObject.GetPosition()))
                {
                    objectFactory.CreateParticleFX("featherDestroy", floatingObject.GetPosition());
                    objectFactory.DestroyGameEntity(floatingObject);
                }
            }
        }

        public void TearDown()
        {
            var floatingObjects = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.Floating);
            foreach (var floatingObject in floatingObjects)
            {
                objectFactory.DestroyGameEntity(floatingObject);
            }
            // Setting lockSpawning stops Execute from spawning until Initialize resets it.
            lockSpawning = true;
        }

        public void Cleanup()
        {
            // Destroys every floating entity, like TearDown, but leaves lockSpawning unchanged.
            var floatingObjects = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.Floating);
            foreach (var floatingObject in floatingObjects)
            {
                objectFactory.DestroyGameEntity(floatingObject);
            }
        }

        private bool HasHarvester()
        {
            var occupant = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.Harvester);
            // True when at least one entity matches the Harvester component.
            return occupant.Length != 0;
        }
    }
}
