/*
 * Holds static formulas that turn an effector's data, its owner's stats and expedition-item
 * bonuses into damage, heal amounts and floating text. Expedition bonuses are flat numbers summed
 * by parameter name. Summing them also fires the event of each item with a positive value, so any
 * calculation can trigger item events. CalcTotalDamage adds percentage damage, HP-based damage and
 * global modifiers, then scales the sum by the owner's DamageMod.
 */
using BrataRen.MergeKingdom.Battle.Effectors;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle {
	public static class EffectorHelpers {

        /// <summary>
        /// Items without the key are skipped, and no items gives 0. For example, items with +2 and
        /// -1 give 1, and only the +2 item fires its event.
        /// </summary>
        public static float GetModValueForParameter(HeroController ownerHero, Effector effector, string parameter) {
            float modAmountFlat = 0;
            foreach (ExpeditionItem expeditionItem in effector.GetAllValidExpeditionItems()) {
                if (expeditionItem.valueLookUp.ContainsKey(parameter)) {
                    float expeditionAmount = expeditionItem.valueLookUp[parameter];
                    modAmountFlat += expeditionAmount;
                    if (expeditionAmount > 0) {
                        expeditionItem.ExecuteEvent(ownerHero);
                    }
                }
            }
            return modAmountFlat;
        }

        public static float CalcGlobalHealthMods(HeroController ownerHero, Effector effector, float baseAmount) {
            float flatHeal = GetModValueForParameter(ownerHero, effector, "globalHealModFlat");
            float percHeal = GetModValueForParameter(ownerHero, effector, "globalHealModPerc");
            // This returns only the extra amount, not the base plus the extra. For example, a base
            // of 50 with 10% and a flat 5 gives 10.
            float total = (baseAmount * (percHeal / 100) + flatHeal);
            return total;
        }

        public static float CalcGlobalDamageMods(HeroController ownerHero, Effector effector, float baseAmount) {
            float flatDamage = GetModValueForParameter(ownerHero, effector, "globalDamageModFlat");
            float percDamage = GetModValueForParameter(ownerHero, effector, "globalDamageModPerc");
            // This follows the same rule as the heal modifiers: a base of 150 with 10% and a flat
            // 5 gives 20.
            float total = (baseAmount * (percDamage / 100) + flatDamage);
            return total;
        }

        public static int CalcHealthIncOverTime(HeroController ownerHero, Effector effector, ref float modAmount) {
            float modAmountHealPer = GetModValueForParameter(ownerHero, effector, "hpPercHeal");

            // For example, a MaxHealth of 200 with 10% plus a 5% bonus gives 30 before global
            // modifiers. modAmount is never written here, so callers get back what they passed in.
            float baseHeal = ownerHero.MaxHealth * ((effector.effectorData.hpPercHeal + modAmountHealPer)/ 100);

            // Mathf.RoundToInt rounds halves to the even integer.
            return Mathf.RoundToInt(baseHeal + CalcGlobalHealthMods(ownerHero, effector, baseHeal));
        }

        // default dmg calc

        /// <summary>
        ///  calculates damage of atleast atkDamage * (effector.effectorData.damagePercDamage / 100)
        ///   and applies associated buffs and debuffs
        /// </summary>
        /// <param name="ownerHero"></param>
        /// <param name="effector"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static float CalcPercDamage(HeroController ownerHero, Skill ownerSkill, Effector effector, HeroController target, ref float expeditionModAmount) {
            float modAmount = GetModValueForParameter(ownerHero, effector, "damagePercDamage");
            expeditionModAmount = modAmount;
            // The factors multiply in a chain. For example, totalFlatDamage 100 at 50% plus a 10%
            // bonus gives 60; with a stack multiplier of 2 and every other factor at 1, that
            // becomes 120.
            float damage = ownerSkill.GetHeroStats().totalFlatDamage * ((effector.effectorData.damagePercDamage + modAmount) / 100) *
                ownerHero.GetAllBaseAttackDamageBuffs() * effector.GetEffectorStackModifier() * target.GetAllDamageModifiers() *
                CalcDefenderStatsMod(ownerHero, ownerSkill, effector, target);
            return damage;
        }

        public static float CalcOwnerPerHPDamage(HeroController ownerHero, Skill ownerSkill, Effector effector, HeroController target, ref float expeditionModAmount) {
            float ownerHPPercAdditionalDamage = GetModValueForParameter(ownerHero, effector, "hpPercDamage");
            float percOfTargetHPDamage = GetModValueForParameter(ownerHero, effector, "enemyPercHPDamage");

            // Inside CalcTotalDamage this overwrites the value stored by CalcPercDamage, so
            // callers see only these two HP bonuses.
            expeditionModAmount = ownerHPPercAdditionalDamage + percOfTargetHPDamage;
            // For example, an owner MaxHealth of 1000 at 2% gives 20, which is then multiplied by
            // the stack multiplier.
            float ownerAdditionalDamage = ownerHero.MaxHealth * ((effector.effectorData.hpPercDamage + ownerHPPercAdditionalDamage) / 100) * effector.GetEffectorStackModifier();

            // add perc damage by target hero max hp
            float enemyAdditionalDamage = target.MaxHealth * ((effector.effectorData.enemyPercHPDamage + percOfTargetHPDamage) / 100) * effector.GetEffectorStackModifier();

            return ownerAdditionalDamage + enemyAdditionalDamage;
        }

        public static float CalcDefenderStatsMod(HeroController ownerHero, Skill ownerSkill, Effector effector, HeroController target) {
            // add flat damage depending on whether the target is a defender
            float defenderDamage = ownerHero.BattleSide == BattleSide.ENEMY ?
                                    ownerSkill.GetHeroCombatData().defenderStatsModifier : 1.0f;
            return defenderDamage;
        }

        public static float CalcTotalDamage(HeroController ownerHero, Skill ownerSkill, Effector effector, HeroController target, ref float expeditionModAmount) {
            float damage = CalcPercDamage(ownerHero, ownerSkill, effector, target, ref expeditionModAmount);
            float ownerAdditionalDamage = 0;

            ownerAdditionalDamage = CalcOwnerPerHPDamage(ownerHero, ownerSkill, effector, target, ref expeditionModAmount);

            float beforeTotalModDmg = damage + ownerAdditionalDamage;

            // Global modifiers are computed on the combined sum. For example, 120 plus 30 gives
            // 150, and 10% plus a flat 5 adds 20, for 170 before DamageMod.
            damage += ownerAdditionalDamage + CalcGlobalDamageMods(ownerHero, effector, beforeTotalModDmg);

            return damage * ownerHero.DamageMod;
        }

        public static float CalcLifeStealHealth(HeroController ownerHero, Skill ownerSkill, Effector effector, HeroController target, ref float modAmount) {
            // The drain percentage is read from the target, not the owner.
            return target.GetAllHealthDrainPerAttack(ref modAmount);
        }

        public static void DoDamageTextPopup(BattleFXController battleFxController, HeroController target, float amount, float modAmount = 0) {
            // The (int) cast truncates, so 12.9 damage shows as "-12". A positive bonus is
            // appended in parentheses.
            string dmgString = string.Format("-{0}", (int)amount);

            dmgString += (modAmount > 0) ? string.Format(" -({0}) HP", modAmount) : " HP";
            battleFxController.CreateFloatingTextObject("-1", target.UniqueId, target.heroOVC.contextAnchor.position + new Vector3(0.0f, 0.2f), dmgString, MergeKingdomUtils.RGBToColor(249, 116, 116), 0.6f, 0.05f, "battleFloatingTextAnimated");
        }

        public static void DoAddHealthTextPopup(BattleFXController battleFxController, HeroController target, float amount, float modAmount = 0) {
            // The heal amount is formatted as given, without truncation.
            string dmgString = string.Format("+{0}", amount);

            dmgString += (modAmount > 0) ? string.Format(" +({0}) HP", modAmount) : " HP";
            battleFxController.CreateFloatingTextObject("-1", target.UniqueId, target.heroOVC.contextAnchor.position, dmgString, Color.green, 0.35f, 0.025f, "healFloatingText");
        }

        public static void ShowPopupText(BattleFXController battleFxController, HeroController target, string text, int red, int green, int blue, float modAmount = 0) {
            battleFxController.CreateFloatingTextObject("-1", target.UniqueId, target.heroOVC.contextAnchor.position + new Vector3(0.0f, 0.6f), text, MergeKingdomUtils.RGBToColor(red, green, blue), 0.0f, 0.0f, "battleFloatingTextAnimated");
        }
    }
}
