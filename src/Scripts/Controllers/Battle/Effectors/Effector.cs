/*
 * Base class for the effects a skill applies to one target hero. OnInit must come first: it binds
 * the data, owner, skill and target, registers itself on the target unless the skill is a base
 * attack, snapshots the values of marked parameters, and collects the owner's expedition items
 * that match this effector id. OnAwake clears completion. OnStart sets the countdown and applies
 * on-target visuals. OnUpdate counts down and flags IsComplete. OnEnd or OnCancel then detach the
 * effector from the target. The collected expedition items feed the flat bonuses that
 * EffectorHelpers adds to duration, damage, heals and the other parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle.Effectors {

    public class Effector : IComparable<string>, IDisposable {

        /// <summary>
        /// Set by OnInit; this is null before that call.
        /// </summary>
        public EffectorData effectorData { get; private set; }

        public HeroController ownerHero { get; private set;}

        public Skill ownerSkill { get; private set;}

        /// <summary>
        /// Despite its name, this holds the remaining seconds. OnStart sets it to duration plus
        /// bonuses, and OnUpdate decrements it.
        /// </summary>
        public float endTime { get; private set; }

        /// <summary>
        /// Set true by the countdown, target death, SetIsComplete or OnCancel. It is reset to false
        /// by OnAwake and OnEnd.
        /// </summary>
        public bool IsComplete { get; private set; }

        public bool IsSkillComplete { get; set; }

        /// <summary>
        /// The single hero this effector acts on.
        /// </summary>
        protected HeroController currTarget;

        protected BattleFXController battleFxController;

        protected Controllers.BattleController battleController;

        /// <summary>
        /// Gates OnUpdate so the countdown starts only after OnStart.
        /// </summary>
        protected bool hasStarted;

        /// <summary>
        /// The current stack count of the effect
        /// </summary>
        protected int stackCount = 0;

        // effectorMultiplier >= 1
        private float effectorMultiplier = 1.0f;

        private List<GameObject> currEffects = new List<GameObject>();

        /// <summary>
        /// Maps each EffectorParameter-marked field name to its value as it was at OnInit.
        /// </summary>
        private Dictionary<string, float> parameterModifiers = new Dictionary<string, float>();

        /// <summary>
        /// The current applicable hero expedition items for this effector type
        /// </summary>
        protected List<ExpeditionItem> appliedExpeditionItems = new List<ExpeditionItem>();

        public Effector() {}

        public virtual void OnInit(EffectorData effectorData, BattleFXController battleFxController, Controllers.BattleController battleController, HeroController ownerHero, Skill ownerSkill, HeroController target) {
            this.effectorData = effectorData;
            this.battleFxController = battleFxController;
            this.battleController = battleController;
            this.ownerHero = ownerHero;
            this.ownerSkill = ownerSkill;
            this.currTarget = target;

            // Base attacks are not registered on the target. The flag passed is true when the
            // target is on the owner's side.
            if(!ownerSkill.IsBaseAttack()){
                currTarget.AddEffector(this, ownerHero.BattleSide == target.BattleSide);
            }

            // The (float) cast unboxes, so every marked field must be a float. Dictionary.Add
            // throws on a repeated name, so OnInit can run only once per instance.
            FieldInfo[] effectorFields = typeof(EffectorData).GetFields();
            foreach(FieldInfo fi in effectorFields) {
                 if (System.Attribute.IsDefined(fi, typeof(EffectorParameter))) {
                    string parameterName = fi.Name;
                    parameterModifiers.Add(parameterName, (float)fi.GetValue(effectorData));
                }
            }

            // The item list is appended, not replaced; it backs GetAllValidExpeditionItems for
            // every bonus lookup.
            appliedExpeditionItems.AddRange(ownerHero.GetAllExpeditionItemsForEffectorId(effectorData.id));
        }

        public void Dispose() {

        }

        /// <summary>
        /// the backing list for all valid expedition items
        /// </summary>
        public List<ExpeditionItem> GetAllValidExpeditionItems() {
            return appliedExpeditionItems;
        }

        public virtual void OnAwake() {
            IsComplete = false;
        }

        public virtual void OnEnter() {
        }

        protected void RemoveEffectorsFromTargets() {
            currTarget.RemoveEffector(this);
        }

        public virtual void OnStart() {
            // For example, a duration of 5 plus expedition bonuses totalling 2 gives 7 seconds.
            endTime = effectorData.duration + EffectorHelpers.GetModValueForParameter(ownerHero, this, "duration");
            AddEffectorsToTargets();

            hasStarted = true;

            // The popup is shown immediately, and only when popupText is set.
            if(!string.IsNullOrEmpty(effectorData.popupText)) {
                ShowEffectorPopupTextOnTarget(0f);
            }
        }

        public virtual void OnUpdate() {
            if (!hasStarted)
                return;

            // Bonuses are re-read every update, which also runs ExecuteEvent on items with a
            // positive duration value. With a total duration of 0 or less, the countdown never
            // runs, and the effector completes only through SetIsComplete, target death or
            // OnCancel.
            if (!IsComplete && effectorData.duration + EffectorHelpers.GetModValueForParameter(ownerHero, this, "duration") > 0) {
                endTime -= Time.deltaTime;
                // The check is strictly below zero, so the effector completes on the first frame
                // after the time runs out.
                if (endTime < 0) {
                    IsComplete = true;
                    GGLogger.GetLogWriter("Global").Info("Effect is complete: " + effectorData.id);
                }
            }
        }

        public virtual void OnEnd() {
            // Skill visuals for this effector are cleared only for non-base-attack skills that opt
            // in through disableEffectsOnEnd.
            if(!ownerSkill.HeroSkillData.isBaseAttack && ownerSkill.HeroSkillData.disableEffectsOnEnd) {
                ownerSkill.ClearAllEffectsForEffector(this);
            }

            currEffects.Clear();

            // The effector is detached from the target before the skill is told it ended, and
            // IsComplete is then reset to false.
            RemoveEffectorsFromTargets();

            ownerSkill.OnEffectorEnd(this);

            IsComplete = false;
        }

        public virtual void OnCancel() {
            // A cancel clears every effect of the skill, not just this one's. It also skips
            // OnEffectorEnd and leaves IsComplete true.
            if(!ownerSkill.HeroSkillData.isBaseAttack){
                ownerSkill.ClearAllEffectsForEffector(this);
                ownerSkill.ClearAllEffects();
            }

            currEffects.Clear();
            RemoveEffectorsFromTargets();

            IsComplete = true;
        }

        /// <summary>
        /// called from either battlecontroller (for monster to monster) or from target when target dies
        /// </summary>
        public void OnTargetHeroDied() {
            IsComplete = true;
            GGLogger.GetLogWriter("Global").Info("Target hero died, effect is complete: " + effectorData.id);
        }

        protected void SetIsComplete(){
            // Zeroing endTime makes GetEffectorTimeNormalized report 0 right away.
            endTime = 0;
            IsComplete = true;
        }

        public int CompareTo(string otherId){
            // The sign is taken from otherId's point of view, and equal ids give 0.
            return otherId.CompareTo(effectorData.id);
        }

        /// <summary>
        /// Returns the hero which is currently controlled
        /// </summary>
        /// <returns></returns>
        public virtual HeroController GetAffected(){
            return currTarget;
        }

        protected void AddEffectorsToTargets() {
            // On-target visuals use the base duration, without expedition bonuses.
            if(currTarget != null && !string.IsNullOrEmpty(ownerSkill.HeroSkillData.onTargetEffect)) {
                ownerSkill.ApplyAllEffectsToTarget(ownerSkill.HeroSkillData.onTargetEffect, "onTarget", currTarget, this, effectorData.duration);
            }
        }

        public virtual void AddEffectorMultiplier(EffectorData effectorData) {
            // The multiplier starts at 1 and grows by 1 up to stackLimit. With a limit of 3 it
            // goes 1, 2, 3 and then stops. stackCount stays 0 until the first stack is added.
            if (effectorMultiplier >= effectorData.stackLimit) {
                return;
            }

            effectorMultiplier += 1;

            stackCount = Mathf.CeilToInt(effectorMultiplier);
        }

        public virtual void AddEffectorAddition(HeroController ownerHero, EffectorData otherEffector) {
        }

        public virtual float GetEffectorTimeNormalized() {
            // For example, 2.5 seconds left of 5 gives 0.5. Bonus duration can push the value
            // above 1, and a base duration of 0 makes the float division give infinity or NaN.
            return endTime / effectorData.duration;
        }

        public virtual void ShowEffectorPopupTextOnTarget(float delay) {
            // SceneAttachment hosts the coroutine, because this plain class cannot start one
            // itself.
            SceneAttachment.AttachCoroutine(ShowEffectorPopupTextOnTargetInternal(delay));
        }

        private IEnumerator ShowEffectorPopupTextOnTargetInternal(float delay) {
            yield return new WaitForSeconds(delay);
            // popupTextColor needs at least three entries, read as red, green and blue.
            EffectorHelpers.ShowPopupText(battleFxController, currTarget, effectorData.popupText, effectorData.popupTextColor[0], effectorData.popupTextColor[1], effectorData.popupTextColor[2]);
        }

        public float GetBaseAttackDamageBuff() {
            // This returns the raw data value without expedition bonuses, unlike the speed and
            // drain getters, which add them and report them through ref.
            return effectorData.basicAttackDamageBuff;
        }

        public float GetBaseAttackSpeedBuff(ref float modAmount) {
            modAmount = EffectorHelpers.GetModValueForParameter(ownerHero, this, "basicAttackSpeedBuff");
            return effectorData.basicAttackSpeedBuff + modAmount;
        }

        public float GetHealthDrain(ref float modAmount) {
            modAmount = EffectorHelpers.GetModValueForParameter(ownerHero, this, "healthDrainPerc");
            return effectorData.healthDrainPerc + modAmount;
        }

        public float GetEffectorStackModifier() {
            return effectorMultiplier;
        }

        public float GetDamageModifier() {
            return effectorData.damageModifierPerc;
        }

        public virtual float GetShieldDamageMod(float damage) {
            // These are neutral defaults for non-shield effectors; Shield overrides them.
            return 1f;
        }

        public virtual float GetShieldPower() {
            return 0f;
        }

        public virtual float GetMaxShieldPower() {
            return 0f;
        }

        public int GetCurrStackCount() {
            return stackCount;
        }
    }
}
