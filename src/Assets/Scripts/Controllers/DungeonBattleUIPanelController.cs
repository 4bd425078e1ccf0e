/*
 * Battle panel for dungeon mode. The constructor binds the "dungeon_battle" panel view and wires
 * its camp, battle and reset buttons. The player team is deployed from the dungeon campaign's
 * saved heroes, and a remote battle tracker starts after the base start tracking. CheckBattleEnd
 * handles only the first ROUND_END itself. It stores hero and boss health, moves the dungeon level
 * on after a win, and three seconds later plays the result audio, switches to the reward state,
 * shows the result and cleans up the battle.
 */
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Battle;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DungeonBattleUIPanelController : BattleUIPanelControllerBase, TapHandler
    {
        private DungeonCampaignRewardPanelController dungeonCampaignRewardPanelController;
        private BattleRemoteController battleRemoteController;

        public DungeonBattleUIPanelController(WorldController worldController, BattleController battleController, BattleRewardPanelController battleRewardPanelController, DungeonBattleAIController dungeonBattleAIController, ActionController actionController, Data.PersistenceManager persistenceManager, DungeonCampaignRewardPanelController dungeonCampaignRewardPanelController, BattleRemoteController battleRemoteController) :
            base(worldController, battleController, battleRewardPanelController, dungeonBattleAIController, actionController, persistenceManager, dungeonBattleAIController)
        {
            this.dungeonCampaignRewardPanelController = dungeonCampaignRewardPanelController;
            this.battleRemoteController = battleRemoteController;
            // panelView has to be set here, because the GetView calls below read it.
            panelView = draneDex.GetPanelView("dungeon_battle");
            panelView.AssignController(this);
            SetupHeroDeployButton();
            SetupPlayerSkillExecutionButton();
            panelView.GetView<DraneDexButtonView>("camp").AddListener(GotoCamp);
            panelView.GetView<DraneDexButtonView>("battle").AddListener(Battle);
            panelView.GetView<DraneDexButtonView>("reset").AddListener(ResetLineup);
        }

        protected override void DoDeployPlayerTeam()
        {
            DeployPlayerTeam(dataProvider.GetPlayerData().playerDungeonCampaignData.dungeonTeamHeroes);
        }

        protected override void TrackBattleStart()
        {
            base.TrackBattleStart();
            battleRemoteController.StartBattleTracker(battleController);
        }

        protected override void CheckBattleEnd()
        {
            // Any call after the first ROUND_END, or in any other state, goes to the base class;
            // setting endBattle below makes this branch run once.
            if (endBattle || !battleController.GetBattleState().Equals(BattleController.BattleState.ROUND_END))
            {
                base.CheckBattleEnd();
                return;
            }

            DisableAssignedHeroSkills();
            SetActiveManaBar(false);
            DestroyReserveStacks();
            endBattle = true;

            bool isPlayerWin = battleController.GetWinner() == BattleSide.PLAYER;
            // Read before SetPlayerDungeonLevel, so the reward panel gets the level that was just
            // played: winning level 4 saves 5 but shows 4.
            int completedLevel = battleController.currentDungeonCampaingLevel;
            foreach (HeroController heroController in battleController.GetAllHerosOnSide(BattleSide.PLAYER))
            {
                dataProvider.SetHeroDungeonCampaignHealth(heroController.HeroEntity.gameObject.id, heroController.GetPercentageHealth());
            }

            foreach (HeroController heroController in battleController.GetAllHerosOnSide(BattleSide.ENEMY))
            {
                // On a player win every boss is stored at 1f; on a loss each keeps its remaining
                // percentage.
                dataProvider.SetBossDungeonCampaignHealth(heroController.HeroEntity.gameObject.id, isPlayerWin ? 1f : heroController.GetPercentageHealth());
            }

            if (isPlayerWin)
            {
                dataProvider.SetPlayerDungeonLevel(completedLevel + 1);
            }

            // isPlayerWin and completedLevel are locals, so the callback three seconds later uses
            // the values from this moment.
            MergeKingdomUtils.DelayedCall(3.0f, () =>
            {
                actionController.HandleAction(
                    isPlayerWin ? gameConfig.battleVictoryAudioAction : gameConfig.battleDefeatAudioAction);

                draneDex.ChangeState("dungeon_campaign_reward");
                dungeonCampaignRewardPanelController.ShowBattleResult(isPlayerWin, completedLevel);
                battleController.Cleanup();
            });
        }
    }
}
