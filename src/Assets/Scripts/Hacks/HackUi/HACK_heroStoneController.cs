/*
 * Keeps one stone HUD per hero entity: heal and grid-positioning events create it, entity
 * destruction removes it, and Execute refreshes it each frame. Each HUD shows the player's
 * accumulated amount of the hero's root stone against the stones needed for the next star level. A
 * HUD is removed when no next level exists or the player has no entry for that stone.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
public class HACK_heroStoneController : IExecuteSystem
{
    DataProvider dataProvider;
    PlayerData playerData;
    List<HACK_HerosStoneHUD> hackHerosStoneHuds = new List<HACK_HerosStoneHUD>();

    /// <summary>
    /// Subscribes to static events when constructed, so the data services must already be
    /// registered.
    /// </summary>
    public HACK_heroStoneController()
    {
        dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        HealController.OnHealEntity += SetContextUI;
        GridController.OnPositionGridEntity += SetContextUI;
        ObjectFactory.OnDestroyEntity += RemoveContextUI;

        playerData = dataProvider.GetData<PlayerData>("playerData");
    }


    /// <summary>
    /// Sets the hero stone ui
    /// </summary>
    /// <param name="entity"></param>
    private void SetContextUI(Entity entity)
    {
        // Only entities with both HeroLevel and GearHolder get a HUD, and an entity that already
        // has one is skipped, so repeated events never create a duplicate.
        if (entity.hasHeroLevel && entity.hasGearHolder)
        {
            HACK_HerosStoneHUD existingHUD = hackHerosStoneHuds.Find(h => h.entity == entity);

            if (existingHUD == null)
            {
                GameObject hackHudPrefab = Resources.Load<GameObject>("Prefabs/UI/ContextUI/HACK_HeroStones");
                GameObject hud = GameObject.Instantiate(hackHudPrefab);
                HACK_HerosStoneHUD herosStoneHUD = hud.GetComponent<HACK_HerosStoneHUD>();
                hackHerosStoneHuds.Add(herosStoneHUD);

                herosStoneHUD.entity = entity;
                // A hut reads its harvesters' object id instead of its own, and the stone id comes
                // from that object's root stone.
                string id = entity.hasHut ? entity.hut.harvestersId : entity.gameObject.id;
                ObjectDataVO heroObjectData = dataProvider.GetObject(id);
                herosStoneHUD.stoneId = heroObjectData.rootStoneId;

                ObjectDataVO stoenObjectData = dataProvider.GetObject(heroObjectData.rootStoneId);
                herosStoneHUD.SetImage(stoenObjectData.imagePath);
            }

        }
    }
    

    private void RemoveContextUI(Entity entity)
    {
        // Removes the list entry before destroying the object, so Execute no longer updates it.
        HACK_HerosStoneHUD heroHUD = hackHerosStoneHuds.Find(h => h.entity == entity);
        if (heroHUD != null)
        {
            hackHerosStoneHuds.Remove(heroHUD);
            GameObject.Destroy(heroHUD.gameObject);
        }
    }

    /// <summary>
    /// Updates all the hero huds
    /// </summary>
    public void Execute()
    { 
        // Walks backward because RemoveContextUI can delete the current entry; destroyed HUDs fail
        // the Unity truth check and are skipped.
        for (int i = hackHerosStoneHuds.Count - 1; i >= 0; i--)
        {
            HACK_HerosStoneHUD hud = hackHerosStoneHuds[i];

            if (hud)
            {
                StarLevelData data = dataProvider.GetStarLevelData(hud.entity.heroLevel.starLevel);
                StarLevelData nextData = dataProvider.GetStarLevelData(hud.entity.heroLevel.starLevel + 1);

                CummulativeHeroStone stone = playerData.cummulativeHeroStones.Find(c => c.stoneId == hud.stoneId);

                // Example: 4 stones held and 10 required for the next star fill the bar to 0.4 and
                // show "4/10". A missing next level or stone entry removes the HUD instead.
                bool conditionMeets = nextData != null && stone != null;
                if (conditionMeets)
                {
                    hud.SetFillAmount(stone.amount, nextData != null ? nextData.stonesReq : data.stonesReq);
                }
                else
                {
                    RemoveContextUI(hud.entity);
                }
            }
        }
    }
}
