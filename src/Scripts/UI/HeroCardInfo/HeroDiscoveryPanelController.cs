/*
 * Fills the hero discovery panel from the hut entity stored under game.ui.hero.discovery.entity.
 * Title and description come from the hut's object data, while the picture and skill come from the
 * hero it houses. Closing the panel also sends move_next to the tutorial system.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Components;
using BrataRen.Framework.DataBinding;
using Context = BrataRen.MergeKingdom.UI.Context;
using System;
using BrataRen.MergeKingdom.Tracker;
using Entitas;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Battle;
using System.Linq;

namespace BrataRen.MergeKingdom.Controllers
{
    public class HeroDiscoveryPanelController : IDraneDexController
    {
        BrataRen.MergeKingdom.Data.DataProvider dataProvider;
        Framework.GUI.DraneDex draneDex;
        BrataRen.Framework.GUI.DraneDexPanelView panelView;

        public HeroDiscoveryPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("hero_discovery_panel");
            panelView.AssignController(this);

            // The listener is added to the underlying button's onClick directly.
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            // Values are written before the start animation is triggered.
            ShowHeroStatsOnUI();

            Animator panelAnimator = panelView.GetComponent<Animator>();
            if (panelAnimator != null)
            {
                panelAnimator.SetTrigger("start");
            }
        }

        public override void OnDisappear()
        {
        }

        /// <summary>
        /// Close also runs when the hero lacks a second skill, so the tutorial notification is sent
        /// in that case too.
        /// </summary>
        void Close()
        {
            draneDex.ClosePanelView("hero_discovery_panel");

            TutorialSystem.Notify("move_next");
        }
        void ShowHeroStatsOnUI()
        {
            // The entity must carry a hut component, because its harvester id is read without a
            // check.
            Entity hutEntity = UIDataContext.instance.GetValue<Entity>("game.ui.hero.discovery.entity");

            ObjectDataVO heroObjectData = dataProvider.GetObject(hutEntity.gameObject.id);

            ObjectDataVO heroObjectData2 = dataProvider.GetObject(hutEntity.hut.harvestersId);

            UIDataContext.instance.SetValue("game.ui.hero.discovery.title", heroObjectData.displayName);
            UIDataContext.instance.SetValue("game.ui.hero.discovery.description", heroObjectData.description);
            UIDataContext.instance.SetValue("game.ui.hero.discovery.image", heroObjectData2.imagePath);

            CombatData combatData = dataProvider.GetCombatData(heroObjectData2.id);

            // Skill index 1 is the one shown, so heroes with fewer than two skills close the panel
            // instead.
            if (combatData.skill.Count < 2)
            {
                Close();
                return;
            }

            HeroSkillData skillData = dataProvider.GetHeroSkillData(combatData.skill[1]);

            UIDataContext.instance.SetValue("game.ui.hero.discovery.skill.image", skillData != null ? skillData.iconPathPlayer : null);
            UIDataContext.instance.SetValue("game.ui.hero.discovery.skill.name", skillData != null ? skillData.displayName : "No skill");

        }
    }
}
