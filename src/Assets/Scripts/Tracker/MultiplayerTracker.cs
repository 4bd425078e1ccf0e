/*
 * Builds analytics events for battles, dungeon runs, tournament rewards, chat, nickname changes
 * and rank changes, and hands each one to the shared analytics service as an event name plus a
 * string-to-string dictionary. Initialize fetches that service once from the service locator, and
 * it must run before any tracking method, because none of them checks the service for null.
 * BattleFunnel creates a battle id at the battle_clicked step and keeps it in a static field.
 * Later funnel steps and TrackBattleEnd attach that same id, so a battle's events line up only
 * when battle_clicked is sent first. Optional numbers and strings are left out of the dictionary
 * instead of being sent as placeholder values.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Tracker
{
    /// <summary>
    /// Static, so the service reference and the current battle id are shared by every caller in the
    /// process. The only code that changes battleId is the battle_clicked branch of BattleFunnel.
    /// </summary>
    public static class MultiplayerTracker
    {
        /// <summary>
        /// Stays null until Initialize runs. Every tracking method calls TrackEvent on it directly,
        /// so calling one of them earlier throws a NullReferenceException.
        /// </summary>
        private static IAnalyticsService analytics = null;

        /// <summary>
        /// Makes Initialize idempotent. After the first call that completes, later calls return at
        /// once and keep the service fetched the first time, even if the locator would now return
        /// another instance.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// The current battle's id, shared across calls. It is null until the first battle_clicked
        /// step, and each later battle_clicked replaces it with a new GUID string. Every other
        /// funnel step and TrackBattleEnd send whatever value is current, so only one battle at a
        /// time gets its own id.
        /// </summary>
        private static string battleId;

        /// <summary>
        /// Looks up IAnalyticsService through ServiceLocator.Instance. The flag is set only after
        /// the lookup returns, so if the lookup throws, the flag stays false and a later call tries
        /// again.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
                return;

            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            
            initialized = true;
        }

        /*
    Name       | Type    | Required | Description

    event_name | String  | true     | Event Unique Name (battle_funnel)
    user_id_attack     | String  | true     | ID of the user that started a battle
    user_id_defence | String  | true | ID of the opponent user
    step | String  |   | Funnel step, possible values: battle_clicked, battle_start, battle_dialog_over, battle_success, winning_dialog_over
    battle_id | String  |   | Battle ID, necessary as we could have several battles with the same attacker and defender
    attacker_trophy | int  |   | Current trophy count for the attacker
    defender_trophy | int  |   | Current trophy count for the defender
    attacker_power | int  |   | Current attacker hero power
    defender_power | int  |   | Current defender hero power
    */
        public static void BattleFunnel(string attackerId, string defenderId, string step, int attackerTrophies = -1,
            int defenderTrophies = -1, int attackerHeroPower = -1, int defenderHeroPower = -1)
        {
            // Only the battle_clicked step starts a new battle, by storing a fresh GUID in its
            // standard hyphenated text form; other steps keep the stored id. Equals is called on
            // step itself, so a null step throws here. The comparison is ordinal and
            // case-sensitive, so "Battle_Clicked" does not start a battle and would be reported
            // under the previous battle's id.
            if (step.Equals("battle_clicked"))
                battleId = Guid.NewGuid().ToString();

            string eventName = "battle_funnel";
            // A new dictionary per call, so no keys carry over between events. Add throws on a
            // duplicate key, but every key below is a distinct literal.
            Dictionary<string, string> args = new Dictionary<string, string>();

            // The four identity fields are always present. A Dictionary accepts null values, so a
            // null user id, or a battleId not yet set because no battle_clicked step has run, is
            // passed on as null.
            args.Add("user_id_attack", attackerId);
            args.Add("user_id_defence", defenderId);
            args.Add("step", step);
            args.Add("battle_id", battleId);

            // The optional counts default to -1 and are added only when zero or above, so an
            // explicit 0 is sent and the default is dropped. Example: BattleFunnel(a, d,
            // "battle_start", 120) adds attacker_trophy "120" and omits the other three counts.
            // Note that TrackBattleEnd uses > 0 instead, so zero behaves differently there.
            if (attackerTrophies >= 0)
                args.Add("attacker_trophy", attackerTrophies.ToString());
            if (defenderTrophies >= 0)
                args.Add("defender_trophy", defenderTrophies.ToString());
            if (attackerHeroPower >= 0)
                args.Add("attacker_power", attackerHeroPower.ToString());
            if (defenderHeroPower >= 0)
                args.Add("defender_power", defenderHeroPower.ToString());

            // The event goes out with the keys built above; the method returns nothing and does
            // not keep the dictionary.
            analytics.TrackEvent(eventName, args);
        }

        /// <summary>
        /// Sends one dungeon event for a run: the run type, hero count and level, an optional
        /// result and loot id, then a numbered pair of keys for each hero in heroesId order. Unlike
        /// BattleFunnel it attaches no battle id and leaves the shared battleId untouched.
        /// </summary>
        public static void TrackDungeonFunnel(string type,
            int totalHeroes,
            string results,
            int dungeonLevel,
            List<string> heroesId,
            List<DungeonCampaingHeroeHp> heroesHp,
            string lootId)
        {
            string eventName = "dungeon";
            Dictionary<string, string> args = new Dictionary<string, string>();

            // type, total_heroes and level are always sent. total_heroes is taken as given and is
            // not compared with the length of heroesId, so the two can disagree.
            args.Add("type", type);
            args.Add("total_heroes", totalHeroes.ToString());

            // result and loot_id are dropped when null or empty, so neither an empty string nor a
            // null ever reaches the event for these two keys, unlike type.
            if (!string.IsNullOrEmpty(results))
                args.Add("result", results);

            args.Add("level", dungeonLevel.ToString());

            if (!string.IsNullOrEmpty(lootId))
                args.Add("loot_id", lootId);

            // k numbers the heroes from 1 in list order, giving hero_1, hero_1_health, hero_2,
            // hero_2_health and so on. The keys come from the counter and not from the ids, so the
            // same id listed twice makes no duplicate key. An empty list adds no hero keys, and a
            // null list throws at the foreach.
            int k = 1;
            foreach (string heroId in heroesId)
            {
                args.Add(string.Format("hero_{0}", k), heroId);
                // Find returns the first entry in heroesHp whose heroId equals this id, so each id
                // in heroesId needs a matching entry there. If several entries match, the first
                // one wins. Example: heroesId ["a","b"] gives hero_1 "a" with a's hpPercentage as
                // text, then hero_2 "b" with b's.
                args.Add(string.Format("hero_{0}_health", k), heroesHp.Find(h => h.heroId == heroId).hpPercentage.ToString());
                k++;
            }

            analytics.TrackEvent(eventName, args);
        }

        /*
        Name       | Type    | Required | Description

        event_name | String  | true     | Event Unique Name (battle_end)
        battle_id  | String  |          | battle_id is the id that identifies the battle. 
                                          *If we track the FB packet we could use the packet id, if not we generate one per battle and send it over both events.
        attacker_hero_id_#  |  String  |  | Hero asset id (formula was used by the attacker). There could be up to 5 heroes
        defender_hero_id_#  |  String  |  | Hero asset id (formula was used by the defender). There could be up to 5 heroes
        attacker_hero_skill_# |  int  |  | Skill points at the moment of the battle of the attacker's hero. There could be up to 5 heroes
        defender_hero_skill_# |  int  |  | Skill points at the moment of the battle of the defender's hero. There could be up to 5 heroes
        attacker_weapon_#  |  String  |  | Weapon ID attacker has equipped  
        attacker_body_#  |  String  |  | Body ID attacker has equipped
        attacker_accessory_# |  String  |  | Accessory ID attacker has equipped
        defender_weapon_#  |  String  |  | Weapon ID defender has equipped  
        defender_body_#  |  String  |  | Body ID defender has equipped
        defender_accessory_# |  String  |  | Accessory ID defender has equipped
        attacker_experience_# | float  |  | Experience of the attacker's hero
        defender_experience_# | float  |  | Experience of the defender's hero
        attacker_star_level_# | int  |  | Star level of the attacker's hero
        defender_star_level_# | int  |  | Star level of the defender's hero
        attacker_promotion_level_# | int  |  | Promotion state of the attacker's hero
        defender_promotion_level_# | int  |  | Promotion state of the defender's hero
        attacker_hero_power_# | int  |  | Power of the attacker's hero
        defender_hero_power_# | int  |  | Power of the defender's hero
        attacker_item_slot_#  | String  |  | itemId attacker has on each of the 6 slots
        defender_item_slot_#  | String  |  | itemId defender has on each of the 6 slots
        battle_reward    | String  |  | Attacker won packet id. If attacker losses, "null"     
        duration         | float   |  | Length of the battle in seconds     
        winner_id        | String  |  | Winner id (could be the user id or AI id)
        winner           | String  |  | "attacker" or "defender" (we could calc this value using the id)
        attacker_trophy  | int     |  | Attacker trophies at the time of the battle    
        defender_trophy  | int     |  | Defender trophies at the time of the battle 
        attacker_attacked_heroes  | int      |  | Total amount of used heroes by the attacker
        defender_attacked_heroes  | int      |  | Total amount of used heroes by the defender
        */
        public static void TrackBattleEnd(string attackerHeroId1,
                                          string attackerHeroId2,
                                          string attackerHeroId3,
                                          string attackerHeroId4,
                                          string attackerHeroId5,
                                          string defenderHeroId1,
                                          string defenderHeroId2,
                                          string defenderHeroId3,
                                          string defenderHeroId4,
                                          string defenderHeroId5,
                                          int attackerHeroSkill1,
                                          int attackerHeroSkill2,
                                          int attackerHeroSkill3,
                                          int attackerHeroSkill4,
                                          int attackerHeroSkill5,
                                          int defenderHeroSkill1,
                                          int defenderHeroSkill2,
                                          int defenderHeroSkill3,
                                          int defenderHeroSkill4,
                                          int defenderHeroSkill5,
                                          string attackerWeapon1,
                                          string attackerBody1,
                                          string attackerAccessory1,
                                          string attackerWeapon2,
                                          string attackerBody2,
                                          string attackerAccessory2,
                                          string attackerWeapon3,
                                          string attackerBody3,
                                          string attackerAccessory3,
                                          string attackerWeapon4,
                                          string attackerBody4,
                                          string attackerAccessory4,
                                          string attackerWeapon5,
                                          string attackerBody5,
                                          string attackerAccessory5,
                                          string defenderWeapon1,
                                          string defenderBody1,
                                          string defenderAccessory1,
                                          string defenderWeapon2,
                                          string defenderBody2,
                                          string defenderAccessory2,
                                          string defenderWeapon3,
                                          string defenderBody3,
                                          string defenderAccessory3,
                                          string defenderWeapon4,
                                          string defenderBody4,
                                          string defenderAccessory4,
                                          string defenderWeapon5,
                                          string defenderBody5,
                                          string defenderAccessory5,
                                          float attackerExperience1,
                                          float attackerExperience2,
                                          float attackerExperience3,
                                          float attackerExperience4,
                                          float attackerExperience5,
                                          float defenderExperience1,
                                          float defenderExperience2,
                                          float defenderExperience3,
                                          float defenderExperience4,
                                          float defenderExperience5,
                                          int attackerStarLevel1,
                                          int attackerStarLevel2,
                                          int attackerStarLevel3,
                                          int attackerStarLevel4,
                                          int attackerStarLevel5,
                                          int defenderStarLevel1,
                                          int defenderStarLevel2,
                                          int defenderStarLevel3,
                                          int defenderStarLevel4,
                                          int defenderStarLevel5,
                                          int attackerPromotionLevel1,
                                          int attackerPromotionLevel2,
                                          int attackerPromotionLevel3,
                                          int attackerPromotionLevel4,
                                          int attackerPromotionLevel5,
                                          int defenderPromotionLevel1,
                                          int defenderPromotionLevel2,
                                          int defenderPromotionLevel3,
                                          int defenderPromotionLevel4,
                                          int defenderPromotionLevel5,
                                          int attackerHeroPower1,
                                          int attackerHeroPower2,
                                          int attackerHeroPower3,
                                          int attackerHeroPower4,
                                          int attackerHeroPower5,
                                          int defenderHeroPower1,
                                          int defenderHeroPower2,
                                          int defenderHeroPower3,
                                          int defenderHeroPower4,
                                          int defenderHeroPower5,
                                          string attackerExpeditionItem1,
                                          string attackerExpeditionItem2,
                                          string attackerExpeditionItem3,
                                          string attackerExpeditionItem4,
                                          string attackerExpeditionItem5,
                                          string attackerExpeditionItem6,
                                          string defenderExpeditionItem1,
                                          string defenderExpeditionItem2,
                                          string defenderExpeditionItem3,
                                          string defenderExpeditionItem4,
                                          string defenderExpeditionItem5,
                                          string defenderExpeditionItem6,
                                          string battleRewardId,
                                          float duration,
                                          string winnerId,
                                          string winner,
                                          int attackerTrophies,
                                          int defenderTrophies,
                                          int playerTotalUsedHeroes,
                                          int opponentTotalUsedHeroes,
                                          int xpReward)
        {
            // Sends one battle_end event covering up to five heroes per side with their equipment
            // and stats, up to six item slots per side, and the battle outcome. It attaches the
            // battleId stored by the latest battle_clicked step, so it has to follow BattleFunnel
            // for the same battle for the two events to share an id. Each per-hero value is added
            // only when it is present.
            string eventName = "battle_end";
            Dictionary<string, string> args = new Dictionary<string, string>();

            // battle_id is added with no check, so a battle_end sent before any battle_clicked
            // step carries a null id.
            args.Add("battle_id", battleId);

            // Hero ids are kept only when they are neither null nor empty, and each slot is
            // checked on its own. Example: slots 1 and 3 filled and slot 2 empty yields
            // attacker_hero_id_1 and attacker_hero_id_3 and no _2 key, so the key numbers follow
            // parameter positions, not a packed count.
            if (!string.IsNullOrEmpty(attackerHeroId1))
                args.Add("attacker_hero_id_1", attackerHeroId1);
            if (!string.IsNullOrEmpty(attackerHeroId2))
                args.Add("attacker_hero_id_2", attackerHeroId2);
            if (!string.IsNullOrEmpty(attackerHeroId3))
                args.Add("attacker_hero_id_3", attackerHeroId3);
            if (!string.IsNullOrEmpty(attackerHeroId4))
                args.Add("attacker_hero_id_4", attackerHeroId4);
            if (!string.IsNullOrEmpty(attackerHeroId5))
                args.Add("attacker_hero_id_5", attackerHeroId5);
            if (!string.IsNullOrEmpty(defenderHeroId1))
                args.Add("defender_hero_id_1", defenderHeroId1);
            if (!string.IsNullOrEmpty(defenderHeroId2))
                args.Add("defender_hero_id_2", defenderHeroId2);
            if (!string.IsNullOrEmpty(defenderHeroId3))
                args.Add("defender_hero_id_3", defenderHeroId3);
            if (!string.IsNullOrEmpty(defenderHeroId4))
                args.Add("defender_hero_id_4", defenderHeroId4);
            if (!string.IsNullOrEmpty(defenderHeroId5))
                args.Add("defender_hero_id_5", defenderHeroId5);

            // The numeric per-hero stats use > 0, unlike BattleFunnel's >= 0. A zero skill, and in
            // the blocks below a zero experience, star level, promotion level or power, is treated
            // as an empty slot and left out. Example: attackerHeroSkill1 = 0 and
            // attackerHeroSkill2 = 14 adds only attacker_hero_skill_2 = "14".
            if (attackerHeroSkill1 > 0)
                args.Add("attacker_hero_skill_1", attackerHeroSkill1.ToString());
            if (attackerHeroSkill2 > 0)
                args.Add("attacker_hero_skill_2", attackerHeroSkill2.ToString());
            if (attackerHeroSkill3 > 0)
                args.Add("attacker_hero_skill_3", attackerHeroSkill3.ToString());
            if (attackerHeroSkill4 > 0)
                args.Add("attacker_hero_skill_4", attackerHeroSkill4.ToString());
            if (attackerHeroSkill5 > 0)
                args.Add("attacker_hero_skill_5", attackerHeroSkill5.ToString());
            if (defenderHeroSkill1 > 0)
                args.Add("defender_hero_skill_1", defenderHeroSkill1.ToString());
            if (defenderHeroSkill2 > 0)
                args.Add("defender_hero_skill_2", defenderHeroSkill2.ToString());
            if (defenderHeroSkill3 > 0)
                args.Add("defender_hero_skill_3", defenderHeroSkill3.ToString());
            if (defenderHeroSkill4 > 0)
                args.Add("defender_hero_skill_4", defenderHeroSkill4.ToString());
            if (defenderHeroSkill5 > 0)
                args.Add("defender_hero_skill_5", defenderHeroSkill5.ToString());

            // Attacker equipment is grouped by kind: weapons 1 to 5, then bodies, then
            // accessories. The parameter list interleaves them per hero instead, so when editing,
            // match each key's number to the parameter with the same number, not to its position
            // in the list.
            if (!string.IsNullOrEmpty(attackerWeapon1))
                args.Add("attacker_weapon_1", attackerWeapon1);
            if (!string.IsNullOrEmpty(attackerWeapon2))
                args.Add("attacker_weapon_2", attackerWeapon2);
            if (!string.IsNullOrEmpty(attackerWeapon3))
                args.Add("attacker_weapon_3", attackerWeapon3);
            if (!string.IsNullOrEmpty(attackerWeapon4))
                args.Add("attacker_weapon_4", attackerWeapon4);
            if (!string.IsNullOrEmpty(attackerWeapon5))
                args.Add("attacker_weapon_5", attackerWeapon5);
            if (!string.IsNullOrEmpty(attackerBody1))
                args.Add("attacker_body_1", attackerBody1);
            if (!string.IsNullOrEmpty(attackerBody2))
                args.Add("attacker_body_2", attackerBody2);
            if (!string.IsNullOrEmpty(attackerBody3))
                args.Add("attacker_body_3", attackerBody3);
            if (!string.IsNullOrEmpty(attackerBody4))
                args.Add("attacker_body_4", attackerBody4);
            if (!string.IsNullOrEmpty(attackerBody5))
                args.Add("attacker_body_5", attackerBody5);
            if (!string.IsNullOrEmpty(attackerAccessory1))
                args.Add("attacker_accessory_1", attackerAccessory1);
            if (!string.IsNullOrEmpty(attackerAccessory2))
                args.Add("attacker_accessory_2", attackerAccessory2);
            if (!string.IsNullOrEmpty(attackerAccessory3))
                args.Add("attacker_accessory_3", attackerAccessory3);
            if (!string.IsNullOrEmpty(attackerAccessory4))
                args.Add("attacker_accessory_4", attackerAccessory4);
            if (!string.IsNullOrEmpty(attackerAccessory5))
                args.Add("attacker_accessory_5", attackerAccessory5);

            // Defender equipment follows the same grouping, numbering and null-or-empty rule as
            // the attacker block above.
            if (!string.IsNullOrEmpty(defenderWeapon1))
                args.Add("defender_weapon_1", defenderWeapon1);
            if (!string.IsNullOrEmpty(defenderWeapon2))
                args.Add("defender_weapon_2", defenderWeapon2);
            if (!string.IsNullOrEmpty(defenderWeapon3))
                args.Add("defender_weapon_3", defenderWeapon3);
            if (!string.IsNullOrEmpty(defenderWeapon4))
                args.Add("defender_weapon_4", defenderWeapon4);
            if (!string.IsNullOrEmpty(defenderWeapon5))
                args.Add("defender_weapon_5", defenderWeapon5);
            if (!string.IsNullOrEmpty(defenderBody1))
                args.Add("defender_body_1", defenderBody1);
            if (!string.IsNullOrEmpty(defenderBody2))
                args.Add("defender_body_2", defenderBody2);
            if (!string.IsNullOrEmpty(defenderBody3))
                args.Add("defender_body_3", defenderBody3);
            if (!string.IsNullOrEmpty(defenderBody4))
                args.Add("defender_body_4", defenderBody4);
            if (!string.IsNullOrEmpty(defenderBody5))
                args.Add("defender_body_5", defenderBody5);
            if (!string.IsNullOrEmpty(defenderAccessory1))
                args.Add("defender_accessory_1", defenderAccessory1);
            if (!string.IsNullOrEmpty(defenderAccessory2))
                args.Add("defender_accessory_2", defenderAccessory2);
            if (!string.IsNullOrEmpty(defenderAccessory3))
                args.Add("defender_accessory_3", defenderAccessory3);
            if (!string.IsNullOrEmpty(defenderAccessory4))
                args.Add("defender_accessory_4", defenderAccessory4);
            if (!string.IsNullOrEmpty(defenderAccessory5))
                args.Add("defender_accessory_5", defenderAccessory5);

            // Experience values are floats converted with the default ToString(). They therefore
            // use the current culture's decimal separator and are not limited to two decimals the
            // way duration is.
            if (attackerExperience1 > 0)
                args.Add("attacker_experience_1", attackerExperience1.ToString());
            if (attackerExperience2 > 0)
                args.Add("attacker_experience_2", attackerExperience2.ToString());
            if (attackerExperience3 > 0)
                args.Add("attacker_experience_3", attackerExperience3.ToString());
            if (attackerExperience4 > 0)
                args.Add("attacker_experience_4", attackerExperience4.ToString());
            if (attackerExperience5 > 0)
                args.Add("attacker_experience_5", attackerExperience5.ToString());
            if (defenderExperience1 > 0)
                args.Add("defender_experience_1", defenderExperience1.ToString());
            if (defenderExperience2 > 0)
                args.Add("defender_experience_2", defenderExperience2.ToString());
            if (defenderExperience3 > 0)
                args.Add("defender_experience_3", defenderExperience3.ToString());
            if (defenderExperience4 > 0)
                args.Add("defender_experience_4", defenderExperience4.ToString());
            if (defenderExperience5 > 0)
                args.Add("defender_experience_5", defenderExperience5.ToString());

            // Star levels follow the same > 0 rule, so a level of 0 is treated as an empty hero
            // slot and left out.
            if (attackerStarLevel1 > 0)
                args.Add("attacker_star_level_1", attackerStarLevel1.ToString());
            if (attackerStarLevel2 > 0)
                args.Add("attacker_star_level_2", attackerStarLevel2.ToString());
            if (attackerStarLevel3 > 0)
                args.Add("attacker_star_level_3", attackerStarLevel3.ToString());
            if (attackerStarLevel4 > 0)
                args.Add("attacker_star_level_4", attackerStarLevel4.ToString());
            if (attackerStarLevel5 > 0)
                args.Add("attacker_star_level_5", attackerStarLevel5.ToString());
            if (defenderStarLevel1 > 0)
                args.Add("defender_star_level_1", defenderStarLevel1.ToString());
            if (defenderStarLevel2 > 0)
                args.Add("defender_star_level_2", defenderStarLevel2.ToString());
            if (defenderStarLevel3 > 0)
                args.Add("defender_star_level_3", defenderStarLevel3.ToString());
            if (defenderStarLevel4 > 0)
                args.Add("defender_star_level_4", defenderStarLevel4.ToString());
            if (defenderStarLevel5 > 0)
                args.Add("defender_star_level_5", defenderStarLevel5.ToString());

            // Promotion levels also use > 0, so an unpromoted hero whose level is 0 gets no key at
            // all and is not sent as "0".
            if (attackerPromotionLevel1 > 0)
                args.Add("attacker_promotion_level_1", attackerPromotionLevel1.ToString());
            if (attackerPromotionLevel2 > 0)
                args.Add("attacker_promotion_level_2", attackerPromotionLevel2.ToString());
            if (attackerPromotionLevel3 > 0)
                args.Add("attacker_promotion_level_3", attackerPromotionLevel3.ToString());
            if (attackerPromotionLevel4 > 0)
                args.Add("attacker_promotion_level_4", attackerPromotionLevel4.ToString());
            if (attackerPromotionLevel5 > 0)
                args.Add("attacker_promotion_level_5", attackerPromotionLevel5.ToString());
            if (defenderPromotionLevel1 > 0)
                args.Add("defender_promotion_level_1", defenderPromotionLevel1.ToString());
            if (defenderPromotionLevel2 > 0)
                args.Add("defender_promotion_level_2", defenderPromotionLevel2.ToString());
            if (defenderPromotionLevel3 > 0)
                args.Add("defender_promotion_level_3", defenderPromotionLevel3.ToString());
            if (defenderPromotionLevel4 > 0)
                args.Add("defender_promotion_level_4", defenderPromotionLevel4.ToString());
            if (defenderPromotionLevel5 > 0)
                args.Add("defender_promotion_level_5", defenderPromotionLevel5.ToString());

            // Per-hero power is dropped at zero. The trophy counts further down are different:
            // they are always sent, even when zero.
            if (attackerHeroPower1 > 0)
                args.Add("attacker_hero_power_1", attackerHeroPower1.ToString());
            if (attackerHeroPower2 > 0)
                args.Add("attacker_hero_power_2", attackerHeroPower2.ToString());
            if (attackerHeroPower3 > 0)
                args.Add("attacker_hero_power_3", attackerHeroPower3.ToString());
            if (attackerHeroPower4 > 0)
                args.Add("attacker_hero_power_4", attackerHeroPower4.ToString());
            if (attackerHeroPower5 > 0)
                args.Add("attacker_hero_power_5", attackerHeroPower5.ToString());
            if (defenderHeroPower1 > 0)
                args.Add("defender_hero_power_1", defenderHeroPower1.ToString());
            if (defenderHeroPower2 > 0)
                args.Add("defender_hero_power_2", defenderHeroPower2.ToString());
            if (defenderHeroPower3 > 0)
                args.Add("defender_hero_power_3", defenderHeroPower3.ToString());
            if (defenderHeroPower4 > 0)
                args.Add("defender_hero_power_4", defenderHeroPower4.ToString());
            if (defenderHeroPower5 > 0)
                args.Add("defender_hero_power_5", defenderHeroPower5.ToString());

            // Item slots run to six per side, not five. The ExpeditionItem parameters are written
            // under item_slot keys, and each is dropped when null or empty.
            if (!string.IsNullOrEmpty(attackerExpeditionItem1))
                args.Add("attacker_item_slot_1", attackerExpeditionItem1);
            if (!string.IsNullOrEmpty(attackerExpeditionItem2))
                args.Add("attacker_item_slot_2", attackerExpeditionItem2);
            if (!string.IsNullOrEmpty(attackerExpeditionItem3))
                args.Add("attacker_item_slot_3", attackerExpeditionItem3);
            if (!string.IsNullOrEmpty(attackerExpeditionItem4))
                args.Add("attacker_item_slot_4", attackerExpeditionItem4);
            if (!string.IsNullOrEmpty(attackerExpeditionItem5))
                args.Add("attacker_item_slot_5", attackerExpeditionItem5);
            if (!string.IsNullOrEmpty(attackerExpeditionItem6))
                args.Add("attacker_item_slot_6", attackerExpeditionItem6);
            if (!string.IsNullOrEmpty(defenderExpeditionItem1))
                args.Add("defender_item_slot_1", defenderExpeditionItem1);
            if (!string.IsNullOrEmpty(defenderExpeditionItem2))
                args.Add("defender_item_slot_2", defenderExpeditionItem2);
            if (!string.IsNullOrEmpty(defenderExpeditionItem3))
                args.Add("defender_item_slot_3", defenderExpeditionItem3);
            if (!string.IsNullOrEmpty(defenderExpeditionItem4))
                args.Add("defender_item_slot_4", defenderExpeditionItem4);
            if (!string.IsNullOrEmpty(defenderExpeditionItem5))
                args.Add("defender_item_slot_5", defenderExpeditionItem5);
            if (!string.IsNullOrEmpty(defenderExpeditionItem6))
                args.Add("defender_item_slot_6", defenderExpeditionItem6);

            // The reward is skipped only for the literal text "null", which the header table gives
            // as the value when the attacker loses. The check compares string values, so any other
            // string is still added, including an empty string or a null reference.
            if (battleRewardId != "null")
                args.Add("battle_reward", battleRewardId);
            
            // ".##" rounds to at most two decimals, drops trailing zeros and has no required
            // integer digit. Example: 12.5f becomes "12.5" and 0.25f becomes ".25". The decimal
            // separator follows the current culture.
            args.Add("duration", duration.ToString(".##"));
            // winner_id and winner are always added, even when null, and the method does not check
            // that winner agrees with winnerId.
            args.Add("winner_id", winnerId);
            args.Add("winner", winner);
            // Trophy counts and used-hero counts are always sent, zero included.
            // playerTotalUsedHeroes is written under the attacker key and opponentTotalUsedHeroes
            // under the defender key.
            args.Add("attacker_trophy", attackerTrophies.ToString());
            args.Add("defender_trophy", defenderTrophies.ToString());
            args.Add("attacker_attacked_heroes", playerTotalUsedHeroes.ToString());
            args.Add("defender_attacked_heroes", opponentTotalUsedHeroes.ToString());

            // xp_gained appears only for a positive reward; a zero or negative reward leaves the
            // key out.
            if (xpReward > 0)
                args.Add("xp_gained", xpReward.ToString());

            // All sections above feed one call. Any exception from an Add call, or a null service,
            // stops the whole event, not just the faulty field.
            analytics.TrackEvent(eventName, args);
        }

        /*
        Name       | Type    | Required | Description

        event_name | String  | true     | Event Unique Name (tournament_reward)
        user_id    | String  | true     | ID of the player won the prize on that tournament season
        tournament_rank  | int | true    | Tournament rank player achieved at the end of the tournament
        reward      | String  | true    | ID of the reward player gets after tournament end
        */
        public static void TournamentReward(string userId,
                                            int rank,
                                            string rewardId,
                                            int trophies)
        {
            // All four fields are always sent, with no checks. trophies is added as a plain count
            // next to the rank, and rank is converted with ToString() whatever its sign.
            string eventName = "tournament_reward";
            Dictionary<string, string> args = new Dictionary<string, string>();

            args.Add("user_id", userId);
            args.Add("tournament_rank", rank.ToString());
            args.Add("reward", rewardId);
            args.Add("trophies", trophies.ToString());

            analytics.TrackEvent(eventName, args);
        }

        /// <summary>
        /// Sends a chat event with the user id and a type chosen by the caller. Both values are
        /// added exactly as given, null included.
        /// </summary>
        public static void Chat(string userId,
                                string type)
        {
            string eventName = "chat";
            Dictionary<string, string> args = new Dictionary<string, string>();

            args.Add("user_id", userId);
            args.Add("type", type);

            analytics.TrackEvent(eventName, args);
        }

        /// <summary>
        /// Records the chosen nickname under the nick_name key of a nickname event; the value is
        /// not trimmed or checked in any way.
        /// </summary>
        public static void SetNickname(string nickname)
        {
            string eventName = "nickname";
            Dictionary<string, string> args = new Dictionary<string, string>();

            args.Add("nick_name", nickname);

            analytics.TrackEvent(eventName, args);
        }

        /// <summary>
        /// Reports a rank change. The previous and new rank arrive as strings, so the method does
        /// no comparison and sends whatever text the caller formatted, together with the given type
        /// and state.
        /// </summary>
        public static void TrackRank(string type, string state, string previousRank, string newRank)
        {
            string eventName = "rank_status";
            Dictionary<string, string> args = new Dictionary<string, string>();

            args.Add("type", type);
            args.Add("state", state);
            args.Add("previous_rank", previousRank);
            args.Add("new_rank", newRank);

            analytics.TrackEvent(eventName, args);
        }
    }
}
