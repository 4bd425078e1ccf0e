/*
 * Drives the hero card panel by reading the selected hero entity from the shared UI data context
 * and looking up its object, combat, level, star and gear data through the data provider. It
 * writes the results back under game.ui.hero keys for bound views to show. Button listeners wired
 * in the constructor do one of three things: raise the star level by spending hero stones, promote
 * the hero by spawning the next-level object in its cell and carrying experience and star level
 * over, or act on one of three gear slots. After each change the panel recomputes its values and
 * refreshes the total power HUD. Star and promotion changes also save combat data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Components;
using BrataRen.Framework.DataBinding;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using BrataRen.Framework.Services;
using Entitas;
using BrataRen.Framework.Services.GameBackend;
using Context = BrataRen.MergeKingdom.UI.Context;

namespace BrataRen.MergeKingdom.Controllers
{
    /// <summary>
    /// Each handler reads the hero entity from game.ui.hero.id when it runs, and promotion replaces
    /// that value with the newly spawned entity.
    /// </summary>
    public class HeroCardPanelController : IDraneDexController
    {
        BrataRen.Framework.GUI.DraneDex draneDex;
        DataProvider dataProvider;
        BrataRen.Framework.GUI.DraneDexPanelView panelView;
        PersistenceManager persistenceManager;
        ActionController actionController;
        WorldController worldController;
        /// <summary>
        /// Stays -1 until a hero is shown, and each handler overwrites it from
        /// game.ui.hero.uniqueId.
        /// </summary>
        private long uniqueId = -1;
        private CraftingPanelController craftingPanelController;
        private TotalPowerIndicatorHUDController totalPowerIndicatorHudController;
        /// <summary>
        /// Services come from the service locator, so DraneDex, DataProvider and ObjectFactory must
        /// be registered before this controller is built.
        /// </summary>
        public HeroCardPanelController(PersistenceManager persistenceManager, ActionController actionController, WorldController worldController, CraftingPanelController craftingPanelController, TotalPowerIndicatorHUDController totalPowerIndicatorHudController)
        {
            this.totalPowerIndicatorHudController = totalPowerIndicatorHudController;
            this.craftingPanelController = craftingPanelController;
            this.worldController = worldController;

            draneDex = ServiceLocator.Instance.GetService<BrataRen.Framework.GUI.DraneDex>();

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            panelView = draneDex.GetPanelView("hero_card");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("close").AddListener(Close);
            panelView.GetView<DraneDexButtonView>("promote").AddListener(IncreaseHeroStarLevel);
            panelView.GetView<DraneDexButtonView>("levelCap").AddListener(IncreaseHeroPromotionLevel);
            // The three gear buttons map to slot indexes 0, 1 and 2 of the hero's gear slot list,
            // and UnequipItem does nothing for an index beyond that list.
            panelView.GetView<DraneDexButtonView>("weapon").AddListener(() => UnequipItem(0));
            panelView.GetView<DraneDexButtonView>("body").AddListener(() => UnequipItem(1));
            panelView.GetView<DraneDexButtonView>("accessory").AddListener(() => UnequipItem(2));

            this.persistenceManager = persistenceManager;

            this.actionController = actionController;
        }

        /// <summary>
        /// Re-runs OnAppear, which restarts the start animation and recomputes every bound value;
        /// OnDisappear is empty.
        /// </summary>
        public override void OnRefresh()
        {
            OnAppear();
            OnDisappear();
        }

        public override void OnAppear()
        {
            // The animator is optional, and the panel works without one.
            var animator = panelView.GetComponent<Animator>();
            if (animator != null)
                animator.SetTrigger("start");

            ShowHeroStats();
        }

        /// <summary>
        /// Recomputes every value the panel binds to from the current hero entity. It runs on
        /// appear and after each star, promotion or gear change so the view reflects the change.
        /// </summary>
        void ShowHeroStats()
        {
            Entitas.Entity entity = UIDataContext.instance.GetValue<Entitas.Entity>("game.ui.hero.id");
            uniqueId = UIDataContext.instance.GetValue<long>("game.ui.hero.uniqueId");
            // A hut entity is shown as the hero it houses, so data is keyed by the hut's harvester
            // id; any other entity is keyed by its own object id.
            string harvesterId = entity.hasHut ? entity.hut.harvestersId : entity.gameObject.id;
            ObjectDataVO heroObjectData = dataProvider.GetObject(harvesterId);
            CombatData combatData = dataProvider.GetCombatData(harvesterId);

            // Skill index 1 is shown as the hero's skill and skill index 0 supplies attack speed
            // further down, so with fewer than two skills the panel closes instead.
            if (combatData.skill.Count < 2)
            {
                Close();
                return;
            }

            HeroSkillData skillData = dataProvider.GetHeroSkillData(combatData.skill[1]);

            UIDataContext.instance.SetValue("game.ui.hero.imagePath", heroObjectData.imagePath);
            UIDataContext.instance.SetValue("game.ui.hero.displayName", heroObjectData.displayName);

            HeroLevelData heroInfo = dataProvider.GetHeroLevelData(entity.heroLevel.experience);
            HeroLevelData prevHeroInfo = dataProvider.GetHeroLevelData(heroInfo.level - 1);

            // Experience is shown relative to the start of the current level. For example, with
            // previous level exp 100, current level exp 250 and a hero at 180, the text reads
            // 80/150. With no previous level the raw totals are used.
            float experience = prevHeroInfo != null ? (entity.heroLevel.experience - prevHeroInfo.exp) : entity.heroLevel.experience;
            float maxExpereince = prevHeroInfo != null ? (heroInfo.exp - prevHeroInfo.exp) : heroInfo.exp;
            // The cap is the hero level tied to the player's UI level, and at or above it the
            // experience text becomes a label instead of numbers.
            HeroLevelData heroMaxLevelInfo = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());

            bool heroAtMaxLevel = heroInfo.level >= heroMaxLevelInfo.level;

            ObjectDataVO nextHeroObjectData = dataProvider.GetObjectOfTypeAndLevel(entity.gameObject.type, entity.gameObject.level + 1);

            UIDataContext.instance.SetValue("game.ui.hero.level", heroInfo.level);
            UIDataContext.instance.SetValue("game.ui.hero.levelCap", string.Format("/{0}", heroMaxLevelInfo.level));

            // "current cap" when a next object level exists for this type, "max" when it does not.
            string maxLabel = (nextHeroObjectData != null) ? "current cap" : "max";
            var exp = heroAtMaxLevel ? maxLabel : string.Format("{0}/{1}", experience, maxExpereince);

            UIDataContext.instance.SetValue("game.ui.hero.experience", exp);

            HeroLevelData previousLevel = dataProvider.GetHeroLevelData(heroInfo.level - 1);
            float prevExp = previousLevel != null ? previousLevel.exp : 0;
            // Same derivation as the text. In the example above the bar is (180-100)/(250-100),
            // about 0.53.
            float perc = (entity.heroLevel.experience - prevExp) / (heroInfo.exp - prevExp);
            UIDataContext.instance.SetValue("game.ui.hero.experience.bar", perc);

            // Without skill data the image is null, the name "No skill" and the description empty,
            // while the mana cost keeps whatever value it had before.
            UIDataContext.instance.SetValue("game.ui.hero.skillImage", skillData != null ? skillData.iconPathPlayer : null);
            UIDataContext.instance.SetValue("game.ui.hero.skillName", skillData != null ? skillData.displayName : "No skill");
            UIDataContext.instance.SetValue("game.ui.hero.skillDescription", skillData != null ? skillData.description : string.Empty);
            if (skillData != null)
                UIDataContext.instance.SetValue("game.ui.hero.manaCost", skillData.manaCost);

            var playerData = dataProvider.GetData<PlayerData>("playerData");

            StarLevelData starLevelData = dataProvider.GetStarLevelData(entity.heroLevel.starLevel);
            StarLevelData nextStarLevelData = dataProvider.GetStarLevelData(entity.heroLevel.starLevel + 1);

            // Hero stones are pooled per root stone id in player data, not per hero entity.
            CummulativeHeroStone kingdomStone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroObjectData.rootStoneId);
            UIDataContext.instance.SetValue("game.ui.hero.starLevel", entity.heroLevel.starLevel);

            ObjectDataVO heroStoneData = dataProvider.GetObject(kingdomStone.stoneId);

            // Progress is measured against the next star's requirement, or against the current
            // star's when no next star exists, then clamped to 0..1. For example, 30 stones
            // against 20 needed fills the bar while the text reads 30/20.
            float heroStonePerc = (float)kingdomStone.amount / (nextStarLevelData != null ? nextStarLevelData.stonesReq : starLevelData.stonesReq);
            heroStonePerc = Mathf.Clamp01(heroStonePerc);

            UIDataContext.instance.SetValue("game.ui.hero.heroStone.bar", heroStonePerc);
            UIDataContext.instance.SetValue("game.ui.hero.stoneImage", heroStoneData.imagePath);
            UIDataContext.instance.SetValue("game.ui.hero.stoneAmount", string.Format("{0}/{1}", kingdomStone.amount, nextStarLevelData != null ? nextStarLevelData.stonesReq : starLevelData.stonesReq));

            // Enables the star button only when a next star exists and the pooled stones cover it,
            // the same test IncreaseHeroStarLevel applies.
            UIDataContext.instance.SetValue("game.ui.hero.stoneEnable", nextStarLevelData != null && kingdomStone.amount >= nextStarLevelData.stonesReq);

            // Gear ids are collected in slot order and feed both the stats and the power figure.
            List<string> gearIds = entity.gearHolder.gearSlots.Select(g => g.gearId).ToList();
            HeroStats heroStats = dataProvider.CalculateHeroStats(heroObjectData.objectType, entity.heroLevel.experience, entity.heroLevel.promotionLevel, entity.heroLevel.starLevel, gearIds);

            // gearIndex ties each slot to the same position in promotionReqGear and to the
            // game.ui.hero.N.* keys, with N counting from 0.
            int gearIndex = 0;
            foreach (GearSlot gearSlot in entity.gearHolder.gearSlots)
            {
                ObjectDataVO gearObjectData = dataProvider.GetObject(gearSlot.gearId);
                string gearImageId = "game.ui.hero." + gearIndex + ".image";
                string gearLevelId = "game.ui.hero." + gearIndex + ".level";
                string gearEquippedId = "game.ui.hero." + gearIndex + ".equipped";
                string gearRequiredImageId = "game.ui.hero." + gearIndex + ".requiredImage";
                string gearRequiredExistsId = "game.ui.hero." + gearIndex + ".requiredExists";
                string gearState = "game.ui.hero." + gearIndex + ".state";

                string gearTypeImage = dataProvider.GetGearTypeIcon(gearSlot.gearSlotType);

                // The gear this slot needs for promotion, or empty when the requirement list is
                // shorter than the index or the entry is empty.
                string promotionGearId = combatData != null && combatData.promotionReqGear.Count > gearIndex && !string.IsNullOrEmpty(combatData.promotionReqGear[gearIndex]) ? combatData.promotionReqGear[gearIndex] : string.Empty;

                bool gearEquipped = promotionGearId == gearSlot.gearId;

                // "default" for an empty slot, "rightGear" when the equipped gear matches the
                // requirement, "wrongGear" otherwise.
                UIDataContext.instance.SetValue(gearState, gearObjectData == null ? "default" : (gearEquipped ? "rightGear" : "wrongGear"));

                // True when the required gear is not equipped but an entity with that id is found
                // in the scene.
                UIDataContext.instance.SetValue(gearRequiredExistsId, !gearEquipped && !string.IsNullOrEmpty(promotionGearId)&& worldController.GetEntityInScene(promotionGearId, true) != null);
                // Image fallback order: the equipped gear, then the required gear, then the icon
                // for the slot's gear type.
                UIDataContext.instance.SetValue(gearImageId, gearObjectData != null ? gearObjectData.imagePath : (!string.IsNullOrEmpty(promotionGearId) ? dataProvider.GetObject(promotionGearId).imagePath : gearTypeImage));

                // Level -1 marks an empty slot.
                UIDataContext.instance.SetValue(gearLevelId, gearObjectData != null ? gearObjectData.level : -1);
                UIDataContext.instance.SetValue(gearEquippedId, gearObjectData != null);

                UIDataContext.instance.SetValue(gearRequiredImageId, !string.IsNullOrEmpty(promotionGearId) 
                    ? dataProvider.GetObject(promotionGearId).imagePath : gearTypeImage);

                gearIndex++;
            }

            UIDataContext.instance.SetValue("game.ui.hero.power", dataProvider.GetHeroPower(heroObjectData.objectType, entity.heroLevel.experience, entity.heroLevel.promotionLevel, entity.heroLevel.starLevel, gearIds));
            UIDataContext.instance.SetValue("game.ui.hero.attackPower", (int)heroStats.totalFlatDamage);
            UIDataContext.instance.SetValue("game.ui.hero.hp", (int)(heroStats.maxHP));

            // Attack speed is displayed as the cooldown of skill 0, not taken from heroStats.
            HeroSkillData skillData2 = dataProvider.GetHeroSkillData(combatData.skill[0]);
            UIDataContext.instance.SetValue("game.ui.hero.attackSpeed", skillData2.coolDownTime);

            // Promotion is available when an object of the same type exists one level higher.
            var upgradeObjectData = dataProvider.GetObjectOfTypeAndLevel(entity.gameObject.type, entity.gameObject.level + 1);
            bool isUpgradeAvailable = upgradeObjectData != null;
            UIDataContext.instance.SetValue("game.ui.hero.upgrade.text", isUpgradeAvailable ? "UPGRADE" : "MAX");

            UIDataContext.instance.SetValue("game.ui.hero.promotionLevel", entity.heroLevel.promotionLevel);
            UIDataContext.instance.SetValue("game.ui.hero.promotion.enabled", isUpgradeAvailable);

        }

        public override void OnDisappear()
        {

        }

        void Close()
        {
            draneDex.ClosePanelView("hero_card");
        }

        /// <summary>
        /// The promote animation trigger fires before the stone check, so it plays even when the
        /// star level does not change.
        /// </summary>
        void IncreaseHeroStarLevel()
        {
            var animator = panelView.GetComponent<Animator>();
            if (animator != null)
                animator.SetTrigger("promote");

            Entity heroEntity = UIDataContext.instance.GetValue<Entity>("game.ui.hero.id");

            uniqueId = UIDataContext.instance.GetValue<long>("game.ui.hero.uniqueId");

            string harvesterId = heroEntity.hasHut ? heroEntity.hut.harvestersId : heroEntity.gameObject.id;
            ObjectDataVO heroObjectData = dataProvider.GetObject(harvesterId);

            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");

            StarLevelData nextStarLevelData = dataProvider.GetStarLevelData(heroEntity.heroLevel.starLevel + 1);

            CummulativeHeroStone kingdomStone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroObjectData.rootStoneId);

            // Same condition that enables the button in ShowHeroStats: a next star must exist and
            // the pooled stones must cover its requirement.
            if (nextStarLevelData != null && kingdomStone.amount >= nextStarLevelData.stonesReq)
            {
                List<string> gearIds = heroEntity.gearHolder.gearSlots.Select(g => g.gearId).ToList();

                // Stats are computed before and after the increment so ShowAddedValue can show the
                // gains, and the increment must stay between the two calculations.
                HeroStats beforeStarLevel = dataProvider.CalculateHeroStats(heroObjectData.objectType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel, heroEntity.heroLevel.starLevel, gearIds);

                heroEntity.heroLevel.starLevel++;

                List<string> gearIds2 = heroEntity.gearHolder.gearSlots.Select(g => g.gearId).ToList();
                HeroStats afterStarLevel = dataProvider.CalculateHeroStats(heroObjectData.objectType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel, heroEntity.heroLevel.starLevel, gearIds2);
                ShowAddedValue(beforeStarLevel, afterStarLevel);

                // Stones are spent after the star rises. The pool entry is looked up again so the
                // tracked amount is the remaining one.
                playerData.ConsumeHeroStone(heroObjectData.rootStoneId, nextStarLevelData.stonesReq);

                kingdomStone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroObjectData.rootStoneId);

                int heroPower = dataProvider.GetHeroPower(heroObjectData.objectType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel, heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId(true));
                GameTracker.TrackHeroStone(dataProvider.GetObject(harvesterId).objectType, "consume", kingdomStone.amount, heroEntity.heroLevel.starLevel, heroPower);

                ShowHeroStats();
                totalPowerIndicatorHudController.RefreshTotalPower();

                // The save callbacks only log the outcome, and the in-memory changes stay either
                // way.
                persistenceManager.SavePlayerCombatData(() =>
                {
                    Debug.Log("Successfully updated combat data");
                }, (exeption) =>
                {
                    Debug.LogError("Could not update combat data " + exeption.Message);
                });
            }
        }

        /// <summary>
        /// Promotion replaces the hero entity. It spawns the next-level object in the hero's cell
        /// with destroyTrigger set, then copies experience, star level and promotion level plus one
        /// onto the new entity.
        /// </summary>
        void IncreaseHeroPromotionLevel()
        {
            Entity heroEntity = UIDataContext.instance.GetValue<Entity>("game.ui.hero.id");

            string harvesterId = heroEntity.hasHut ? heroEntity.hut.harvestersId : heroEntity.gameObject.id;


            uniqueId = UIDataContext.instance.GetValue<long>("game.ui.hero.uniqueId");

            // upgradeObjectData is the entity's own object (the hut when there is one), and
            // nextHeroObjectData is that object one level up. The two harvester-type lookups at
            // the same levels are used only for the stat comparison.
            ObjectDataVO upgradeObjectData = dataProvider.GetObject(heroEntity.gameObject.id);
            GameObjectType gameObjType = dataProvider.GetObject(harvesterId).objectType;

            ObjectDataVO nextHeroObjectData = dataProvider.GetObjectOfTypeAndLevel(upgradeObjectData.objectType, upgradeObjectData.level + 1);
            ObjectDataVO nextPromoHeroObjectData = dataProvider.GetObjectOfTypeAndLevel(gameObjType, upgradeObjectData.level + 1);

            ObjectDataVO heroObjectData = dataProvider.GetObjectOfTypeAndLevel(gameObjType, upgradeObjectData.level);
            CombatData combatData = dataProvider.GetCombatData(harvesterId);
            // Find returns null only when no required gear id is missing from the hero's gear
            // holder.
            bool gearRequirmentFulfilled = combatData.promotionReqGear.Find(g => !heroEntity.gearHolder.HasGear(g)) == null;
            // Nothing happens when no next level exists; missing gear opens the gear explanation
            // panel instead of promoting.
            if (nextHeroObjectData != null)
            {
                if (!gearRequirmentFulfilled)
                {
                    draneDex.OpenPanelView("gear_explalation", false);
                }
                else
                {

                    // The before-stats use an empty gear list.
                    HeroStats beforeStarLevel = dataProvider.CalculateHeroStats
                      (heroObjectData.objectType,
                        heroEntity.heroLevel.experience,
                        heroEntity.heroLevel.promotionLevel,
                        heroEntity.heroLevel.starLevel,
                        new List<string>());

                    var animator = panelView.GetComponent<Animator>();
                    if (animator != null)
                        animator.SetTrigger("upgrade");

                    float currentExperience = heroEntity.heroLevel.experience;
                    int oldPromotionLevel = heroEntity.heroLevel.promotionLevel, currentStarLevel = heroEntity.heroLevel.starLevel;

                    PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");

                    // Team lists hold harvester ids, so the entry is rewritten at the same index
                    // to the next level's harvester id to keep the hero in the team. The main team
                    // is saved right away.
                    bool isInTeam = playerData.teamHeroes.Contains(harvesterId);
                    if (isInTeam)
                    {
                        var teamId = playerData.teamHeroes.IndexOf(harvesterId);
                        playerData.teamHeroes[teamId] = nextHeroObjectData.hutHarvesterId;
                        TeamSelectionPanelController.SaveTeam();
                    }

                    bool isInTeamDungeon = playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(harvesterId);

                    if (isInTeamDungeon)
                    {
                        var teamId = playerData.playerDungeonCampaignData.dungeonTeamHeroes.IndexOf(harvesterId);
                        playerData.playerDungeonCampaignData.dungeonTeamHeroes[teamId] = nextHeroObjectData.hutHarvesterId;
                    }

                    playerData.UpdateHeroIdForDungeonHp(harvesterId, nextHeroObjectData.hutHarvesterId);

                    ActionData actionData = new ActionData();
                    actionData.resultId = nextHeroObjectData.id;
                    actionData.resultCount = 1;
                    actionData.destroyTrigger = true;
                    actionData.type = ActionType.SPAWN;

                    // result[0] is the spawned entity. It becomes the panel's current hero before
                    // ShowHeroStats so the view reads the new entity.
                    var result = actionController.HandleAction(actionData, heroEntity.grid.cell, heroEntity, null);
                    UIDataContext.instance.SetValue("game.ui.hero.id", result[0]);
                    UIDataContext.instance.SetValue("game.ui.hero.uniqueId", result[0].gameObject.uniqueId);
                    // These carry the old hero's progress onto the new entity, with promotion
                    // level raised by one.
                    result[0].heroLevel.experience = currentExperience;
                    result[0].heroLevel.promotionLevel = oldPromotionLevel+1;
                    result[0].heroLevel.starLevel = currentStarLevel;

                    GameTracker.TrackHeroPromotion(upgradeObjectData.objectType, result[0].heroLevel.promotionLevel);

                    ShowHeroStats();
                    totalPowerIndicatorHudController.RefreshTotalPower();

                    // The after-stats use the next level's harvester type with the carried-over
                    // values.
                    HeroStats afterStarLevel = dataProvider.CalculateHeroStats
                      (nextPromoHeroObjectData.objectType,
                        currentExperience,
                        oldPromotionLevel + 1,
                        currentStarLevel,
                        null);
                    ShowAddedValue(beforeStarLevel, afterStarLevel);

                    if (gearRequirmentFulfilled)
                    {
                        persistenceManager.SavePlayerCombatData(() =>
                        {
                            Debug.Log("Successfully updated combat data");
                        }, (exeption) =>
                        {
                            Debug.LogError("Could not update combat data " + exeption.Message);
                        });
                    }
                }

            }
        }

        /// <summary>
        /// Used by UnequipItem to remove a promotion item from the board once it is put into a
        /// slot.
        /// </summary>
        private ObjectFactory objectFactory;

        /// <summary>
        /// Has three outcomes. A filled slot is emptied and the gear is spawned back onto the board
        /// next to the hero. An empty slot with a matching promotion item is filled from the board
        /// if the hero qualifies. Otherwise, when crafting is enabled and the slot has a required
        /// gear, the crafting popup opens focused on that gear.
        /// </summary>
        void UnequipItem(int index)
        {
            Entity entity = UIDataContext.instance.GetValue<Entity>("game.ui.hero.id");
            if (entity.gearHolder.gearSlots.Count > index)
            {
                CraftingType type = entity.gearHolder.gearSlots[index].gearType;
                // RemoveGear works by gear type, and an empty or null id means there was nothing
                // to remove.
                string gearId = entity.gearHolder.RemoveGear(type);
                // The promotion item is looked up before branching but is used only when the slot
                // was empty.
                var promotionItem = Context.GearEquipExpandedContextUI.GetPromotionItem(entity, index, dataProvider, worldController);
                if (!string.IsNullOrEmpty(gearId))
                {
                    ActionData actionData = new ActionData();
                    actionData.resultCount = 1;
                    actionData.resultId = gearId;
                    actionData.type = ActionType.SPAWN;
                    actionController.HandleAction(actionData, entity.grid.cell, entity.GetPosition(), entity);
                    ShowHeroStats();
                    totalPowerIndicatorHudController.RefreshTotalPower();
                }
                else if (promotionItem != null)
                {
                    GearData gearData = dataProvider.GetGearData(promotionItem.gameObject.id);
                    var heroLevel = dataProvider.GetHeroLevelData(entity.heroLevel.experience);
                    // The gear's minimum hero level is compared with the level derived from
                    // experience, and the gear holder must also accept the gear type.
                    bool canEquip = gearData.minHeroLevel <= heroLevel.level && entity.gearHolder.CanEquip(gearData.type);
                    if (canEquip)
                    {
                        entity.gearHolder.gearSlots[index].gearId = promotionItem.gameObject.id;
                        objectFactory.DestroyGameEntity(promotionItem, false);
                        ShowHeroStats();
                        totalPowerIndicatorHudController.RefreshTotalPower();
                    }
                }
                else if (dataProvider.IsCraftingEnabled())
                {
                    CombatData combat = dataProvider.GetCombatData(entity.hasHut ? entity.hut.harvestersId : entity.gameObject.id);
                    if (combat != null
                        && combat.promotionReqGear.Count > index
                        && !string.IsNullOrEmpty(combat.promotionReqGear[index]))
                    {
                        craftingPanelController.FocusOnGear(combat.promotionReqGear[index]);
                        draneDex.OpenPanelView("crafting_panel_popup", false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes "+N" for each stat that rose and an empty string otherwise, truncated to an
        /// integer. For example, damage going from 120.7 to 135.2 shows "+14".
        /// </summary>
        void ShowAddedValue(HeroStats before, HeroStats after)
        {
            string damageAdded = before.totalFlatDamage < after.totalFlatDamage ? string.Format("+{0}", (int)(after.totalFlatDamage - before.totalFlatDamage)) : string.Empty;
            UIDataContext.instance.SetValue("game.ui.hero.baseDamage.added", damageAdded);

            string hpAdded = before.maxHP < after.maxHP ? string.Format("+{0}", (int)(after.maxHP - before.maxHP)) : string.Empty;
            UIDataContext.instance.SetValue("game.ui.hero.hp.added", hpAdded);

            string attackSpeedAdded = before.attackSpeed < after.attackSpeed ? string.Format("+{0}", (int)(after.attackSpeed - before.attackSpeed)) : string.Empty;
            UIDataContext.instance.SetValue("game.ui.hero.attackSpeed.added", attackSpeedAdded);
        }
    }
}
