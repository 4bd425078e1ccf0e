/*
 * Records per-hero battle statistics for analytics and settles trophy changes after a fight.
 * StartBattleTracker must run first: it creates the BattleTracker and fills parallel per-hero
 * lists for both sides from the battle controller's slots and reserves. During the fight,
 * UpdateSkillUsageForBattleTracker and SetBattleDuration update that record. DoCombatEndAwards
 * computes both sides' trophy changes with a logistic curve, caches the player's new count, stores
 * the defender's final trophies in the tracker and sends the result to the backend. TrackBattleEnd
 * then flattens the whole record into one MultiplayerTracker call.
 */
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using System.Collections.Generic;
using UnityEngine;
using System;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Managers;

namespace BrataRen.MergeKingdom.Controllers
{
    public class BattleRemoteController
    {
        /// <summary>
        /// DataProvider is fetched from the service locator at construction, so that service must
        /// be registered before this object is built.
        /// </summary>
        public BattleRemoteController(PersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public void StartBattleTracker(BattleController battleController)
        {
            this.battleController = battleController;
            // A fresh tracker is made for each battle, and every other method here that touches
            // battleTracker reads this field, so this method has to run before them.
            this.battleTracker = new BattleTracker();

            // Get player info
            List<HeroController> playerHeroes = battleController.GetAllAssignedHeros(BattleSide.PLAYER);
            List<BattleSlot> playerSlots = battleController.GetAllBattleSlots(BattleSide.PLAYER);
            // Assigned heroes are the occupants of this side's slots, so their count never exceeds
            // the slot count. Every assigned hero is therefore tracked, in ascending slot number
            // order.
            for(int i = 0; i < playerSlots.Count; i++)
            {
                if(i < playerHeroes.Count)
                {
                    TrackHeroController(playerHeroes[i]);
                }
            }
            // Reserves are recorded by entity id only, after the on-field heroes, so
            // playerAssignedHeroesIds lists field heroes first and reserves after. Reserves get no
            // stats entries.
            foreach (Entity entity in battleController.playerReserves)
            {
                this.battleTracker.playerAssignedHeroesIds.Add(entity.gameObject.id);
            }

            List<HeroController> opponentHeroes = battleController.GetAllAssignedHeros(BattleSide.ENEMY);
            List<BattleSlot> opponentSlots = battleController.GetAllBattleSlots(BattleSide.ENEMY);
            for (int i = 0; i < opponentSlots.Count; i++)
            {
                if (i < opponentHeroes.Count)
                {
                    TrackHeroController(opponentHeroes[i]);
                }
            }
            // Enemy reserves come from remote combat data rather than entities, which is why
            // data.id is used here.
            foreach (RemoteCombatData data in battleController.enemyReserves)
            {
                this.battleTracker.opponentAssignedHeroesIds.Add(data.id);
            }
        }

        /// <summary>
        /// Appends one entry per hero to each list of its side. Index i of the unique id, spell
        /// usage, gear, experience, star, promotion and power lists therefore all describe the same
        /// hero. The id list skips ids already present, so two heroes sharing an id produce one id
        /// entry.
        /// </summary>
        public void TrackHeroController(HeroController heroController)
        {
            if(heroController.BattleSide == BattleSide.PLAYER)
            {
                this.battleTracker.playerAssignedHeroesUniqueId.Add(heroController.UniqueId);
                // Skill usage starts at zero and is incremented later by
                // UpdateSkillUsageForBattleTracker, which finds the index through the unique id
                // list appended just above.
                this.battleTracker.playerSpellUsage.Add(0);
                if(!this.battleTracker.playerAssignedHeroesIds.Contains(heroController.HeroEntity.gameObject.id))
                {
                    this.battleTracker.playerAssignedHeroesIds.Add(heroController.HeroEntity.gameObject.id);
                }

                this.battleTracker.playerGearIds.Add(heroController.heroStats.GearList);
                this.battleTracker.playerExperience.Add(heroController.heroStats.experience);
                this.battleTracker.playerStarLevel.Add(heroController.heroStats.starLevel);
                this.battleTracker.playerPromotionLevel.Add(heroController.heroStats.promotionLevel);
                // Power is read from the damage and max HP currently in heroStats, which
                // BattleResolverController fills when it initializes the hero.
                int power = dataProvider.GetHeroPower(heroController.HeroEntity.gameObject.type, heroController.heroStats.totalFlatDamage, heroController.heroStats.maxHP);
                this.battleTracker.playerHeroPower.Add(power);
                // Counts heroes tracked for this side; reserves are not counted unless
                // TrackHeroController is later called for them.
                this.battleTracker.playerTotalUsedHeroes++;
            }
            else
            {
                this.battleTracker.opponentAssignedHeroesUniqueIds.Add(heroController.UniqueId);
                this.battleTracker.opponentSpellUsage.Add(0);
                if (!this.battleTracker.opponentAssignedHeroesIds.Contains(heroController.HeroEntity.gameObject.id))
                {
                    this.battleTracker.opponentAssignedHeroesIds.Add(heroController.HeroEntity.gameObject.id);
                }

                this.battleTracker.opponentGearIds.Add(heroController.heroStats.GearList);
                this.battleTracker.opponentExperience.Add(heroController.heroStats.experience);
                this.battleTracker.opponentStarLevel.Add(heroController.heroStats.starLevel);
                this.battleTracker.opponentPromotionLevel.Add(heroController.heroStats.promotionLevel);
                int power = dataProvider.GetHeroPower(heroController.HeroEntity.gameObject.type, heroController.heroStats.totalFlatDamage, heroController.heroStats.maxHP);
                this.battleTracker.opponentHeroPower.Add(power);
                this.battleTracker.opponentTotalUsedHeroes++;
            }
        }

        public void SetBattleDuration(float duration)
        {
            this.battleTracker.duration = duration;
        }
                

        /// <summary>
        /// Searches player heroes first, then opponents, and stops at the first match. An id in
        /// neither list changes nothing.
        /// </summary>
        public void UpdateSkillUsageForBattleTracker(long uniqueId)
        {
            for(int i = 0; i < battleTracker.playerAssignedHeroesUniqueId.Count; i++)
            {
                if(battleTracker.playerAssignedHeroesUniqueId[i] == uniqueId)
                {
                    battleTracker.playerSpellUsage[i]++;
                    return;
                }
            }

            for (int i = 0; i < battleTracker.opponentAssignedHeroesUniqueIds.Count; i++)
            {
                if (battleTracker.opponentAssignedHeroesUniqueIds[i] == uniqueId)
                {
                    battleTracker.opponentSpellUsage[i]++;
                    return;
                }
            }
        }

        /// <summary>
        /// Reports the dungeon funnel step using the player's dungeon team and stored hero HP, plus
        /// the campaign level the battle controller captured in StartBattle.
        /// </summary>
        public void TrackBattleEndDungeon(bool win, string lootId)
        {
            PlayerData playerData = dataProvider.GetPlayerData();
            MultiplayerTracker.TrackDungeonFunnel("battle_end", playerData.playerDungeonCampaignData.dungeonTeamHeroes.Count, win ? "success" : "fail", this.battleController.currentDungeonCampaingLevel, playerData.playerDungeonCampaignData.dungeonTeamHeroes, playerData.playerDungeonCampaignData.dungeonCampaingHeroeHps, lootId);
        }

        /// <summary>
        /// Flattens the tracker into fixed positions: five heroes per side, three gear ids per hero
        /// and six expedition items per side. Any position past the recorded data is filled with
        /// string.Empty or -1. For example, with three player heroes, positions 3 and 4 get empty
        /// ids and -1 for skill use, experience, stars, promotion and power.
        /// </summary>
        public void TrackBattleEnd(string rewardId, bool win, string playerId, string memberToAttackId, int xpReward)
        {
            // The guards for id positions 3 and 4 test the id list, which also holds reserve ids.
            // The Skill3 and Skill4 guards test the unique id list, which grows together with the
            // stats lists.
            bool validHero0 = battleTracker.playerAssignedHeroesUniqueId.Count > 0;
            bool validHero1 = battleTracker.playerAssignedHeroesUniqueId.Count > 1;
            bool validHero2 = battleTracker.playerAssignedHeroesUniqueId.Count > 2;
            bool validHero3 = battleTracker.playerAssignedHeroesIds.Count > 3;
            bool validHero4 = battleTracker.playerAssignedHeroesIds.Count > 4;
            bool validHeroSkill3 = battleTracker.playerAssignedHeroesUniqueId.Count > 3;
            bool validHeroSkill4 = battleTracker.playerAssignedHeroesUniqueId.Count > 4;
            bool validOHero0 = battleTracker.opponentAssignedHeroesUniqueIds.Count > 0;
            bool validOHero1 = battleTracker.opponentAssignedHeroesUniqueIds.Count > 1;
            bool validOHero2 = battleTracker.opponentAssignedHeroesUniqueIds.Count > 2;
            bool validOHero3 = battleTracker.opponentAssignedHeroesIds.Count > 3;
            bool validOHero4 = battleTracker.opponentAssignedHeroesIds.Count > 4;
            bool validOHeroSkill3 = battleTracker.opponentAssignedHeroesUniqueIds.Count > 3;
            bool validOHeroSkill4 = battleTracker.opponentAssignedHeroesUniqueIds.Count > 4;

            // The reported id and role follow the outcome: on a win, the local player id with
            // "attacker"; otherwise, the attacked member's id with "defender". defenderTrophies
            // holds whatever DoCombatEndAwards stored.
            MultiplayerTracker.TrackBattleEnd(
                validHero0 ? battleTracker.playerAssignedHeroesIds[0] : string.Empty, validHero1 ? battleTracker.playerAssignedHeroesIds[1] : string.Empty, validHero2 ? battleTracker.playerAssignedHeroesIds[2] : string.Empty, validHero3 ? battleTracker.playerAssignedHeroesIds[3] : string.Empty, validHero4 ? battleTracker.playerAssignedHeroesIds[4] : string.Empty,
                validOHero0 ? battleTracker.opponentAssignedHeroesIds[0] : string.Empty, validOHero1 ? battleTracker.opponentAssignedHeroesIds[1] : string.Empty, validOHero2 ? battleTracker.opponentAssignedHeroesIds[2] : string.Empty, validOHero3 ? battleTracker.opponentAssignedHeroesIds[3] : string.Empty, validOHero4 ? battleTracker.opponentAssignedHeroesIds[4] : string.Empty,

                validHero0 ? battleTracker.playerSpellUsage[0] : -1, validHero1 ? battleTracker.playerSpellUsage[1] : -1, validHero2 ? battleTracker.playerSpellUsage[2] : -1, validHeroSkill3 ? battleTracker.playerSpellUsage[3] : -1, validHeroSkill4 ? battleTracker.playerSpellUsage[4] : -1,
                validOHero0 ? battleTracker.opponentSpellUsage[0] : -1, validOHero1 ? battleTracker.opponentSpellUsage[1] : -1, validOHero2 ? battleTracker.opponentSpellUsage[2] : -1, validOHeroSkill3 ? battleTracker.opponentSpellUsage[3] : -1, validOHeroSkill4 ? battleTracker.opponentSpellUsage[4] : -1,

                validHero0 && battleTracker.playerGearIds[0].Count > 0 ? battleTracker.playerGearIds[0][0] : string.Empty, validHero0 && battleTracker.playerGearIds[0].Count > 1 ? battleTracker.playerGearIds[0][1] : string.Empty, validHero0 && battleTracker.playerGearIds[0].Count > 2 ? battleTracker.playerGearIds[0][2] : string.Empty,
                validHero1 && battleTracker.playerGearIds[1].Count > 0 ? battleTracker.playerGearIds[1][0] : string.Empty, validHero1 && battleTracker.playerGearIds[1].Count > 1 ? battleTracker.playerGearIds[1][1] : string.Empty, validHero1 && battleTracker.playerGearIds[1].Count > 2 ? battleTracker.playerGearIds[1][2] : string.Empty,
                validHero2 && battleTracker.playerGearIds[2].Count > 0 ? battleTracker.playerGearIds[2][0] : string.Empty, validHero2 && battleTracker.playerGearIds[2].Count > 1 ? battleTracker.playerGearIds[2][1] : string.Empty, validHero2 && battleTracker.playerGearIds[2].Count > 2 ? battleTracker.playerGearIds[2][2] : string.Empty,
                validHeroSkill3 && battleTracker.playerGearIds[3].Count > 0 ? battleTracker.playerGearIds[3][0] : string.Empty, validHeroSkill3 && battleTracker.playerGearIds[3].Count > 1 ? battleTracker.playerGearIds[3][1] : string.Empty, validHeroSkill3 && battleTracker.playerGearIds[3].Count > 2 ? battleTracker.playerGearIds[3][2] : string.Empty,
                validHeroSkill4 && battleTracker.playerGearIds[4].Count > 0 ? battleTracker.playerGearIds[4][0] : string.Empty, validHeroSkill4 && battleTracker.playerGearIds[4].Count > 1 ? battleTracker.playerGearIds[4][1] : string.Empty, validHeroSkill4 && battleTracker.playerGearIds[4].Count > 2 ? battleTracker.playerGearIds[4][2] : string.Empty,
                validOHero0 && battleTracker.opponentGearIds[0].Count > 0 ? battleTracker.opponentGearIds[0][0] : string.Empty, validOHero0 && battleTracker.opponentGearIds[0].Count > 1 ? battleTracker.opponentGearIds[0][1] : string.Empty, validOHero0 && battleTracker.opponentGearIds[0].Count > 2 ? battleTracker.opponentGearIds[0][2] : string.Empty,
                validOHero1 && battleTracker.opponentGearIds[1].Count > 0 ? battleTracker.opponentGearIds[1][0] : string.Empty, validOHero1 && battleTracker.opponentGearIds[1].Count > 1 ? battleTracker.opponentGearIds[1][1] : string.Empty, validOHero1 && battleTracker.opponentGearIds[1].Count > 2 ? battleTracker.opponentGearIds[1][2] : string.Empty,
                validOHero2 && battleTracker.opponentGearIds[2].Count > 0 ? battleTracker.opponentGearIds[2][0] : string.Empty, validOHero2 && battleTracker.opponentGearIds[2].Count > 1 ? battleTracker.opponentGearIds[2][1] : string.Empty, validOHero2 && battleTracker.opponentGearIds[2].Count > 2 ? battleTracker.opponentGearIds[2][2] : string.Empty,
                validOHeroSkill3 && battleTracker.opponentGearIds[3].Count > 0 ? battleTracker.opponentGearIds[3][0] : string.Empty, validOHeroSkill3 && battleTracker.opponentGearIds[3].Count > 1 ? battleTracker.opponentGearIds[3][1] : string.Empty, validOHeroSkill3 && battleTracker.opponentGearIds[3].Count > 2 ? battleTracker.opponentGearIds[3][2] : string.Empty,
                validOHeroSkill4 && battleTracker.opponentGearIds[4].Count > 0 ? battleTracker.opponentGearIds[4][0] : string.Empty, validOHeroSkill4 && battleTracker.opponentGearIds[4].Count > 1 ? battleTracker.opponentGearIds[4][1] : string.Empty, validOHeroSkill4 && battleTracker.opponentGearIds[4].Count > 2 ? battleTracker.opponentGearIds[4][2] : string.Empty,

                validHero0 ? battleTracker.playerExperience[0] : -1, validHero1 ? battleTracker.playerExperience[1] : -1, validHero2 ? battleTracker.playerExperience[2] : -1, validHeroSkill3 ? battleTracker.playerExperience[3] : -1, validHeroSkill4 ? battleTracker.playerExperience[4] : -1,
                validOHero0 ? battleTracker.opponentExperience[0] : -1, validOHero1 ? battleTracker.opponentExperience[1] : -1, validOHero2 ? battleTracker.opponentExperience[2] : -1, validOHeroSkill3 ? battleTracker.opponentExperience[3] : -1, validOHeroSkill4 ? battleTracker.opponentExperience[4] : -1,

                validHero0 ? battleTracker.playerStarLevel[0] : -1, validHero1 ? battleTracker.playerStarLevel[1] : -1, validHero2 ? battleTracker.playerStarLevel[2] : -1, validHeroSkill3 ? battleTracker.playerStarLevel[3] : -1, validHeroSkill4 ? battleTracker.playerStarLevel[4] : -1,
                validOHero0 ? battleTracker.opponentStarLevel[0] : -1, validOHero1 ? battleTracker.opponentStarLevel[1] : -1, validOHero2 ? battleTracker.opponentStarLevel[2] : -1, validOHeroSkill3 ? battleTracker.opponentStarLevel[3] : -1, validOHeroSkill4 ? battleTracker.opponentStarLevel[4] : -1,

                validHero0 ? battleTracker.playerPromotionLevel[0] : -1, validHero1 ? battleTracker.playerPromotionLevel[1] : -1, validHero2 ? battleTracker.playerPromotionLevel[2] : -1, validHeroSkill3 ? battleTracker.playerPromotionLevel[3] : -1, validHeroSkill4 ? battleTracker.playerPromotionLevel[4] : -1,
                validOHero0 ? battleTracker.opponentPromotionLevel[0] : -1, validOHero1 ? battleTracker.opponentPromotionLevel[1] : -1, validOHero2 ? battleTracker.opponentPromotionLevel[2] : -1, validOHeroSkill3 ? battleTracker.opponentPromotionLevel[3] : -1, validOHeroSkill4 ? battleTracker.opponentPromotionLevel[4] : -1,

                validHero0 ? battleTracker.playerHeroPower[0] : -1, validHero1 ? battleTracker.playerHeroPower[1] : -1, validHero2 ? battleTracker.playerHeroPower[2] : -1, validHeroSkill3 ? battleTracker.playerHeroPower[3] : -1, validHeroSkill4 ? battleTracker.playerHeroPower[4] : -1,
                validOHero0 ? battleTracker.opponentHeroPower[0] : -1, validOHero1 ? battleTracker.opponentHeroPower[1] : -1, validOHero2 ? battleTracker.opponentHeroPower[2] : -1, validOHeroSkill3 ? battleTracker.opponentHeroPower[3] : -1, validOHeroSkill4 ? battleTracker.opponentHeroPower[4] : -1,

                
                this.battleController.PlayerExpeditionItems.Count > 0 ? this.battleController.PlayerExpeditionItems[0].id : string.Empty, this.battleController.PlayerExpeditionItems.Count > 1 ? this.battleController.PlayerExpeditionItems[1].id : string.Empty, this.battleController.PlayerExpeditionItems.Count > 2 ? this.battleController.PlayerExpeditionItems[2].id : string.Empty, this.battleController.PlayerExpeditionItems.Count > 3 ? this.battleController.PlayerExpeditionItems[3].id : string.Empty, this.battleController.PlayerExpeditionItems.Count > 4 ? this.battleController.PlayerExpeditionItems[4].id : string.Empty, this.battleController.PlayerExpeditionItems.Count > 5 ? this.battleController.PlayerExpeditionItems[5].id : string.Empty, 
                this.battleController.EnemyExpeditionItems.Count > 0 ?  this.battleController.EnemyExpeditionItems[0].id : string.Empty, this.battleController.EnemyExpeditionItems.Count > 1 ? this.battleController.EnemyExpeditionItems[1].id : string.Empty, this.battleController.EnemyExpeditionItems.Count > 2 ? this.battleController.EnemyExpeditionItems[2].id : string.Empty, this.battleController.EnemyExpeditionItems.Count > 3 ? this.battleController.EnemyExpeditionItems[3].id : string.Empty, this.battleController.EnemyExpeditionItems.Count > 4 ? this.battleController.EnemyExpeditionItems[4].id : string.Empty, this.battleController.EnemyExpeditionItems.Count > 5 ? this.battleController.EnemyExpeditionItems[5].id : string.Empty,
                rewardId, battleTracker.duration, win ? playerId : memberToAttackId, win ? "attacker" : "defender", 
                persistenceManager.GetNumPlayerTrophies(), battleTracker.defenderTrophies,
                battleTracker.playerTotalUsedHeroes, battleTracker.opponentTotalUsedHeroes, xpReward
            );
        }

        /// <summary>
        /// Applies a logistic curve to the trophy difference, then scales the result by the share
        /// of stars earned. With equal trophies, Pow(...,0) is 1, so round(-0.63599 + 60.07066/2)
        /// gives 29; with 3 of 5 stars, 29 × 0.6 = 17.4 rounds to 17. Because e*coeff3 is above 1,
        /// a player far ahead drifts toward -1, which the clamp turns into 0. A player far behind
        /// approaches 59.
        /// </summary>
        public int GetWinTrophies(int playerTrophies, int enemyTrophies, int currPlayersStars, int totalPlayerStars)
        {
            int diferential = playerTrophies - enemyTrophies;
            int trophies = Mathf.RoundToInt(-coeff1 + coeff2 / (1f + Mathf.Pow(e * coeff3, coeff4 * diferential)));
            float perc = (float)currPlayersStars / totalPlayerStars;

            return Mathf.Clamp(Mathf.RoundToInt(trophies * perc), 0, int.MaxValue);

        }

        /// <summary>
        /// Uses the same curve shape for the loser with its own coefficients and returns a
        /// non-positive value. With equal trophies, round(39.0907 - 39.0619/2) gives 20, so all
        /// stars counted yields -20. The unscaled amount runs from 0, when the loser is far behind,
        /// up to 39, when far ahead.
        /// </summary>
        public int GetLoseTrophies(int playerTrophies, int enemyTrophies, int otherPlayerStars, int totalOtherPlayerStars)
        {
            int diferential = playerTrophies - enemyTrophies;
            int trophies = Mathf.RoundToInt(lCoeff1 - lCoeff2 / (1f + Mathf.Pow(e * lCoeff3, lCoeff4 * diferential)));
            float perc = (float)otherPlayerStars / totalOtherPlayerStars;

            return -Mathf.Clamp(Mathf.RoundToInt(trophies * perc), 0, int.MaxValue);
        }

        //0 player
        //1 enemy
        public void DoCombatEndAwards(BattleSide winnerSide, MemberAttackDetails memberToAttack, int currPlayersStars, 
            int currOpponentStars, int totalPlayerStars, int totalOpponentStars)
        {
            //Decide winner
            string winnerId = (winnerSide == BattleSide.PLAYER) ? GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID() : memberToAttack.id;
            string loserId = (winnerSide == BattleSide.PLAYER) ? memberToAttack.id : GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();

            // The first trophy argument is always the side being scored, and
            // memberToAttack.trophiesReward serves as the opponent's count. Both calls pass the
            // winner's stars. For example, if the player wins with 4 of 5 stars, the gain and the
            // opponent's loss are both scaled by 0.8.
            int winnerChange = (winnerSide == BattleSide.PLAYER) ? GetWinTrophies(persistenceManager.GetNumPlayerTrophies(), memberToAttack.trophiesReward, currPlayersStars, totalPlayerStars)
                : GetWinTrophies(memberToAttack.trophiesReward, persistenceManager.GetNumPlayerTrophies(), currOpponentStars, totalOpponentStars);
            int loserChange = (winnerSide != BattleSide.PLAYER) ? GetLoseTrophies(persistenceManager.GetNumPlayerTrophies(), memberToAttack.trophiesReward, currOpponentStars, totalOpponentStars)
                : GetLoseTrophies(memberToAttack.trophiesReward, persistenceManager.GetNumPlayerTrophies(), currPlayersStars, totalPlayerStars);

            // The opponent's new total is its trophiesReward plus whichever change applies to it:
            // the loss when the player won, the gain otherwise.
            battleTracker.defenderTrophies = memberToAttack.trophiesReward + ((winnerSide == BattleSide.PLAYER) ? loserChange : winnerChange);
            // The player's count moves by the player's own change. Every read above this line
            // still sees the pre-battle count.
            persistenceManager.CacheTrophyCount(persistenceManager.GetNumPlayerTrophies() + ((winnerSide == BattleSide.PLAYER) ? winnerChange : loserChange));

            //Save to Player Data
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);
            // This read happens after CacheTrophyCount has run.
            playerData.cachedTrophies = persistenceManager.GetNumPlayerTrophies();
            int trophiesReward = (winnerSide == BattleSide.PLAYER) ? winnerChange : loserChange;
            // Non-negative values get a "+" prefix, so 17 shows as "+17" and 0 as "+0"; -20 keeps
            // its own minus sign.
            string trohesString = (trophiesReward < 0 ? string.Empty : "+") + trophiesReward;
            UIDataContext.instance.SetValue("ui.popup.attack.trophiesReward", trohesString, false);

            // Sends both ids and both changes, plus the attacker and defender ids. The callbacks
            // only log, and the local trophy cache has already been changed by this point
            // whichever callback fires.
            RemoteMessageController.SendCombatResult(winnerId, loserId, winnerChange, loserChange, GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID(), memberToAttack.id, (gsData) =>
            {
                Debug.LogFormat("[{0}] Send combat results successfully {1}", this.GetType(), gsData.JSON);
            }, (exception) =>
            {
                Debug.Log(exception.Message);
            });
        }

        private PersistenceManager persistenceManager = null;
        private BattleTracker battleTracker = null;

        private DataProvider dataProvider = null;

        private BattleController battleController = null;

        /// <summary>
        /// Coefficients of the win curve in GetWinTrophies; the l-prefixed set below drives
        /// GetLoseTrophies.
        /// </summary>
        private const float coeff1 = 0.63599f;
        private const float coeff3 = 0.991798f;

        private const float coeff2 = 60.07066f;
        private const float coeff4 = 0.00576f;

        private const float e = 2.71828f;

        private const float lCoeff1 = 39.0907f;
        private const float lCoeff3 = 0.993f;

        private const float lCoeff2 = 39.06190f;
        private const float lCoeff4 = 0.005950f;
    }
}
