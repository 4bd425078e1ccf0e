/*
 * Regenerates play tokens over time and handles the token-refill panel. As an Entitas execute
 * system, its Execute runs once per frame: while tokens are below gameConfig.maxTokens it
 * accumulates elapsed time and converts whole regen periods into tokens. It then republishes the
 * count, slider fraction, countdown and refill-button flag. The constructor wires the refill
 * buttons on the top bar, rank and team-selection panels to open the refill state. The refill
 * panel's own button either spends hard currency to fill tokens or sends the player to the gem
 * shop.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Context;

using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class TokenPanelController : IExecuteSystem
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;

		private  GameConfig gameConfig;
		private  PlayerData playerData;

        public TokenPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView topView = draneDex.GetPanelView("top_bar");
            topView.GetView<DraneDexButtonView>("refillTokens").button.onClick.AddListener(OpenTokenRefillPanel);

            DraneDexPanelView tokenRefillView = draneDex.GetPanelView("token_refill");
            tokenRefillView.GetView<DraneDexButtonView>("a_close").button.onClick.AddListener(CloseRefillTokenPanel);
            tokenRefillView.GetView<DraneDexButtonView>("refill").button.onClick.AddListener(TryRefillTokens);

            DraneDexButtonView refillButtonInRank = draneDex.GetPanelView("rank").GetView<DraneDexButtonView>("refillTokens");
            refillButtonInRank.AddListener(OpenTokenRefillPanel);
            
            DraneDexButtonView refillButtonInTeamBuilding = draneDex
                .GetPanelView("team_selection_panel").GetView<DraneDexButtonView>("refillTokens");
            refillButtonInTeamBuilding.AddListener(OpenTokenRefillPanel);

            gameConfig = dataProvider.GetGameConfig();
            playerData = dataProvider.GetData<PlayerData>("playerData");

			UIDataContext.instance.SetValue("game.ui.player.tokens.refillCost", gameConfig.tokenRefillCost);
		}

		public void Execute()
		{
			// At or above the maximum, no regen time is accumulated.
			if (playerData.currentTokens < gameConfig.maxTokens)
			{
				playerData.currentTokenRegenTime += Time.deltaTime;

				// For example, with a regen period of 60 s, a stored time of 50 s and a frame that
				// adds 15 s, the total of 65 gives 1 token and carries 5 s into the next period.
				float leftOverRegenTime = playerData.currentTokenRegenTime % gameConfig.baseTokenRegenTime;

				int tokensToAdd = (int)(playerData.currentTokenRegenTime / gameConfig.baseTokenRegenTime);
				playerData.currentTokens += tokensToAdd;

				// Going over the maximum clamps the count and resets the timer, dropping any
				// carried time.
				if (playerData.currentTokens > gameConfig.maxTokens)
				{
					playerData.currentTokens = gameConfig.maxTokens;
					playerData.currentTokenRegenTime = 0f;
				}
				else
				{
					playerData.currentTokenRegenTime = leftOverRegenTime;
				}
			}
             
            UIDataContext.instance.SetValue("game.ui.player.tokens", string.Format("{0}/{1}", playerData.currentTokens, gameConfig.maxTokens));
			UIDataContext.instance.SetValue("game.ui.player.tokens.slider", (float)playerData.currentTokens / (float)gameConfig.maxTokens);
            // The countdown is the time left in the current period, e.g. 60 - 5 = 55 s; at the
            // maximum it shows "max".
            UIDataContext.instance.SetValue("game.ui.player.tokens_timer", 
                playerData.currentTokens == gameConfig.maxTokens ? "max" : MergeKingdomUtils.GetFormattedTime(gameConfig.baseTokenRegenTime - playerData.currentTokenRegenTime));
            // The refill-button flag is true only when the player has no tokens left.
            UIDataContext.instance.SetValue("game.ui.player.tokens.refillButton", playerData.currentTokens == 0);
            UIDataContext.instance.SetValue("game.ui.player.tokens.noHeroes", false);

        }

        #region TokenRefillPanel

        private void OpenTokenRefillPanel()
        {
            draneDex.ChangeState("token_refill");
        }

        private void CloseRefillTokenPanel()
        {
            draneDex.ChangeState("game");   
        }

        /// <summary>
        /// HasHC gates the spend. On success, tokens jump straight to the maximum and the panel
        /// closes.
        /// </summary>
        private void TryRefillTokens()
        {
            int cost = gameConfig.tokenRefillCost;
            if (dataProvider.HasHC(cost))
            {
                dataProvider.AddHardCurrency(-1 * cost);
                playerData.currentTokens = gameConfig.maxTokens;
                EconomyTracker.TrackSpend("gem", "refill_tokens", cost, "null", "null", -1);
                CloseRefillTokenPanel();
            }
            else
            {
                // Without enough hard currency, this opens the currency shop scrolled to its gem
                // packs.
                draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "token_refill");
            }
        }

        #endregion

        #region Private Methods

        private bool HasHeroes()
        {
            Entity[] hutEntities = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject);
            foreach (var entity in hutEntities)
            {
                if (dataProvider.IsHero(entity.gameObject.id))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
