/*
 * Drives the expanded gear panel of a hero entity. Setup stores the services and the hero and
 * binds the info, promote and three unequip buttons; UpdateEquippedGearsHUDImage then publishes
 * the hero's name, level, gear slots, promotion readiness, hero-stone and experience progress
 * under game.grid.gear keys in UIDataContext. An unequip button calls TryUnequipItem with slot 0,
 * 1 or 2, which spawns the equipped gear back into the world, moves a required gear from the scene
 * into the slot through a coroutine, or opens crafting for that gear. Both the unequip and the
 * equip path end by refreshing the HUD keys and total power.
 */
using Entitas;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class GearEquipExpandedContextUI : ContextUI
    {
        public Button infoButton;
        public Button promotionButton;
        public Button UnequipWeapon;
        public Button UnequipBody;
        public Button UnequipAccessory;

        private DataProvider dataProvider;
        private ActionController actionController;
        private WorldController worldController;
        private CraftingPanelController craftingPanelController;
        /// <summary>
        /// Hero entity shown by the panel; Setup must run before UpdateEquippedGearsHUDImage or
        /// TryUnequipItem, which read it.
        /// </summary>
        private Entity gearHolder;
        private ObjectFactory objectFactory;
        private TotalPowerIndicatorHUDController totalPowerIndicatorHudController;

        public void Setup(Entity gearHolder, UnityAction infoAction, UnityAction promoteAction, DataProvider dataProvider, ActionController actionController, WorldController worldController, CraftingPanelController craftingPanelController, TotalPowerIndicatorHUDController totalPowerIndicatorHudController)
        {
            this.totalPowerIndicatorHudController = totalPowerIndicatorHudController;
            this.gearHolder = gearHolder;

            this.dataProvider = dataProvider;
            this.actionController = actionController;
            this.worldController = worldController;
            this.craftingPanelController = craftingPanelController;
            this.objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            // Listeners are cleared before adding, so calling Setup again for another hero
            // replaces the handlers instead of adding a second set.
            infoButton.onClick.RemoveAllListeners();
            promotionButton.onClick.RemoveAllListeners();

            infoButton.onClick.AddListener(infoAction);
            promotionButton.onClick.AddListener(promoteAction);

            UnequipWeapon.onClick.RemoveAllListeners();
            UnequipBody.onClick.RemoveAllListeners();
            UnequipAccessory.onClick.RemoveAllListeners();

            // Each lambda passes the index that the button acts on, both in gearSlots and in
            // promotionReqGear.
            UnequipWeapon.onClick.AddListener(() => TryUnequipItem(0));
            UnequipBody.onClick.AddListener(() => TryUnequipItem(1));
            UnequipAccessory.onClick.AddListener(() => TryUnequipItem(2));
        }

        public void UpdateEquippedGearsHUDImage()
        {
            ObjectDataVO objData = dataProvider.GetObject(gearHolder.gameObject.id);

            UIDataContext.instance.SetValue("game.grid.gear.title", objData.displayName);
            HeroLevelData heroLevelData = dataProvider.GetHeroLevelData(gearHolder.heroLevel.experience);
            HeroLevelData heroLevelDataCap = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());
            UIDataContext.instance.SetValue("game.grid.gear.level", heroLevelData.level);
            UIDataContext.instance.SetValue("game.grid.gear.levelCap", string.Format("/{0}", heroLevelDataCap.level));
            UIDataContext.instance.SetValue("game.grid.gear.starLevel", gearHolder.heroLevel.starLevel);

            int i = 0;
            // Promotion requirements are looked up by the hut's harvester id and may be null; each
            // use below checks for that.
            CombatData combatData = dataProvider.GetCombatData(gearHolder.hut.harvestersId);
            foreach (GearSlot gearSlot in gearHolder.gearHolder.gearSlots)
            {
                ObjectDataVO objectData = dataProvider.GetObject(gearSlot.gearId);
                string imagePathKey = "game.grid.gear." + i + ".image";
                string imagePathRequiredKey = "game.grid.gear." + i + ".requiredImage";
                string levelKey = "game.grid.gear." + i + ".level";
                string equippedKey = "game.grid.gear." + i + ".equipped";
                string requiredExistsKey = "game.grid.gear." + i + ".requiredExists";
                string stateKey = "game.grid.gear." + i + ".state";
                // Required gear for slot i, or empty when there is no combat data, the list is
                // shorter than i + 1, or the entry is empty.
                string gearReq = combatData != null && combatData.promotionReqGear.Count > i && !string.IsNullOrEmpty(combatData.promotionReqGear[i]) ? combatData.promotionReqGear[i] : string.Empty;
                bool correctGear = gearReq == gearSlot.gearId;
                // default when the slot's gear id resolves to no object, rightGear when it equals
                // the requirement, wrongGear otherwise.
                UIDataContext.instance.SetValue(stateKey, objectData == null ? "default" : correctGear ? "rightGear" : "wrongGear");
                // True only when the slot lacks a non-empty required gear and worldController
                // finds an entity with that id in the scene.
                UIDataContext.instance.SetValue(requiredExistsKey, !correctGear && !string.IsNullOrEmpty(gearReq) && worldController.GetEntityInScene(gearReq) != null);
                UIDataContext.instance.SetValue(imagePathKey, objectData != null ? objectData.imagePath : string.Empty);
                UIDataContext.instance.SetValue(equippedKey, objectData != null);
                UIDataContext.instance.SetValue(levelKey, objectData != null ? objectData.level : -1);
                string typeIcon = dataProvider.GetGearTypeIcon(gearSlot.gearSlotType);
                UIDataContext.instance.SetValue(imagePathRequiredKey, !string.IsNullOrEmpty(gearReq) ? dataProvider.GetObject(gearReq).imagePath : typeIcon);
                ++i;
            }

            // An upgrade exists when the data holds an object of the same type one level higher.
            bool upgradeAvailable = dataProvider.GetObjectOfTypeAndLevel(gearHolder.gameObject.type, gearHolder.gameObject.level + 1) != null;
            // Find returns the first required id the hero does not hold, so null means every
            // requirement is met; with no combat data gearSet is false. Promotion needs this and
            // an available upgrade.
            bool gearSet = combatData != null && combatData.promotionReqGear.Find(g => !gearHolder.gearHolder.HasGear(g)) == null;
            UIDataContext.instance.SetValue("game.grid.gear.canIncreasePromotionLevel", gearSet && upgradeAvailable);
            UIDataContext.instance.SetValue("game.grid.gear.upgrade.text", upgradeAvailable ? "UPGRADE" : "MAX");

            string heroId = gearHolder.hasHut ? gearHolder.hut.harvestersId : gearHolder.gameObject.id;

            StarLevelData starLevelData = dataProvider.GetStarLevelData(gearHolder.heroLevel.starLevel);
            StarLevelData nextStarLevelData = dataProvider.GetStarLevelData(gearHolder.heroLevel.starLevel + 1);

            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            ObjectDataVO heroObjectData = dataProvider.GetObject(heroId);

            CummulativeHeroStone cummulativeHeroStone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroObjectData.rootStoneId);
            ObjectDataVO stoneObj = dataProvider.GetObject(cummulativeHeroStone.stoneId);
            // Measured against the next star level's stone requirement, or the current one when
            // there is no next level: 30 stones against 50 gives 0.6, while 80 gives 1.6, clamped
            // to 1, though the text reads 80/50.
            float heroStoneProgress = (float)cummulativeHeroStone.amount / (nextStarLevelData != null ? (float)nextStarLevelData.stonesReq : starLevelData.stonesReq);
            heroStoneProgress = Mathf.Clamp01(heroStoneProgress);
            UIDataContext.instance.SetValue("game.grid.gear.heroStone.bar", heroStoneProgress);
            UIDataContext.instance.SetValue("game.grid.gear.heroStone.image", stoneObj.imagePath);
            UIDataContext.instance.SetValue("game.grid.gear.heroStone.text", string.Format("{0}/{1}", cummulativeHeroStone.amount, nextStarLevelData != null ? nextStarLevelData.stonesReq : starLevelData.stonesReq));
            UIDataContext.instance.SetValue("game.grid.gear.hero.power", dataProvider.GetHeroPower(heroObjectData.objectType, gearHolder.heroLevel.experience, gearHolder.heroLevel.promotionLevel, gearHolder.heroLevel.starLevel, gearHolder.gearHolder.GetAllGearsId()));

            // minExpInLevel is the exp of the data returned for level - 1, or 0 when that lookup
            // returns null; both the text and the bar count from it.
            HeroLevelData prevLevelData = dataProvider.GetHeroLevelData(heroLevelData.level - 1);
            float minExpInLevel = prevLevelData != null ? prevLevelData.exp : 0;
            bool isMaxLevelAvailable = heroLevelData.level >= heroLevelDataCap.level;
            string maxLevel = upgradeAvailable ? "current cap" : "max";
            // At or above the cap the text is a label, current cap while the object can still
            // upgrade, max otherwise; below it, min 100, level exp 250 and experience 160 give
            // 60/150, and the bar value below becomes 0.4.
            string expText = isMaxLevelAvailable ? maxLevel : string.Format("{0}/{1}", gearHolder.heroLevel.experience - minExpInLevel, heroLevelData.exp - minExpInLevel);
            UIDataContext.instance.SetValue("game.grid.gear.experience.text", expText);

            float value = (gearHolder.heroLevel.experience - minExpInLevel) / (heroLevelData.exp - minExpInLevel);
            UIDataContext.instance.SetValue("game.grid.gear.experience.percentage", value);
        }

        /// <summary>
        /// Returns the first scene gear entity matching the requirement at slotIdx, or null when
        /// there is no combat data, slotIdx is out of range, or no such entity exists. The loop
        /// only acts when i equals slotIdx.
        /// </summary>
        public static Entity GetPromotionItem(Entity gearHolder, int slotIdx, DataProvider dataProvider, WorldController worldController)
        {
            CombatData combatData = dataProvider.GetCombatData(gearHolder.hut.harvestersId);
            for (int i = 0; combatData != null && i < combatData.promotionReqGear.Count; i++)
            {
                if (i == slotIdx)
                {
                    string gearReq = combatData.promotionReqGear[i];
                    List<Entity> availableGear = worldController.GetGearEntitiesInScene(gearReq);
                    if (availableGear.Count > 0)
                    {
                        return availableGear[0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Out-of-range indexes do nothing. The slot's gear type is removed first; a non-empty
        /// returned id is spawned back into the world, and only on an empty string does it try to
        /// equip a required scene item or, failing that, open crafting.
        /// </summary>
        private void TryUnequipItem(int index)
        {
            if (gearHolder.gearHolder.gearSlots.Count > index)
            {
                CraftingType gearType = gearHolder.gearHolder.gearSlots[index].gearType;
                string slot = gearHolder.gearHolder.RemoveGear(gearType);
                Entity gearReqEntity = GetPromotionItem(gearHolder, index, dataProvider, worldController);

                if (!string.IsNullOrEmpty(slot))
                {
                    // The removed gear id is sent as a SPAWN action for one item, with the hero's
                    // cell, position and entity.
                    ActionData action = new ActionData();
                    action.resultCount = 1;
                    action.resultId = slot;
                    action.type = ActionType.SPAWN;
                    actionController.HandleAction(action, gearHolder.grid.cell, gearHolder.GetPosition(), gearHolder);
                    UpdateEquippedGearsHUDImage();
                    totalPowerIndicatorHudController.RefreshTotalPower();
                }
                else if (gearReqEntity != null)
                {
                    GearData gearData = dataProvider.GetGearData(gearReqEntity.gameObject.id);
                    // The hero's level is derived from its experience and must be at least the
                    // gear's minHeroLevel; CanEquip checks the gear's type against the holder.
                    bool heroOk = gearData.minHeroLevel <= dataProvider.GetHeroLevelData(gearHolder.heroLevel.experience).level;
                    bool canEquip = gearHolder.gearHolder.CanEquip(gearData.type);
                    if (heroOk && canEquip)
                    {
                        // The item moves to the hero over 0.3 seconds; the slot is only filled
                        // when the coroutine finishes, in OnCompleteEquipAnim.
                        IEnumerator ie = AnimateIngredientCollection(gearHolder, gearReqEntity, gearHolder.GetPosition(), 0.3f, OnCompleteEquipAnim, index);
                        SceneAttachment.AttachCoroutine(ie);

                        // The item is taken off the world grid right away and its cell unlocked,
                        // while the coroutine still moves and later destroys the entity.
                        if (gearReqEntity.hasGrid)
                        {
                            worldController.RemoveEntity(gearReqEntity);
                            if (gearReqEntity.grid.cell != null)
                            {
                                gearReqEntity.grid.cell.IsLocked = false;
                            }
                        }
                    } else {
                        objectFactory.ShowFloatingTextInWorld("Hero level too low", gearHolder.GetPosition(), 2f, Color.white, 65f, 100f);
                    }
                } else if (dataProvider.IsCraftingEnabled())
                {
                    // Crafting is focused on the slot's required gear only when one is defined for
                    // this index.
                    CombatData combatData = dataProvider.GetCombatData(gearHolder.hut.harvestersId);
                    if (combatData != null && combatData.promotionReqGear.Count > index && !string.IsNullOrEmpty(combatData.promotionReqGear[index]))
                    {
                        craftingPanelController.FocusOnGear(combatData.promotionReqGear[index]);
                        ServiceLocator.Instance.GetService<Framework.GUI.DraneDex>().OpenPanelView("crafting_panel_popup", false);
                    }
                }
            }

        }

        /// <summary>
        /// Only for a holder with a gear holder: moves the item's view with quadratic easing when
        /// it has one, waits the same duration, equips it through OnCompleteEquipAnim when
        /// onComplete is not null, then destroys the item entity.
        /// </summary>
        public IEnumerator AnimateIngredientCollection(Entity gearHolder, Entity entity, Vector3 collectPosition, float duration, Action<Entity, Entity, int> onComplete, int index)
        {
            if (gearHolder.hasGearHolder)
            {
                if (entity.hasView)
                {
                    entity.MoveToPosition(collectPosition, duration, Easing.Functions.QuadraticEaseInOut);
                }
                yield return new WaitForSeconds(duration);
                if (onComplete != null)
                {
                   OnCompleteEquipAnim(gearHolder, entity, index);
                }
                objectFactory.DestroyGameEntity(entity);
            }
        }

        /// <summary>
        /// Needs hero level and gear holder components. The upgrade popup is computed before the
        /// slot's gearId is written, so the helper sees the hero before equipping; HUD keys and
        /// total power are refreshed after.
        /// </summary>
        private void OnCompleteEquipAnim(Entity gearHolder, Entity item, int slotIndex)
        {
            if (gearHolder.hasHeroLevel && gearHolder.hasGearHolder)
            {
                GearData gearData = dataProvider.GetGearData(item.gameObject.id);
                Game.Scripts.HeroStatCalcHelpers.CalcAndShowGearUpgradePopup(gearHolder, gearData, dataProvider, objectFactory, ServiceLocator.Instance.GetService<AudioService>());
                gearHolder.gearHolder.gearSlots[slotIndex].gearId = item.gameObject.id;
                UpdateEquippedGearsHUDImage();
                totalPowerIndicatorHudController.RefreshTotalPower();
            }
        }
    }
}
