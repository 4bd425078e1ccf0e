/*
 * Holds the plain data classes that game content and settings are read into. Most take the shape
 * of a Root class whose single list wraps entries of one type, so each content file reads as an
 * object holding one array. Enum fields marked with Json.NET's StringEnumConverter are written as
 * enum names rather than numbers. Fields with initialisers keep those values when the JSON leaves
 * them out. Only a few classes carry behaviour: Range picks and copies integer bounds, ObjectData
 * checks A/B-test tags against the registered test, FootprintDataVO reads a grid of cell codes and
 * caches its anchor, and ShopItemDataVO.Clone copies a shop entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace BrataRen.MergeKingdom.Data
{
    #region Range

    /// <summary>
    /// Serializable lets Unity's serializer store Range instances held in serialized fields. A new
    /// Range, or one whose JSON omits its bounds, has min and max of 1.
    /// </summary>
    [System.Serializable]
    public class Range
    {
        public int min = 1;
        public int max = 1;

        /// <summary>
        /// Uses Unity's int overload of Random.Range, which includes min and excludes max. For
        /// example, min 2 and max 5 give 2, 3 or 4, and equal bounds such as the default 1 and 1
        /// return min.
        /// </summary>
        public int GetRange()
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// Returns a separate Range with the same bounds, so changing the copy leaves the source
        /// untouched. ShopItemDataVO.Clone relies on this for stackValueRange.
        /// </summary>
        public Range Clone()
        {
            return new Range
            {
                min = this.min,
                max = this.max
            };
        }
    }

    #endregion

    public class QuestDataVO
    {
        public string id;
        public string title;
        public int level;
        /// <summary>
        /// With StringEnumConverter, objectType is written as the enum member's name, so renaming a
        /// GameObjectType member changes what this field writes.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public GameObjectType objectType;
        public int minPowerReq;
        public string reqUnitType;
        public int timeToComplete;
        public float coolDownTime;
        public List<string> questObjectIDs;
        public string actionOnTapComplete;
        public string onStartAudioAction;
    }

    /// <summary>
    /// Matches a JSON object whose "root" property holds the array of quests. The other Root
    /// classes below follow the same shape for their own entry types.
    /// </summary>
    public class QuestDataRoot
    {
        public List<QuestDataVO> root;
    }

    public class LootDataVO
    {
        public string id;
        public string tag;
        public int minPlayerLevel;
        public string prerequisiteDiscovery;
        public string disableOnDiscovery;
        /// <summary>
        /// item and count are two separate lists. Nothing in this class checks that they have the
        /// same length or keeps their order in step.
        /// </summary>
        public List<string> item;
        public List<int> count;
    }

    public class LootPoolDataRoot
    {
        public List<LootPoolDataVO> root;
    }

    public class LootPoolDataVO
    {
        public string id;
        public string fallbackLootId;
        /// <summary>
        /// tag and weight are likewise separate lists with no length check here.
        /// </summary>
        public List<string> tag;
        public List<int> weight;
    }

    public class LootDataRoot
    {
        public List<LootDataVO> root;
    }

    public class LootPreviewDataVO
    {
        public string objectId;
        public string description;
        /// <summary>
        /// previewIcon, previewDescription and previewAmount are three independent lists. Any
        /// pairing by index is left to the code that reads them.
        /// </summary>
        public List<string> previewIcon;
        public List<string> previewDescription;
        public List<int> previewAmount;
    }

    public class LootPreviewDataRoot
    {
        public List<LootPreviewDataVO> root;
    }

    // RULES
    // The IAP tag of a game object MUST be declared in the IAP tag list of the current test data.
    public class ObjectData
    {
        /// <summary>
        /// Comma-separated test tags. The initialiser makes an entry whose JSON omits this field
        /// count as a default object. Tags are split without trimming, so any spaces around commas
        /// stay part of the tag and must match exactly.
        /// </summary>
        public string abTestFilter = "default";

        /// <summary>
        /// Rebuilt from abTestFilter on every IsInABTest call. No other member reads it.
        /// </summary>
        private List<string> objectTestTags;

        /// <summary>
        /// With no registered test, no variant data or no "iap_tags" key, only entries tagged
        /// "default" pass. Once iap_tags exists, "default" no longer counts by itself: the entry
        /// passes only if one of its own tags appears in that list. For example, filter
        /// "default,sale" with iap_tags "sale,vip" passes through "sale", while filter "default"
        /// with iap_tags "sale" fails.
        /// </summary>
        public bool IsInABTest()
        {
            objectTestTags = new List<string>(abTestFilter.Split(','));

            // if its a default object
            bool isDefault = objectTestTags.Contains("default");

            // The null-conditional leaves testData null when no test is registered, and the next
            // check treats that the same as missing tags.
            var testData = MergeKingdomServices.GetABTestService().GetRegisteredTest()?.VariantData;

            if (testData == null || !testData.TryGetValue("iap_tags", out var iapTags))
            {
                return isDefault;
            }

            // The variant value is turned into text and split on commas, with the same exact,
            // untrimmed matching as the object's own tags.
            string[] iapTagsArray = iapTags.ToString().Split(',');

            // Returns at the first tag shared by both lists. Order does not matter; a single match
            // is enough.
            foreach (var iapTag in iapTagsArray)
            {
                if (objectTestTags.Contains(iapTag))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One game object entry. It inherits the A/B-test filter from ObjectData, and both objectType
    /// and spawnType are written as names.
    /// </summary>
    public class ObjectDataVO : ObjectData
    {
        public string id;
        public int level;
        [JsonConverter(typeof(StringEnumConverter))]
        public GameObjectType objectType;
        public string displayName;
        public string shortDescription;
        public string description;
        public string prefabPath;
        public string imagePath;
        [JsonConverter(typeof(StringEnumConverter))]
        public SpawnType spawnType;
        public float moveSpeed;
        public bool canTap;
        public bool canHarvest;
        public bool canBeHarvested;
        public bool canMerge;
        public bool canDrag;
        public bool isObjectContainer;
        public string hutHarvesterId;
        public int workActionCapIncrease;
        public int harvestCharges;
        public int maxWorkingHarvesters;
        public float baseHarvestTime;
        public float harvesterSpeed;
        public float idleTime;
        public string homeObjectId;
        public string actionOnDiscovery;
        public string actionOnSpawn;
        public string actionOnDestroy;
        public string actionOnHeal;
        public string actionOnTap;
        /// <summary>
        /// actionsOnTapSequence, actionOnHarvestChargeDepleted and actionOnHarvest hold several ids
        /// as arrays. The other action fields each hold a single string.
        /// </summary>
        public string[] actionsOnTapSequence;
        public string[] actionOnHarvestChargeDepleted;
        public int xpOnHarvesting;
        public string[] actionOnHarvest;
        public string actionOnDragEnd;
        public string actionOnMerge;
        public bool disableTimeoutOnStart;
        public string actionOnTimeout;
        public float landHealingPower;
        public bool isDiscoverable;
        /// <summary>
        /// There is no initialiser here, so an entry whose JSON omits this field has a null Range
        /// rather than a 1-to-1 one. Values drawn through GetRange exclude max.
        /// </summary>
        public Range actionTimeoutDuration;
        public List<string> stateList;
        public bool isQuestContainer;
        public float questPower;

        public bool isHutObject;
        public string containedObjectId;
        public int containerInitSize;
        public int containerMaxSize;
        public List<ContainerState> containerStates;
        public double softCurrContainAmount;

        public double goldValue;
        public bool requestSellConfirmation;

        public bool showSpeedUpHUD;
        public bool showUnselectedSpeedUpHUD;
        public float HCperMinute;
        public bool isGearHolder;
        public string heroStoneTarget;

        public bool showUnlockHUD;
        public int HCunlockCost;
        public string actionOnUnlock;

        /// <summary>
        /// Starts at -1 and keeps it when the JSON omits the field.
        /// </summary>
        public int footprintStateId = -1;

        public bool excludeFromSave;

        public float experienceValue;
        public int resourceCount;
        public double gemCostPerUnit;

        public bool isHeroPedestal;
        public int heroPedestalCharges;
        public string actionOnPedestalFilled;
        public string heroPedestalTarget;

        public string rootStoneId;

        public bool activeAtStart;

        public int xpOnDiscovery;
    }

    #region FootprintDataVO
    /// <summary>
    /// Reads a grid of cell codes. 0 is empty, 1 is the anchor, 2 is occupied, and 3 or more is an
    /// area-effect cell. The anchor position is found on first use and cached in anchorRow and
    /// anchorCol.
    /// </summary>
    public class FootprintDataVO
    {
        public string id;

        /// <summary>
        /// Indexed as [row, col], with Rows from dimension 0 and Cols from dimension 1. The
        /// accessors below do no bounds checks, so indices outside the grid throw
        /// IndexOutOfRangeException.
        /// </summary>
        public int[,] footprint;

        public int[,] footprintReveal;

        /// <summary>
        /// Starts as an empty list, so an entry without effect ids still has a list to iterate.
        /// </summary>
        public List<string> footprintEffectId = new List<string>();

        public string placementParticleFX;

        public string healUnlockFX;

        public bool expansionPiece = false;

        public bool grantsExpansion = false;

        public bool isDefault = false;

        public int footprintPriority = 0;

        // helper references
        private int anchorRow = -1;
        /// <summary>
        /// This field and anchorRow hold -1 until the anchor getters find a cell equal to 1.
        /// Because -1 means not found, a grid with no anchor is rescanned on every access. A grid
        /// changed after a getter has run keeps the stale cached position.
        /// </summary>
        private int anchorCol = -1;
        private int maxOccRow = -1;
        private int maxOccCol = -1;

        #region entries
        public int Rows
        {
            get { return footprint.GetLength(0); }
        }
        public int Cols
        {
            get { return footprint.GetLength(1); }
        }

        /// <summary>
        /// Flips a row index so that the first row maps to the last. With 4 rows, r 0 becomes 3 and
        /// r 3 becomes 0.
        /// </summary>
        private int GetRow(int r)
        {
            int lastIndex = (Rows - 1);
            return lastIndex - r;
        }

        public bool IsEmpty(int row, int col)
        {
            return footprint[row, col] == 0;
        }

        public bool IsAnchor(int row, int col)
        {
            return footprint[row, col] == 1;
        }

        public bool IsOccupied(int row, int col)
        {
            // The anchor counts as occupied, so both codes 1 and 2 block a cell. Area-effect codes
            // do not.
            return footprint[row, col] == 2 || footprint[row, col] == 1;
        }

        public bool IsAreaEffect(int row, int col)
        {
            return footprint[row, col] >= 3;
        }

        public bool IsOccupiedOrAreaOfEffect(int row, int col)
        {
            // Widens IsOccupied to every code from 1 up, area-effect cells included.
            return footprint[row, col] >= 1;
        }

        public int GetFootprintId(int row, int col)
        {
            // Returns the raw code, so callers can tell area-effect values of 3 and above apart.
            return footprint[row, col];
        }

        #endregion

        #region Anchor Utils

        /// <summary>
        /// Holds when the anchor has as many cells after it as before it on both axes. For 3x3 with
        /// the anchor at (1,1), 3-(1+1)=1 equals 1 on both axes. For 3 rows by 4 columns with the
        /// anchor in column 1, 4-2=2 differs from 1, so the check fails. An even dimension can
        /// never be centred. With no anchor the getters return -1, so the check fails unless the
        /// grid is 1x1.
        /// </summary>
        public bool IsAnchorCentered()
        {
            if (Rows == 1 && Cols == 1)
            {
                return true;
            }
            // calc distance between ends and anchor
            int distEnd0 = Rows - (RowAnchor + 1);
            int distEnd1 = Cols - (ColAnchor + 1);

            // check if distances are the same
            bool isRowCentered = distEnd0 == RowAnchor;
            bool isColCentered = distEnd1 == ColAnchor;

            return isRowCentered && isColCentered;
        }

        /// <summary>
        /// Scans rows from index 0 and, within each row, columns from index 0, caching the row of
        /// the first cell equal to 1. When several cells are 1, the first one in that order wins.
        /// </summary>
        public int RowAnchor
        {
            get
            {
                if (anchorRow >= 0)
                {
                    return anchorRow;
                }
                for (int r = 0; r < Rows; r++)
                {
                    for (int c = 0; c < Cols; c++)
                    {
                        if (IsAnchor(r, c))
                        {
                            anchorRow = r;
                            return anchorRow;
                        }
                    }
                }
                return anchorRow;
            }
        }

        /// <summary>
        /// Runs the same scan for the column and caches it independently of RowAnchor. Both getters
        /// still land on the same first anchor cell while the grid is unchanged.
        /// </summary>
        public int ColAnchor
        {
            get
            {
                if (anchorCol >= 0)
                {
                    return anchorCol;
                }
                for (int r = 0; r < Rows; r++)
                {
                    for (int c = 0; c < Cols; c++)
                    {
                        if (IsAnchor(r, c))
                        {
                            anchorCol = c;
                            return anchorCol;
                        }
                    }
                }
                return anchorCol;
            }
        }
        #endregion

    }

    public class FootprintDataVORoot
    {
        public List<FootprintDataVO> root;
    }
    #endregion

    #region FootprintEffectData
    /// <summary>
    /// effectType and objectTypeFilter have no StringEnumConverter, so Json.NET writes them as
    /// numbers when serialising.
    /// </summary>
    public class FootprintEffectData
    {
        public string id;
        public FootprintEffectType effectType;
        public float multiplier;
        public string particleEffect;
        public GameObjectType objectTypeFilter;
    }

    public class FootprintEffectDataVORoot
    {
        public List<FootprintEffectData> root;
    }
    #endregion

    /// <summary>
    /// Element type of ObjectDataVO.containerStates.
    /// </summary>
    public class ContainerState
    {
        public int s;
        public string p;
    }

    public class ObjectDataRoot
    {
        public List<ObjectDataVO> root;
    }


    public class ABTestConfig
    {
        public bool pre_1_29_0_ExperienceSystem;
        public bool pre_1_29_0_BattleRewardsSystem;
        public bool pre_1_29_0_ExperienceFloatingUISystem;
    }

    /// <summary>
    /// A single settings object rather than a root list. Fields without initialisers fall back to
    /// zero, false or null when absent. The two crafting return ratios default to 1 and
    /// maxNumTimedObjectSlots to 3.
    /// </summary>
    public class GameConfig
    {
        public float canvasWidth;
        public float canvasHeight;
        public float zoomMoveSpeed;
        public float zoomSpeed;
        public float initCameraZoom;
        public float minCameraZoom;
        public float maxCameraZoom;
        public float defaultCameraZoom;
        public float dragActivationDistance;
        public float doubleTapMaxElapseTime;
        public float holdThresholdTime;
        public float harvestDistance;
        public string[] layerPriority;
        public string floatingTextParentTag;
        public int maxAutonomousHarvesters;
        public int initialHarvesterActions;
        public int initialHarvesterMaxActions;
        public int baseHarvesterActionRegenTime;
        public int harvesterFullRefilllCost;
        /// <summary>
        /// Offsets are read as GramVector2 and turned into Unity vectors through ToVector2 or
        /// ToVector3. An absent offset stays null.
        /// </summary>
        public GramVector2 harvesterOffsetFromHome;
        public GramVector2 knightOffsetFromHome;
        public float craftingCancelGoldReturnRatio = 1;
        public float craftingCancelResourceReturnRatio = 1;

        /// <summary>
        /// Like featherSpawnQuantity, a Range whose GetRange excludes max, so min 5 and max 10
        /// yield 5 to 9.
        /// </summary>
        public Range questGenTime;
        public int defaultLevelNum;
        public float cloudClearTime;
        public int activeMissionAmount;
        public int unlockMissionAtPlayerLevel;
        public float coinCollectToUITweenTime;
        public int shopUnlockCastleLevel;
        public string shopUnlockPopupDescriptionText;
        public string shopUnlockPopupTitleText;
        public string shopUnlockPopupImagePath;
        public double initialCoinMax;
        public GramVector2 shopCameraScrollOffset;
        public double startCoinAmount;

        public GramVector2 landIsFullCameraOffset;
        public float contextRecipeTimeout;

        public int displayKingdomNameAtLevel;

        public string wheelVictoryTrigger;
        public string wheelDefeatTrigger;

        public string wheelStartAnimTrigger;
        public string wheelSpinAnimTrigger;
        public string wheelEndAnimTrigger;

        public float startAnimTime;
        public float spinAnimTime;
        public float endAnimTime;
        public float animAngle;
        public int defaultSpinCount;

        public int maxAssignedAttackHeroes;
        public int maxAssignedDefenceHeroes;
        public float skillDisplayTime;

        public int minWheelSegmentSize;
        public int maxWheelSegmentSize;

        public string starterPackId;
        public int starterPackTime;
        /// <summary>
        /// Stored as a float with a default of 3, while the slot fields on ShopItemDataVO are ints.
        /// </summary>
        public float maxNumTimedObjectSlots = 3;
        public int starterPackLevelEnable;
        public string starterPackOnBuyAction_0;
        public string starterPackOnBuyAction_1;

        public int featherOnSceneMaxAmount;
        public bool suppressKingdomUpdageDialog;

        public int maxTokens;
        public float baseTokenRegenTime;
        public int tokenRefillCost;

        public string featherObjectId;
        public float featherRegenTime;
        public string featherOnRegenAction;
        public float featherMinQuantityThreshold;
        public Range featherSpawnQuantity;
        public float featherSpawnPeriod;
        public float noWorkersFeatherSpawnPeriodMult;
        public float noWorkersFeatherQuantityMult;

        public float battleUIWaitTime;
        public float battleTime;
        public int maxBattleMana;
        public int maxEnemiesInBattle;
        public float manaGainedPerSecond;
        public string[] battleNames;
        public float battleSwapTime;
        public string battleVictoryAudioAction;
        public string battleDefeatAudioAction;
        public string battleSkillReadyAudioAction;
        public string battleSkillTriggerAudioAction;

        public int initialHardCurrency;

        public float timedShopRefresh;

        /// <summary>
        /// The tutorial rewards use the same BattleReward type as the entries of BattleRewardsRoot.
        /// </summary>
        public BattleReward tutorialBattleFirstReward;
        public BattleReward tutorialBattleSecondReward;

        public float battleCharMovementTime;
        public float maxBattlePauseFade;
        public float battleFadeTime;
        /// <summary>
        /// Hour and Min are plain ints; nothing here limits them to 0-23 or 0-59.
        /// </summary>
        public DeviceTime dungeonCampaignRefreshTime;
        public float floatingTextAnimTime;
        public float levelUpAnimTime;

        public string gemPackObjectId;
        public int gemPackDays;
        public int gemPackDailyValue;
        public int gemPackShowAtLevel;
        public float battleReminderTime;
    }

    public class DeviceTime
    {
        public int Hour;
        public int Min;
    }

    public class MergeTier
    {
        public int size;
        public int resultCount;
        public int leftover;
        public bool isBonus;
    }

    public class MergeTierRoot
    {
        public List<MergeTier> root;
    }

    public class MergeCombo
    {
        public string mergeId;
        public string resultId;
        public string mergeFXId;
        public string onMergeAudioAction;
        public float dupeChanceOnDiscovery;
        public float dupeChanceDefault;
        public int dupeCost;
    }

    public class MergeComboRoot
    {
        public List<MergeCombo> root;
    }

    public class ActionData
    {
        public string id;
        /// <summary>
        /// type has no StringEnumConverter, unlike the enum fields of QuestDataVO and ObjectDataVO,
        /// so it is written as a number.
        /// </summary>
        public ActionType type;
        // once the action has been performed, result is the new element
        public string resultId;
        public int resultCount;
        // if true, spawner can be destroyed after triggering the action
        public bool destroyTrigger;
        // id of the particle effect to be triggered at execution time
        public string resultFX;
        public string tutorialEvent;
        public string openViewId;
        public string spawnLootId;
        public string chainedAction;
        public string audioClipId;
        public string lootPoolId;
    }

    public class ActionDataRoot
    {
        public List<ActionData> root;
    }

    public class ParticleFX
    {
        public string id;
        public string prefabPath;
    }

    public class ParticleFXRoot
    {
        public List<ParticleFX> root;
    }

    public class ContextUIItem
    {
        public string id;
        public string prefabPath;
    }

    public class ContextUIItemRoot
    {
        public List<ContextUIItem> root;
    }

    public class DiscoveryChain
    {
        public List<string> elementsId;
        public float chainRarity;
        public string displayName;
        public string shortDescription;
        public string longDescription;
    }

    public class DiscoveryChainRoot
    {
        public List<DiscoveryChain> root;
    }

    public class VialOfKnowledge
    {
        public string name;
        public string description;
        public string actionOnLevelReached;
        public int knowledgePower;
        public int level;
    }

    public class VialOfKnowledgeRoot
    {
        public List<VialOfKnowledge> root;
    }

    public class ElementUIProperty
    {
        public string id;
        public List<string> propertyIcon;
        public List<string> propertyImage;
        /// <summary>
        /// propertyQuantity is held as strings, not numbers, alongside three other independent
        /// lists.
        /// </summary>
        public List<string> propertyQuantity;
        public List<string> propertyDescription;
    }

    public class ElementUIPropertyRoot
    {
        public List<ElementUIProperty> root;
    }

    public class TutorialEvents
    {
        public string moveNext;
        public string tapDown;
        public string tapUp;
        public string doubleTap;
        public string mergeSucc;
        public string enterGame;
        public string unlockFirstHut;
        public string startHarvest;
        public string completeHarvest;
        public string tapFloatingObject;
        public string getHarvestAction;
        public string tapGridObject;
        public string heroTutorial;
        public string openQuestPopup;
        public string completeQuest;
        public string unlockCloud;
        public string collectCoin;
        public string selectRecipeHolder;
        public string updateRecipe;
        public string completeRecipe;
        public string recipeUpgradeReady;
        public string upgradeRecipe;
        public string regionMapTutorial;
        public string enterRegionMap;
        public string openAttackPopup;
        public string battleEnd;
    }

    public class LevelUpTrackerRoot
    {
        public List<LevelUpTracker> root;
    }

    public class LevelUpTracker
    {
        public string objectIdToTrack;
    }

    // level/exp control
    public class PlayerProgressionDataRoot
    {
        public List<PlayerProgressionData> root;
    }
    /// <summary>
    /// exp is a double here, while HeroLevelData.exp is a float.
    /// </summary>
    public class PlayerProgressionData
    {
        public int level;
        public double exp;
        public string onLevelReachedAudioAction;
        public string onLevelUpAction;
        public float missionsCooldownTime;
        public List<string> levelUpgradeText;
        public List<string> levelUpgradeImage;
        public int maxFeatherQuantity;
        public bool pauseFeathersWhenHasWActions;
        public bool askForReview;
        public bool ignoreWorkerActions;
    }

    // basic data structures
    public class GramVector2
    {
        public float x;
        public float y;

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Places the pair on the z = 0 plane.
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(x, y, 0);
        }
    }

    public class MissionDataVO
    {
        public string id;
        public string chainId;
        /// <summary>
        /// missionType and goalCategoryId have no StringEnumConverter and are written as numbers.
        /// </summary>
        public MissionType missionType;
        public int maxPlayerLevel;
        public int playerLevel;
        public string prerequisiteMissionId;
        public string goalObjectId;
        public GameObjectType goalCategoryId;
        public int goalCount;
        public string onCompleteAction;
        public bool oneShot;
        public string title;
        public string description;
        public string referenceImagePath;
        public string displayLoot;
        public string activeIconPath;
        public string newIconPath;
        public string inactiveIconPath;
        public string completeIconPath;
        public string onAppearAudioAction;
        public int onCompleteXp;
    }

    public class MissionDataVORoot
    {
        public List<MissionDataVO> root;
    }

    /// <summary>
    /// Inherits abTestFilter and IsInABTest from ObjectData, so shop entries are filtered by the
    /// same tag rules as objects.
    /// </summary>
    public class ShopItemDataVO : ObjectData
    {
        public string id;
        public ShopItemCategory shopCategory;
        public string shopName;
        public string shopDescription;
        public double costAmount;
        public string imagePath;
        public int castleLevelUnlock;
        public double inflationCostPP;
        /// <summary>
        /// Starts as an empty list, so Clone copies a non-null reference unless the JSON sets this
        /// field to null.
        /// </summary>
        public List<string> requiresDiscovery = new List<string>();
        public bool inflationIsLinear;
        public string spawnFXOnItem;
        public string unlockEffect;
        public string onUnlockAudioAction;
        public string onBuyAudioAction;
        public CurrencyType currencyType;
        public string currencyIcon;
        public float weight = 1f;
        /// <summary>
        /// Drawn through GetRange, so max is excluded. Clone replaces a missing value with a 1-to-1
        /// Range.
        /// </summary>
        public Range stackValueRange;
        public string objectToSpawn;
        public int timedSlotNum;

        /// <summary>
        /// Value fields and strings are copied directly, and stackValueRange gets its own Range.
        /// requiresDiscovery is copied by reference, so both entries share one list and adding to
        /// either changes both. The JsonIgnore runtime fields are not copied, so the clone starts
        /// with timedItemRemaining 0, remainingText null and slotNum 0.
        /// </summary>
        public ShopItemDataVO Clone()
        {
            ShopItemDataVO clone = new ShopItemDataVO
            {
                id = this.id,
                shopCategory = this.shopCategory,
                shopName = this.shopName,
                shopDescription = this.shopDescription,
                costAmount = this.costAmount,
                imagePath = this.imagePath,
                castleLevelUnlock = this.castleLevelUnlock,
                inflationCostPP = this.inflationCostPP, 
                requiresDiscovery = this.requiresDiscovery, 
                inflationIsLinear = this.inflationIsLinear,
                spawnFXOnItem = this.spawnFXOnItem,
                unlockEffect = this.unlockEffect,
                onUnlockAudioAction = this.onUnlockAudioAction,
                onBuyAudioAction = this.onBuyAudioAction,
                currencyType = this.currencyType,
                currencyIcon = this.currencyIcon,
                weight = this.weight,
                stackValueRange = this.stackValueRange != null ? this.stackValueRange.Clone() : new Range(),
                objectToSpawn = this.objectToSpawn,
                timedSlotNum = this.timedSlotNum,
                abTestFilter = this.abTestFilter
            };

            return clone;
        }
        /// <summary>
        /// JsonIgnore keeps these runtime values out of both serialised and deserialised data.
        /// </summary>
        [JsonIgnore]
        public float timedItemRemaining;
        [JsonIgnore]
        public string remainingText;
        [JsonIgnore]
        public int slotNum;
    }

    public class ShopItemDataVORoot
    {
        public List<ShopItemDataVO> root;
    }

    public class AudioClipDataVO
    {
        public string id;
        public string clipPath;
        public float volume;
        public bool loop;
        public string stopClip;
        public List<string> randomSelection;
        /// <summary>
        /// Pitch is an int Range, so GetRange returns whole numbers only. The default 1-to-1 range
        /// always gives 1.
        /// </summary>
        public Range pitch = new Range();
    }

    public class AudioClipDataVORoot
    {
        public List<AudioClipDataVO> root;
    }

    // recipes
    public class ObjectRecipeDataVO
    {
        public string id;
        /// <summary>
        /// ingredient and amount are separate lists with no length check in this class.
        /// </summary>
        public List<string> ingredient;
        public List<int> amount;
        public string actionOnComplete;
        public string onSelectAudioAction;
        public bool showContextUI;
        public string recipeUpdateFX;
        public bool requestCompleteConfirmation;
        public string unselectedUIContext;
        public string ingrUIContext;
        public float ingrUITimeout;
        public float completionCooldown;
        public int goldCost;
        public float HCperMinute;
        public bool canSpeedUp;
        public int xpOnUpgrade;
    }

    public class ObjectRecipeDataVORoot
    {
        public List<ObjectRecipeDataVO> root;
    }

    // USER DATA
    public class PlayerMapDetailsRoot
    {
        /// <summary>
        /// The list sits under "mapDetails" rather than "root", so its JSON key differs from the
        /// content roots. InboxMesssageDataRoot does the same with "inboxMessageData".
        /// </summary>
        public List<MemberMapDetails> mapDetails;
    }

    public class Team
    {
        public Member[] playerTeam;
        /// <summary>
        /// owner is held as its own Member beside the playerTeam array.
        /// </summary>
        public Member owner;
        public string teamId;
        public string teamName;
        public string teamType;
    }

    public class Member
    {
        public string id;
        public bool online;
        public float protectionTime;
    }

    public class MemberMapDetails
    {
        public string id;
        public string name;
        public string objectId;
        public float protectionTime;
        public int slot;
        public int trophiesReward;
        public bool online;
        public int leaderboardRank;
    }

    public class MemberDetails
    {
        public string name;
        public int trophies; // Player's Trophies
        public int trophiesReward; // How many Trophies to reward when enemies attacks you
        public int defence; // How much defence the player has
        public float protectionTime; // how long should the player be protected
    }

    public class InboxMessageData
    {
        public string playerName;
        public string opponentName;
        public string status;
        public bool isRead;
        public bool isCollected;
        public int trophiesWon;
    }

    public class InboxMesssageDataRoot
    {
        public List<InboxMessageData> inboxMessageData;
    }

    // Battle Data

    // Careful - needs to be updated if actual hero combat data changes
    public class CombatDataRoot
    {
        public List<CombatData> root;
    }

    public class CombatData
    {
        public string id;
        public float attackPower;
        public float defencePower;
        public float attackCooldown;
        public float health;
        public List<string> skill;
        public float movementSpeed;
        public string battlePrefabPath;
        public List<string> stateList;
        public float minAttackDistance;
        public float defenderStatsModifier;
        public float addedDamageOnPromotion;
        public float addedHpOnPromotion;
        public string onDeathAudioAction;
        public string onDeployAudioAction;
        public List<string> promotionReqGear;
        public string bossImage;
        public int initialStarLevel;
    }

    // Data for praising levels

    public class HeroLevelDataRoot
    {
        public List<HeroLevelData> root;
    }

    public class HeroLevelData
    {
        public int level;
        public float exp;
        public bool isCap;
        public int reqGearPower;
    }

    // Hero stats increse per level

    public class HeroStatsIncresePerLevelDataRoot
    {
        public List<HeroStatsIncresePerLevelData> root;
    }

    public class HeroStatsIncresePerLevelData
    {
        /// <summary>
        /// heroType has no StringEnumConverter and is written as a number.
        /// </summary>
        public GameObjectType heroType;
        public float addedDamagePerLevelUp;
        public float addedHpPerLevelUp;
        public int maxStarLevel;
        public float heroPowerPerNormalisedHP;
        public float hpNormaliser;
        public float heroPowerPerDPS;
        public float attackSpeed;
        public float heroPowerSkillMultiplier;
        public string heroAffinity;
    }

    public class AffinityData
    {
        public string affinityId;
        public string iconPath;
        public string displayName;
        public string effectiveAgainst;
        public float effectiveValue;
    }

    public class AffinityDataRoot
    {
        public List<AffinityData> root;
    }

    public class ChatMessageData
    {
        public string username; // name
        public string message; // message
        public string time; // time
    }

    public class HistoricalMessageData
    {
        public string who; // name
        public string message; // message
        /// <summary>
        /// Held as a number, unlike ChatMessageData.time, which is a string.
        /// </summary>
        public double when; // time
        public string id;
        public string fromId;
    }

    #region Event Data

    public class EventRewardTierRoot
    {
        public List<EventRewardTier> root;
    }

    public class EventRewardTier
    {
        public string id;
        public int score;
        public string rewardAction;
        public string displayLoot;
    }

    #endregion

    public class BattleRewardsRoot
    {
        public List<BattleReward> root;
    }

    /// <summary>
    /// Serializable lets Unity store rewards held in serialized fields, as well as read them from
    /// JSON, including GameConfig's tutorial rewards.
    /// </summary>
    [System.Serializable]
    public class BattleReward
    {
        public string id;
        public List<string> displayObject;
        public int weight;
        public List<string> rewardAction;
        public string rewardDescription;
    }

    #region Hero Skills

    public class HeroSkillDataRoot
    {
        public List<HeroSkillData> root;
    }

    public class HeroSkillData
    {
        public string id;
        public string description;
        public string displayName;
        public string iconPathPlayer;
        public string onSkillActivationEffect;
        public string onExecutionEffect;
        public string onTargetEffect;
        public bool isBaseAttack;
        public float coolDownTime;
        public float manaCost;
        public List<string> effector;

        /// <summary>
        /// battlePauseFinishType is written by name, while the list of effector ids beside it holds
        /// plain strings.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BattlePauseFinishedType battlePauseFinishType;

        public bool disableEffectsOnEnd;

        public string audioAction;
    }

    /// <summary>
    /// A marker attribute with no members. It tags the effect-parameter fields of EffectorData, so
    /// reflection can pick them out from the other fields.
    /// </summary>
    public class EffectorParameter : System.Attribute { }

    public class EffectorData
    {
        public string id;

        // HERE - the valid value of the effectorType string is specified
        [JsonConverter(typeof(StringEnumConverter))]
        public EffectorType effectorType;

        [JsonConverter(typeof(StringEnumConverter))]
        public EffectorTargetType target;

        /// <summary>
        /// stackingType has no converter, unlike effectorType and target, so it is written as a
        /// number.
        /// </summary>
        public EffectorStackType stackingType;

        // EFFECT PARAMETERS
        [EffectorParameter] public float hpPercHeal;

        [EffectorParameter] public float hpPercDamage;

        /// <summary>
        /// Buff, modifier and shield-loss parameters default to 1 when absent; the remaining
        /// parameters default to 0.
        /// </summary>
        [EffectorParameter] public float basicAttackDamageBuff = 1;

        [EffectorParameter] public float basicAttackSpeedBuff = 1;

        [EffectorParameter] public float damagePercDamage;

        [EffectorParameter] public float enemyPercHPDamage;

        [EffectorParameter] public float damageModifierPerc = 1;

        [EffectorParameter] public float duration;

        [EffectorParameter] public float tickTime;

        [EffectorParameter] public float healthDrainPerc;

        [EffectorParameter] public float shieldDamageMod;

        [EffectorParameter] public float shieldLossPerSecPerc = 1;

        /// <summary>
        /// The four global modifiers are not tagged EffectorParameter. The flat ones default to 0
        /// and the percentage ones to 1.
        /// </summary>
        public float globalDamageModFlat = 0;
        public float globalDamageModPerc = 1;
        public float globalHealModFlat = 0;
        public float globalHealModPerc = 1;

        public string klassName;

        // POP UP
        public string popupText;
        /// <summary>
        /// A list of ints with no length or range check here.
        /// </summary>
        public List<int> popupTextColor;

        // UI EFFECTS

        public string effectIconPath;

        /// <summary>
        /// The initialiser supplies 1 when the JSON omits the field. DefaultValue(1) states the
        /// same value for Json.NET's default-value handling.
        /// </summary>
        [DefaultValue(1)]
        public int stackLimit = 1;
    }

    public class EffectDataRoot
    {
        public List<EffectorData> root;
    }
    #endregion
}
