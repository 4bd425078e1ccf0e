/*
 * Binds the "battle" panel view to this controller and hooks up its camp, battle and reset
 * buttons, along with the hero deploy and player skill buttons. It also redisplays the assigned
 * hero skills each time the battle controller reports a finished shuffle. Deploying the player
 * team uses the hero list stored in the "playerData" entry.
 */
using Entitas;
using GameSparks.Api.Messages;
using GameSparks.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    public class BattleUIPanelController : BattleUIPanelControllerBase, TapHandler
    {
        public BattleUIPanelController(WorldController worldController, BattleController battleController, BattleRewardPanelController battleRewardPanelController, BattleAIController battleAIController, ActionController actionController, Data.PersistenceManager persistenceManager, BattleAIController playerAIController) :
            base(worldController, battleController, battleRewardPanelController, battleAIController, actionController, persistenceManager, playerAIController)
        {
            // panelView must be assigned here first, because each button lookup below goes through
            // it.
            this.panelView = draneDex.GetPanelView("battle");
            this.panelView.AssignController(this);
            this.panelView.GetView<DraneDexButtonView>("camp").button.onClick.AddListener(GotoCamp);
            this.panelView.GetView<DraneDexButtonView>("battle").button.onClick.AddListener(this.Battle);
            this.panelView.GetView<DraneDexButtonView>("reset").button.onClick.AddListener(ResetLineup);
            SetupHeroDeployButton();
            SetupPlayerSkillExecutionButton();

            battleController.OnShuffleCompleteEvent +=() =>
            {
                PresentAssignedHeroSkills();
            };
        }

        /// <summary>
        /// Reads playerData on every call, so changes made to teamHeroes after construction are
        /// picked up.
        /// </summary>
        protected override void DoDeployPlayerTeam()
        {
            Data.PlayerData playerData = dataProvider.GetData<Data.PlayerData>("playerData");
            DeployPlayerTeam(playerData.teamHeroes);
        }
    }
}
