/*
 * Drives the dungeon campaign team-selection panel. It writes UIDataContext paths that the panel's
 * bindings read: the player's team of up to five heroes, a bench of the other heroes, a boss
 * timeline around the current floor and a difficulty gauge. It also launches the battle. OnAppear
 * runs in a fixed order: UpdateTeamLineup prunes dead heroes, auto-fills the team and caches the
 * sorted hero lists that DisplayAvailableHeroes reads. SetupBossTimeline then stores the boss
 * power that DisplayTeam's gauge compares with the team power. Hero cards in both lists use a
 * two-click select-then-swap flow that edits playerData's team list directly, and Execute
 * refreshes the daily timer text only while DraneDex is in the "dungeon_campaign" state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.DataBinding.UnityComponents;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.Controllers
{
	public class DungeonCampaignPanelController : IDraneDexController, IExecuteSystem
	{
		/// <summary>
		/// Service references resolved once in the constructor and reused by every refresh.
		/// </summary>
		private DataProvider dataProvider;

		private DraneDex draneDex;

		private PlayerData playerData;

		private GameConfig gameConfig;

		private WorldController worldController;

		private DraneDexPanelView panelView;

		private Button startCampaignButton;

		/// <summary>
		/// Id of the hero picked by a first click and waiting for a second click to swap with;
		/// empty means no pending selection, and it is cleared by OnDisappear and after every swap
		/// attempt.
		/// </summary>
		private string selectedHeroId;

		private BattleController battleController;

		/// <summary>
		/// Heroes with HP above zero, keyed by entity with their hero power, ordered strongest
		/// first; built by UpdateTeamLineup and null until OnAppear has run once.
		/// </summary>
		private IOrderedEnumerable<KeyValuePair<Entity, int>> sortedAvailableHeroes;

		/// <summary>
		/// Heroes with zero HP, ordered the same way; listed after the alive bench heroes.
		/// </summary>
		private IOrderedEnumerable<KeyValuePair<Entity, int>> sortedDeadHeroes;

		/// <summary>
		/// Sum of the displayed team members' power, recomputed by DisplayTeam and used as the
		/// gauge's baseline.
		/// </summary>
		private int teamHeroPower;

		/// <summary>
		/// Recommended power of the current floor, set by SetupBossTimeline only when that floor's
		/// data exists; otherwise the previous value is kept.
		/// </summary>
		private int bossHeroPower;

		private Animator panelContainerAnimator;

		/// <summary>
		/// When false, clicks on team and bench cards are ignored, so the lineup cannot be edited.
		/// </summary>
		public bool enableTeamLineup = true;

		/// <summary>
		/// Consumed by SetupBossTimeline: plays the "BossWin" trigger at most once and is then
		/// reset.
		/// </summary>
		public bool triggerBossWinAnimation;

		/// <summary>
		/// Binds this controller to the "dungeon_campaign_panel" view and wires its buttons; the
		/// view must already be registered with DraneDex because its subviews are looked up
		/// immediately.
		/// </summary>
		public DungeonCampaignPanelController(BattleController battleController)
			: base()
		{
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			playerData = dataProvider.GetData<PlayerData>("playerData", null);
			gameConfig = dataProvider.GetGameConfig();
			this.battleController = battleController;
			panelView = draneDex.GetPanelView("dungeon_campaign_panel");
			panelView.AssignController(this);
			panelContainerAnimator = panelView.GetView<DraneDexRectView>("panelContainer").GetComponent<Animator>();
			panelView.GetView<DraneDexButtonView>("open_daily_chest").button.onClick.AddListener(OpenDailyRewardPanel);
			panelView.GetView<DraneDexButtonView>("levelLoot").button.onClick.AddListener(OpenLevelRewardPanel);
			startCampaignButton = panelView.GetView<DraneDexButtonView>("start_campaign").button;
			startCampaignButton.onClick.AddListener(delegate
			{
				// The start handler rereads the current floor on each click, so it always targets
				// the floor the player is on now; an unknown floor makes the click do nothing.
				int currPlayerDungeonCampaignLevel = dataProvider.GetCurrPlayerDungeonCampaignLevel();
				DungeonCampaignData dungeonDataByLevel = dataProvider.GetDungeonDataByLevel(currPlayerDungeonCampaignLevel);
				if (dungeonDataByLevel != null)
				{
					TutorialSystem.Notify("move_next");
					MemberAttackDetails memberAttackDetails = new MemberAttackDetails();
					memberAttackDetails.SetDungeonData(dungeonDataByLevel);
					memberAttackDetails.id = "JerkMonster!";
					// Picks a random battle name; Random.Range with ints excludes the upper bound,
					// so any index from 0 to Length-1 is valid.
					memberAttackDetails.displayName = gameConfig.battleNames[UnityEngine.Random.Range(0, gameConfig.battleNames.Length)];
					memberAttackDetails.difficultyMod = 1f;
					memberAttackDetails.isAI = false;
					this.battleController.memberToAttack = memberAttackDetails;
					PlayerData data = dataProvider.GetData<PlayerData>("playerData", null);
					string text = "dungeon_battle_start.hero_image.";
					// Fills exactly three image slots for the start panel; a slot with no team
					// hero gets a null image path so an earlier image does not linger.
					for (int i = 0; i < 3; i++)
					{
						ObjectDataVO objectDataVO = null;
						string empty = text + i;
						if (data.playerDungeonCampaignData.dungeonTeamHeroes.Count > i)
						{
							string objectId = data.playerDungeonCampaignData.dungeonTeamHeroes[i];
							empty = text + i;
							objectDataVO = dataProvider.GetObject(objectId);
						}
						UIDataContext.instance.SetValue(empty, objectDataVO?.imagePath);
					}
					// The boss shown is the floor's first unit, the same unit used for the boss
					// timeline.
					UIDataContext.instance.SetValue("dungeon_battle_start.enemy_image", dataProvider.GetBossCombatData(dungeonDataByLevel.units[0]).bossImage);
					UIDataContext.instance.SetValue("dungeon_battle_start.boss_stars", dataProvider.GetBossCombatData(dungeonDataByLevel.units[0]).initialStarLevel);
					draneDex.OpenPanelView("dungeon_battle_start", true);
					// The state change to "dungeon_battle" happens one second in, while the start
					// panel stays open until two seconds, so the panel covers the transition.
					MergeKingdomUtils.DelayedCall(1f, delegate
					{
						draneDex.ChangeState("dungeon_battle");
					});
					MergeKingdomUtils.DelayedCall(2f, delegate
					{
						draneDex.ClosePanelView("dungeon_battle_start");
					});
				}
			});
			panelView.GetView<DraneDexButtonView>("close").AddListener(Close);
			SetupSelectionButton();
		}

		private void OpenDailyRewardPanel()
		{
			draneDex.OpenPanelView("dungeon_daily_reward_panel", false);
		}

		private void OpenLevelRewardPanel()
		{
			draneDex.OpenPanelView("dungeon_level_reward_panel", false);
		}

		public void Close()
		{
			draneDex.ChangeState("game");
		}

		/// <summary>
		/// Refresh is a full rebuild: clearing the pending selection first keeps OnAppear from
		/// redrawing a stale "selected" mark.
		/// </summary>
		public override void OnRefresh()
		{
			OnDisappear();
			OnAppear();
		}

		/// <summary>
		/// Order matters: UpdateTeamLineup must precede DisplayAvailableHeroes, which enumerates
		/// the sorted lists it builds, and SetupBossTimeline must precede DisplayTeam so
		/// UpdateDifficultyGauge compares against the current floor's bossHeroPower.
		/// </summary>
		public override void OnAppear()
		{
			UpdateTeamLineup();
			DisplayAvailableHeroes();
			SetupBossTimeline();
			DisplayTeam();
			SetAvailableTeamState(false);
			UpdateDungeonFloor();
		}

		public override void OnDisappear()
		{
			selectedHeroId = string.Empty;
		}

		/// <summary>
		/// Both lists get the same click logic, attached again each time a binding creates its
		/// items. RemoveAllListeners first leaves each button with a single handler from here, even
		/// when items are recreated.
		/// </summary>
		private void SetupSelectionButton()
		{
			ListComponentBinding teamContentBinding = panelView.GetView<DraneDexRectView>("teamContent").GetComponent<ListComponentBinding>();
			teamContentBinding.OnListItemsCreatedEvent += delegate
			{
				TeamSelectionItemBindingComponent[] componentsInChildren = teamContentBinding.GetComponentsInChildren<TeamSelectionItemBindingComponent>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					TeamSelectionItemBindingComponent listItem = componentsInChildren[i];
					listItem.selectButton.onClick.RemoveAllListeners();
					listItem.selectButton.onClick.AddListener(delegate
					{
						if (enableTeamLineup)
						{
							// The card's id is whatever DisplayTeam or
							// SetupHeroCardForAvailableHero wrote for that item; empty slots were
							// written with an empty id.
							string value2 = UIDataContext.instance.GetValue<string>(listItem.ContextPath + ".id");
							if (!string.IsNullOrEmpty(value2))
							{
								// First click on a hero: remember it, highlight the card and
								// switch the panel into swap mode.
								if (string.IsNullOrEmpty(selectedHeroId))
								{
									selectedHeroId = value2;
									UIDataContext.instance.SetValue(listItem.ContextPath + ".selected", true);
									SetAvailableTeamState(true);
								}
								else
								{
									// Second click: swap or replace, then redraw both lists from
									// playerData and leave swap mode.
									SwirchSelectedHeroWith(value2);
									DisplayTeam();
									DisplayAvailableHeroes();
									SetAvailableTeamState(false);
								}
							}
							else
							{
								// Clicking an empty slot only toggles swap mode; selectedHeroId is
								// left as it is.
								bool value3 = UIDataContext.instance.GetValue<bool>("game.ui.dungeon_team.selected_hero");
								SetAvailableTeamState(!value3);
							}
						}
					});
				}
			};
			ListComponentBinding availableHeroContentBinding = panelView.GetView<DraneDexRectView>("availableHeroContent").GetComponent<ListComponentBinding>();
			availableHeroContentBinding.OnListItemsCreatedEvent += delegate
			{
				TeamSelectionItemBindingComponent[] componentsInChildren = availableHeroContentBinding.GetComponentsInChildren<TeamSelectionItemBindingComponent>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					TeamSelectionItemBindingComponent listItem = componentsInChildren[i];
					listItem.selectButton.onClick.RemoveAllListeners();
					listItem.selectButton.onClick.AddListener(delegate
					{
						if (enableTeamLineup)
						{
							string value2 = UIDataContext.instance.GetValue<string>(listItem.ContextPath + ".id");
							if (!string.IsNullOrEmpty(value2))
							{
								if (string.IsNullOrEmpty(selectedHeroId))
								{
									selectedHeroId = value2;
									UIDataContext.instance.SetValue(listItem.ContextPath + ".selected", true);
									SetAvailableTeamState(true);
								}
								else
								{
									SwirchSelectedHeroWith(value2);
									DisplayTeam();
									DisplayAvailableHeroes();
									SetAvailableTeamState(false);
								}
							}
							else
							{
								bool value3 = UIDataContext.instance.GetValue<bool>("game.ui.dungeon_team.selected_hero");
								SetAvailableTeamState(!value3);
							}
						}
					});
				}
			};
		}

		/// <summary>
		/// Resolves the second click against the pending selection. Clicking the same hero again
		/// just deselects it. If both heroes are in the team their positions are exchanged.
		/// Otherwise the first team entry matching either id is replaced by the other id. For
		/// example, with team [A,B,C], selecting bench hero D then B gives [A,D,C]. If neither hero
		/// is in the team, nothing changes.
		/// </summary>
		private void SwirchSelectedHeroWith(string switchWithHeroId)
		{
			if (!string.IsNullOrEmpty(selectedHeroId) && switchWithHeroId != selectedHeroId)
			{
				bool num = playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(switchWithHeroId) && playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(selectedHeroId);
				if (num)
				{
					int index = playerData.playerDungeonCampaignData.dungeonTeamHeroes.IndexOf(selectedHeroId);
					int index2 = playerData.playerDungeonCampaignData.dungeonTeamHeroes.IndexOf(switchWithHeroId);
					string value = playerData.playerDungeonCampaignData.dungeonTeamHeroes[index];
					playerData.playerDungeonCampaignData.dungeonTeamHeroes[index] = playerData.playerDungeonCampaignData.dungeonTeamHeroes[index2];
					playerData.playerDungeonCampaignData.dungeonTeamHeroes[index2] = value;
				}
				else
				{
					// The loop stops at the first match, so only the team member is swapped out
					// for the bench hero.
					for (int i = 0; i < playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count; i++)
					{
						if (string.Equals(playerData.playerDungeonCampaignData.dungeonTeamHeroes[i], selectedHeroId))
						{
							playerData.playerDungeonCampaignData.dungeonTeamHeroes[i] = switchWithHeroId;
							break;
						}
						if (string.Equals(playerData.playerDungeonCampaignData.dungeonTeamHeroes[i], switchWithHeroId))
						{
							playerData.playerDungeonCampaignData.dungeonTeamHeroes[i] = selectedHeroId;
							break;
						}
					}
				}
			}
			selectedHeroId = string.Empty;
		}

		/// <summary>
		/// Positions 0 to 2 are the front line and 3 and 4 are reserves; any other position gets an
		/// empty label.
		/// </summary>
		private string GetTeamLineUpText(int position)
		{
			switch (position)
			{
			case 0:
				return "1st";
			case 1:
				return "2nd";
			case 2:
				return "3rd";
			case 3:
				return "Res";
			case 4:
				return "Res";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Rebuilds the team slots and sums power and mana. Positions are walked from 4 down to 0,
		/// so UI item 0 is the last reserve and the last item is position 0. For example, team
		/// [A,B] yields items: Res (empty), Res (empty), 3rd (empty), 2nd B, 1st A.
		/// </summary>
		private void DisplayTeam()
		{
			teamHeroPower = 0;
			// Total mana cost of the counted heroes, averaged later over num3, the number of
			// assigned heroes actually written.
			float num = 0f;
			List<Entity> list = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel)).ToList();
			int num2 = 0;
			int num3 = 0;
			// num2 counts UI items written; a team id whose entity is not found writes no item and
			// does not advance num2, so the list can be shorter than five.
			for (int num4 = 4; num4 >= 0; num4--)
			{
				if (playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count - 1 >= num4)
				{
					string teamHero = playerData.playerDungeonCampaignData.dungeonTeamHeroes[num4];
					Entity entity = list.Find((Entity e) => string.Equals(e.hut.harvestersId, teamHero));
					if (entity != null)
					{
						string harvestersId = entity.hut.harvestersId;
						ObjectDataVO @object = dataProvider.GetObject(harvestersId);
						if (@object != null && entity.hasHeroLevel && entity.hasGearHolder)
						{
							int heroPower = dataProvider.GetHeroPower(@object.objectType, entity.heroLevel.experience, entity.heroLevel.promotionLevel, entity.heroLevel.starLevel, entity.gearHolder.GetAllGearsId(true));
							teamHeroPower += heroPower;
							CombatData combatData = dataProvider.GetCombatData(harvestersId);
							// Mana cost comes from the hero's second skill entry; the same index
							// is used for bench cards.
							HeroSkillData heroSkillData = dataProvider.GetHeroSkillData(combatData.skill[1]);
							num += heroSkillData.manaCost;
							string text = "game.ui.dungeon_team_selection.team_item." + num2;
							string path = text + ".heroIcon";
							string path2 = text + ".manaCost";
							string path3 = text + ".lineText";
							string path4 = text + ".starLevel";
							string path5 = text + ".selected";
							string path6 = text + ".id";
							string path7 = text + ".state";
							string path8 = text + ".heroPower";
							string path9 = text + ".hpPerc";
							UIDataContext.instance.SetValue(path, @object.imagePath);
							UIDataContext.instance.SetValue(path2, heroSkillData.manaCost);
							// The selected flag compares against the object's id, while the card's
							// id field holds harvestersId.
							UIDataContext.instance.SetValue(path5, string.Equals(selectedHeroId, @object.id));
							UIDataContext.instance.SetValue(path3, GetTeamLineUpText(num4));
							UIDataContext.instance.SetValue(path4, entity.heroLevel.starLevel);
							UIDataContext.instance.SetValue(path6, harvestersId);
							UIDataContext.instance.SetValue(path9, playerData.GetHeroHpPerc(teamHero));
							UIDataContext.instance.SetValue(path7, "assigned");
							UIDataContext.instance.SetValue(path8, heroPower);
							num2++;
							num3++;
						}
					}
				}
				else
				{
					// A position past the end of the team list becomes an empty slot whose id is
					// an empty string, which the click handler treats as the toggle case.
					string text2 = "game.ui.dungeon_team_selection.team_item." + num2;
					string path10 = text2 + ".lineText";
					string path11 = text2 + ".state";
					string path12 = text2 + ".id";
					UIDataContext.instance.SetValue(path10, GetTeamLineUpText(num4));
					UIDataContext.instance.SetValue(path11, "notAssigned");
					UIDataContext.instance.SetValue(path12, string.Empty);
					num2++;
				}
			}
			string value = UIDataContext.BuildCommaSeparatedList("game.ui.dungeon_team_selection.team_item", num2);
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.team", value);
			ShowTeamHeroPower(teamHeroPower);
			ShowAverangeManaCost(num / (float)num3);
			// The battle button is active whenever the team list has any entry.
			SetBattleButtonState((playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count != 0) ? "active" : "deactive");
			UpdateDifficultyGauge();
		}

		/// <summary>
		/// Bench cards list alive heroes not in the team first, then every dead hero, each group
		/// strongest first. Item indices continue across both groups. The "unlock" flag stays true
		/// only when no card was written at all.
		/// </summary>
		private void DisplayAvailableHeroes()
		{
			int item = 0;
			bool item2 = true;
			// Enumerating the ordered query re-sorts the dictionary captured in UpdateTeamLineup
			// each time; this is safe because that dictionary is not modified afterwards.
			foreach (KeyValuePair<Entity, int> sortedAvailableHero in sortedAvailableHeroes)
			{
				Entity key = sortedAvailableHero.Key;
				string harvestersId = key.hut.harvestersId;
				if (!playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(harvestersId))
				{
					item2 = false;
					ObjectDataVO obj = dataProvider.GetObject(harvestersId);
					int heroPower = dataProvider.GetHeroPower(obj.objectType, key.heroLevel.experience, key.heroLevel.promotionLevel, key.heroLevel.starLevel, key.gearHolder.GetAllGearsId(true));
					CombatData combatData = dataProvider.GetCombatData(harvestersId);
					HeroSkillData skillData = dataProvider.GetHeroSkillData(combatData.skill[1]);
					SetupHeroCardForAvailableHero(item, obj, skillData, key, heroPower, harvestersId, false);
					item++;
				}
			}
			foreach (KeyValuePair<Entity, int> sortedDeadHero in sortedDeadHeroes)
			{
				Entity key2 = sortedDeadHero.Key;
				string harvestersId2 = key2.hut.harvestersId;
				item2 = false;
				ObjectDataVO obj2 = dataProvider.GetObject(harvestersId2);
				int heroPower2 = dataProvider.GetHeroPower(obj2.objectType, key2.heroLevel.experience, key2.heroLevel.promotionLevel, key2.heroLevel.starLevel, key2.gearHolder.GetAllGearsId(true));
				CombatData combatData2 = dataProvider.GetCombatData(harvestersId2);
				HeroSkillData skillData2 = dataProvider.GetHeroSkillData(combatData2.skill[1]);
				SetupHeroCardForAvailableHero(item, obj2, skillData2, key2, heroPower2, harvestersId2, true);
				item++;
			}
			string value = UIDataContext.BuildCommaSeparatedList("game.ui.dungeon_team_selection.heroes_item", item);
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.heroes", value);
			UIDataContext.instance.SetValue("game.ui.dungeon_team.unlock", item2);
		}

		/// <summary>
		/// Writes one bench card under heroes_item.&lt;index&gt;; isDead only switches the state
		/// value between "dead" and "alive".
		/// </summary>
		private void SetupHeroCardForAvailableHero(int index, ObjectDataVO heroObjectData, HeroSkillData skillData, Entity entity, int heroPower, string heroId, bool isDead)
		{
			string text = "game.ui.dungeon_team_selection.heroes_item." + index;
			string path = text + ".heroIcon";
			string path2 = text + ".manaCost";
			string path3 = text + ".starLevel";
			string path4 = text + ".selected";
			string path5 = text + ".heroPower";
			string path6 = text + ".id";
			string path7 = text + ".hpPerc";
			string path8 = text + ".state";
			UIDataContext.instance.SetValue(path, heroObjectData.imagePath);
			UIDataContext.instance.SetValue(path2, skillData.manaCost);
			UIDataContext.instance.SetValue(path3, entity.heroLevel.starLevel);
			UIDataContext.instance.SetValue(path4, string.Equals(selectedHeroId, heroObjectData.id));
			UIDataContext.instance.SetValue(path5, heroPower);
			UIDataContext.instance.SetValue(path6, heroId);
			UIDataContext.instance.SetValue(path7, playerData.GetHeroHpPerc(heroId));
			UIDataContext.instance.SetValue(path8, (isDead == true) ? "dead" : "alive");
		}

		private void ShowTeamHeroPower(int teamHeroPower)
		{
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.team_power", teamHeroPower);
		}

		private void ShowAverangeManaCost(float averangeManaCost)
		{
			// The "#.#" format keeps at most one decimal and drops zeros, so 2.25 shows as "2.3",
			// 3.0 as "3" and 0.5 as ".5".
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.team_mana", averangeManaCost.ToString("#.#"));
		}

		/// <summary>
		/// Builds up to four timeline cards for floors level-2, level-1, level and level+1, adding
		/// a card for each floor whose data is found, in that order. A floor's connector is shown
		/// only when the following floor exists.
		/// </summary>
		private void SetupBossTimeline()
		{
			DungeonCampaignData dungeonCampaignData = dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel);
			DungeonCampaignData dungeonCampaignData2 = dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel - 2);
			DungeonCampaignData dungeonCampaignData3 = dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel - 1);
			DungeonCampaignData dungeonCampaignData4 = dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel + 1);
			bool num = dungeonCampaignData2 != null;
			bool flag = dungeonCampaignData3 != null;
			bool flag2 = dungeonCampaignData != null;
			bool flag3 = dungeonCampaignData4 != null;
			int index = 0;
			if (num)
			{
				CombatData bossCombatData = dataProvider.GetBossCombatData(dungeonCampaignData2.units[0]);
				// Past floors are marked beaten, show the collected loot image when the floor has
				// loot, and pass -1 for power and star level so neither is shown.
				SetupBossTimelineContainer(index, true, false, 0f, flag, !string.IsNullOrEmpty(dungeonCampaignData2.levelLootId), dungeonCampaignData2.collectedLevelLootImage, false, false, -1, bossCombatData.bossImage, -1);
				index++;
			}
			if (flag)
			{
				CombatData bossCombatData2 = dataProvider.GetBossCombatData(dungeonCampaignData3.units[0]);
				SetupBossTimelineContainer(index, true, false, 0f, flag2, !string.IsNullOrEmpty(dungeonCampaignData3.levelLootId), dungeonCampaignData3.collectedLevelLootImage, false, false, -1, bossCombatData2.bossImage, -1);
				index++;
			}
			if (flag2)
			{
				CombatData bossCombatData3 = dataProvider.GetBossCombatData(dungeonCampaignData.units[0]);
				bossHeroPower = dungeonCampaignData.recommendedPower;
				// The current floor is the selected card; it shows the boss's remaining HP
				// percentage, the not-yet-collected loot image and the recommended power, which
				// also feeds the difficulty gauge.
				SetupBossTimelineContainer(index, false, true, playerData.GetCurrentBossCampaingData().hpPercentage, flag3, !string.IsNullOrEmpty(dungeonCampaignData.levelLootId), dungeonCampaignData.notCollectedLevelLootImage, true, true, dungeonCampaignData.recommendedPower, bossCombatData3.bossImage, bossCombatData3.initialStarLevel);
				index++;
			}
			if (flag3)
			{
				CombatData bossCombatData4 = dataProvider.GetBossCombatData(dungeonCampaignData4.units[0]);
				// The next floor is a preview: no connector and no reward, only its recommended
				// power and boss star level.
				SetupBossTimelineContainer(index, false, false, 0f, false, false, string.Empty, false, true, dungeonCampaignData4.recommendedPower, bossCombatData4.bossImage, bossCombatData4.initialStarLevel);
				index++;
			}
			string value = UIDataContext.BuildCommaSeparatedList("game.ui.dungeon_team_selection.boss_timeline.items", index);
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.boss_timeline", value);
			// The win animation plays only when both earlier floors have cards; the flag is reset
			// either way, so a request is consumed even when the animation is skipped.
			if (triggerBossWinAnimation)
			{
				if (flag && num)
				{
					panelContainerAnimator.SetTrigger("BossWin");
				}
				triggerBossWinAnimation = false;
			}
		}

		/// <summary>
		/// Writes one timeline card under boss_timeline.items.&lt;index&gt;; the star level is
		/// hidden whenever it is not positive, which is how past floors suppress it.
		/// </summary>
		private void SetupBossTimelineContainer(int index, bool beaten, bool showHpPerc, float hpPerc, bool bossConnector, bool showReward, string rewardImage, bool selected, bool showHeroPower, int heroPower, string bossImage, int bossStarLevel)
		{
			string text = "game.ui.dungeon_team_selection.boss_timeline.items." + index;
			string path = text + ".beaten";
			string path2 = text + ".bossImage";
			string path3 = text + ".showHpPerc";
			string path4 = text + ".hpPerc";
			string path5 = text + ".showReward";
			string path6 = text + ".rewardImage";
			string path7 = text + ".bossConnector";
			string path8 = text + ".selected";
			string path9 = text + ".showHeroPower";
			string path10 = text + ".heroPower";
			string path11 = text + ".showStarLevel";
			string path12 = text + ".starLevel";
			UIDataContext.instance.SetValue(path, beaten);
			UIDataContext.instance.SetValue(path2, bossImage);
			UIDataContext.instance.SetValue(path3, showHpPerc);
			UIDataContext.instance.SetValue(path4, hpPerc);
			UIDataContext.instance.SetValue(path5, showReward);
			UIDataContext.instance.SetValue(path6, rewardImage);
			UIDataContext.instance.SetValue(path8, selected);
			UIDataContext.instance.SetValue(path7, bossConnector);
			UIDataContext.instance.SetValue(path9, showHeroPower);
			UIDataContext.instance.SetValue(path10, heroPower);
			UIDataContext.instance.SetValue(path11, bossStarLevel > 0);
			UIDataContext.instance.SetValue(path12, bossStarLevel);
		}

		/// <summary>
		/// Prunes and auto-fills the team, and caches both sorted hero lists. For example, team
		/// [A(dead),B] with alive B=100, D=80, C=50, E=30 becomes [B], then [B,D,C,E]: the
		/// strongest alive heroes are appended until five or none are left.
		/// </summary>
		private void UpdateTeamLineup()
		{
			// Iterating backwards keeps indices valid while RemoveAt shifts later entries down.
			for (int num = playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count - 1; num >= 0; num--)
			{
				float heroHpPerc = playerData.GetHeroHpPerc(playerData.playerDungeonCampaignData.dungeonTeamHeroes[num]);
				if (heroHpPerc < Mathf.Epsilon)
				{
					playerData.playerDungeonCampaignData.dungeonTeamHeroes.RemoveAt(num);
				}
			}
			Dictionary<Entity, int> dictionary = new Dictionary<Entity, int>();
			Dictionary<Entity, int> dictionary2 = new Dictionary<Entity, int>();
			Entity[] entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel));
			foreach (Entity entity in entities)
			{
				string harvestersId = entity.hut.harvestersId;
				ObjectDataVO @object = dataProvider.GetObject(harvestersId);
				List<string> allGearsId = entity.gearHolder.GetAllGearsId(true);
				int heroPower = dataProvider.GetHeroPower(@object.objectType, entity.heroLevel.experience, entity.heroLevel.promotionLevel, entity.heroLevel.starLevel, allGearsId);
				float heroHpPerc2 = playerData.GetHeroHpPerc(harvestersId);
				// Alive and dead are split on HP strictly above zero; every hero entity lands in
				// exactly one dictionary.
				if (heroHpPerc2 > 0f)
				{
					dictionary.Add(entity, heroPower);
				}
				else
				{
					dictionary2.Add(entity, heroPower);
				}
			}
			sortedAvailableHeroes = from key in dictionary
				orderby key.Value descending
				select key;
			sortedDeadHeroes = from key in dictionary2
				orderby key.Value descending
				select key;
			foreach (KeyValuePair<Entity, int> sortedAvailableHero in sortedAvailableHeroes)
			{
				// Existing members keep their positions; only free slots up to the cap of five are
				// filled, and a hero is never added twice.
				if (playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count < 5 && !playerData.playerDungeonCampaignData.dungeonTeamHeroes.Contains(sortedAvailableHero.Key.hut.harvestersId))
				{
					playerData.playerDungeonCampaignData.dungeonTeamHeroes.Add(sortedAvailableHero.Key.hut.harvestersId);
				}
			}
		}

		/// <summary>
		/// Only entering swap mode is tracked; leaving it only updates the flag.
		/// </summary>
		private void SetAvailableTeamState(bool state)
		{
			if (state)
			{
				GameTracker.TrackUI("change_hero", "dungeon");
			}
			UIDataContext.instance.SetValue("game.ui.dungeon_team.selected_hero", state);
		}

		private void SetBattleButtonState(string state)
		{
			UIDataContext.instance.SetValue("game.ui.dungeon_team_selection.battle_button.state", state);
		}

		public void Execute()
		{
			if (draneDex.currentState.state == "dungeon_campaign")
			{
				// A negative remaining time means the reward can be collected; zero or more is
				// shown as a formatted countdown.
				string value = (!(playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining < 0f)) ? MergeKingdomUtils.GetFormattedTime(playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining) : "Ready to Collect";
				UIDataContext.instance.SetValue("game.ui.dungeon_team.daily_timer", value);
			}
		}

		/// <summary>
		/// Places the needle by relative power: (boss - team) / team, scaled so a 30% gap reaches
		/// full deflection, then clamped to [-1, 1]. For example, boss 1300 against team 1000 gives
		/// 0.3 / 0.3 = 1, the right edge. Boss 850 gives -0.15 / 0.3 = -0.5, halfway left of
		/// centre.
		/// </summary>
		private void UpdateDifficultyGauge()
		{
			int num = bossHeroPower - teamHeroPower;
			float num2 = (float)num / (float)teamHeroPower;
			num2 /= 0.3f;
			num2 = Mathf.Clamp(num2, -1f, 1f);
			RectTransform rectTransform = panelView.GetView<DraneDexRectView>("difficultyGaugeContainer").rectTransform;
			RectTransform rectTransform2 = panelView.GetView<DraneDexRectView>("difficultyGaugeNiddle").rectTransform;
			// Full deflection equals half the container width, so the needle spans the container
			// when it is centred on it.
			float num3 = rectTransform.GetWidth() / 2f * num2;
			rectTransform2.SetX(num3);
		}

		private void UpdateDungeonFloor()
		{
			// The stored level starts at 0, so the label shows it plus one: level 0 reads "Floor
			// 1".
			UIDataContext.instance.SetValue("game.ui.dungeon_team.level", $"Floor {dataProvider.GetCurrPlayerDungeonCampaignLevel() + 1}");
		}
	}
}
