/*
 * Turns item discoveries into knowledge power and keeps the knowledge vial display up to date. A
 * discovery spawns a particle at the item's position. When the journal is enabled, the particle
 * flies after a delay to the top bar discovery button and grants the power on arrival. Gaining
 * power that moves the player up a knowledge level runs that level's configured action on a grid
 * cell, plays a scale pulse on the vial object in the chain details panel, and is tracked. Every
 * gain refreshes the gathered and needed amounts in the UI data context.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using UnityEngine;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.MergeKingdom.Controllers
{
    public class VialOfKnowledgeController : IDraneDexController
    {
        private AudioService audioService;
        private DataProvider dataProvider;
        private ActionController actionController;
        private WorldController worldController;
        private ObjectUITweenController objectUiTweenController;

        private GameObject VialKnowledgeObject;
        private ObjectFactory objectFactory;
        private IsoTransform isoTransform;

        /// <summary>
        /// Seconds the discovery particle waits at the item before it flies to the UI or is hidden.
        /// </summary>
        private const float DISCOVERY_FX_DELAY = 2.4f;

        public VialOfKnowledgeController(ActionController actionController, WorldController worldController,
            ObjectUITweenController objectUiTweenController)
        {
            this.actionController = actionController;
            this.worldController = worldController;
            this.objectUiTweenController = objectUiTweenController;
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            audioService = ServiceLocator.Instance.GetService<AudioService>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            DraneDex draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            var panelView = draneDex.GetPanelView("discovery_journal_chain_details");
            panelView.AssignController(this);
            VialKnowledgeObject = panelView.GetView("vial_knowledge").gameObject;
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            UpdateUIKnowledgeData();
        }

        /// <summary>
        /// Power is the object's level times its chain rarity; level 3 with rarity 2 gives 6. Zero
        /// or negative power shows no effect and grants nothing.
        /// </summary>
        public void OnDiscoverItem(Vector3 pos, ObjectDataVO objectData)
        {
            // knowledge * rarity
            float gainedPower = objectData.level * dataProvider.GetDiscoveryChainRarityForId(objectData.id);
            if (gainedPower <= 0)
            {
                return;
            }

            Vector3 uiPos = MergeKingdomUtils.GetUIObjectWorldPosition("top_bar", "discoveryButtonRect");
            GameObject particle = objectFactory.CreateParticleFX("discoveryFX", pos);

            if (dataProvider.IsJournalEnabled())
            {
                MergeKingdomUtils.DelayedCall(DISCOVERY_FX_DELAY, () =>
                {
                    objectUiTweenController.MoveToUI(particle.transform, "top_bar",
                        "discoveryButtonRect", string.Empty, 10.0f, 0.0f, 1.3f, MovementType.Bezier, () =>
                        {
                            // The journal is checked again on arrival, so it must still be enabled
                            // after the flight for power to be granted.
                            if (dataProvider.IsJournalEnabled())
                            {
                                // The cast drops the fraction, so 2.5 grants 2.
                                GainKnowledgePower(pos, (int)gainedPower);
                            }

                            objectFactory.CreateParticleFX("journalFilledFX", uiPos);
                            particle.SetActive(false);
                        });
                });
            }
            else
            {
                // With the journal off, the particle still plays at the item and is hidden after
                // the delay, and no power is gained.
                MergeKingdomUtils.DelayedCall(DISCOVERY_FX_DELAY, () =>
                {
                    particle.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Compares the level before and after adding power. Only when it changed does it run the
        /// reached level's action and animation; if one gain crosses several levels, only the
        /// action of the final level runs. The UI and the filling sound update on every call.
        /// </summary>
        public void GainKnowledgePower(Vector3 pos, int knowledge)
        {
            int previousLevel = dataProvider.GetKnowledgeLevel();
            dataProvider.GainKnowledgePower(knowledge);
            int currentLevel = dataProvider.GetKnowledgeLevel();

            if (previousLevel != currentLevel)
            {
                Cell targetCell = worldController.GetRandomEmptyCell();
                if (targetCell == null)
                {
                    // With no free cell, the closest healed cell to grid position 0,0 is used
                    // instead.
                    targetCell = worldController.GetClosestHealedCell(0, 0);
                }
                VialOfKnowledge newKnowledge = dataProvider.GetKnowledgeData(currentLevel);
                Vector3 uiPos = MergeKingdomUtils.GetUIObjectWorldPosition("top_bar", "discoveryButtonRect");
                actionController.HandleAction(newKnowledge.actionOnLevelReached, targetCell, uiPos);
                AnimateVialLevelUp();

                GameTracker.TrackKnowledgeLevelUp();
            }
            UpdateUIKnowledgeData();
            audioService.PlayEffect("vial_of_knowledge_filling");
        }

        /// <summary>
        /// Shows progress within the current level. With the current level at 100, the next at 250
        /// and a total of 160, it shows 60 of 150. At the top level the next level is the current
        /// one, so the needed amount is 0.
        /// </summary>
        public void UpdateUIKnowledgeData()
        {
            var currentLevel = dataProvider.GetKnowledgeLevel();
            VialOfKnowledge currentKnowledge = dataProvider.GetKnowledgeData(currentLevel);
            int nextLevel = dataProvider.HasReachedMaxKnowledgeLevel() ? currentLevel : currentLevel + 1;
            VialOfKnowledge nextKnowledge = dataProvider.GetKnowledgeData(nextLevel);

            var totalKnowledgePower = dataProvider.GetData<PlayerData>("playerData").knowledgePower;
            var gatheredKnowledge = totalKnowledgePower - currentKnowledge.knowledgePower;
            var maxKnowledge = nextKnowledge.knowledgePower - currentKnowledge.knowledgePower;

            UIDataContext.SetVialOfKnowledge(gatheredKnowledge, maxKnowledge, nextKnowledge.level, nextKnowledge.name, nextKnowledge.description);
        }


        private void AnimateVialLevelUp()
        {
            // Writing false before true makes each level-up store a fresh true on the effect flag.
            UIDataContext.instance.SetValue("game.ui.discovery.knowledge.fx", false, false);
            UIDataContext.instance.SetValue("game.ui.discovery.knowledge.fx", true, false);
            // Scales the vial to 1.3 over 0.3 seconds, then back to 1 over 0.4 seconds with an
            // overshooting ease; ignoring time scale lets it play while the game is paused.
            LeanTween.scale(VialKnowledgeObject, Vector3.one * 1.3f, 0.3f).setIgnoreTimeScale(true).setOnComplete(
                () =>
                {
                    LeanTween.scale(VialKnowledgeObject, Vector3.one, 0.4f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutBack);
                }
            );
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            // Clears the level-up effect flag each time the panel opens, so an earlier effect does
            // not show again.
            UIDataContext.instance.SetValue("game.ui.discovery.knowledge.fx", false, false);
        }

        public override void OnDisappear()
        {
        }
    }
}
