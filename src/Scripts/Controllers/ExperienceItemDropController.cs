/*
 * Lets the player drag an experience item onto a hero to level it up. During the drag it previews
 * the gain on heroes, and on release it adds the experience. StartDrag keeps the dragged entity
 * only when it carries an experience value. Drag refreshes the previews only when the touch moves
 * to a different grid cell. EndDrag applies the experience to the hero under the touch, capped by
 * the kingdom level, destroys the item, and saves combat data. Initialize must run before any
 * drag, because it is the only place the data provider, iso transform and object factory are set.
 */
using GameConfigVO = BrataRen.MergeKingdom.Data.GameConfig;
using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ExperienceItemDropController : TapHandler, DragHandler, Entitas.IInitializeSystem
    {
        private DataProvider dataProvider;
        private IsoTransform isoTransform;
        private ObjectFactory objectFactory;
        private PersistenceManager persistenceManager;
        private ContextUIController contextUiController;
        private WorldController worldController;
        private TotalPowerIndicatorHUDController totalPowerIndicatorHudController;
        /// <summary>
        /// The experience item being dragged. It stays null during drags of other entities, so
        /// those drags do nothing here except clear the HUD.
        /// </summary>
        private Entitas.Entity experienceEntity;
        /// <summary>
        /// The last cell the drag was over. It is reset on StartDrag so that the first Drag over a
        /// non-null cell refreshes the previews.
        /// </summary>
        private Cell lastDragCell;
        public ExperienceItemDropController(ContextUIController contextUiController, WorldController worldController, PersistenceManager persistenceManager, TotalPowerIndicatorHUDController totalPowerIndicatorHudController)
        {
            this.contextUiController = contextUiController;
            this.worldController = worldController;
            this.persistenceManager = persistenceManager;
            this.totalPowerIndicatorHudController = totalPowerIndicatorHudController;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
        }

        public bool StartDrag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            lastDragCell = null;

            experienceEntity = null;
            if(dragged != null && dragged.hasGameObject &&
               dragged.hasExperienceValueItem)
            {
                experienceEntity = dragged;
            }

            return false;
        }

        public bool Drag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            Vector2 isoPosition = isoTransform.ScreenToCart(touchPos);

            // The touch is converted to cartesian coordinates, and the cell is found by truncating
            // them to ints.
            Cell dragCell = worldController.GetCell((int)isoPosition.x, (int)isoPosition.y);

            if (dragCell != lastDragCell)
            {
                lastDragCell = dragCell;

                if (experienceEntity != null)
                {
                    // Previews are drawn on every hero-level entity first. Then the hero under the
                    // touch also gets the expanded HUD.
                    ShowExperiencePreviewForAllHeroLevelEntities();

                    var heroLevelEntity = GetHoveredHeroEntity(touchPos);
                    if (heroLevelEntity != null)
                    {
                        var currentExp = dataProvider.GetHeroLevelData(heroLevelEntity.heroLevel.experience);
                        var addedExp = dataProvider.GetHeroLevelData(heroLevelEntity.heroLevel.experience + experienceEntity.experienceValueItem.value);

                        // The hero level cap is the hero level entry for the player's UI level.
                        var kingdomLevelDataVO = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());

                        var endLevel = addedExp.level;
                        if(kingdomLevelDataVO.level <= addedExp.level)
                        {
                            var heroLevelData = dataProvider.GetHeroLevelData(kingdomLevelDataVO.level);
                            endLevel = heroLevelData.level;
                        }

                        // The gained levels are the level after the drop, clamped to 0 up to the
                        // player UI level, minus the current level. For example, at level 3 with a
                        // post-drop level of 4, a UI level of 5 and a cap level of 5, the diff is
                        // 4 - 3 = 1.
                        int levelDiff = Mathf.Clamp(endLevel, 0, dataProvider.GetPlayerLevelForUI()) - currentExp.level;

                        // The expanded HUD is skipped only when the hero's current level equals
                        // the cap exactly.
                        bool atMaxLevel = (currentExp.level == kingdomLevelDataVO.level);
                        if (!atMaxLevel)
                        {
                            ShowExpandedExperienceHUD(heroLevelEntity, levelDiff, (int)experienceEntity.experienceValueItem.value);
                        }
                    }
                }
            }

            return false;
        }

        public bool EndDrag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            // Context UI on every GearHolder entity is cleared before the drop is resolved,
            // whether or not it lands on a hero.
            DisabelGearHUD();
            
            // Given experience in form of item over the hero add the experience to the hero
            if (experienceEntity != null)
            {
                var heroLevelEntity = GetHoveredHeroEntity(touchPos);
                if (heroLevelEntity != null)
                {
                    var currentExpData = dataProvider.GetHeroLevelData(heroLevelEntity.heroLevel.experience);

                    var kingdomLevelDataVO = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());
                    // A hero at or above the cap cannot take experience. The drop falls through to
                    // a floating hint, and the item is not consumed.
                    bool atMaxLevel = currentExpData.level >= kingdomLevelDataVO.level;
                    if (!atMaxLevel)
                    {
                        var heroVO = dataProvider.GetObject(heroLevelEntity.hut.harvestersId);

                        // Stats and power are computed before and after adding the raw experience
                        // value. The power increase shown is therefore based on the uncapped
                        // experience.
                        HeroStats totalStatPre = dataProvider.CalculateHeroStats(heroVO.objectType, heroLevelEntity.heroLevel.experience, 
                            heroLevelEntity.heroLevel.promotionLevel, heroLevelEntity.heroLevel.starLevel, heroLevelEntity.gearHolder.GetAllGearsId(true));

                        int heroPowerPre = dataProvider.GetHeroPower(heroVO.objectType, heroLevelEntity.heroLevel.experience,
                            heroLevelEntity.heroLevel.promotionLevel, heroLevelEntity.heroLevel.starLevel, heroLevelEntity.gearHolder.GetAllGearsId(true));

                        heroLevelEntity.heroLevel.experience += experienceEntity.experienceValueItem.value;

                        HeroStats totalStatPost = dataProvider.CalculateHeroStats(heroVO.objectType, heroLevelEntity.heroLevel.experience, 
                            heroLevelEntity.heroLevel.promotionLevel, heroLevelEntity.heroLevel.starLevel, heroLevelEntity.gearHolder.GetAllGearsId(true));
                        int heroPowerPost = dataProvider.GetHeroPower(heroVO.objectType, heroLevelEntity.heroLevel.experience, 
                            heroLevelEntity.heroLevel.promotionLevel, heroLevelEntity.heroLevel.starLevel, heroLevelEntity.gearHolder.GetAllGearsId(true));
                        
                        int powerIncrease = heroPowerPost - heroPowerPre;

                        var currentExp = dataProvider.GetHeroLevelData(heroLevelEntity.heroLevel.experience);
                        // When the new level reaches the cap, the experience is set to the exp of
                        // the entry returned for the cap's level minus one. It is then clamped to
                        // between 0 and the cap entry's exp.
                        if (kingdomLevelDataVO.level <= currentExp.level)
                        {
                            var nextLevelExpData = dataProvider.GetHeroLevelData(kingdomLevelDataVO.level - 1);
                            heroLevelEntity.heroLevel.experience = nextLevelExpData.exp;
                        }

                        heroLevelEntity.heroLevel.experience = Mathf.Clamp(heroLevelEntity.heroLevel.experience, 0f, kingdomLevelDataVO.exp);

                        // Passing 0 and 0 hides the "+level" and "+xp" parts of the HUD, leaving
                        // only the updated progress.
                        ShowExpandedExperienceHUD(heroLevelEntity, 0, 0);

                        // Level-up is judged against the level computed before the capping step
                        // above. When it differs from the starting level, a stat-change effect is
                        // shown and total power is refreshed.
                        bool reachedNextLevel = currentExpData.level != currentExp.level;
                        if (reachedNextLevel)
                        {
                            GameObject statsPopupGO = objectFactory.CreateParticleFX("addedStats", heroLevelEntity.GetPosition());
                            statsPopupGO.GetComponent<AddedStatFX>().DisplayStats(
                                "experience", 
                                totalStatPre, 
                                totalStatPost, 
                                powerIncrease > 0 ? MergeKingdomUtils.GetFormattedCeilingValue(powerIncrease) : string.Empty, 
                                false);

                            totalPowerIndicatorHudController.RefreshTotalPower();
                        }
                        GameTracker.TrackHeroExperience("consume", heroLevelEntity.gameObject.id, experienceEntity.gameObject.id, experienceEntity.experienceValueItem.value, heroLevelEntity.heroLevel.experience, reachedNextLevel, heroLevelEntity.heroLevel.promotionLevel);

                        // The item entity is destroyed and combat data is saved. The save
                        // callbacks only log. The method returns true only on this path.
                        objectFactory.DestroyGameEntity(experienceEntity, false);
                        persistenceManager.SavePlayerCombatData(
                            () =>
                            {
                                Debug.Log("Successfully updated combat data");
                            },
                            (exeption) =>
                            {
                                Debug.LogError("Could not update combat data " + exeption.Message);
                            }
                        );
                        return true;
                    }
                    else 
                    {
                        objectFactory.ShowFloatingTextInWorld("Raise Kingdom level to\nincrease Hero max level", heroLevelEntity.GetPosition(), 2f, Color.white, 65f, 100f, LeanTweenType.linear, "floatingText", false);
                    }
                }
            }
            return false;
        }

        private Entitas.Entity GetHoveredHeroEntity(UnityEngine.Vector3 touchPos)
        {
            Vector2 isoPosition = isoTransform.ScreenToCart(touchPos);

            Cell cell = worldController.GetCell((int)isoPosition.x, (int)isoPosition.y);

            // A hero is returned only from a non-null, non-dead, occupied cell whose occupant has
            // both a game object and a hero level.
            if (cell != null &&
                !cell.IsDead() && !cell.IsEmpty() && 
                cell.GetOccupant().hasGameObject && 
                cell.GetOccupant().hasHeroLevel)
            {
                return cell.GetOccupant();
            }
            return null;
        }

        // Context UI

        private void ShowExperiencePreviewForAllHeroLevelEntities()
        {
            if(experienceEntity != null)
            {
                // Each entity with a hero level gets an experience preview, whatever cell it is
                // on.
                var experienceCandidats = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.HeroLevel);
                foreach (var expCand in experienceCandidats)
                {
                    var currentExp = dataProvider.GetHeroLevelData(expCand.heroLevel.experience);
                    var addedExp = dataProvider.GetHeroLevelData(expCand.heroLevel.experience + experienceEntity.experienceValueItem.value);

                    var kingdomLevelDataVO = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());

                    var endLevel = addedExp.level;
                    if (kingdomLevelDataVO.level <= addedExp.level)
                    {
                        var heroLevelData = dataProvider.GetHeroLevelData(kingdomLevelDataVO.level);
                        endLevel = heroLevelData.level;
                    }

                    int levelDiff = Mathf.Clamp(endLevel, 0, dataProvider.GetPlayerLevelForUI()) - currentExp.level;

                    // Each preview shows the level gain when the drop raises at least one level,
                    // and the raw XP value otherwise. It is flagged at max when the current level
                    // is at or above the cap.
                    bool surpassLevel = levelDiff > 0;
                    bool atMaxLevel = currentExp.level >= kingdomLevelDataVO.level;

                    var previewContext = contextUiController.AssignContextUI<ExperiencePreviewContextUI>("experiencePreview", expCand.transform);
                    previewContext.Init(surpassLevel, atMaxLevel, surpassLevel ? levelDiff : (int)experienceEntity.experienceValueItem.value);
                }
            }
        }

        private void DisabelGearHUD() 
        {
            // Clears the context UI on every entity with a GearHolder component.
            var heroEntities = Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.GearHolder);
            foreach (var heroEntity in heroEntities)
            {
                contextUiController.DisableContextUI(heroEntity.transform);
            }
        }

        private void ShowExpandedExperienceHUD(Entitas.Entity heroLeveEntity, int levelDiff, int addedExp)
        {
            contextUiController.AssignContextUI("experienceExpanded", heroLeveEntity.transform);
            
            var dataVO = dataProvider.GetObject(heroLeveEntity.gameObject.id);

            var heroLevelDataVO = dataProvider.GetHeroLevelData(heroLeveEntity.heroLevel.experience);
            bool surpassLevel = levelDiff > 0;
            bool addedExperience = addedExp > 0;
            
            var previousLevel = dataProvider.GetHeroLevelData(heroLevelDataVO.level - 1);
            // Progress is measured from the exp of the previous level's entry, or from 0 when
            // there is none. For example, with a previous exp of 100, a level exp of 250 and a
            // current 160, the text is "60/150" and the percentage is 0.4.
            float exp = previousLevel != null ? previousLevel.exp : 0f;

            var kingdomLevelDataVO = dataProvider.GetHeroLevelDataByLevel(dataProvider.GetPlayerLevelForUI());

            UIDataContext.instance.SetValue("game.grid.experience.name", dataVO.displayName);
            // The level is shown against the kingdom-derived cap, as current/cap.
            UIDataContext.instance.SetValue("game.grid.experience.level", string.Format("{0}/{1}", heroLevelDataVO.level, kingdomLevelDataVO.level));
            UIDataContext.instance.SetValue("game.grid.experience.text", string.Format("{0}/{1}", heroLeveEntity.heroLevel.experience - exp, heroLevelDataVO.exp - exp));
            UIDataContext.instance.SetValue("game.grid.experience.percentage", (heroLeveEntity.heroLevel.experience - exp) / (heroLevelDataVO.exp - exp));
            UIDataContext.instance.SetValue("game.grid.experience.addedLevel.enabled", surpassLevel);
            UIDataContext.instance.SetValue("game.grid.experience.addedExperience.enabled", addedExperience);
            UIDataContext.instance.SetValue("game.grid.experience.addedLevel", string.Format("+{0}", levelDiff));
            UIDataContext.instance.SetValue("game.grid.experience.addedExperience", string.Format("+{0} xp", addedExp));
        }

        public bool TapDown(UnityEngine.Vector2 touchPos, Entitas.Entity tapped)
        {
            // A tap-down anywhere clears the gear-holder HUDs.
            DisabelGearHUD();
            return false;
        }

        public bool TapUp(UnityEngine.Vector2 touchPos, Entitas.Entity tapped)
        {
            return false;
        }
    }
}
