/*
 * Builds the game's Entitas entities (grid objects, clouds, loot bubbles, harvesters, knights,
 * battle heroes, floaters, phoenixes, missions) by adding components from static object data,
 * optionally overlaid with saved player values, and attaches a pooled prefab view to each. Start
 * creates the scene root transforms and fetches services, and Initialize hands in the controllers.
 * Both must run before entities are built. Prefab instances come from per-path ObjectPool lists
 * that persist until NukeAllPools. DestroyEntity undoes creation in order: it notifies listeners,
 * runs destroy and container actions, frees grid cells, returns the view to its pool and finally
 * removes the entity from its Entitas pool.
 */
namespace BrataRen.MergeKingdom {

	using System.Collections;
    using System.Collections.Generic;
    using BrataRen.Framework.Services;
    using BrataRen.Framework.DataBinding.Core;
    using BrataRen.Framework.IsoMath;
    using BrataRen.Framework.Tutorial;
    using BrataRen.Framework.GUI;
	using MergeKingdom.Data;
	using MergeKingdom.Core;
	using MergeKingdom.Controllers;
	using MergeKingdom.Controllers.Grid;
	using MergeKingdom.Battle;
	using MergeKingdom.Components;
	using MergeKingdom.States;
	using MergeKingdom.Rendering;
	using MergeKingdom.Tracker;
	using Entitas;
	using UnityEngine;
	using BrataRen.Framework.SceneAttach;
	using UnityEngine.UI;

    /// <summary>
    /// Service that both creates and tears down entities and their views, so pool bookkeeping for a
    /// view stays in one class.
    /// </summary>
    public class ObjectFactory : IService {

		/// <summary>
		/// Raised at the end of CreateGridEntity, after every component and the view are in place.
		/// </summary>
		public delegate void CreateEntityDelegate(Entity entity);
        /// <summary>
        /// Static, so subscribers hear about grid entities from any factory instance.
        /// </summary>
        public static event CreateEntityDelegate OnCreateGridEntity;

		public delegate void DestroyEntityDelegate(Entity entity);
        /// <summary>
        /// Raised from DestroyEntity while the entity still has its components and view, only for
        /// entities with a GameObject component.
        /// </summary>
        public static event DestroyEntityDelegate OnDestroyEntity;

        public delegate void WillDiscoverDelegate(ObjectDataVO objectData);
        /// <summary>
        /// Raised only when CreateGridEntity performs a first discovery, after the discovery
        /// actions and the tutorial notify.
        /// </summary>
        public static event WillDiscoverDelegate WillDiscoverEntity;

        private DataProvider dataProvider;
		private IsoTransform isoTransform;
		/// <summary>
		/// The layer roots below are created in Start; entity views are parented under one of them
		/// according to their kind.
		/// </summary>
		public Transform floatingObjectLayerRoot;
		public Transform gridObjectLayerRoot;
		public Transform phoenixObjectLayerRoot;
		public Transform harvestersObjectLayerRoot;
		public Transform tileMapRenderRoot;
		public Transform uiRoot;
		public Transform knightsRoot;
		public Transform lootBubbleTransform;
		public Transform fxRoot;
		public Transform cloudLayer;
		/// <summary>
		/// One ObjectPool per distinct prefab path, found by GetPool with a linear search; cleared
		/// by NukeAllPools.
		/// </summary>
		private List<ObjectPool> pools = new List<ObjectPool>();
		private DraneDex draneDex;
		private PersistenceManager persistenceManager;
		private ActionController actionController;
		private GridController gridController;
		private HarvestController harvestController;
		private WorldController worldController;
		private QuestController questController;
		private ContextUIController contextUIController;
		private ContainerStateController containerStateController;
		public VialOfKnowledgeController vialOfKnowledgeController;
		/// <summary>
		/// Filled lazily on the first CreateGridEntity call; CreateKnightEntity reads it without
		/// loading it, so a grid entity must have been created first.
		/// </summary>
		private PlayerData playerData;
		/// <summary>
		/// Also lazily loaded in CreateGridEntity and used there for the gem pack check.
		/// </summary>
		private GameConfig gameConfig;
		public bool lockDiscovery;

		public ObjectFactory() {}

		public void Awake() {}

		/// <summary>
		/// Creates fresh root GameObjects for every layer on each call and resolves the three
		/// services needed before any entity or tile is built.
		/// </summary>
		public void Start() {
			floatingObjectLayerRoot = new GameObject("Floating Objects").transform;
			gridObjectLayerRoot = new GameObject("Grid Objects").transform;
			phoenixObjectLayerRoot = new GameObject("Phoenix Objects").transform;
			tileMapRenderRoot = new GameObject("TileMapRender").transform;
			harvestersObjectLayerRoot = new GameObject("Harvesters").transform;
			uiRoot = new GameObject("InGameUIRoot").transform;
			knightsRoot = new GameObject("KnightsRoot").transform;
			lootBubbleTransform = new GameObject("LootBubblesRoot").transform;
			cloudLayer = new GameObject("CloudLayer").transform;
			fxRoot = new GameObject("FX").transform;
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			
		}
		public void Destroy() {}

        /// <summary>
        /// Stores the controllers used by creation, destruction and state machines; call before any
        /// Create method that touches them.
        /// </summary>
        public void Initialize(GridController gridController, PersistenceManager persistenceManager, ActionController actionController, HarvestController harvestController, WorldController worldController, QuestController questController, ContextUIController contextUIController, ContainerStateController containerStateController) {
            this.persistenceManager = persistenceManager;
            this.actionController = actionController;
            this.gridController = gridController;
            this.harvestController = harvestController;
			this.worldController = worldController;
			this.questController = questController;
			this.contextUIController = contextUIController;
			this.containerStateController = containerStateController;
        }

