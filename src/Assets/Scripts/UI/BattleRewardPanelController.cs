/*
 * Runs the post-battle reward screen as a state machine driven by taps. ShowBattleResult is the
 * entry point. On a win it advances campaign progression and picks a reward; in every case it
 * reports the result remotely, picks start and end animator triggers from the rank change, and
 * fills the UI data keys for the rank icon, badge and xp. Each tap on the close button goes
 * through CollectReward, which grants items, optionally grants xp, plays the end trigger and
 * finally closes to camp and commits any rank change. The chosen reward, the mock flag and the
 * badge object persist between these calls and are cleared in OnDisappear.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using Entitas;
using UnityEngine.Events;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using BrataRen.Framework.Services;
using System;
using BrataRen.Framework.Services.GameBackend;

public class BattleRewardPanelController : IDraneDexController
{
    private DataProvider dataProvider;
    private DraneDex draneDex;
    private DraneDexPanelView panelView;
    private GameConfig gameConfig;
    private PersistenceManager persistenceManager;
    /// <summary>
    /// When true, rewards come from the two tutorial rewards in the game config and chest tracking
    /// is skipped; OnDisappear sets it back to false.
    /// </summary>
    public bool mock;
	/// <summary>
	/// Chosen once per showing: both choosers leave a non-null reward untouched, so it stays until
	/// OnDisappear clears it.
	/// </summary>
	private BattleReward reward;
    private ActionController actionController;
    private BattleController battleController;
	private BattleRemoteController battleRemoteController;
	private TopBarController topBarController;
    private bool trophyChange = false;
    /// <summary>
    /// Rank badge instantiated under smallBadgeContainer, kept so the next placement or OnDisappear
    /// can destroy it and leave at most one badge.
    /// </summary>
    private GameObject sideSmallRankBadge = null;

    public enum UIRewardStates
	{
		Win_ShowReward, Win_ShowXp, Lose, CloseAndUpdateRankData,
	}

    /// <summary>
    /// Counts tutorial rewards handed out in mock mode: 0 picks the first tutorial reward, any
    /// later value picks the second.
    /// </summary>
    private int tutorialRewardIndex = 0;
    private PlayerData playerData;
	private UIRewardStates currentState;
    /// <summary>
    /// Animator trigger names set by SelectStartEndAnimationSequence; the start one is fired in
    /// SetupRewardScreen and the end one in PlayEndAnimationSequence.
    /// </summary>
    private string startAnimationSequence;
	private string endAnimationSequence;
    
    public BattleRewardPanelController(ActionController actionController, BattleController battleController, BattleRemoteController battleRemoteController, PersistenceManager persistenceManager, TopBarController topBarController)
    {
        this.actionController = actionController;
        this.battleController = battleController;
		this.battleRemoteController = battleRemoteController;
        this.persistenceManager = persistenceManager;
        this.topBarController = topBarController;
        this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        this.panelView = draneDex.GetPanelView("battle_reward");
        this.panelView.AssignController(this);
        this.panelView.GetView<DraneDexButtonView>("bl_close").AddListener(this.CollectReward);
        this.gameConfig = dataProvider.GetGameConfig();
        this.playerData = dataProvider.GetData<PlayerData>("playerData");
    }

    /// <summary>
    /// Advances the screen one step per close tap. On a win where
    /// GetIsPre_1_29_0_BattleRewardsSystem returns true it takes two taps (items, then close);
    /// otherwise it takes three (items with xp, end animation, close). A loss closes on the first
    /// tap and never plays an end trigger.
    /// </summary>
    private void CollectReward()
    {
        if (currentState == UIRewardStates.Win_ShowReward)
        {
            GiveBattleRewards();
            if (dataProvider.GetIsPre_1_29_0_BattleRewardsSystem())
            {
                PlayEndAnimationSequence();
				currentState = UIRewardStates.CloseAndUpdateRankData;
            }
            else
            {
                // Hack to update the crap castle power entities
                UIDataContext.SetCastlePowerState(true);
                currentState = UIRewardStates.Win_ShowXp;
                ShowRewardXp();
                RewardXp();
            }
        }
        else if (currentState == UIRewardStates.Win_ShowXp)
        {
            PlayEndAnimationSequence();
            currentState = UIRewardStates.CloseAndUpdateRankData;
        }
        else if (currentState == UIRewardStates.CloseAndUpdateRankData)
        {
            CloseAndUpdateRankData();
        }
        else if (currentState == UIRewardStates.Lose)
        {
            CloseAndUpdateRankData();
        }
    }

    /// <summary>
    /// Switches systems to camp and the DraneDex state to game; CloseAndUpdateRankData calls this
    /// before it may switch on to the rank state.
    /// </summary>
    private void Close()
    {
        SystemsAdapter.SetCurrent("camp");
        draneDex.ChangeState("game");
    }

    private void PlayEndAnimationSequence()
    {
        DraneDexRectView rectView = panelView.GetView<DraneDexRectView>("battleResult");
		rectView.GetComponent<Animator>().SetTrigger(endAnimationSequence);

        Debug.Log("[REWARD SCREEN] playing " + endAnimationSequence + " animation");
        // Store trophies after the battle
        int numTrophies = persistenceManager.GetNumPlayerTrophies();
        // Stores the trophy count again at end-animation time, overwriting the value
        // SetupRewardScreen stored when the screen opened.
        UIDataContext.instance.SetValue("game.ui.player.trophies_after", numTrophies);
        trophyChange = true;
    }

    /// <summary>
    /// Compares the rank stored in playerData with the rank the current trophy count maps to.
    /// Example: a stored index of 3 and a current index of 4 give delta 1, so the triggers are
    /// victory then win_rank_up, with the new rank's badge. A current index of 2 with cantDrop
    /// false gives lose_rank_down. A current index of 2 with cantDrop true is treated as no change
    /// and uses the old rank.
    /// </summary>
    private void SelectStartEndAnimationSequence()
    {
        int numTrophies = persistenceManager.GetNumPlayerTrophies();
        PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
        RankData oldRank = dataProvider.GetRankData(playerData.rankId);
        RankData newRank = dataProvider.GetCurrentRank(numTrophies);

        RankData animationRank = null;
        int deltaRank = newRank.index - oldRank.index;
        if (deltaRank > 0) //deltaRank > 0, meaning the user is going up
        {
            animationRank = newRank;
            startAnimationSequence = "victory";
            endAnimationSequence = "win_rank_up";
        }
        else if (deltaRank < 0 && !oldRank.cantDrop) // deltaRank < 0, meaning the user is going down and the current rank is setup to be dropped
        {                                       
            animationRank = newRank;                    
            startAnimationSequence = "lose_rank_down";
        }
        else // No change in rank
        {
            animationRank = oldRank;

            // Reads the flag that ShowBattleResult sets just before calling this method, so that
            // call order must hold.
            bool wasBattleWon = UIDataContext.instance.GetValue<bool>("ui.popup.attack.battle.success");
            if (wasBattleWon)
            {
                startAnimationSequence = "victory";
                endAnimationSequence = "win_no_rank";
            }
            else
            {
                startAnimationSequence = "lose_no_rank";
            }
        }

        UIDataContext.instance.SetValue("game.ui.rank.rankIcon", animationRank.rankIcon);
        CleanupSideSmallBadge();
        sideSmallRankBadge = PositionObject(animationRank.rankSmallBadgePrefab, "smallBadgeContainer");
    }

    /// <summary>
    /// Commits a rank change only under the same conditions that SelectStartEndAnimationSequence
    /// animates as a change: any rise, or a fall when the old rank allows dropping.
    /// </summary>
    private void CloseAndUpdateRankData()
    {
        Close();

        PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
        int numTrophies = persistenceManager.GetNumPlayerTrophies();
        RankData oldRank = dataProvider.GetRankData(playerData.rankId);
        RankData newRank = dataProvider.GetCurrentRank(numTrophies);

        int rankDiff = newRank.index - oldRank.index;

        if (rankDiff > 0 || (rankDiff < 0 && !oldRank.cantDrop))
        {
            // Skips the whole update when playerData already holds the new rank id.
            if (newRank.rankId != playerData.rankId)
            {
                MultiplayerTracker.TrackRank((rankDiff > 0) ? "up" : "down", "battle", playerData.rankId, newRank.rankId);

                Debug.Log("[REWARD SCREEN] change rank from " + playerData.rankId + " to " + newRank.rankId);
                // One time rewards if the player hasn't passed by this rank before
                if (playerData.passedRanks.Contains(newRank.rankId) == false)
                {
                    // Recording the rank before running its action means the one-time reward fires
                    // at most once per rank.
                    playerData.passedRanks.Add(newRank.rankId);
                    actionController.HandleAction(newRank.oneTimeRewardAction, null, new Vector3(-9, 25, 0));
                }

                string oldRankId = playerData.rankId;
                playerData.rankId = newRank.rankId;

                // During a tutorial the rank id is still updated, but the rank panel is not shown.
                if (!TutorialSystem.IsTutorialActive())
                {
                    draneDex.ChangeState("rank");
                    RankPanelController.FocusOnRank(oldRankId, false, false);

                    if (rankDiff > 0)
                    {
                        RankPanelController.FocusOnRank(playerData.rankId, true, true);
                    }
                    else if (rankDiff < 0)
                    {
                        RankPanelController.FocusOnRank(playerData.rankId, true, false);
                    }
                }
            }
        }
    }

    private void CleanupSideSmallBadge()
    {
        if (sideSmallRankBadge != null)
        {
            UnityEngine.Object.Destroy(sideSmallRankBadge);
            sideSmallRankBadge = null;
        }
    }

    /// <summary>
    /// Loads the prefab at resourcesPath from Resources and parents the copy to the named view's
    /// RectTransform. Passing false keeps the prefab's local position, rotation and scale relative
    /// to the new parent instead of its world placement.
    /// </summary>
    private GameObject PositionObject(string resourcesPath, string viewId)
    {
        RectTransform rectTransform = panelView.GetView(viewId).GetComponent<RectTransform>();
        GameObject go = Resources.Load<GameObject>(resourcesPath);
        GameObject instantiatedGo = UnityEngine.Object.Instantiate(go) as GameObject;
        instantiatedGo.transform.SetParent(rectTransform, false);
        return instantiatedGo;
    }

    /// <summary>
    /// On a win, progression is raised by one before the reward is chosen, because ChooseRewards
    /// reads the level at progression minus one. For example, progression 4 becomes 5 and the
    /// reward comes from level 4's campaign data. The success flag must be set before
    /// SelectStartEndAnimationSequence reads it.
    /// </summary>
    public void ShowBattleResult(bool win)
    {
        if (win)
        {
            dataProvider.SetPlayerCampaignProgression(dataProvider.GetPlayerCampaignProgression() + 1);
            if (dataProvider.GetIsPre_1_29_0_BattleRewardsSystem())
            {
                ChooseRewards_1_29_0_Default();
            }
            else
            {
                ChooseRewards();
            }
            ShowBattleRewards();
        }

        UIDataContext.instance.SetValue("ui.popup.attack.battle.success", win);

		CallBattleRemote(win);

        SelectStartEndAnimationSequence();
		SetupRewardScreen(win);

		currentState = (win) ? UIRewardStates.Win_ShowReward : UIRewardStates.Lose;
    }

	/// <summary>
	/// Sends the outcome to the remote controller: the winner, the attacked member and star counts
	/// for both sides. It then sends a tracking event with the reward id and member id, using the
	/// text "null" when the reward or member is absent, plus the xp of the rank held before the
	/// battle.
	/// </summary>
	private void CallBattleRemote(bool win)
    {
        RankData oldRank = dataProvider.GetRankData(playerData.rankId);
        string playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
		battleRemoteController.StartBattleTracker(battleController);
		battleRemoteController.DoCombatEndAwards(battleController.GetWinner(), battleController.memberToAttack, battleController.GetStars(BattleSide.PLAYER), battleController.GetStars(BattleSide.ENEMY), battleController.GetTotalStars(BattleSide.PLAYER), battleController.GetTotalStars(BattleSide.ENEMY));
		battleRemoteController.TrackBattleEnd(reward != null ? reward.id : "null", win, playerId, battleController.memberToAttack != null ? battleController.memberToAttack.id : "null", oldRank.xpReward);
	}

    /// <summary>
    /// Fires the start trigger and shows the rank held before the battle; the badge placed by
    /// SelectStartEndAnimationSequence is destroyed and replaced with the old rank's badge. The xp
    /// label gets a plus sign, so an xpReward of 50 shows "+50xp", and the region state starts at
    /// "rewards".
    /// </summary>
    private void SetupRewardScreen(bool win)
    {
        DraneDexRectView rectView = panelView.GetView<DraneDexRectView>("battleResult");
		rectView.GetComponent<Animator>().SetTrigger(startAnimationSequence);

        int numTrophies = persistenceManager.GetNumPlayerTrophies();
        UIDataContext.instance.SetValue("game.ui.player.trophies_after", numTrophies);

        topBarController.RefreshTrophies();

        RankData oldRank = dataProvider.GetRankData(playerData.rankId);

        UIDataContext.instance.SetValue("game.ui.rank.rankIcon", oldRank.rankIcon);
        CleanupSideSmallBadge();
        sideSmallRankBadge = PositionObject(oldRank.rankSmallBadgePrefab, "smallBadgeContainer");

        UIDataContext.instance.SetValue("ui.popup.region.battle_reward.xp", string.Format("+{0}xp", oldRank.xpReward));
        UIDataContext.instance.SetValue("ui.popup.region.battle_reward.state", "rewards");
    }

    /// <summary>
    /// Grants the old rank's xp through an EXPERIENCE action built here, starting from the
    /// experienceText view's position; a rank whose xpReward is zero or negative grants nothing.
    /// </summary>
    private void RewardXp()
    {
        RankData oldRank = dataProvider.GetRankData(playerData.rankId);
        if (oldRank.xpReward > 0)
        {
            ActionData xpReward = new ActionData();
            xpReward.id = "exp_build_reward";
            xpReward.resultCount = oldRank.xpReward;
            xpReward.type = ActionType.EXPERIENCE;
            xpReward.destroyTrigger = false;
            actionController.HandleAction(xpReward, null, panelView.GetView<DraneDexRectView>("experienceText").transform.position);
        }
    }

    private void ShowRewardXp()
    {
        UIDataContext.instance.SetValue("ui.popup.region.battle_reward.state", "xp");
    }

    /// <summary>
    /// Keeps an existing reward. In mock mode it alternates tutorial rewards by tutorialRewardIndex
    /// and sets the chosen config object's id to tutorial_reward; otherwise it asks the data
    /// provider for a weighted battle reward.
    /// </summary>
    private void ChooseRewards_1_29_0_Default()
    {
        if (reward == null)
        {
            if (mock)
            {
                reward = tutorialRewardIndex == 0 ? gameConfig.tutorialBattleFirstReward : gameConfig.tutorialBattleSecondReward;
                reward.id = "tutorial_reward";
                tutorialRewardIndex++;
            }
            else
            {
                reward = dataProvider.GetWeightedBattleReward();
            }
        }
    }

    /// <summary>
    /// Prefers the reward defined on the campaign level just finished; a missing level, or a null
    /// or empty rewardAction list, falls back to the weighted battle reward.
    /// </summary>
    private void ChooseRewards()
    {
        if (reward == null)
        {
            int currentProgression = dataProvider.GetPlayerCampaignProgression();
            CampaignData lastFinishedCampaignData = dataProvider.GetCampaignDataForLevel(currentProgression - 1);
            if (lastFinishedCampaignData != null && lastFinishedCampaignData.rewardAction != null && lastFinishedCampaignData.rewardAction.Count > 0)
            {
                BattleReward campaignReward = new BattleReward();
                campaignReward.displayObject = lastFinishedCampaignData.displayObject;
                campaignReward.rewardAction = lastFinishedCampaignData.rewardAction;
                reward = campaignReward;
            }
            else
            {
                reward = dataProvider.GetWeightedBattleReward();
            }
        }
    }

    /// <summary>
    /// Writes the image and display name of each known reward object under numbered keys. Ids with
    /// no object data are skipped without using up an index, so the slots stay contiguous: ids a,
    /// unknown, b fill slots 0 and 1. The comma-separated list of slot keys is rebuilt after each
    /// id, so its final value covers every filled slot.
    /// </summary>
    private void ShowBattleRewards()
    {
        int i = 0;
        foreach (String rewardId in reward.displayObject)
        {
            ObjectDataVO objectDataVO = dataProvider.GetObject(rewardId);

            if (objectDataVO != null)
            {
                string baseViewPath = "ui.popup.region.battle_reward_item." + i;

                string imageViewPath = baseViewPath + ".image";
                string descriptionViewPath = baseViewPath + ".description";

                UIDataContext.instance.SetValue(imageViewPath, objectDataVO.imagePath);
                UIDataContext.instance.SetValue(descriptionViewPath, objectDataVO.displayName);

                i++;
            }

            string rewardIds = UIDataContext.BuildCommaSeparatedList("ui.popup.region.battle_reward_item", i);
            UIDataContext.instance.SetValue("ui.popup.region.battle_rewards", rewardIds);
        }
    }

    /// <summary>
    /// Reads displayObject and rewardAction as parallel lists: entry i of rewardAction is the
    /// action that grants object i. Outside mock mode, chests and timed chests with a positive
    /// HCunlockCost are tracked as received from a victory.
    /// </summary>
    private void GiveBattleRewards()
    {
        for (int i = 0; i < reward.displayObject.Count; i++)
        {
            string id = reward.displayObject[i];
            string rewardAction = reward.rewardAction[i];

            actionController.HandleAction(rewardAction, null, new Vector3(-9, 25, 0));
            ObjectDataVO objectData = dataProvider.GetObject(id);

            if (!this.mock)
            {
                // Track chest reward
                if (objectData.objectType.Equals(GameObjectType.CHEST) && objectData.HCunlockCost > 0)
                {
                    GameTracker.TrackChest("premium", "received", objectData.id, "victory");
                }
                else if (objectData.objectType.Equals(GameObjectType.TIME_CHEST) && objectData.HCunlockCost > 0)
                {
                    GameTracker.TrackChest("timed_bundle", "received", objectData.id, "victory");
                }
            }
        }
    }

    public override void OnRefresh()
    {
    }

    public override void OnAppear()
    {
    }

    /// <summary>
    /// Resets the state kept for one showing, so the next ShowBattleResult chooses a fresh reward
    /// and places a new badge.
    /// </summary>
    public override void OnDisappear()
    {
        this.mock = false;
        this.reward = null;
        this.trophyChange = false;
        CleanupSideSmallBadge();
    }
}
