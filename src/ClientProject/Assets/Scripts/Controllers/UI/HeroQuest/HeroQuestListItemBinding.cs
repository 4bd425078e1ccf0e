/*
 * Drives one hero-quest row in a list UI. Init reads the quest id from the child data context,
 * loads the quest definition and builds one hero slot per required hero. It then restores heroes
 * already recorded in the player's quest object and wires the deploy and speed-up buttons. Adding,
 * removing or recalculating heroes keeps the slots and the player quest's assignedHeroIds in step,
 * then calls RefreshQuestItemView. That method derives the reward tier from total hero power and
 * redraws the slider, buttons, reward icons and state. Update pushes remaining time, chest notches
 * and speed-up cost every frame, and Dispose resets everything so Init can run again.
 */
using Entitas;

using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Meta;
using BrataRen.MergeKingdom.Tracker;

using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public class HeroQuestListItemBinding : ListItemComponentBinding
    {
        /// <summary>
        /// Filled by GetComponentsInChildren after the slots are created, so it holds every
        /// HeroSlotContainer under this object, not only the ones made here.
        /// </summary>
        public List<HeroSlotContainer> heroSlotContainers = new List<HeroSlotContainer>();

        /// <summary>
        /// These strings are compared against the player quest's questState; QUEST_STATE_KEY is the
        /// child context key the state is shown under.
        /// </summary>
        public const string IN_PROGRESS_STATE = "in_progress";
        public const string COMPLETED_STATE = "completed";
        public const string UNLOCKED_STATE = "unlocked";
        /// <summary>
        /// Only ever pushed to the view, when the quest level is above the player level; it is
        /// never written to the player quest here.
        /// </summary>
        public const string LOCKED_STATE = "locked";
        public const string QUEST_STATE_KEY = "quest_state";

        public Transform heroSlotRoot;
        public GramSliderComponent questPowerSlider;
        /// <summary>
        /// Null until Init and again after Dispose; Update and GetSlotTypeAffinity check for that.
        /// </summary>
        public BrataRen.MergeKingdom.Data.HeroQuest questData;

        public Button deployButton;
        public Button completed;
        public Button inProgressButton;

        public TextMeshProUGUI costToCompleteText;
        public Transform chestProgressListRoot;
        public GameObject chestRewardNotch;
        public GameObject chestObjectRoot;
        public GameObject selectedRoot;

        private HeroSlotContainer heroSlotPrefab;

        /// <summary>
        /// One entry per created slot, added in slot order, so list index i holds the slot whose
        /// slotNum is i.
        /// </summary>
        private List<HeroSlotData> heroSlotData = new List<HeroSlotData>();
        /// <summary>
        /// Mirrors questData.rewardsPower one to one: entry i holds threshold i and, once
        /// CreateChestRewardsBar runs, its chest notch.
        /// </summary>
        private List<PowerLevelData> powerLevels = new List<PowerLevelData>();

        private DataProvider dataProvider;
        /// <summary>
        /// Index of the lowest reward threshold that the total assigned power has not reached yet,
        /// clamped to the last tier; set by UpdateTargetPowerIndex.
        /// </summary>
        private int currPowerIndex;
        private float nextTargetPowerLevel;
        /// <summary>
        /// Makes repeated Init calls no-ops until Dispose clears it.
        /// </summary>
        private bool isInit = false;
        private WorldController worldController;

        protected override void Awake()
        {
            base.Awake();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            heroSlotPrefab = Resources.Load<HeroSlotContainer>("Prefabs/UI/Panels/HeroQuest/HeroSlot");
        }

        /// <summary>
        /// Destroys only the slot objects tracked in heroSlotData and replaces the lists rather
        /// than clearing them. A later Init therefore starts from empty slot and power-level lists.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.currPowerIndex = 0;
            this.nextTargetPowerLevel = 0;

            foreach (HeroSlotData heroSlot in heroSlotData)
            {
                GameObject.Destroy(heroSlot.containerObject.gameObject);
            }

            this.powerLevels = new List<PowerLevelData>();
            this.heroSlotData = new List<HeroSlotData>();
            this.heroSlotContainers = new List<HeroSlotContainer>();
            questData = null;
            deployButton.onClick.RemoveAllListeners();
            isInit = false;
        }

        /// <summary>
        /// The order matters: slots must exist before any refresh sums their power, and power
        /// levels and notches must exist before LoadAllHeroesIntoSlot refreshes with real heroes.
        /// </summary>
        public void Init(WorldController worldController)
        {
            if (isInit)
            {
                return;
            }
            this.worldController = worldController;
            // The quest id comes from the list item's bound data under the key "id".
            string questID = GetChildContextData<string>("id");
            questData = dataProvider.GetHeroQuestById(questID);
            selectedRoot.SetActive(false);
            CreateAllHeroSlots();
            deployButton.onClick.RemoveAllListeners();
            // The first refresh makes currPowerIndex match the current heroes before it is stored
            // as the quest's powerLevel. The second shows the new in-progress state.
            deployButton.onClick.AddListener(() =>
            {
                if (CanStartQuest())
                {
                    RefreshQuestItemView();
                    var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);

                    if (playerquest != null)
                    {
                        playerquest.powerLevel = currPowerIndex;
                        playerquest.questState = IN_PROGRESS_STATE;
                        TrackHeroQuest("deploy");
                    }
                    RefreshQuestItemView();
                }
            });

            // Speed-up: cost is derived from remaining time and the quest's per-minute rate.
            // Remaining time is zeroed before the gems are spent, and only a non-zero cost is
            // tracked.
            inProgressButton.onClick.AddListener(() =>
            {
                if (CanCompleteQuest())
                {
                    var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
                    int cost = MetaHelpers.CalculateGemSpeedUpCostPerMinute(playerquest.remainingTime, questData.HCperMinute);
                    playerquest.remainingTime = 0;
                    dataProvider.SpendGem(cost);

                    if (cost > 0)
                    {
                        EconomyTracker.TrackSpend("gem", "hero_quest_speedup", cost, "null", playerquest.id, 0);
                    }
                }
            });
            // powerLevels is still empty here, but the clamp uses questData.rewardsPower.Count, so
            // currPowerIndex ends at 0.
            RefreshQuestItemView();
            CreatePowerLevelData();
            CreateChestRewardsBar();
            LoadAllHeroesIntoSlot();
            isInit = true;
        }

        /// <summary>
        /// Sends an analytics event for the assigned heroes. Up to three entities, in slot order,
        /// give ids and levels, and missing ones are sent as empty strings or -1.
        /// </summary>
        public void TrackHeroQuest(string type)
        {
            // Each entry is the entity looked up by the hero's knight.homeObjectId, not the hero
            // entity itself.
            var heroInstanceId = new List<Entity>(); // Start by trying to figure out the hero instance being deployed.
            foreach (HeroSlotData data in heroSlotData)
            {
                if (data.type != GameObjectType.NONE)
                {
                    Entity heroEntity = worldController.GetHeroInSceneByType(data.type);
                    Entity hut = worldController.GetEntitiyInSceneFast(heroEntity.knight.homeObjectId, true);
                    heroInstanceId.Add(hut);
                }
            }

            float cumulativeHeroPower = GetTotalAssignedHeroPower();

            // Fractional tier progress: with rewardsPower [100, 250, 500] and 180 power,
            // currPowerIndex is 1. That gives 1 + (180 - 100) / 250 = 1.32.
            float newCumulativeLevel = currPowerIndex;
            float oldCumulativePower = currPowerIndex > 0 ? questData.rewardsPower[Mathf.Clamp(currPowerIndex - 1, 0, questData.rewardsPower.Count - 1)] : 0;
            newCumulativeLevel += (cumulativeHeroPower - oldCumulativePower) / questData.rewardsPower[currPowerIndex];
            // Only the count of these entities is reported, as the last tracking argument.
            var heroes = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(new IMatcher[] { GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel }));

            GameTracker.TrackHeroQuest(type, questData.id, questData.rewardsPower[0], cumulativeHeroPower,
                                       newCumulativeLevel,
                                       questData.rewardsList[currPowerIndex],
                                       heroInstanceId.Count > 0 ? heroInstanceId[0].gameObject.id : string.Empty,
                                       heroInstanceId.Count > 1 ? heroInstanceId[1].gameObject.id : string.Empty,
                                       heroInstanceId.Count > 2 ? heroInstanceId[2].gameObject.id : string.Empty,
                                       heroInstanceId.Count > 0 ? heroInstanceId[0].heroLevel.promotionLevel : -1,
                                       heroInstanceId.Count > 1 ? heroInstanceId[1].heroLevel.promotionLevel : -1,
                                       heroInstanceId.Count > 2 ? heroInstanceId[2].heroLevel.promotionLevel : -1,
                                       heroInstanceId.Count > 0 ? heroInstanceId[0].heroLevel.starLevel : -1,
                                       heroInstanceId.Count > 1 ? heroInstanceId[1].heroLevel.starLevel : -1,
                                       heroInstanceId.Count > 2 ? heroInstanceId[2].heroLevel.starLevel : -1,
                                       heroes.Length);
        }

        /// <summary>
        /// True when any slot requires an affinity other than "none"; Find returns null when no
        /// entry matches.
        /// </summary>
        public bool IsAffinityQuest()
        {
            return questData.slotType.Find(q => q != "none") != null;
        }

        /// <summary>
        /// Uses the stored slot number of each record; each AddHeroToSlot call refreshes the view
        /// on its own.
        /// </summary>
        private void LoadAllHeroesIntoSlot()
        {
            PlayerHeroQuestObject playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            foreach (PlayerHeroQuestAssignedHero assignedHeroQuest in playerquest.assignedHeroIds)
            {
                if (assignedHeroQuest.type != GameObjectType.NONE)
                {
                    AddHeroToSlot(assignedHeroQuest.slot, assignedHeroQuest.type);
                }
            }
        }

        /// <summary>
        /// Fills the player quest record for that slot only when it is empty, so an existing
        /// assignment is kept.
        /// </summary>
        void AddHeroIDToQuestObject(int slotNum, GameObjectType type)
        {
            PlayerHeroQuestObject playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            if (playerquest != null)
            {
                PlayerHeroQuestAssignedHero assignedHero = playerquest.assignedHeroIds.Find(o => o.slot == slotNum);
                if (assignedHero.type == GameObjectType.NONE)
                {
                    assignedHero.type = type;
                }
            }
        }

        /// <summary>
        /// Clears the persisted hero type for the slot so the player quest no longer lists it.
        /// </summary>
        void RemoveAssignedHeroFromQuestObject(int slotNum)
        {
            PlayerHeroQuestObject playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            if (playerquest != null)
            {
                PlayerHeroQuestAssignedHero assignedHero = playerquest.assignedHeroIds.Find(o => o.slot == slotNum);
                assignedHero.type = GameObjectType.NONE;
            }
        }

        /// <summary>
        /// Each removal also clears the persisted record and refreshes the view, once per slot.
        /// </summary>
        public void RemoveAllHeroesFromSlots()
        {
            for (int slotNum = 0; slotNum < heroSlotData.Count; slotNum++)
            {
                RemoveHeroFromSlot(slotNum);
            }
        }

        /// <summary>
        /// Appends to powerLevels, so it relies on Dispose having replaced the list before a second
        /// Init.
        /// </summary>
        void CreatePowerLevelData()
        {
            for (int i = 0; i < questData.rewardsPower.Count; i++)
            {
                float powerlevelVal = questData.rewardsPower[i];
                var powerData = new PowerLevelData();
                powerData.index = i;
                powerData.powerLevel = powerlevelVal;
                powerLevels.Add(powerData);
            }
        }

        /// <summary>
        /// Creates questData.minHeroes slots and reads slotType[i] for each, so slotType needs at
        /// least that many entries. slotNum is set to the loop index.
        /// </summary>
        void CreateAllHeroSlots()
        {
            for (int i = 0; i < questData.minHeroes; i++)
            {
                var heroSlot = GameObject.Instantiate(heroSlotPrefab);
                heroSlot.transform.SetParent(heroSlotRoot.transform, false);
                heroSlot.IsSelected = false;
                heroSlot.slotNum = i;
                AffinityData aData = dataProvider.GetAffinityData(questData.slotType[i]);
                heroSlot.slotAffinityImage = aData.iconPath;
                heroSlot.LoadAffinityImage(aData.iconPath);

                heroSlotData.Add(new HeroSlotData() { containerObject = heroSlot });
            }
            heroSlotContainers.AddRange(GetComponentsInChildren<HeroSlotContainer>());
        }

        /// <summary>
        /// The "###" format prints an empty string for 0 and rounds fractions, so 152.6 shows as
        /// "153".
        /// </summary>
        public void RecalcAllHeroPowerInSlots()
        {
            foreach (HeroSlotData data in heroSlotData)
            {
                if (data.type != GameObjectType.NONE)
                {
                    data.heroAttackPower = UIDataContext.GetHeroPower(worldController, data.id);
                    data.containerObject.SetPowerText(data.heroAttackPower.ToString("###"));
                }
            }
            RefreshQuestItemView();
        }

        /// <summary>
        /// The persisted record is written first, then the slot's display and cached power are
        /// filled in. heroHut must be non-null for the power to count in GetTotalAssignedHeroPower.
        /// </summary>
        public void AddHeroToSlot(int slotNum, GameObjectType type)
        {
            var heroSlot = GetSlotBySlotNum(slotNum);
            if (heroSlot != null)
            {
                AddHeroIDToQuestObject(slotNum, type);
                var heroEntity = worldController.GetHeroInSceneByType(type);
                ObjectDataVO objVO = dataProvider.GetObject(heroEntity.gameObject.id);
                heroSlot.id = heroEntity.gameObject.id;
                // Substring(1) drops the first character of the stored image path before loading.
                heroSlot.containerObject.LoadImage(objVO.imagePath.Substring(1));
                heroSlot.heroAttackPower = UIDataContext.GetHeroPower(worldController, objVO.id);
                heroSlot.containerObject.SetPowerText(heroSlot.heroAttackPower.ToString("###"));
                heroSlot.heroHut = worldController.GetEntitiyHutInSceneFast(heroEntity.gameObject.id, true);
                heroSlot.type = type;
                var affData = dataProvider.GetAffinityData(dataProvider.GetHeroStatsIncresePerLevelData(objVO.objectType).heroAffinity);
                heroSlot.containerObject.LoadAffinityImage(affData.iconPath.ToLower());
            }
            RefreshQuestItemView();
        }

        /// <summary>
        /// Power and hut stay cached on the slot, but type NONE excludes it from the power total
        /// and deployed count. The slot's own affinity icon is shown again.
        /// </summary>
        public void RemoveHeroFromSlot(int slotNum)
        {
            var heroSlot = GetSlotBySlotNum(slotNum);
            if (heroSlot != null)
            {
                RemoveAssignedHeroFromQuestObject(slotNum);
                heroSlot.type = GameObjectType.NONE;
                heroSlot.containerObject.ClearImage();
                heroSlot.containerObject.SetPowerText("0");
                heroSlot.containerObject.LoadAffinityImage(null);
                heroSlot.containerObject.LoadSlotAffinityImage();
            }
            RefreshQuestItemView();
        }

        /// <summary>
        /// The descending loop lets the smallest matching index win. With [100, 250, 500], 99 power
        /// gives 0, 180 gives 1, and 600 matches none, so the last index 2 stays.
        /// </summary>
        void UpdateTargetPowerIndex()
        {
            float totalPower = GetTotalAssignedHeroPower();
            currPowerIndex = powerLevels.Count - 1;
            for (int i = powerLevels.Count; i-- > 0;)
            {
                if (totalPower < powerLevels[i].powerLevel)
                {
                    currPowerIndex = i;
                }
            }

            // Clamps against questData.rewardsPower.Count, not powerLevels, which keeps the result
            // at 0 even when powerLevels is still empty.
            currPowerIndex = Mathf.Clamp(currPowerIndex, 0, GetTotalPowerLevels() - 1);
        }

        /// <summary>
        /// The tier index is updated first because the slider, buttons and reward items all read
        /// currPowerIndex.
        /// </summary>
        void RefreshQuestItemView()
        {
            UpdateTargetPowerIndex();
            UpdatePowerSlider();
            UpdateDeployButtonState();
            RefreshQuestRewardItems();
            UpdateItemState();
        }

        /// <summary>
        /// Shows the loot of the current tier: item i pairs with count[i] and with the i-th reward
        /// image and count path in UIDataContext.
        /// </summary>
        public void RefreshQuestRewardItems()
        {
            LootDataVO chest = dataProvider.GetLootData(questData.rewardsList[currPowerIndex]);
            int index = 0;
            foreach (string itemId in chest.item)
            {
                ObjectDataVO obj = dataProvider.GetObject(itemId);
                SetChildContextData(UIDataContext.HERO_REWARD_IMAGE_PATHS[index], obj.imagePath, false);
                SetChildContextData(UIDataContext.HERO_REWARD_COUNT_PATHS[index], "x" + chest.count[index], false);
                index++;
            }
        }

        /// <summary>
        /// Shows "locked" when the quest level is above the player's level, otherwise the stored
        /// quest state.
        /// </summary>
        public void UpdateItemState()
        {
            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            UpdateDeployButtonState();
            SetChildContextData(QUEST_STATE_KEY, questData.level <= dataProvider.GetPlayerLevelForUI() ? playerquest.questState : LOCKED_STATE, false);
        }

        /// <summary>
        /// Returns null when no slot has that number; AddHeroToSlot and RemoveHeroFromSlot skip the
        /// slot work then.
        /// </summary>
        public HeroSlotData GetSlotBySlotNum(int slotNum)
        {
            return heroSlotData.Find(obj => obj.containerObject.slotNum == slotNum);
        }

        /// <summary>
        /// Counts a slot only if it holds a hero and has a hut entity; empty slots add nothing.
        /// </summary>
        public float GetTotalAssignedHeroPower()
        {
            float totalPower = 0;
            foreach (HeroSlotData data in heroSlotData)
            {
                if (data.type != GameObjectType.NONE && data.heroHut != null)
                {
                    totalPower += data.heroAttackPower;
                }
            }
            return totalPower;
        }

        /// <summary>
        /// Index 0 means total power is still below rewardsPower[0]. With [100, 250], 99 power
        /// cannot deploy and 100 can.
        /// </summary>
        private bool CanDeployTroops()
        {
            return currPowerIndex > 0;
        }

        public bool GetIsInProgress()
        {
            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            return (playerquest.questState == IN_PROGRESS_STATE);
        }

        public bool IsCompleted()
        {
            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            return (playerquest.questState == COMPLETED_STATE);
        }

        /// <summary>
        /// Pairs children of chestObjectRoot in order with power levels and closes each chest;
        /// children beyond the number of levels are skipped.
        /// </summary>
        void CreateChestRewardsBar()
        {
            int index = 0;
            foreach (Transform child in chestObjectRoot.transform)
            {
                if (index < powerLevels.Count)
                {
                    PowerLevelData powerData = powerLevels[index];
                    powerData.powerLevelChest = child.gameObject;
                    powerData.notchController = powerData.powerLevelChest.GetComponent<ChestNotchController>();
                    powerData.notchController.SetState(ChestStates.CLOSED);
                }

                index++;
            }
        }

        /// <summary>
        /// Uses the slider's own currPowerIndex, which follows its tween, so chest i opens once the
        /// slider passes tier i + 1.
        /// </summary>
        void UpdateChestRewardBar()
        {
            foreach (var powerData in powerLevels)
            {
                powerData.notchController.SetState((powerData.index + 1) <= questPowerSlider.currPowerIndex ? ChestStates.OPEN : ChestStates.CLOSED);
            }
        }

        int GetNumDeployedHeroes()
        {
            var heroes = heroSlotData.FindAll(o => o.type != GameObjectType.NONE);
            return heroes.Count;
        }

        /// <summary>
        /// The last threshold is the slider's maximum.
        /// </summary>
        float GetTotalRequiredPower()
        {
            return questData.rewardsPower[questData.rewardsPower.Count - 1];
        }

        /// <summary>
        /// Indexes at or past the end of rewardsPower return 0.
        /// </summary>
        float GetPowerAtIndex(int index)
        {
            if (index >= questData.rewardsPower.Count)
            {
                return 0;
            }
            return questData.rewardsPower[index];
        }

        int GetTotalPowerLevels()
        {
            return questData.rewardsPower.Count;
        }

        void UpdatePowerSlider()
        {
            float currHeroPower = GetTotalAssignedHeroPower();
            float requiredHeroPower = GetTotalRequiredPower();
            questPowerSlider.TweenValue(currHeroPower, requiredHeroPower, questData.rewardsPower);
        }

        /// <summary>
        /// Only the button for the current state is updated; completed, locked or unknown states
        /// leave both buttons unchanged.
        /// </summary>
        public void UpdateDeployButtonState()
        {
            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            switch (playerquest.questState)
            {
                case UNLOCKED_STATE:
                    {
                        deployButton.interactable = CanStartQuest();
                        break;
                    }
                case IN_PROGRESS_STATE:
                    {
                        inProgressButton.interactable = CanCompleteQuest();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Needs the first threshold reached, the quest not already in progress, and at least
        /// minHeroes slots filled.
        /// </summary>
        private bool CanStartQuest()
        {
            return CanDeployTroops() && !GetIsInProgress() && !(GetNumDeployedHeroes() < questData.minHeroes);
        }

        /// <summary>
        /// A rate of 0 makes completion free and leaves the cost text untouched. Otherwise the cost
        /// text is updated as a side effect, which is why Update calls this every frame and ignores
        /// the result.
        /// </summary>
        private bool CanCompleteQuest()
        {
            if (questData.HCperMinute == 0)
            {
                return true;
            }
            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            int cost = MetaHelpers.CalculateGemSpeedUpCostPerMinute(playerquest.remainingTime, questData.HCperMinute);
            costToCompleteText.text = cost.ToString();
            return dataProvider.HasHC(cost);
        }

        /// <summary>
        /// Runs every frame; the player quest's friendly remaining time is pushed to the view on
        /// each call.
        /// </summary>
        public void Update()
        {
            // Validation Incase UI transition time
            if (questData == null)
            {
                return;
            }

            var playerquest = dataProvider.GetPlayerQuestObjectByID(questData.id);
            if (playerquest != null)
            {
                SetChildContextData("remainTimeFriendly", playerquest.remainTimeFriendly, false);
            }
            UpdateChestRewardBar();
            CanCompleteQuest();
        }

        /// <summary>
        /// Scans from the end downward, so the lowest empty index wins: types [hero, NONE, NONE]
        /// give 1. With no empty slot the clamp returns the last index.
        /// </summary>
        public int GetMinFreeHeroSlotIdx()
        {
            int minFreeSlotIdx = int.MaxValue;

            for (int i = heroSlotData.Count; i-- > 0;)
            {
                if (i < minFreeSlotIdx)
                {
                    if (heroSlotData[i].type == GameObjectType.NONE)
                    {
                        minFreeSlotIdx = i;
                    }
                }
            }

            return Mathf.Clamp(minFreeSlotIdx, 0, heroSlotData.Count - 1);
        }

        /// <summary>
        /// Returns "none" when no quest is bound, and null for a slot number past the end of
        /// slotType.
        /// </summary>
        public string GetSlotTypeAffinity(int slotNum)
        {
            if (questData == null)
            {
                return "none";
            }
            if (slotNum >= questData.slotType.Count)
            {
                return null;
            }
            Debug.Log("Slot type: " + slotNum + " " + questData.slotType[slotNum]);
            return questData.slotType[slotNum];
        }
    }
}