		/// <summary>
		/// Mission entities have no view. Without saved data the state is Completed or New from the
		/// data provider, and the defaults are cooldown -1, goal count 0 and duration -1f. With
		/// saved data every value comes from it.
		/// </summary>
		public Entity CreateMissionObject(MissionDataVO missionData, PlayerMissionObject pmo = null) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			MissionState missionState = dataProvider.HasCompletedMission(missionData.id) ? MissionState.Completed : MissionState.New;
			entity.AddMission(missionData.id, pmo == null ? missionState : pmo.currentState, missionData.missionType, 
				pmo == null ? -1 : pmo.cooldownTime, 
				pmo == null ? 0 : pmo.currentGoalCount, pmo == null ? -1f : pmo.currentDuration);

			return entity;
		}

		/// <summary>
		/// Cloud entities always get unique id 0 and sit on the cloud layer.
		/// </summary>
		public Entity CreateCloudObject(ObjectDataVO objectData, Cell coveredCell, PlayerCloudObject pco = null) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGrid(null);
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, 
				 0, objectData.level, objectData.objectType, false);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			// Saved castle level, row, column and visibility win over the covered cell. Without
			// saved data a cloud starts visible at castle level 0.
			entity.AddCloud(pco != null ? pco.castleLevel : 0, pco != null ? pco.row : coveredCell.row, pco != null ? pco.col : coveredCell.column, pco != null ? pco.isVisible : true, null);
			entity.AddPosition(Vector3.zero);
			// The dirty flag mirrors visibility, so only visible clouds are marked for the next
			// refresh.
			entity.isDirtyCloud = pco != null ? pco.isVisible : true;

			// The covered cell is set after AddCloud, which received null for it.
			entity.cloud.coveredCell = coveredCell;

			LoadPrefab(entity, objectData, cloudLayer, true);
			return entity;
		}

		/// <summary>
		/// Hard cast: a saved object that is not a PlayerLootContainer throws InvalidCastException
		/// here; null passes through.
		/// </summary>
		public Entity CreateLootBubbleEntity(ObjectDataVO objectData, PlayerMapObject pmo = null) {
			PlayerLootContainer pmle = (PlayerLootContainer)pmo;
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			// A new persistent id is drawn only for fresh objects; loaded ones keep their saved
			// uniqueId.
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, pmo == null ? persistenceManager.GetNextObjId() : pmo.uniqueId, 
				objectData.level, objectData.objectType, false);
			// The saved loot list is reused only when it has entries; otherwise an empty list is
			// created.
			entity.AddLootContainer(pmle != null && pmle.loot.Count > 0 ? pmle.loot : new List<string>());
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.QuadraticEaseInOut, false, 0f, 0f);
			entity.AddPosition(Vector3.zero);

			LoadPrefab(entity, objectData, lootBubbleTransform, true);
			return entity;
		}

		/// <summary>
		/// UI objects from Resources are pooled with ON_DISABLE policy and reparented under the
		/// in-game UI root.
		/// </summary>
		public GameObject CreateUIObjectFromResources(string path) {
			GameObject obj = GetPool(path).GetObject(true, PoolPolicy.ON_DISABLE);
			obj.transform.SetParent(uiRoot);
			return obj;
		}

		/// <summary>
		/// Creates a harvester, loads its view and, when a hut entity is passed, links the two. It
		/// then starts the state machine at the first listed state.
		/// </summary>
		public Entity CreateHarvesterEntity(ObjectDataVO objectData, PlayerMapObject pmo = null, Entity home = null) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGameObject(objectData.id, objectData.canMerge,objectData.canDrag, pmo == null ? persistenceManager.GetNextObjId() : pmo.uniqueId, objectData.level, objectData.objectType, false);
			entity.AddHarvester(objectData.homeObjectId, -1, null, objectData.idleTime, objectData.moveSpeed, objectData.harvesterSpeed, 0f);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			entity.AddPosition(Vector3.zero);

			// LoadPrefab sees the harvester component and so takes a new, non-reused instance
			// (rootActive false).
			LoadPrefab(entity, objectData, harvestersObjectLayerRoot, true);
			entity.isDirtyObject = true;

			// The hut link is made only when the home has both hut and GameObject components.
			if(home != null && home.hasHut && home.hasGameObject) {
				// The hut's object id must equal the harvester data's homeObjectId; on mismatch
				// nothing is linked and an error is logged.
				if(home.gameObject.id.Equals(objectData.homeObjectId)) {
					entity.harvester.hutUniqueId = home.gameObject.uniqueId;

					// The hut records the harvester's object id (not its unique id) and takes the
					// entity via Assign.
					home.hut.harvestersId = entity.gameObject.id;
					home.hut.Assign(entity);
				}
				else {
					Debug.LogError("[ObjectFactory] cannot assign harveter to hut, id ids do not match. Hut id: " + home.gameObject.id + ", harvester id: " + objectData.id + ", harvester's hut id: " + objectData.homeObjectId);
				}
			}

			// Without a state list the entity gets no State component at all.
			if (HasStateList(objectData)) {
				InitStateMachine(entity, pmo, objectData.stateList);
				entity.state.stateMachine.SetState(objectData.stateList[0]);
			}

			return entity;
		}

		/// <summary>
		/// Unlike harvesters, a knight is attached to any hut home without checking ids, and its
		/// homeObjectId is overwritten with the hut's id.
		/// </summary>
		public Entity CreateKnightEntity(ObjectDataVO objectData, PlayerMapObject pmo = null, Entity home = null, bool discover = true) {
			
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, pmo == null ? persistenceManager.GetNextObjId() : pmo.uniqueId, 
				objectData.level, objectData.objectType, false);
			// Home unique id is -1 when no home entity is given.
			entity.AddKnight(null, home != null ? home.gameObject.uniqueId : -1, null, objectData.moveSpeed);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			entity.AddPathFinder(null, Vector3.zero);
			entity.AddPosition(Vector3.zero);

			LoadPrefab(entity, objectData, knightsRoot, true);
			entity.isDirtyObject = true;

			if(home != null && home.hasHut && home.hasGameObject) {
				entity.knight.hutUniqueId = home.gameObject.uniqueId;
				entity.knight.homeObjectId = home.gameObject.id;

				home.hut.harvestersId = objectData.id;
				home.hut.Assign(entity);
			}
			// Discovery runs only with a home, for discoverable data, and when DiscoverItem
			// returns true.
			if(home != null && objectData.isDiscoverable && dataProvider.DiscoverItem(objectData.id)) {
				
				// The team holds at most five heroes; a sixth discovery is not added. For example,
				// with 5 already present Count < 5 is false and nothing is appended.
				if(playerData.teamHeroes.Count < 5)
					playerData.teamHeroes.Add(objectData.id);

				// The panel is not opened again if it is already active or if the caller passed
				// discover false. The home entity, not the knight, is bound to the UI path.
				if(!draneDex.globalActivePanels.Contains("hero_discovery_panel") && discover) {
					UIDataContext.instance.SetValue("game.ui.hero.discovery.entity", home, false);
					draneDex.OpenPanelView("hero_discovery_panel", true);
				}
			}

            // A hero with no stored dungeon HP entry starts at full HP (1.0).
            var heroHp = playerData.playerDungeonCampaignData.dungeonCampaingHeroeHps.Find((d) => d.heroId == objectData.id);
            if (heroHp == null)
                playerData.SetHeroHpPerc(objectData.id, 1.0f);

			if (HasStateList(objectData)) {
				InitStateMachine(entity, pmo, objectData.stateList);
				entity.state.stateMachine.SetState(objectData.stateList[0]);
			}

			if(objectData.questPower > 0) entity.AddQuestActor(null);

			return entity;
		}

		/// <summary>
		/// Static counter shared by all factory instances and incremented once per battle hero; the
		/// first hero gets 0, the next 1, and so on. It is separate from persisted object ids.
		/// </summary>
		private static int battleEntityUniqueId = 0;

		/// <summary>
		/// Battle heroes take their prefab and state list from combat data rather than object data.
		/// Pass combatData to skip the lookup.
		/// </summary>
		public Entity CreateBattleHeroEntity(ObjectDataVO objectData, HeroController heroController, PlayerMapObject pmo = null, Entity home = null, CombatData combatData = null, bool isDungeonBoss = false) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			// Post-increment: the current counter value becomes the uniqueId, then the counter
			// advances.
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, battleEntityUniqueId++, 
				objectData.level, objectData.objectType, false);
			// The battle knight's second argument is its own uniqueId.
			entity.AddBattleKnight(null, entity.gameObject.uniqueId, null, objectData.moveSpeed);
			entity.AddHeroController(heroController);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			entity.AddPathFinder(null, Vector3.zero);
			entity.AddPosition(Vector3.zero);

			if (isDungeonBoss)
				entity.isDungeonBoss = true;

			var cData = combatData == null ? dataProvider.GetCombatData(objectData.id) : combatData;
			// The string overload of LoadPrefab is used because the battle prefab path is in
			// combat data.
			LoadPrefab(entity, cData.battlePrefabPath, knightsRoot, true);

			if (HasCombatStateList(cData)) {
				InitStateMachine(entity, pmo, cData.stateList);
				entity.state.stateMachine.SetState(cData.stateList[0]);
			}

			if(objectData.questPower > 0) entity.AddQuestActor(null);

            return entity;
		}

		/// <summary>
		/// Builds a grid entity from the shared "dupe_object_container" data, not from objectData,
		/// and then marks it as a dupe of another object.
		/// </summary>
		public Entity CreateGridDupeEntity(ObjectDataVO objectData, PlayerMapObject pmo = null) {

			var containerObjectData = dataProvider.GetObject("dupe_object_container");

			Entity lootEntity = CreateGridEntity(containerObjectData, pmo);
			// A saved dupeObjectId takes precedence over the passed object data.
			var dupeObjectData = pmo != null && !string.IsNullOrEmpty(pmo.dupeObjectId)
				? dataProvider.GetObject(pmo.dupeObjectId)
				: objectData;

			// The dupe price is the saved price when positive; otherwise it is the dupeCost from
			// the merge combo that yields the dupe object.
			var mergeData = dataProvider.GetMergeComboDataWithResult(dupeObjectData.id);

			lootEntity.AddDupe(dupeObjectData.id, pmo != null && pmo.dupePrice > 0 ? pmo.dupePrice : mergeData.dupeCost);

			// Overrides the container's sprite with the dupe object's image so the container shows
			// what it holds.
			var objectViewController = lootEntity.viewObject.GetComponent<ObjectViewController>();

			Sprite sprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(dupeObjectData.imagePath);

			objectViewController.spriteRenderer.GetComponent<SpriteRenderer>().sprite = sprite;

			// Tracked as a discovery only if the dupe object has not been discovered yet.
			bool discover = !dataProvider.HasDiscoveredItem(dupeObjectData.id);

			// Reads timedAction, which CreateGridEntity adds only when the container's data has a
			// non-empty actionOnTimeout.
			GameTracker.TrackDupe("visible",(int)lootEntity.timedAction.targetTime, 
				dupeObjectData.objectType.ToString(),dupeObjectData.id, dupeObjectData.level, lootEntity.dupe.dupePrice, 
				lootEntity.gameObject.uniqueId,discover);

			return lootEntity;
		}

		/// <summary>
		/// Main builder for map grid objects. It adds a component for each feature flag in
		/// objectData and restores saved values from pmo where they are set. It then loads the
		/// view, runs first-discovery effects when discover is true, and raises OnCreateGridEntity.
		/// </summary>
		public Entity CreateGridEntity(ObjectDataVO objectData, PlayerMapObject pmo = null, bool discover = false, Cell targetCell = null) {
			if (playerData == null) {
				playerData = dataProvider.GetData<PlayerData>("playerData", null);
			}
			if (gameConfig == null) {
				gameConfig = dataProvider.GetGameConfig();
			}

			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGrid(null);
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, pmo == null ? persistenceManager.GetNextObjId() : pmo.uniqueId, 
				objectData.level, objectData.objectType, false);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			// The footprint comes from the data provider by object id; cells stay null until the
			// grid places the entity.
			entity.AddFootprint(dataProvider.GetObjectFootPrint(objectData.id), null);
			entity.AddPosition(Vector3.zero);
			entity.isDirtyObject = true;
			if (objectData.objectType == GameObjectType.DUNGEON_CAMPAIGN)
				entity.isDungeonCampaign = true;

			if (objectData.objectType == GameObjectType.HERO_QUEST_BUILDING)
				entity.isHeroQuestBuilding = true;

			// Objects whose footprint data is marked as an expansion piece get the
			// isExpansionPiece flag.
			var fprintData = dataProvider.GetObjectFootPrint(objectData.id);
			if (fprintData != null && fprintData.expansionPiece)
				entity.isExpansionPiece = true;

			if (objectData.objectType == GameObjectType.GEAR) {
				entity.AddGear(objectData.id);
			}

			if (objectData.canBeHarvested) {
				// Saved harvest charges are used when they are -1 or more; -1 or below in the save
				// falls back to data. For example, a save with 0 charges keeps 0.
				entity.AddHarvestable(objectData.baseHarvestTime, objectData.maxWorkingHarvesters, 
					pmo != null && pmo.harvestCharges > -1 ? pmo.harvestCharges : objectData.harvestCharges);
				entity.harvestable.Reset();
			}

			if(objectData.objectType == GameObjectType.TIME_CHEST) {
				entity.isTimedChest = true;
			}

			var expeditionItem = dataProvider.GetExpeditionItemData(objectData.id);
			if (expeditionItem != null)
				entity.AddExpeditionItem(expeditionItem.itemType);

			// A timed action exists only when the data names an actionOnTimeout.
			if (HasTimeoutAction(objectData)) {
				// A saved positive action time is kept. Otherwise a new value is drawn from the
				// data's timeout duration range, and it is used as both current and target time.
				var targetActionTime = pmo != null && pmo.currActionTime > 0 
					? pmo.currActionTime 
					: objectData.actionTimeoutDuration.GetRange();

				// Loops reset to 0 when the object is placed on a dead cell, even if the save
				// recorded some.
				var timeLoops = targetCell != null && targetCell.IsDead() ? 0 : (pmo != null ? pmo.timeLoops : 0);

				// Fresh objects start their timer unless the data disables it at start; loaded
				// objects keep their saved enabled flag.
				entity.AddTimedAction(pmo == null ? !objectData.disableTimeoutOnStart : pmo.enableActionTime, targetActionTime, 
					targetActionTime, timeLoops);
			}

			if (pmo != null && pmo.loot != null)
				entity.AddLootContainer(pmo.loot);

			if (objectData.isQuestContainer)
				entity.AddQuest(QuestState.Empty, string.Empty, -1f, -1f, null, -1f, new List<long>());

			if(objectData.isHutObject) {
				entity.AddHut(objectData.workActionCapIncrease, objectData.hutHarvesterId);
			}

			if (dataProvider.DoesObjectHoldRecipe(objectData.id)) {
				// Recipe state is cast from the saved int, 0 for fresh objects. A negative saved
				// cooldown falls back to the configured completion cooldown.
				entity.AddRecipe(pmo == null || pmo.ingredients == null ? new List<Ingredient>() : pmo.ingredients, 
					(RecipeState)(pmo == null ? 0 : pmo.recipeState), 
					pmo == null || pmo.recipeCooldown < 0 
						? dataProvider.GetRecipeCompletionCooldown(objectData.id) : pmo.recipeCooldown);
			}

			if(objectData.isHeroPedestal) {
				// Finds the summoning stone whose heroPedestalTarget is this pedestal and stores
				// its id. Saved charges are used, or 0 for a fresh pedestal.
				var summStones = dataProvider.GetObjects(GameObjectType.SUMMONING_STONE);
				var summoningStone = summStones.Find((s) => s.heroPedestalTarget == objectData.id);
				entity.AddHeroPedestal(summoningStone.id, pmo != null ? pmo.pedestalCharges: 0, objectData.heroPedestalCharges);
			}

			// Gear holders use the combat data of their hutHarvesterId hero.
			if(objectData.isGearHolder) {
				var gearHolderData = dataProvider.GetCombatData (objectData.hutHarvesterId);
				List<GearSlot> gSlots = new List<GearSlot> ();

				// Saved slots are reused only when non-empty. Otherwise one empty slot is built
				// per required promotion gear, taking its slot type and gear type from gear data.
				if(pmo != null && pmo.gearSlots != null && pmo.gearSlots.Count > 0)
					gSlots = pmo.gearSlots;
				else {
					var gears = gearHolderData.promotionReqGear;
					foreach (var g in gears) {
						var gData = dataProvider.GetGearData (g);
						gSlots.Add (new GearSlot (gData.gearSlotType, gData.type, string.Empty));
					}
				}

				entity.AddGearHolder (gSlots);

				var experience = pmo != null ? pmo.experience : 0f;
				var promotionLevel = pmo != null ? pmo.promotionLevel : 0;
				// A fresh holder starts with 0 experience and promotion 0 at the hero's initial
				// star level.
				entity.AddHeroLevel (experience, promotionLevel, pmo != null ? pmo.starLevel : gearHolderData.initialStarLevel);
			}
			if (!string.IsNullOrEmpty(objectData.rootStoneId)) {
				// Registers the object's hero stone with a count of 0 on the player data whenever
				// rootStoneId is set.
				persistenceManager.playerData.AddHeroStone (objectData.rootStoneId, 0);
			}

			if(objectData.experienceValue > 0) {
				entity.AddExperienceValueItem(objectData.experienceValue);
			}

			entity.isShowUnselectSpeedUpHUD = objectData.showUnselectedSpeedUpHUD;

			// The view's active state follows the data's activeAtStart, unlike the other builders,
			// which always activate.
			LoadPrefab(entity, objectData, gridObjectLayerRoot, objectData.activeAtStart);

			// The discovery block runs only when the caller asks, the object is discoverable and
			// DiscoverItem returns true. This is expected to happen once per item.
			if (discover && objectData.isDiscoverable && dataProvider.DiscoverItem(objectData.id)) {
				UIDataContext.SetDiscroveredItem (objectData.imagePath, objectData.displayName);

				// Without a target cell, discovery effects are positioned at the world origin.
				var worldPosition = targetCell != null ? worldController.GetWorldPosOfCell(targetCell) : Vector3.zero;
				actionController.HandleAction(objectData.actionOnDiscovery, targetCell, worldPosition, entity, entity);
				vialOfKnowledgeController.OnDiscoverItem(worldPosition, objectData);
				if (objectData.xpOnDiscovery > 0) {
					// XP reward is sent as a separate EXPERIENCE action that does not destroy the
					// trigger.
					var experience = new ActionData {
						id = "disc_xp_reward",
						resultCount = objectData.xpOnDiscovery,
						type = ActionType.EXPERIENCE,
						destroyTrigger = false
					};

					actionController.HandleAction(experience, targetCell, worldPosition);
				}
				// Tutorial listeners receive "discovered_" followed by the object id.
				TutorialSystem.Notify("discovered_" + objectData.id);

				if(WillDiscoverEntity != null)
					WillDiscoverEntity(objectData);

				GameTracker.TrackDiscovery(objectData.objectType.ToString(), objectData.id, objectData.level, objectData.xpOnDiscovery);
			}

			if (objectData.isObjectContainer) {
				// A saved contained count of -1 means unset and falls back to the data's initial
				// size. The container view is refreshed right after.
				entity.AddObjectContainer(objectData.containedObjectId, objectData.containerMaxSize, 
					pmo != null && pmo.containedObjectCount != -1 ? pmo.containedObjectCount : objectData.containerInitSize);
				containerStateController.UpdateContainerView(entity);
			}

			if(objectData.actionsOnTapSequence != null && objectData.actionsOnTapSequence.Length > 0) {
				// The tap sequence resumes at the saved index, or starts at 0.
				entity.AddTapSequenceAction(objectData.actionsOnTapSequence, pmo != null ? pmo.tapSequenceIndex : 0);
			}

			// Shows recipe ingredient hints only for entities created with discover true.
			if (discover) {
				AssignIngredientContext(entity);
			}

			// The gem pack object restores saved value and days left when they are 0 or more,
			// falling back to config values, and always starts in the NULL chest state.
			if(objectData.id == gameConfig.gemPackObjectId) {
				var value = pmo == null || pmo.gemChest30DayValue < 0 ? gameConfig.gemPackDailyValue: pmo.gemChest30DayValue;
				var daysLeft = pmo == null || pmo.gemChest30DayLeft < 0 ? gameConfig.gemPackDays: pmo.gemChest30DayLeft;
				entity.AddGemChest30Day(value, daysLeft, GEM_CHEST_STATE.NULL);
			}

			if(OnCreateGridEntity != null) {
				OnCreateGridEntity(entity);
			}

			// Sorting layer is set last, after the view exists.
			MergeKingdomUtils.SetEntitySpriteSortingLayer(entity, "ObjectLayer");

			return entity;
		}

		private bool HasStateList(ObjectDataVO objectData) {
			return objectData.stateList != null && objectData.stateList.Count > 0;
		}

		private bool HasCombatStateList(CombatData combatData) {
			return combatData.stateList != null && combatData.stateList.Count > 0;
		}

		private bool HasTimeoutAction(ObjectDataVO objectData) {
			return !string.IsNullOrEmpty(objectData.actionOnTimeout);
		}

		/// <summary>
		/// Floating entities have uniqueId -1 and no tween or grid component.
		/// </summary>
		public Entity CreateFloatingEntity(ObjectDataVO objectData) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, -1, 
				objectData.level, objectData.objectType, false);
			entity.AddFloating(objectData.moveSpeed, 20f, objectData.canTap);
			entity.AddPosition(Vector3.zero);

			LoadPrefab(entity, objectData, floatingObjectLayerRoot, true);
			return entity;
		}

		/// <summary>
		/// Phoenix entities also use uniqueId -1 and start with 0f for the third phoenix value and
		/// no target.
		/// </summary>
		public Entity CreatePhoenixEntity(ObjectDataVO objectData) {
			Entity entity = Pools.sharedInstance.game.CreateEntity();
			entity.AddGameObject(objectData.id, objectData.canMerge, objectData.canDrag, -1, 
				objectData.level, objectData.objectType, false);
			entity.AddPhoenix(objectData.moveSpeed, objectData.landHealingPower, 0f, null);
			entity.AddTween(Vector3.zero, Vector3.zero, Easing.Functions.Linear, false, 0f, 0f);
			entity.AddPosition(Vector3.zero);
			LoadPrefab(entity, objectData, phoenixObjectLayerRoot, true);
			return entity;
		}

		/// <summary>
		/// Forwards the cell's type and coordinates to the overload below.
		/// </summary>
		public CellController CreateTile(Cell cell, int stride) {
			return CreateTile(cell.typeId, cell.row, cell.column, stride);
		}

		/// <summary>
		/// Cell tiles all share one prefab pool and are positioned at the isometric centre of (row,
		/// column).
		/// </summary>
		public CellController CreateTile(int typeId, int row, int column, int stride) {
			GameObject cellObject = GetPool("Prefabs/Map/CellObject").GetObject(true, PoolPolicy.EXPLICIT);
			cellObject.transform.position = isoTransform.CartToIsoCenter(row, column);
			cellObject.transform.SetParent(tileMapRenderRoot);
			return cellObject.GetComponent<CellController>();
		}

		/// <summary>
		/// Returns null for an empty id or an unknown effect id; the unknown case also logs an
		/// error. Found effects are pooled with ON_DISABLE policy under the FX root.
		/// </summary>
		public GameObject CreateParticleFX(string id, Vector3 position) {
			if (!string.IsNullOrEmpty(id)) {
				var particleFXData = dataProvider.GetParticleFX(id);
				if (particleFXData != null) {
					var fx = GetPool(particleFXData.prefabPath).GetObject(true, PoolPolicy.ON_DISABLE);
					fx.transform.SetParent(this.fxRoot);
					fx.transform.position = position;
					return fx;
				} else {
					Debug.LogError("Could not find fx with id: " + id + ", will return null");
					return null;
				}
			}
			return null;
		}

        /// <summary>
        /// Adds a random offset of up to ±width and ±height to the world position, then converts it
        /// to canvas coordinates the same way as ShowFloatingTextInWorld.
        /// </summary>
        public GameObject ShowFloatingTextWorldBox(string message, Vector3 worldPosition, float duration, Color color, float fontSize = 65f, 
			float floatingDistance = 0.0f, LeanTweenType ease = LeanTweenType.linear, string vfx = "floatingText", float width = 1, float height = 1) {

			// to prevent same text on same place from overlapping
			worldPosition.x += Random.Range(-width, width);
			worldPosition.y += Random.Range(-height, height);

			// Viewport coordinates run 0..1. They are scaled to a canvas that is canvasWidth wide
			// and canvasWidth × (height/width) tall. For example, viewport (0.5, 0.5) on a
			// 1080×1920 screen with canvasWidth 1080 gives (540, 960).
			Vector3 pos = Camera.main.WorldToViewportPoint(worldPosition);

			GameConfig gameConfig = dataProvider.GetData<GameConfig>("game_config", null);
			float aspectRatio = (float)Screen.height / (float)Screen.width;
			pos.x *= gameConfig.canvasWidth;
			pos.y *= gameConfig.canvasWidth * aspectRatio;

            // World-box text never overrides canvas sorting.
            return ShowFloatingTextOnScreen(message, pos, duration, color, fontSize, floatingDistance, ease, vfx, false);
        }

        public GameObject ShowFloatingTextInWorld(string message, Vector3 worldPosition, float duration, 
            Color color, float fontSize = 65.0f, float floatingDistance = 0.0f, LeanTweenType ease = LeanTweenType.linear,
			string vfx = "floatingText", bool overrideSorting = false) {

            Vector3 pos = Camera.main.WorldToViewportPoint(worldPosition);

            GameConfig gameConfig = dataProvider.GetData<GameConfig>("game_config", null);
            float aspectRatio = (float)Screen.height / (float)Screen.width;
            pos.x *= gameConfig.canvasWidth;
            pos.y *= gameConfig.canvasWidth * aspectRatio;

            return ShowFloatingTextOnScreen(message, pos, duration, color, fontSize, floatingDistance, ease, vfx, overrideSorting);
        }

		/// <summary>
		/// Screen position is in canvas units as produced above. The parent is found by the tag
		/// configured in game config, and the prefab comes from the named particle FX entry, which
		/// defaults to "floatingText".
		/// </summary>
		public GameObject ShowFloatingTextOnScreen(string message, Vector2 screenPosition, float duration, 
			Color color, float fontSize = 65f, float floatingDistance = 0.0f, 
			LeanTweenType ease = LeanTweenType.linear, string vfx = "floatingText", bool overrideSorting = false) {

			string tag = dataProvider.GetData<GameConfig>("game_config", null).floatingTextParentTag;
			GameObject floatingTextViewRoot = GameObject.FindGameObjectWithTag(tag);

			ParticleFX vfxData = dataProvider.GetParticleFX(vfx);
			// Returns null when the vfx id has no particle FX entry.
			if (vfxData != null) {
				GameObject fx = GetPool(vfxData.prefabPath).GetObject(true, PoolPolicy.ON_DISABLE);
				fx.GetComponentInChildren<FloatingText>().Display(message, 
					floatingTextViewRoot.GetComponent<RectTransform>(), screenPosition, duration, color, fontSize, 
					floatingDistance, ease, false);

                // Sorting override is applied only if the pooled prefab has a Canvas in its
                // children.
                Canvas canvas = fx.GetComponentInChildren<Canvas>();
                if (canvas != null) {
                    canvas.overrideSorting = overrideSorting;
                }

                return fx;
			}
			return null;
		}

        /// <summary>
        /// Uses the same viewport-to-canvas conversion and tagged parent as the floating text
        /// methods, but with the fixed "experienceFloatingUI" effect.
        /// </summary>
        public GameObject ShowFloatingExperience(Vector3 worldPosition, int powerAmount, float animationTime = -1f) {
            Vector3 pos = Camera.main.WorldToViewportPoint(worldPosition);

            GameConfig gameConfig = dataProvider.GetData<GameConfig>("game_config", null);
            float aspectRatio = (float)Screen.height / (float)Screen.width;
            pos.x *= gameConfig.canvasWidth;
            pos.y *= gameConfig.canvasWidth * aspectRatio;

            string tag = dataProvider.GetData<GameConfig>("game_config", null).floatingTextParentTag;
            GameObject floatingTextViewRoot = GameObject.FindGameObjectWithTag(tag);

            ParticleFX vfxData = dataProvider.GetParticleFX("experienceFloatingUI");
            if (vfxData != null) {
                GameObject fx = GetPool(vfxData.prefabPath).GetObject(true, PoolPolicy.ON_DISABLE);
                fx.GetComponentInChildren<ExperienceFloatingUI>().Display(pos, floatingTextViewRoot, 
                    powerAmount, animationTime);
                return fx;
            }
            return null;
        }

		/// <summary>
		/// Destroys an entity from the shared game pool.
		/// </summary>
		public void DestroyGameEntity(Entity entity, bool suppressDestroyAction = false) {
			DestroyEntity(entity, Pools.sharedInstance.game, suppressDestroyAction);
		}

		/// <summary>
		/// Tears an entity down in a fixed order. Object data is read first while the GameObject
		/// component exists. Listeners and actions run while the view and grid cell are still
		/// present. The view goes back to its pool, huts are emptied, dirty flags are cleared so no
		/// system picks the entity up again, and the entity is removed from the pool last.
		/// </summary>
		public void DestroyEntity(Entity entity, Pool pool, bool suppressActions = false) {
			ObjectDataVO objectData = null;
			if (entity.hasGameObject) {
				objectData = dataProvider.GetObject(entity.gameObject.id);
			}

			if (entity.hasView) {
				ObjectViewController objectViewController = entity.viewObject.GetComponent<ObjectViewController>();
				if (objectViewController != null) {
					// Lets the view react before tweens on it are cancelled.
					objectViewController.FireDisableEvent();
				}
				LeanTween.cancel(entity.viewObject, true);
			}

			// Cleared so a recycled entity does not keep the exclusion.
			if(entity.hasGameObject) entity.gameObject.excludeFromSave = false;

			if( entity.hasGameObject && OnDestroyEntity != null )
				OnDestroyEntity(entity);

			// Containers give back what they held as a negative action. For example, a treasury
			// with 3 units sends CHANGE_GOLD_CHARGE with -3; other containers send CONTAINER_SIZE
			// with -3.
			if (entity.hasObjectContainer) {
				if (entity.gameObject.type == GameObjectType.TREASURY) {
					ActionData ad = new ActionData {
						type = ActionType.CHANGE_GOLD_CHARGE,
                        resultCount = -1 * entity.objectContainer.currObjectCount
                    };
					if (!suppressActions) {
						actionController.HandleAction(ad, entity.grid.cell, entity.GetPosition(), entity);
					}
 				} else {
					ActionData ad = new ActionData {
						type = ActionType.CONTAINER_SIZE,
						resultCount = -1 * entity.objectContainer.currObjectCount
                    };
					if (!suppressActions) {
						actionController.HandleAction(ad, entity.grid.cell, entity.GetPosition(), entity);
					}
				}
			}

			// Grid-placed objects run their destroy action at their cell's iso centre and then
			// free every footprint cell.
			if (entity.hasGameObject && entity.hasGrid && entity.grid.cell != null ) {

				Vector2 centerPos = isoTransform.CartToIsoCenter(entity.grid.cell.row, entity.grid.cell.column);
				if (!suppressActions) {
					actionController.HandleAction(objectData.actionOnDestroy, entity.grid.cell, centerPos);
				}

				gridController.RemoveWithFootprint(entity, entity.row, entity.col);

			} else if (entity.hasGameObject && entity.hasView) {

				//For floaters
				Vector2 centerPos = isoTransform.WorldToCart(entity.GetPosition());
				// Floaters have no grid cell, so one is derived by converting the world position
				// to cartesian coordinates and truncating to ints.
				Cell cell = gridController.GetCell((int)centerPos.x, (int)centerPos.y);
				if (!suppressActions) {
					actionController.HandleAction(objectData.actionOnDestroy, cell, centerPos);
				}
			}




			if (entity.hasView) {

				// Battle knights were loaded from combat data, so the view must go back to that
				// pool, using boss combat data for dungeon bosses; every other view returns to its
				// object prefab pool.
				if(entity.hasBattleKnight) {
					CombatData cData = entity.isDungeonBoss ? dataProvider.GetBossCombatData(objectData.id) : dataProvider.GetCombatData(objectData.id);
					GetPool(cData.battlePrefabPath).ReturnObject(entity.viewObject);
				} else {
					GetPool(objectData.prefabPath).ReturnObject(entity.viewObject);
				}
				
				entity.viewObject.SetActive(false);

				// Context UI keyed to the view's transform is turned off before the View component
				// is removed.
				contextUIController.DisableContextUI(entity.transform);

				entity.RemoveView();
			}

			// Harvest and quest controllers are told before the hut's harvesters are cleared.
			if (entity.hasHut) {
				harvestController.OnDestroyHut(entity);
				questController.OnDestroyHut(entity);
				entity.hut.EmptyHarvesters();
			}

			if (entity.hasHarvestable) {
				entity.harvestable.Reset();
			}
			if (entity.hasTween) {
				entity.tween.isDirty = false;
			}
			entity.isDirtyTween = false;
			entity.isDirtyObject = false;
			entity.isDirtyCloud = false;

			// The entity is destroyed only if this pool still holds it.
			if (pool.HasEntity(entity)) {
				pool.DestroyEntity(entity);
			}
        }

		/// <summary>
		/// Builds a new machine bound to this entity and the stored controllers. Callers then set
		/// the first state.
		/// </summary>
		private void InitStateMachine(Entity entity, PlayerMapObject pmo, List<string> stateList) {
			StateMachine stateMachine = new StateMachine();
			stateMachine.Init(entity, worldController, harvestController, contextUIController, stateList);
			entity.AddState(stateMachine);
		}

		/// <summary>
		/// Harvesters and knights pass false as getFromPool (the value named rootActive), so they
		/// get a new instance tracked as unpooled; other entities reuse pooled instances.
		/// </summary>
		public void LoadPrefab(Entity entity, ObjectDataVO objectData, Transform parent = null, bool active = true) {
			bool rootActive = !entity.hasHarvester && !entity.hasKnight;
			GameObject instance = GetPool(objectData.prefabPath).GetObject(rootActive, PoolPolicy.EXPLICIT);
			if (!entity.hasView) {
				entity.AddView(instance, new List<SpriteRenderer>(instance.GetComponentsInChildren<SpriteRenderer>()));
			} else {
				// An existing view is first returned to its pool, then replaced.
				UnloadPrefab(entity);
				entity.ReplaceView(instance, new List<SpriteRenderer>(instance.GetComponentsInChildren<SpriteRenderer>()));
			}
			// Activation is set before reparenting; the local position is then reset so the view
			// sits at the parent's origin.
			entity.viewObject.SetActive(active);
			entity.viewObject.transform.SetParent(parent);
			instance.transform.localPosition = Vector3.zero;
		}

		public void UnloadPrefab(Entity entity) {
			if (entity.hasView && entity.viewObject != null) {
				UnloadPrefab(entity.viewObject);
				entity.RemoveView();
			}
		}

		/// <summary>
		/// Only instances carrying a PooledObject are returned; others are left as they are.
		/// </summary>
		public void UnloadPrefab(GameObject instance) {
			if (instance != null && instance.GetComponent<PooledObject>() != null) {
				PooledObject pooledObject = instance.GetComponent<PooledObject>();
				pooledObject.Pool.ReturnObject(instance);
			}
		}

		/// <summary>
		/// Same as the object-data overload but takes the prefab path directly; it replaces an
		/// existing view without unloading it first.
		/// </summary>
		public void LoadPrefab(Entity entity, string prefabPath, Transform parent = null, bool active = true) {
			bool rootActive = !entity.hasHarvester && !entity.hasKnight;
			GameObject instance = GetPool(prefabPath).GetObject(rootActive, PoolPolicy.EXPLICIT);
			if (!entity.hasView) {
				entity.AddView(instance, new List<SpriteRenderer>(instance.GetComponentsInChildren<SpriteRenderer>()));
			} else {
				entity.ReplaceView(instance, new List<SpriteRenderer>(instance.GetComponentsInChildren<SpriteRenderer>()));
			}
			entity.viewObject.SetActive(active);
			entity.viewObject.transform.SetParent(parent);
			instance.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Destroys every instance of every pool and forgets the pools. Later GetPool calls reload
		/// prefabs from Resources.
		/// </summary>
		public void NukeAllPools() {
			foreach (ObjectPool pool in pools) {
				pool.NukeAll();
			}
			pools.Clear();
		}

		/// <summary>
		/// Looks up a pool by exact path, creating and registering one on first use.
		/// </summary>
		private ObjectPool GetPool(string prefabPath) {
			for(int i = 0; i < pools.Count; ++i) {
				if (string.Equals(pools[i].prefabPath, prefabPath)) {
					return pools[i];
				}
			}
			ObjectPool op = new ObjectPool(prefabPath);
			pools.Add(op);
			return op;
		}

		/// <summary>
		/// Scans entities that have both a GameObject and a Recipe whose footprint cells are all
		/// healed. The first recipe that lists this entity's id as an ingredient, and still lacks
		/// the required amount, decides the hint.
		/// </summary>
		private void AssignIngredientContext(Entity entity) {
			Entity[] recipeEntities = Pools.sharedInstance.game.GetEntities(
                Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Recipe));

			foreach (Entity recipeEntity in recipeEntities) {
				if (gridController.AreAllCellsInEntityFootprintHealed(recipeEntity)) {
					ObjectRecipeDataVO recipeData = dataProvider.GetRecipeData(recipeEntity.gameObject.id);
					if (recipeData.ingredient.Contains(entity.gameObject.id)) {
						int requiredAmount = dataProvider.GetRecipeIngredientAmount(recipeEntity.gameObject.id, entity.gameObject.id);
						if (!recipeEntity.recipe.HasIngredientAmount(entity.gameObject.id, requiredAmount)) {
							string contextId = dataProvider.GetIngredientContextUI(recipeEntity.gameObject.id);
							// The hint UI comes from the recipe's context id and is attached to
							// the new entity's transform.
							contextUIController.AssignContextUI(contextId, entity.transform);

							float timeOut = dataProvider.GetIngredientContextTimeout(recipeEntity.gameObject.id);
							// A positive timeout schedules removal of the hint; zero or less
							// leaves it until something else disables it.
							if (timeOut > 0f) {
								IEnumerator cr = DisableIngredientContext(entity.transform, timeOut);
								SceneAttachment.AttachCoroutine(cr);
							}
							// Only one recipe hint is assigned per entity.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Waits the given seconds of scaled game time and then removes the context UI from the
		/// transform.
		/// </summary>
		private IEnumerator DisableIngredientContext(Transform transform, float timeOut) {
			yield return new WaitForSeconds(timeOut);
			contextUIController.DisableContextUI(transform);
		}

		/// <summary>
		/// Keeps instances of one Resources prefab. Inactive instances are queued for reuse,
		/// handed-out ones are listed as active, and instances made without pooling are listed as
		/// unpooled so that NukeAll can still destroy them.
		/// </summary>
		public class ObjectPool
		{
			public string prefabPath;

			// The prefab.
			private GameObject prefab;
			private Queue<GameObject> inactivePool = new Queue<GameObject>();
			private List<GameObject> activePool = new List<GameObject>();
			private List<GameObject> unpooled = new List<GameObject>();

			public ObjectPool(string prefabPath)
			{
				this.prefabPath = prefabPath; 
				// The prefab is loaded once, when the pool is constructed.
				prefab = Resources.Load<GameObject>(prefabPath);
			}

			/// <summary>
			/// Destroys active, queued and unpooled instances and empties all three collections.
			/// </summary>
			public void NukeAll()
			{
				int i = activePool.Count;
				while(i-- > 0) {
					GameObject instance = activePool[i];
					Object.Destroy(instance);
				}
				activePool.Clear();
				while(this.inactivePool.Count > 0)
				{
					GameObject instance = this.inactivePool.Dequeue();
					Object.Destroy(instance);
				}
				inactivePool.Clear();

				int j = unpooled.Count;
				while(j-- > 0) {
					GameObject instance = unpooled[j];
					Object.Destroy(instance);
				}
				unpooled.Clear();
			}

			/// <summary>
			/// Moves the object to the reuse queue and deactivates it.
			/// </summary>
			public void ReturnObject(GameObject obj)
			{
				activePool.Remove(obj);
				this.inactivePool.Enqueue(obj);
				obj.SetActive(false);
			}

			/// <summary>
			/// With getFromPool, a queued instance is reactivated and reused before a new one is
			/// made. Without it, a new instance is made and kept only in the unpooled list.
			/// </summary>
			public GameObject GetObject(bool getFromPool = true, PoolPolicy policy = PoolPolicy.EXPLICIT) {
				if (getFromPool) {
					GameObject instance;
					if (this.inactivePool.Count > 0) {
						instance = this.inactivePool.Dequeue();
						instance.SetActive(true);
						activePool.Add(instance);
						return instance;
					}
					instance = GameObject.Instantiate(prefab);
					PooledObject po = instance.GetComponent<PooledObject>();
					// The policy is applied only when the prefab has no PooledObject; an existing
					// component keeps its own policy.
					if (po == null) {
						po = instance.AddComponent<PooledObject>();
						po.poolPolicy = policy;
					}
					// Links the instance back to this pool so UnloadPrefab can find its pool
					// later.
					po.SetPoolObject(this);
					activePool.Add(instance);
					return instance;
				} else {
					GameObject instance = GameObject.Instantiate(prefab);
					unpooled.Add(instance);
					return instance;
				}
			}
		}
    }

}
