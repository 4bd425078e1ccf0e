/*
 * Runs one hero skill from cooldown to effect. While IDLE, OnUpdate counts NextAttackTime down,
 * scaled by the hero's attack speed buffs. The skill then passes through AWAKE, where targets are
 * gathered, and ACTIVATED, where animation, activation effect and audio start, then EXECUTING and
 * TARGETING. In TARGETING, effectors are built per target according to each effector's stacking
 * type, then awoken, started and kept in activeEffectors. OnExit or OnCancel ends the skill, and
 * OnCleanUp returns it to IDLE. Spawned particle objects are grouped in EffectData records so they
 * follow their target and can be disabled together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Battle.Effectors;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle.Skills
{
	/// <summary>
	/// Groups the particle objects spawned on one target. PlaySkillEffect fills skill and
	/// ApplyAllEffectsToTarget fills effector, and the lookups find records by target, skill or
	/// effector.
	/// </summary>
	public class EffectData
	{
		public HeroController target;
		public Skill skill;
		public Effector effector;
		public List<GameObject> effects;
	}

	public class Skill : IDisposable
	{
		protected BattleFXController battleFxController;
		protected BattleController battleController;
		protected ActionController actionController;
		/// <summary>
		/// Effectors created in the targeting step. Completion checks, cancel and Dispose act on
		/// this list, and OnExit empties it.
		/// </summary>
		protected List<Effector> activeEffectors = new List<Effector>();
		protected HeroSkillData skillData;
		protected ObjectFactory objectFactory;
		protected CombatData heroCombatData;
		/// <summary>
		/// Targets gathered in OnAwake from every effector's targeting rule; two effectors that
		/// share a target add it twice.
		/// </summary>
		protected List<HeroController> currTargets = new List<HeroController>();
		protected DataProvider dataProvider;
		protected GameObject onHitEffect;
		private SkillState skillState;
		/// <summary>
		/// Spawned particle groups. Each record follows its target in UpdatePosOfAllEffects until
		/// one of the Clear methods disables and removes it.
		/// </summary>
		private List<EffectData> allEffects = new List<EffectData>();

		public HeroController heroController { get; protected set; }

		public SkillState state {
			get { return skillState; }
			set {
				// Every transition is logged with the skill id, so skillData must be set before
				// the first assignment, as Init does.
				GGLogger.GetLogWriter().Info("Setting skill with id: " + skillData.id + "  to state: " + value.ToString());
				skillState = value;

			}
		}

		public float NextAttackTime { get; protected set; }

		public HeroSkillData HeroSkillData {
			get { return skillData; }
			set { skillData = value; }
		}

		public virtual void Init(BattleController battleController, HeroSkillData skillData, HeroController owner, ObjectFactory objectFactory, CombatData combatData, BattleFXController battleFxController, ActionController actionController)
		{
			this.battleController = battleController;
			this.skillData = skillData;
			this.objectFactory = objectFactory;
			this.battleFxController = battleFxController;
			this.actionController = actionController;
			heroCombatData = combatData;
			heroController = owner;
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

			state = SkillState.IDLE;
			SetNextAttackTime();
			// First use is staggered: the cooldown plus a random offset in [-cooldown, cooldown].
			// A 4 second cooldown gives a first NextAttackTime between 0 and 8.
			NextAttackTime += UnityEngine.Random.Range(-skillData.coolDownTime, skillData.coolDownTime);
		}

		public void Dispose()
		{
			foreach (var a in activeEffectors)
				a.Dispose();

			activeEffectors.Clear();
		}

		public bool CanCancelSkill()
		{
			// False in AWAKE, TARGETING and ENDED.
			return state == SkillState.ACTIVATED || state == SkillState.EXECUTING || state == SkillState.IDLE;
		}

		public CombatData GetHeroCombatData()
		{
			return heroCombatData;
		}

		public HeroStats GetHeroStats()
		{
			return heroController.heroStats;
		}

		public bool CanExecute()
		{
			// Only an IDLE skill may start; OnCleanUp is what returns an ended skill to IDLE.
			return state == SkillState.IDLE;
		}

		public string GetSkillDisplayName()
		{
			return skillData.displayName;
		}

		public BattlePauseFinishedType GetSkillPauseFinishType()
		{
			return skillData.battlePauseFinishType;
		}

		public string GetSkillIconPath()
		{
			return skillData.iconPathPlayer;
		}

		/// <summary>
		/// Targets are resolved again here for each effector id rather than taken from currTargets,
		/// so they reflect the battle at targeting time. Ids with no current target add nothing.
		/// </summary>
		private List<Effector> CreateEffectors()
		{
			List<Effector> allEffectors = new List<Effector>();

			foreach (var effectorId in skillData.effector)
			{
				var effectorData = dataProvider.GetEffectorData(effectorId);
				var skillTargets = battleController.battleTargetingController.GetTargets(effectorData.target, heroController);

				if (skillTargets.Any())
				{
					allEffectors.AddRange(CreateEffectorsForTargets(effectorData, skillTargets));
				}
			}

			return allEffectors;
		}

		private List<Effector> CreateEffectorsForTargets(EffectorData effectorData, List<HeroController> targets)
		{
			List<Effector> newEffectors = new List<Effector>();

			foreach (var target in targets)
			{
				// NONE adds only when the id is absent. MULTIPLIER and ADDITION fold into an
				// existing instance and return nothing new, otherwise they add one. NEW_INSTANCE
				// adds until stackLimit instances exist, and REPLACE removes the old instance
				// first. Any other value adds nothing.
				switch (effectorData.stackingType)
				{
					case EffectorStackType.NONE:
						newEffectors.AddIfNotNull(HandleNoneStack(target, effectorData));
						break;
					case EffectorStackType.MULTIPLIER:
						if (target.HasEffectorWithIdApplied(effectorData.id))
						{
							HandleMultiplierStack(target, effectorData);
						}
						else
						{
							newEffectors.Add(HandleNoneStack(target, effectorData));
						}
						break;
					case EffectorStackType.NEW_INSTANCE:
						newEffectors.AddIfNotNull(HandleNewInstanceStack(target, effectorData));
						break;
					case EffectorStackType.ADDITION:
						if (target.HasEffectorWithIdApplied(effectorData.id))
						{
							// The existing effector it returns is not collected, so it is not
							// added to activeEffectors a second time.
							HandleAdditionStack(target, effectorData);
						}
						else
						{
							newEffectors.AddIfNotNull(HandleNoneStack(target, effectorData));
						}
						break;
					case EffectorStackType.REPLACE:
						newEffectors.AddIfNotNull(HandleReplaceStack(target, effectorData));
						break;
				}
			}

			return newEffectors;
		}

		/// <summary>
		/// Returns null when the target already carries an effector with this id.
		/// </summary>
		private Effector HandleNoneStack(HeroController target, EffectorData effectorData)
		{
			Effector foundEffector = target.GetEffectorWithId(effectorData.id);

			if (foundEffector != null)
				return null;

			return AddEffectorToTarget(target, effectorData);
		}

		/// <summary>
		/// Reached only after HasEffectorWithIdApplied is true, so the lookup is expected to find
		/// an instance.
		/// </summary>
		private void HandleMultiplierStack(HeroController target, EffectorData effectorData)
		{
			Effector foundEffector = target.GetEffectorWithId(effectorData.id);

			foundEffector.AddEffectorMultiplier(effectorData);
		}

		private Effector HandleAdditionStack(HeroController target, EffectorData effectorData)
		{
			// With stackLimit 3 and three instances already on the target, nothing is added.
			if (target.GetNumEffectorsWithID(effectorData.id) >= effectorData.stackLimit)
				return null;

			Effector foundEffector = target.GetEffectorWithId(effectorData.id);
			foundEffector.AddEffectorAddition(heroController, effectorData);

			return foundEffector;
		}

		private Effector HandleNewInstanceStack(HeroController target, EffectorData effectorData)
		{
			if (target.GetNumEffectorsWithID(effectorData.id) >= effectorData.stackLimit)
				return null;

			return AddEffectorToTarget(target, effectorData);
		}

		private Effector HandleReplaceStack(HeroController target, EffectorData effectorData)
		{
			Effector foundEffector = target.GetEffectorWithId(effectorData.id);

			if (foundEffector != null)
				target.RemoveEffectorWithId(effectorData.id);

			return AddEffectorToTarget(target, effectorData);
		}

		/// <summary>
		/// The effector class is found by name inside the Effectors namespace through reflection.
		/// Type.GetType with a namespace-qualified name searches only the calling assembly and the
		/// core library, so the class must live there. An unknown name is logged and yields null.
		/// </summary>
		private Effector AddEffectorToTarget(HeroController target, EffectorData effectorData)
		{
			string namespacePath = "BrataRen.MergeKingdom.Battle.Effectors.";
			string effectorCreateString = namespacePath + effectorData.klassName;
			Type effectorType = Type.GetType(effectorCreateString);

			if (effectorType == null)
			{
				GGLogger.GetLogWriter().Fatal(string.Format("Warning: CreateEffectors couldn't find effector with ID: {0}",
					effectorCreateString));

				return null;
			}

			var effector = (Effector)Activator.CreateInstance(effectorType);
			// Initialised with this skill's owner as caster, this skill and the target, before any
			// OnAwake call.
			effector.OnInit(effectorData, battleFxController, battleController, heroController, this, target);

			return effector;
		}

		public bool IsBaseAttack()
		{
			return skillData.isBaseAttack;
		}

		/// <summary>
		/// Clears Move, Victory and Attack so the Special animation set next in OnEnter plays on
		/// its own.
		/// </summary>
		private void SetAllAnimationBools(bool value)
		{
			heroController.SetAnimationBool("Move", false);
			heroController.SetAnimationBool("Victory", false);
			heroController.SetAnimationBool("Attack", false);
		}

		public virtual void OnAwake()
		{
			GGLogger.GetLogWriter().Info("OnAwake skill with ID: " + skillData.id + " " + heroCombatData.id);
			state = SkillState.AWAKE;

			// Targets are fixed here; GetAllAffectedBySkill later reports them alongside the
			// heroes the effectors report.
			GetAllTargets();
		}

		private void GetAllTargets()
		{
			currTargets.Clear();

			foreach (var effectorId in skillData.effector)
			{
				var effectorData = dataProvider.GetEffectorData(effectorId);
				currTargets.AddRange(battleController.battleTargetingController.GetTargets(effectorData.target, heroController));
			}
		}

		public virtual void OnEnter()
		{
			// Runs only once after OnAwake; any other state, including a repeated call, is
			// ignored.
			if (state != SkillState.AWAKE)
				return;

			GGLogger.GetLogWriter().Info("Starting skill with ID: " + skillData.id + " " + heroCombatData.id);
			state = SkillState.ACTIVATED;

			OnEnterEffectors();
			if (!string.IsNullOrEmpty(skillData.onSkillActivationEffect))
			{
				PlaySkillEffect(skillData.onSkillActivationEffect, "onActivation", heroController, this);
			}

			// Specials clear the other flags and force the Special clip. Base attacks only raise
			// Attack, which is what GetAnimationForSkill returns for them.
			if (!skillData.isBaseAttack)
			{
				SetAllAnimationBools(false);
				heroController.SetAnimationBool("Special", true);
				heroController.PlayAnimation("Special");
			}
			else
			{
				heroController.SetAnimationBool(GetAnimationForSkill(), true);
			}

			actionController.HandleAudioAction(skillData.audioAction);
		}

		private String GetAnimationForSkill()
		{
			if (skillData.isBaseAttack)
				return "Attack";

			return "Special";
		}

		private void OnAwakeEffectors()
		{
			foreach (var a in activeEffectors)
				a.OnAwake();
		}

		private void OnEnterEffectors()
		{
			foreach (var a in activeEffectors)
				a.OnEnter();
		}

		private void StartEffectors()
		{
			foreach (var a in activeEffectors)
				a.OnStart();
		}

		public virtual void OnUpdate()
		{
			// Only IDLE counts the cooldown down, but effects follow their targets in every state.
			switch (state)
			{
				case SkillState.IDLE:
					OnUpdateIdle();
					break;
			}

			UpdatePosOfAllEffects();
		}

		public virtual void OnUpdateIdle()
		{
			float lowestMultiplier = 0f;
			// Attack speed buffs make the cooldown run faster. At 0.02 s per frame and a combined
			// multiplier of 1.5, NextAttackTime drops by 0.03 per frame.
			NextAttackTime -= Time.deltaTime * heroController.GetAllBaseAttackSpeedBuffs(ref lowestMultiplier);
		}

		public virtual void OnUpdatePaused()
		{
			// While paused, effects keep following targets but the cooldown does not advance.
			UpdatePosOfAllEffects();
		}

		public bool AreAllEffectorsComplete()
		{
			// An empty list counts as complete because both counts are zero.
			var completeEffectors = activeEffectors.FindAll(o => o.IsComplete);

			return completeEffectors.Count == activeEffectors.Count;
		}

		public virtual void OnExit()
		{
			// This guard makes OnExit a no-op when repeated, or after OnCancel or
			// KillSkillExecution, which set ENDED first.
			if (state == SkillState.ENDED)
				return;

			if (!skillData.isBaseAttack)
			{
				heroController.SetAnimationBool("Special", false);
			}

			// ENDED is set before the hero is notified, so an OnExit re-entered during
			// OnSkillFinished returns at the guard.
			state = SkillState.ENDED;
			heroController.OnSkillFinished(this);
			SetNextAttackTime();

			foreach (var a in activeEffectors)
				a.IsSkillComplete = true;
			
			// Only the record created for this skill by PlaySkillEffect is disabled;
			// effector-owned records stay in allEffects.
			ClearAllEffectsForSkill(this);
			activeEffectors.Clear();
		}

		/// <summary>
		/// Ends the skill without the ENDED guard, without notifying the hero and without touching
		/// effectors or spawned effects, but still restarts the cooldown.
		/// </summary>
		internal virtual void KillSkillExecution()
		{
			if(!skillData.isBaseAttack)
			{
				heroController.SetAnimationBool("Special", false);
			}

			SetNextAttackTime();
			state = SkillState.ENDED;
		}

		public virtual void OnCancel()
		{
			if (state == SkillState.ENDED)
				return;

			if (!skillData.isBaseAttack)
			{
				heroController.SetAnimationBool("Special", false);
			}

			state = SkillState.ENDED;
			// Unlike OnExit, the cooldown is zeroed, so once OnCleanUp returns the skill to IDLE
			// it is ready at once. Effectors are cancelled but kept in the list.
			NextAttackTime = 0;

			foreach (var a in activeEffectors)
			{
				a.OnCancel();
			}
		}

		public string GetSkillId()
		{
			return skillData.id;
		}

		public float GetManaCost()
		{
			return skillData.manaCost;
		}

		/// <summary>
		/// Overridable; the base version restarts the countdown at the full coolDownTime.
		/// </summary>
		protected virtual void SetNextAttackTime()
		{
			NextAttackTime = skillData.coolDownTime;
		}

		internal void OnHeroDied()
		{
			// Hides only the first effect record whose target is the owning hero; its objects stay
			// in allEffects.
			SetAllEffectsForHeroActive(heroController, false);
		}

		internal void OnEffectorEnd(Effector effector)
		{
			// An effector the skill no longer lists, for example after OnExit emptied the list, is
			// only logged.
			if (activeEffectors.Contains(effector) == false)
			{
				GGLogger.GetLogWriter().Warning("Warning: Effector with id: " + effector.effectorData.id + " ended but isn't active in skill.");
				return;
			}

			if (onHitEffect != null)
				onHitEffect.SetActive(false);

		}

		protected virtual void OnTargetEffect()
		{
			// The state is TARGETING while effectors are made. All new effectors are awoken and
			// added to activeEffectors before any of them starts.
			if (state == SkillState.ENDED)
				return;

			state = SkillState.TARGETING;

			battleController.BattleFxController.SetLayerAllEffects(heroController.UniqueId, "BattleParticleEffects", BattleFXType.PARTICLE);

			if (!skillData.isBaseAttack)
			{
				heroController.SetAnimationBool("Special", false);
			}
			var createdEffectors = CreateAndAwakeEffectors();

			foreach (var a in createdEffectors)
				a.OnStart();
		}

		private List<Effector> CreateAndAwakeEffectors()
		{
			var currentEffectors = CreateEffectors();

			foreach (var a in currentEffectors)
				a.OnAwake();

			activeEffectors.AddRange(currentEffectors);

			return currentEffectors;
		}

		protected virtual void OnExecutionEffect()
		{
			if (state == SkillState.ENDED)
				return;

			state = SkillState.EXECUTING;

			// An empty onExecutionEffect still adds a null entry, because PlayEffect returns null
			// for it; loops over effects skip nulls.
			PlaySkillEffect(skillData.onExecutionEffect, "onActivation", heroController, this);

			battleController.BattleFxController.SetLayerAllEffects(heroController.UniqueId, "BattleParticleEffects", BattleFXType.PARTICLE);
		}

		public virtual void OnExecutionEvent()
		{
			// Execution events count only straight after OnEnter. OnTargetEvent has no such check
			// and runs in any state but ENDED.
			if (state != SkillState.ACTIVATED)
				return;

			OnExecutionEffect();
		}

		public virtual void OnTargetEvent()
		{
			OnTargetEffect();
		}

		public virtual void OnBattlePauseEnd()
		{
			SetNextAttackTime();
		}

		public void OnCleanUp()
		{
			// Returns to IDLE without touching NextAttackTime, so the countdown continues from the
			// value set on exit or cancel.
			state = SkillState.IDLE;
		}

		public void OnBattleStart()
		{
			// Restarting the cooldown here replaces the random stagger applied in Init.
			SetNextAttackTime();
		}

		public bool HasEffectorType(string id)
		{
			// A match is an Effector.CompareTo result of zero for the id.
			var effector = activeEffectors.Find(e => e.CompareTo(id) == 0);
			return effector != null;
		}

		public List<HeroController> GetAllAffectedBySkill()
		{
			List<HeroController> skillEffectAffected = new List<HeroController>();

			// Heroes reported by effectors come first, with nulls skipped, followed by the targets
			// gathered in OnAwake.
			foreach (var effector in activeEffectors)
			{
				skillEffectAffected.AddIfNotNull(effector.GetAffected());
			}

			skillEffectAffected.AddRangeDistinct(currTargets);
			return skillEffectAffected;
		}

		public void UpdatePosOfAllEffects()
		{
			foreach (var e in allEffects)
			{
				foreach (var g in e.effects)
				{
					if (g == null)
						continue;
					// Effects snap to the target's transform position rather than the anchor they
					// were spawned at, so the anchor offset is lost on the next update.
					g.transform.position = e.target.Transform.position;
				}

			}
		}

		public void ClearAllEffectsForSkill(Skill skill)
		{
			// Only the first matching record is cleared. When none matches, Remove is called with
			// null and finds nothing.
			var effectArrays = allEffects.Find(o => o.skill == skill);
			if (effectArrays != null)
			{
				foreach (var e in effectArrays.effects)
				{
					if (e == null)
						continue;

					e.SetActive(false);
				}

				effectArrays.effects.Clear();
			}

			allEffects.Remove(effectArrays);
		}

		public void ClearAllEffectsForEffector(Effector owner)
		{
			var effectArrays = allEffects.Find(o => o.effector == owner);
			if (effectArrays != null)
			{
				foreach (var e in effectArrays.effects)
				{
					if (e == null)
						continue;

					e.SetActive(false);
				}

				effectArrays.effects.Clear();
			}

			allEffects.Remove(effectArrays);
		}

		public void ClearAllEffects()
		{
			SetAllEffectsActive(false);
			allEffects.Clear();
		}

		public void SetAllEffectsActive(bool active)
		{
			// Acts on the owner's record only, so ClearAllEffects hides that record's objects and
			// simply drops the other records.
			var effectArrays = allEffects.Find(o => o.target == heroController);
			if (effectArrays != null)
			{
				foreach (var e in effectArrays.effects)
				{
					if (e == null)
						continue;

					e.SetActive(active);
				}
			}
		}

		public void SetAllEffectsForHeroActive(HeroController heroController, bool active)
		{
			var foundEffectArrays = allEffects.Find(o => o.target == heroController);
			if (foundEffectArrays != null)
			{
				foreach (var e in foundEffectArrays.effects)
				{
					if (e == null)
						continue;

					e.SetActive(active);
				}
			}
		}

		public void ApplyAllEffectsToTarget(string id, string effectAnchorPoint, HeroController target, Effector owner, float duration = -1.0f)
		{
			// Records here are keyed by effector. The target is stored only when the record is
			// made, so later effects from the same effector follow that first target.
			var foundEffectArrays = allEffects.Find(o => o.effector == owner);
			if (foundEffectArrays == null)
			{
				foundEffectArrays = new EffectData();
				foundEffectArrays.effector = owner;
				foundEffectArrays.target = target;
				foundEffectArrays.effects = new List<GameObject>();
				allEffects.Add(foundEffectArrays);
			}
			foundEffectArrays.effects.Add(PlayEffect(id, target, effectAnchorPoint, duration));
		}

		public void PlaySkillEffect(string id, string effectAnchorPoint, HeroController target, Skill skill, float duration = -1.0f)
		{
			// Records here are keyed by target alone. An effector record on the same target is
			// reused with its skill field unset, and ClearAllEffectsForSkill then does not find
			// it.
			var foundEffectArrays = allEffects.Find(o => o.target == target);
			if (foundEffectArrays == null)
			{
				foundEffectArrays = new EffectData();
				foundEffectArrays.skill = skill;
				foundEffectArrays.target = target;
				foundEffectArrays.effects = new List<GameObject>();
				allEffects.Add(foundEffectArrays);
			}
			foundEffectArrays.effects.Add(PlayEffect(id, target, effectAnchorPoint, duration));
		}

		public GameObject PlayEffect(string id, HeroController target, string effectAnchorPoint, float duration = -1.0f)
		{
			if (!string.IsNullOrEmpty(id))
			{
				// Spawned at the target's named anchor but registered under the caster's UniqueId,
				// the same id used to move it to the particle layer.
				var effect = battleController.BattleFxController.CreateParticleEffect(id, heroController.UniqueId, target.GetEffectAnchorPosition(effectAnchorPoint));
				effect.SetActive(true);
				// A positive duration overrides the AutoDisable lifetime when that component
				// exists; the default -1 keeps the prefab's own lifetime.
				if (duration > 0f)
				{
					AutoDisable foundDisabler;
					foundDisabler = effect.GetComponent<AutoDisable>();
					if (foundDisabler != null)
					{
						foundDisabler.lifeTime = duration;
					}
				}
				SetEffectFlip(target, effect);
				battleController.BattleFxController.SetLayerAllEffects(heroController.UniqueId, "BattleParticleEffects", BattleFXType.PARTICLE);
				return effect;
			}
			return null;
		}

		public void SetEffectFlip(HeroController target, GameObject effect)
		{
			Vector3 scale = effect.transform.localScale;
			// Side 0 gets an x scale of 1 and any other side -1, which mirrors effects for the
			// opposing side; the previous x magnitude is discarded.
			scale.x = (int)target.BattleSide == 0 ? 1 : -1;
			effect.transform.localScale = scale;
		}
	}
}
