/*
 * Keeps the top bar in sync: trophy count, rank icon and soft-currency bar, plus buttons that open
 * the crafting popup and the gem shop. On appear and on refresh it requests the trophy count from
 * the server asynchronously. It then checks whether the persisted trophy total differs from the
 * player's cached value, which moves the UI to the rank-entry state. Soft currency is refreshed
 * from heal and grid-placement events rather than on each appear.
 */
using System;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.Controllers.Grid;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class TopBarController : IDraneDexController
    {
        private PersistenceManager persistenceManager;
        private DataProvider dataProvider;
        private DraneDex draneDex;

        private Button craftingButton;

        private PlayerData playerData;

        public TopBarController(PersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            playerData = dataProvider.GetData<PlayerData>("playerData");

            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView topBarView = draneDex.GetPanelView("top_bar");
            
            topBarView.GetView<DraneDexButtonView>("craftingHUDButton").AddListener(OnCraftButton);
            topBarView.AssignController(this);
            // Both events feed UpdateSCBar, which acts only for treasury entities.
            HealController.OnHealEntity += UpdateSCBar;
            GridController.OnPositionGridEntity += UpdateSCBar;

            draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("open_30_day_gem_pack").AddListener(Open30DayPackOffer);
        }

        private void Open30DayPackOffer()
        {
            draneDex.ChangeState("currency_shop_popup");
            ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
            EconomyTracker.TrackStoreFunnel("storeOpen", "null", "gem_chest_30_day");
        }

        #region HHP
        private void OnHeroQuestButton()
        {
            draneDex.OpenPanelView("hero_quest_panel_popup");
        }
        #endregion

        private void OnCraftButton()
        {
            draneDex.OpenPanelView("crafting_panel_popup");
        }


        #region Trophies

        /// <summary>
        /// Asynchronous: the trophy value is written when the server responds. On failure only a
        /// warning is logged, and the displayed value stays as it was.
        /// </summary>
        public void RefreshTrophies()
        {
            /* Necessary to update trophies */
            RemoteMessageController.GetNumPlayerTrophy((data) =>
            {
                PlayerTrophyData numTrophy = JsonConvert.DeserializeObject<PlayerTrophyData>(data.JSON);
                UIDataContext.instance.SetValue("game.ui.player.trophies", numTrophy.numTrophy);
            },
            (exception) =>
            {
                GGLogger.GetLogWriter("Global").Warning("Warning: Unable to fetch trophies.");
            });
        }
  
        public override void OnRefresh()
        {
            RefreshTrophies();
            CheckRankChange();
        }
        
        public override void OnAppear()
        {
            RefreshTrophies();
            CheckRankChange();
        }

        private void CheckRankChange()
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            RankData rankData = dataProvider.GetRankData(playerData.rankId);
            UIDataContext.instance.SetValue("game.ui.player.trophies.rankIcon", rankData.rankIcon);

            // The rank state is considered only when the online HUD is enabled; the rank icon
            // above is set either way.
            if (playerData.enableOnlineHUD)
            {
                int cachedTotalTrophy = persistenceManager.GetNumPlayerTrophies();
                // Any difference between the cached and persisted totals triggers the rank state,
                // but never while a tutorial is active.
                if (Mathf.Abs(playerData.cachedTrophies - cachedTotalTrophy) > 0
                    && !TutorialSystem.IsTutorialActive())
                {
                    draneDex.ChangeState("on_enter_rank");
                }
            }
        }

        #endregion

        public override void OnDisappear()
        {
        }

        /// <summary>
        /// Soft currency can change when a treasury is healed or placed on the grid, so only those
        /// entities push the player's value to the bar.
        /// </summary>
        private void UpdateSCBar(Entity entity)
        {
            if (entity.gameObject.type.Equals(GameObjectType.TREASURY))
            {
                UIDataContext.SetAvailableSoftCurr(playerData.playerSoftCurrency);
                UIDataContext.UpdateAvailableSoftCurrState();
            }
        }
    }
}
