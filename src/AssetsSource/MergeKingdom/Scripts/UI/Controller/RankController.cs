/*
 * Drives the rank panel: a horizontally scrolled strip of per-rank reward items, a timeline of
 * rank icons and a header for the focused rank. OnAppear writes every rank's data into
 * UIDataContext under "game.ui.ranks_item.*" and "game.ui.rankTimeline_item.*". FocusOnRank later
 * finds a child view by reading back the "<ContextPath>.id" value written there, scrolls to it and
 * refreshes the header, the arrows and the timeline highlight. The left and right buttons step
 * focusedRankId by rank index. OnDisappear destroys the badge objects and puts the strip back at
 * its starting position, and OnRefresh runs that teardown followed by OnAppear.
 */
using System.Collections.Generic;
using BrataRen.Framework;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Controller
{
    public class RankPanelController : IDraneDexController
    {
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private DataProvider dataProvider;
        private PlayerData playerData;
        private ObjectFactory objectFactory;
        /// <summary>
        /// Set by the constructor so that the static FocusOnRank can reach the panel's views and
        /// state. It holds whichever controller was constructed last.
        /// </summary>
        private static RankPanelController instance = null;
        private PersistenceManager persistenceManager;
        private GameObject headerBigRankBadge;
        private GameObject sideSmallRankBadge;
        /// <summary>
        /// Local position of "ranksContainer" at construction, before any scrolling. Scroll targets
        /// are measured from it and OnDisappear restores it.
        /// </summary>
        private Vector3 rankInitPos;

        /// <summary>
        /// Empty until FocusOnRank finds a matching child. The arrow handlers and the header,
        /// button and timeline updates all look up rank data by this id, so they depend on
        /// FocusOnRank having run first.
        /// </summary>
        private string focusedRankId = string.Empty;

        public RankPanelController(PersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            playerData = dataProvider.GetData<PlayerData>("playerData");
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("rank");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
            panelView.GetView<DraneDexButtonView>("left").button.onClick.AddListener(ScrollToLeft);
            panelView.GetView<DraneDexButtonView>("right").button.onClick.AddListener(ScrollToRight);
            instance = this;

            // Read here, before any tween has moved the container, so that rankInitPos is the
            // unscrolled origin.
            MonoBehaviour ranksView = panelView.GetView("ranksContainer");
            rankInitPos = ranksView.transform.localPosition;
        }

        private void Close()
        {
            draneDex.ChangeState("game");
        }

        /// <summary>
        /// Takes the rank whose index is one below the focused one. At the first rank the lookup
        /// returns null and the click does nothing. ScrollToRight mirrors this with index + 1.
        /// </summary>
        private void ScrollToLeft()
        {
            RankData currentRank = dataProvider.GetRankData(focusedRankId);
            RankData leftRank = dataProvider.GetRankDataByIndex(currentRank.index - 1);
            if (leftRank != null)
            {
                FocusOnRank(leftRank.rankId, true);
            }
        }

        private void ScrollToRight()
        {
            RankData currentRank = dataProvider.GetRankData(focusedRankId);
            RankData rightRank = dataProvider.GetRankDataByIndex(currentRank.index + 1);
            if (rightRank != null)
            {
                FocusOnRank(rightRank.rankId, true);
            }
        }

        /// <summary>
        /// OnDisappear destroys both badges and resets the scroll position. OnAppear then
        /// re-creates the side badge and rewrites all rank data, so a refresh reflects the player's
        /// current rank.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        /// <summary>
        /// Callable without a controller reference, for example by the HUD's rank button right
        /// after switching to the "rank" state. The default is to jump with no tween and no unlock
        /// effects.
        /// </summary>
        public static void FocusOnRank(string rankId, bool animate = false, bool playUnlockAnimation = false)
        {
            MonoBehaviour ranksView = instance.panelView.GetView("ranksContainer");
            // Stops any scroll tween still running on the container so that it cannot keep moving
            // the strip after the new target is set.
            LeanTween.cancel(ranksView.gameObject);
            // The children and their widths are read when this delayed callback runs, not at call
            // time.
            MergeKingdomUtils.DelayedCall(Time.deltaTime, () =>
            {
                float spacing = ranksView.GetComponent<HorizontalLayoutGroup>().spacing;
                int rankIndex = 0;
                float scrollMovedWidth = 0f;
                // Walks the children in layout order, summing the widths of the items before the
                // target. If no child's bound id equals rankId, nothing moves and the focus and
                // header stay as they were.
                foreach (Transform rankParentReward in ranksView.transform)
                {
                    ListItemComponentBinding itemComponent = rankParentReward.GetComponent<ListItemComponentBinding>();
                    string addr = itemComponent.ContextPath + ".id";
                    string outRankId = UIDataContext.instance.GetValue<string>(addr);
                    if (outRankId == rankId)
                    {
                        instance.focusedRankId = rankId;

                        // Example: spacing 20, two earlier items 300 wide each, target third:
                        // scrollMovedWidth is 600 and rankIndex is 2, so scrollPosition = 600 + 2
                        // * 20 = 640. With rankInitPos.x at 0, destX is -640, which shifts the
                        // strip left until the target sits where the first item started.
                        float scrollPosition = scrollMovedWidth + (rankIndex * spacing);
                        float destX = instance.rankInitPos.x - scrollPosition;
                        Vector3 destPos = new Vector3(destX, ranksView.transform.localPosition.y, ranksView.transform.localPosition.z);
                        if (!animate)
                        {
                            ranksView.transform.localPosition = destPos;
                            if (playUnlockAnimation)
                            {
                                instance.PlayUnlockAnimation(rankParentReward);
                            }
                        }
                        else
                        {
                            // The unlock effects wait for the 0.5 second move to finish, so they
                            // play on the item once it has arrived.
                            LeanTween.moveLocal(ranksView.gameObject, destPos, 0.5f).setOnComplete(() =>
                            {
                                if (playUnlockAnimation)
                                {
                                    instance.PlayUnlockAnimation(rankParentReward);
                                }
                            }).setEase(LeanTweenType.easeInOutQuad);
                        }

                        // These run immediately, even while the tween is still moving, because
                        // they depend only on focusedRankId.
                        instance.UpdateRankHeader();
                        instance.UpdateNavigationButtons();
                        instance.UpdateFocusRankTimeline();
                        break;
                    }
                    // Only items before the target reach this line, because the match breaks out
                    // of the loop first.
                    scrollMovedWidth += rankParentReward.GetComponent<RectTransform>().GetWidth();
                    rankIndex++;
                }
            });
        }

        /// <summary>
        /// Fires the panel Animator's "unlock" trigger if there is an Animator. It then spawns one
        /// particle effect at each child of the rank item, choosing the effect path by child
        /// position from the rank's rewardUnlockVFX list.
        /// </summary>
        private void PlayUnlockAnimation(Transform rankParentReward)
        {
            Animator objAnimator = panelView.GetComponent<Animator>();
            if (objAnimator != null)
            {
                objAnimator.SetTrigger("unlock");
            }

            ListItemComponentBinding itemComponent = rankParentReward.GetComponent<ListItemComponentBinding>();
            string addr = itemComponent.ContextPath + ".id";
            string rankId = UIDataContext.instance.GetValue<string>(addr);
            RankData rankData = dataProvider.GetRankData(rankId);

            // Child i uses rewardUnlockVFX[i], so the list needs at least as many entries as the
            // item has children.
            for (int rewardIndex = 0; rewardIndex < rankParentReward.childCount; rewardIndex++)
            {
                Transform child = rankParentReward.GetChild(rewardIndex);
                string particlePath = rankData.rewardUnlockVFX[rewardIndex];
                objectFactory.CreateParticleFX(particlePath, child.transform.position);
            }
        }

        /// <summary>
        /// Publishes whether a neighbouring rank exists on each side, so the arrows can reflect
        /// that. For example, at index 0 the left flag is false because GetRankDataByIndex(-1)
        /// returns null.
        /// </summary>
        private void UpdateNavigationButtons()
        {
            RankData focusedRankData = instance.dataProvider.GetRankData(instance.focusedRankId);
            bool right = instance.dataProvider.GetRankDataByIndex(focusedRankData.index + 1) != null;
            bool left = instance.dataProvider.GetRankDataByIndex(focusedRankData.index - 1) != null;
            UIDataContext.instance.SetValue("game.ui.right", right, false);
            UIDataContext.instance.SetValue("game.ui.left", left, false);
        }

        private void UpdateFocusRankTimeline()
        {
            MonoBehaviour rankTimelineView = panelView.GetView("rankTimeline");

            // Every entry is reset to normal size first, so the previously focused icon loses its
            // enlargement even if the new id matches nothing.
            foreach (Transform rankChild in rankTimelineView.transform)
            {
                rankChild.localScale = Vector3.one;
            }

            foreach (Transform rankParentInTimeline in rankTimelineView.transform)
            {
                ListItemComponentBinding itemComponent = rankParentInTimeline.GetComponent<ListItemComponentBinding>();
                string addr = itemComponent.ContextPath + ".id";
                string rankId = UIDataContext.instance.GetValue<string>(addr);
                if (rankId == focusedRankId)
                {
                    rankParentInTimeline.localScale = Vector3.one * 1.5f;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the header for the focused rank: the big badge object, the icon, the title, the
        /// locked/unlocked state and the trophy threshold. It compares the focused rank's index
        /// with the player's current rank index.
        /// </summary>
        private void UpdateRankHeader()
        {
            // The previous badge is destroyed before a new one is made, so the header never shows
            // more than one big badge.
            if (headerBigRankBadge != null)
            {
                GameObject.Destroy(headerBigRankBadge);
                headerBigRankBadge = null;
            }

            RankData focusedRankData = dataProvider.GetRankData(focusedRankId);
            RankData playerRankData = dataProvider.GetRankData(playerData.rankId);

            headerBigRankBadge = PositionObject(focusedRankData.rankBigBadgePrefab, "bigBadgeContainer");

            UIDataContext.instance.SetValue("game.ui.rank.selectedRankIcon", focusedRankData.rankIcon, false);
            UIDataContext.instance.SetValue("game.ui.rank.title", focusedRankData.displayName, false);

            UIDataContext.instance.SetValue("game.ui.rank.header.state", ((focusedRankData.index > playerRankData.index) ? "unlocked" : "locked"), false);
            UIDataContext.instance.SetValue("game.ui.rank.header.state", ((focusedRankData.index <= playerRankData.index) ? "unlocked" : "locked"), false);

            // The shown threshold belongs to the rank before the focused one. For example,
            // focusing index 3 shows rank 2's maxTrophyLevel. The first rank has no predecessor
            // and shows an empty string.
            RankData prevRankData = dataProvider.GetRankDataByIndex(focusedRankData.index - 1);
            UIDataContext.instance.SetValue("game.ui.rank.selectedMaxTrophies", (prevRankData != null ? prevRankData.maxTrophyLevel.ToString() : string.Empty), false);

        }

        /// <summary>
        /// Fills the side area with the player's own rank icon and trophy count, then rebuilds both
        /// bound lists from the full rank table.
        /// </summary>
        public override void OnAppear()
        {
            RankData rankData = dataProvider.GetRankData(playerData.rankId);
            int trophyCount = persistenceManager.GetNumPlayerTrophies();

            UIDataContext.instance.SetValue("game.ui.rank.rankIcon", rankData.rankIcon, false);
            UIDataContext.instance.SetValue("game.ui.rank.sideTrophyCount", trophyCount, false);

            // A new badge is created on every appear. OnDisappear is what destroys it, so appear
            // and disappear calls need to stay paired, as OnRefresh keeps them.
            sideSmallRankBadge = PositionObject(rankData.rankSmallBadgePrefab, "smallBadgeContainer");

            BuildRankRewardList();
            BuildRankTimeline();
        }

        /// <summary>
        /// Loads a prefab from Resources and instantiates it under the given view. The caller owns
        /// the returned object and must destroy it.
        /// </summary>
        private GameObject PositionObject(string resourcesPath, string viewId)
        {
            MonoBehaviour smallBadgeView = panelView.GetView(viewId);
            RectTransform smallBadgeRect = smallBadgeView.GetComponent<RectTransform>();
            GameObject smallBadgePrefab = Resources.Load<GameObject>(resourcesPath);
            GameObject smallBadgeObject = GameObject.Instantiate(smallBadgePrefab);
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // new parent instead of preserving its world pose.
            smallBadgeObject.transform.SetParent(smallBadgeRect, false);
            return smallBadgeObject;
        }

        /// <summary>
        /// Writes one bound item per rank, keyed by rank.index, each with its own nested reward
        /// list.
        /// </summary>
        private void BuildRankRewardList()
        {
            RankData rankData = dataProvider.GetRankData(playerData.rankId);
            List<RankData> rankList = dataProvider.GetData<RankDataRoot>("rank_data").root;
            foreach (RankData rank in rankList)
            {
                string rankPath = "game.ui.ranks_item." + rank.index;
                // FocusOnRank and PlayUnlockAnimation find a rank's view by reading this id back
                // through the item's ContextPath.
                UIDataContext.instance.SetValue(rankPath + ".id", rank.rankId, false);
                string rewardsPath = rankPath + ".rewards";
                string rewardItemsPath = rankPath + ".rewards_item";
                int rewardCount = 0;
                // rewardTitle and rewardDescription are read at the same index i as rewardIcon, so
                // both need at least rewardIcon.Count entries.
                for (int i = 0; i < rank.rewardIcon.Count; i++)
                {
                    string rewardItemPath = rewardItemsPath + "." + rewardCount;
                    string iconPath = rewardItemPath + ".image";
                    string titlePath = rewardItemPath + ".title";
                    string descriptionPath = rewardItemPath + ".description";
                    string statePath = rewardItemPath + ".state";
                    UIDataContext.instance.SetValue(iconPath, rank.rewardIcon[i], false);
                    UIDataContext.instance.SetValue(titlePath, rank.rewardTitle[i], false);
                    UIDataContext.instance.SetValue(descriptionPath, rank.rewardDescription[i], false);
                    // A rank's rewards show as unlocked when its index is at or below the player's
                    // rank index. For example, with the player at index 2, ranks 0 to 2 are
                    // unlocked and 3 onward are locked.
                    UIDataContext.instance.SetValue(statePath, ((rank.index <= rankData.index) ? "unlocked" : "locked"), false);
                    rewardCount++;
                }

                string equalRewardByState = UIDataContext.BuildCommaSeparatedList(rewardItemsPath, rewardCount);
                UIDataContext.instance.SetValue(rewardsPath, equalRewardByState, false);
            }
            // Items are keyed by rank.index, while the list length is rankList.Count. The two line
            // up only when the rank indices cover the same range as the list positions.
            string equalByState = UIDataContext.BuildCommaSeparatedList("game.ui.ranks_item", rankList.Count);

            UIDataContext.instance.SetValue("game.ui.ranks", equalByState, false);

        }


        /// <summary>
        /// Fills the timeline items with the same index keying and the same locked/unlocked rule as
        /// the reward list, adding the icon and a current-rank flag.
        /// </summary>
        private void BuildRankTimeline()
        {
            RankData rankData = dataProvider.GetRankData(playerData.rankId);
            List<RankData> rankList = dataProvider.GetData<RankDataRoot>("rank_data").root;
            foreach (RankData rank in rankList)
            {
                string rankPath = "game.ui.rankTimeline_item." + rank.index;
                UIDataContext.instance.SetValue(rankPath + ".id", rank.rankId, false);
                UIDataContext.instance.SetValue(rankPath + ".rankIcon", rank.rankIcon, false);
                // True for exactly the entry whose id equals the player's rankId.
                UIDataContext.instance.SetValue(rankPath + ".currentRank", (rank.rankId == playerData.rankId), false);
                UIDataContext.instance.SetValue(rankPath + ".state", ((rank.index <= rankData.index) ? "unlocked" : "locked"), false);
            }
            string equalByState = UIDataContext.BuildCommaSeparatedList("game.ui.rankTimeline_item", rankList.Count);
            UIDataContext.instance.SetValue("game.ui.rankTimeline", equalByState, false);
        }

        /// <summary>
        /// Releases both instantiated badges and clears the references, so a later OnAppear or
        /// UpdateRankHeader starts without stale objects.
        /// </summary>
        public override void OnDisappear()
        {
            if (sideSmallRankBadge != null)
            {
                GameObject.Destroy(sideSmallRankBadge);
                sideSmallRankBadge = null;
            }
            if (headerBigRankBadge != null)
            {
                GameObject.Destroy(headerBigRankBadge);
                headerBigRankBadge = null;
            }

            // Puts the strip back at its unscrolled origin, so the next FocusOnRank measures from
            // a known position.
            MonoBehaviour ranksView = panelView.GetView("ranksContainer");
            ranksView.transform.localPosition = rankInitPos;
        }


    }
}
