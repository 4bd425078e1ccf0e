/*
 * Drives the team-selection panel: it renders the player's five-slot team and the heroes not on it
 * into UIDataContext paths, and lets the player pick two heroes in turn to swap or replace them.
 * The constructor binds the close button and hooks each list's item-created event, so every item
 * button runs the same two-tap flow. The first tap stores selectedHeroId. The second calls
 * SwirchSelectedHeroWith, which edits playerData.teamHeroes in place and clears the selection, and
 * then both lists are redrawn. Leaving or refreshing the panel saves teamHeroes to the backend as
 * JSON and clears any pending selection.
 */
using Entitas;
using GameSparks.Core;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.DataBinding.UnityComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class TeamSelectionPanelController : IDraneDexController
    {
        /// <summary>
        /// Static so the static SaveTeam can reach it. It is only assigned in the constructor, so
        /// SaveTeam needs an instance of this controller to have been built first.
        /// </summary>
        private static DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;

        /// <summary>
        /// Id of the hero picked by the first tap of a pair; null or empty means no pick is
        /// pending. It is cleared after every second tap and in OnDisappear.
        /// </summary>
        private string selectedHeroId;

        public TeamSelectionPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("team_selection_panel");
            panelView.AssignController(this);
            DraneDexButtonView closeButton = panelView.GetView<DraneDexButtonView>("close");
            closeButton.AddListener(Close);
            SetupSelectionButton();
        }

        private void SetupSelectionButton()
        {
            DraneDexRectView teamContentView = panelView.GetView<DraneDexRectView>("teamContent");
            ListComponentBinding teamContentBinding = teamContentView.GetComponent<ListComponentBinding>();

            // Runs each time the team list rebuilds its items. Listeners are removed before
            // adding, so a rebuilt item never carries two click handlers.
            teamContentBinding.OnListItemsCreatedEvent += () =>
            {
                TeamSelectionItemBindingComponent[] listItems = teamContentBinding.GetComponentsInChildren<TeamSelectionItemBindingComponent>();
                foreach (TeamSelectionItemBindingComponent listItem in listItems)
                {
                    listItem.selectButton.onClick.RemoveAllListeners();
                    listItem.selectButton.onClick.AddListener(() =>
                    {
                        // The hero id is read back from the item's own data path, so it matches
                        // whatever DisplayTeam last wrote there. An empty team slot has an empty
                        // id and is ignored by the check below.
                        string heroId = UIDataContext.instance.GetValue<string>(string.Format("{0}.{1}", listItem.ContextPath, "id"));
                        if (!string.IsNullOrEmpty(heroId))
                        {
                            // The first tap of a pair only marks the item as selected; nothing in
                            // the team changes yet.
                            if (string.IsNullOrEmpty(selectedHeroId))
                            {
                                selectedHeroId = heroId;
                                UIDataContext.instance.SetValue(string.Format("{0}.{1}", listItem.ContextPath, "selected"), true);
                            }
                            else
                            {
                                // On the second tap, swap or replace and then redraw both lists,
                                // since a hero can move between the team and the available list.
                                SwirchSelectedHeroWith(heroId);
                                DisplayTeam();
                                DisplayAvailableHeroes();
                            }
                        }
                    });
                }
            };

            DraneDexRectView availableHeroContentView = panelView.GetView<DraneDexRectView>("availableHeroContent");
            ListComponentBinding availableHeroContentBinding = availableHeroContentView.GetComponent<ListComponentBinding>();

            // Same two-tap flow as the team list, so a pick can start in one list and finish in
            // the other.
            availableHeroContentBinding.OnListItemsCreatedEvent += () =>
            {
                TeamSelectionItemBindingComponent[] listItems = availableHeroContentBinding.GetComponentsInChildren<TeamSelectionItemBindingComponent>();
                foreach (TeamSelectionItemBindingComponent listItem in listItems)
                {
                    listItem.selectButton.onClick.RemoveAllListeners();
                    listItem.selectButton.onClick.AddListener(() =>
                    {
                        string heroId = UIDataContext.instance.GetValue<string>(string.Format("{0}.{1}", listItem.ContextPath, "id"));
                        if (!string.IsNullOrEmpty(heroId))
                        {
                            if (string.IsNullOrEmpty(selectedHeroId))
                            {
                                selectedHeroId = heroId;
                                UIDataContext.instance.SetValue(string.Format("{0}.{1}", listItem.ContextPath, "selected"), true);
                            }
                            else
                            {
                                SwirchSelectedHeroWith(heroId);
                                DisplayTeam();
                                DisplayAvailableHeroes();
                            }
                        }
               
                    });
                }
            };
        }

        private void Close()
        {
            draneDex.ChangeState("game");
        }

        /// <summary>
        /// Runs OnDisappear first, so a refresh also saves the team and drops a pending selection
        /// before redrawing.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            DisplayAvailableHeroes();
            DisplayTeam();
        }

        public override void OnDisappear()
        {
            // Persist before clearing, so the saved team reflects every swap made while the panel
            // was open.
            SaveTeam();
            selectedHeroId = string.Empty;
        }

        /// <summary>
        /// Writes one UI item per slot for five slots and sums the power and mana of the heroes
        /// that resolve to an entity.
        /// </summary>
        private void DisplayTeam()
        {
            int teamHeroPower = 0;
            float teamMana = 0;

            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            List<Entity> allHeroes = Pools.sharedInstance.game.GetEntities(
                Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel)).ToList();

            int itemIndex = 0;
            int numberOfAssignedHeroes = 0;
            // Walks slots from position 4 down to 0 while itemIndex counts up, so item 0 is the
            // last reserve slot and item 4 is the "First" slot. For example, with three team
            // heroes, positions 4 and 3 become items 0 and 1 as empty "Reserve" slots, and
            // teamHeroes[2], [1] and [0] become items 2, 3 and 4, labelled "Third", "Second" and
            // "First".
            for (int i = 4; i >= 0; i--)
            {
                // True only when teamHeroes has an entry at position i.
                if ((playerData.teamHeroes.Count - 1) >= i)
                {
                    string heroId = playerData.teamHeroes[i];
                    Entity heroEntity = allHeroes.Find(e => string.Equals(e.hut.harvestersId, heroId));
                    // If no entity matches the id, or its object data or components are missing,
                    // no item is written and itemIndex does not advance, so the list ends up with
                    // fewer than five items.
                    if (heroEntity != null)
                    {
                        string hutId = heroEntity.hut.harvestersId;
                        ObjectDataVO objectData = dataProvider.GetObject(hutId);
                        if (objectData != null && heroEntity.hasHeroLevel && heroEntity.hasGearHolder)
                        {
                            int heroPower = dataProvider.GetHeroPower(objectData.objectType,
                                heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel,
                                heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId());
                            teamHeroPower += heroPower;

                            CombatData combatData = dataProvider.GetCombatData(hutId);
                            // The mana cost comes from the hero's second skill entry.
                            HeroSkillData skillData = dataProvider.GetHeroSkillData(combatData.skill[1]);
                            teamMana += skillData.manaCost;

                            string path = "game.ui.team_selection.team_item." + itemIndex;
                            string heroIconPath = path + ".heroIcon";
                            string manaCostPath = path + ".manaCost";
                            string lineTextPath = path + ".lineText";
                            string starLevelPath = path + ".starLevel";
                            string selectedPath = path + ".selected";
                            string idPath = path + ".id";
                            string statePath = path + ".state";

                            UIDataContext.instance.SetValue(heroIconPath, objectData.imagePath);
                            UIDataContext.instance.SetValue(manaCostPath, skillData.manaCost);
                            // Keeps the highlight on a hero that is still picked from a first tap
                            // when the list is redrawn.
                            UIDataContext.instance.SetValue(selectedPath, string.Equals(selectedHeroId, objectData.id));
                            UIDataContext.instance.SetValue(lineTextPath, GetTeamLineUpText(i));
                            UIDataContext.instance.SetValue(starLevelPath, heroEntity.heroLevel.starLevel);
                            UIDataContext.instance.SetValue(idPath, hutId);
                            UIDataContext.instance.SetValue(statePath, "assigned");

                            itemIndex++;
                            numberOfAssignedHeroes++;
                        }
                    }
                }
                else
                {
                    string path = "game.ui.team_selection.team_item." + itemIndex;
                    string lineTextPath = path + ".lineText";
                    string statePath = path + ".state";
                    string idPath = path + ".id";

                    UIDataContext.instance.SetValue(lineTextPath, GetTeamLineUpText(i));
                    UIDataContext.instance.SetValue(statePath, "notAssigned");
                    // An empty id makes a tap on this slot fall through the IsNullOrEmpty check in
                    // the click handler.
                    UIDataContext.instance.SetValue(idPath, string.Empty);
                    
                    itemIndex++;
                }
            }
            // itemIndex is the number of items written in this pass, so the published list covers
            // only those paths.
            string list = UIDataContext.BuildCommaSeparatedList("game.ui.team_selection.team_item", itemIndex);
            UIDataContext.instance.SetValue("game.ui.team_selection.team", list);
            ShowTeamHeroPower(teamHeroPower);
            // Average mana over the heroes actually counted; for example, costs 3, 4 and 5 give 12
            // / 3 = 4.
            ShowAverangeManaCost(teamMana / numberOfAssignedHeroes);
        }

        /// <summary>
        /// Lists every hero entity whose id is not in teamHeroes, in entity order, and publishes
        /// whether every hero is already on the team.
        /// </summary>
        private void DisplayAvailableHeroes()
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");

            Entity[] heroEntities = Pools.sharedInstance.game.GetEntities(
                Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel));
            int index = 0;
            // Stays true only if no hero is found outside the team, including when there are no
            // hero entities at all.
            bool teamUnlocked = true;
            foreach (var heroEntity in heroEntities)
            {
                string hutId = heroEntity.hut.harvestersId;
                if (!playerData.teamHeroes.Contains(hutId))
                {
                    teamUnlocked = false;
                    ObjectDataVO objectData = dataProvider.GetObject(hutId);
                    int heroPower = dataProvider.GetHeroPower(objectData.objectType,
                                heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel,
                                heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId());

                    CombatData combatData = dataProvider.GetCombatData(hutId);
                    HeroSkillData skillData = dataProvider.GetHeroSkillData(combatData.skill[1]);

                    string path = "game.ui.team_selection.heroes_item." + index;
                    string heroIconPath = path + ".heroIcon";
                    string manaCostPath = path + ".manaCost";
                    string starLevelPath = path + ".starLevel";
                    string selectedPath = path + ".selected";
                    string heroPowerPath = path + ".heroPower";
                    string idPath = path + ".id";

                    UIDataContext.instance.SetValue(heroIconPath, objectData.imagePath);
                    UIDataContext.instance.SetValue(manaCostPath, skillData.manaCost);
                    UIDataContext.instance.SetValue(starLevelPath, heroEntity.heroLevel.starLevel);
                    UIDataContext.instance.SetValue(selectedPath, string.Equals(selectedHeroId, objectData.id));
                    UIDataContext.instance.SetValue(heroPowerPath, heroPower);
                    UIDataContext.instance.SetValue(idPath, hutId);

                    index++;
                }
            }
            // Same list building as DisplayTeam, with index counting only the heroes written.
            string list = UIDataContext.BuildCommaSeparatedList("game.ui.team_selection.heroes_item", index);
            UIDataContext.instance.SetValue("game.ui.team_selection.heroes", list);
            UIDataContext.instance.SetValue("game.ui.team.unlock", teamUnlocked);
        }

        private void ShowTeamHeroPower(int teamHeroPower)
        {
            UIDataContext.instance.SetValue("game.ui.team_selection.team_power", teamHeroPower);
        }

        private void ShowAverangeManaCost(float averangeManaCost)
        {
            // The "#.#" format drops trailing zeros, so 4 shows as "4" and 3.5 as "3.5".
            UIDataContext.instance.SetValue("game.ui.team_selection.team_mana", averangeManaCost.ToString("#.#"));
        }
        
        /// <summary>
        /// Applies the second tap against selectedHeroId. Tapping the same id twice changes
        /// nothing, and the selection is cleared in every case.
        /// </summary>
        private void SwirchSelectedHeroWith(string switchWithHeroId)
        {
            if (!string.IsNullOrEmpty(selectedHeroId))
            {
                if (switchWithHeroId != selectedHeroId)
                {
                    PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
                    // If both ids are on the team, this is a reorder; otherwise one of them may be
                    // a hero from the available list.
                    bool bothIncluded = playerData.teamHeroes.Contains(switchWithHeroId)
                        && playerData.teamHeroes.Contains(selectedHeroId);
                    if (bothIncluded)
                    {
                        //Switch Places
                        int firstIndex = playerData.teamHeroes.IndexOf(selectedHeroId);
                        int secondIndex = playerData.teamHeroes.IndexOf(switchWithHeroId);

                        // Exchanges the two positions in place; for example, team [A, B, C] with A
                        // selected and C tapped becomes [C, B, A].
                        string temp = playerData.teamHeroes[firstIndex];
                        playerData.teamHeroes[firstIndex] = playerData.teamHeroes[secondIndex];
                        playerData.teamHeroes[secondIndex] = temp;
                    }
                    else
                    {
                        //Replace
                        for (int i = 0; i < playerData.teamHeroes.Count; i++)
                        {
                            // The first entry matching either id is set to the other id, so the
                            // hero already on the team is replaced by the one that is not. For
                            // example, team [A, B] with A selected and D tapped gives [D, B], and
                            // D selected then A tapped also gives [D, B]. If neither id is on the
                            // team, nothing matches and the team is unchanged.
                            if (string.Equals(playerData.teamHeroes[i], selectedHeroId))
                            {
                                playerData.teamHeroes[i] = switchWithHeroId;
                                break;
                            }
                            else if (string.Equals(playerData.teamHeroes[i], switchWithHeroId))
                            {
                                playerData.teamHeroes[i] = selectedHeroId;
                                break;
                            }
                        }
                    }
                }
            }
            selectedHeroId = string.Empty;
        }

        /// <summary>
        /// Serializes teamHeroes with Json.NET and stores it under the "team" key. Success and
        /// failure are only logged.
        /// </summary>
        public static void SaveTeam()
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            string serializedTeam = JsonConvert.SerializeObject(playerData.teamHeroes);
            MergeKingdomServices.GetGBSPersistenceModule().SetData("team", serializedTeam, delegate ()
            {
                Debug.Log("Saved team to the server");
            }, delegate (GameBackendServiceException error)
            {
                Debug.LogError("Could not save the team to the server " + error.Message);
            });
        }

        /// <summary>
        /// Maps a team position to its slot label: positions 0 to 2 are the three lineup places, 3
        /// and 4 are reserves, and anything else gets an empty string.
        /// </summary>
        public static string GetTeamLineUpText(int position)
        {
            switch (position)
            {
                case 0: return "First";
                case 1: return "Second";
                case 2: return "Third";
                case 3:
                case 4: return "Reserve";
                default: return string.Empty;
            }
        }
    }
}
