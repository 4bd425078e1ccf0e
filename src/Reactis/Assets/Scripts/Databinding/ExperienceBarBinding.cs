/*
 * Drives an experience slider from BindingExperienceData, either snapping to the new value or
 * tweening with LeanTween while showing a "+N" label and firing Animator triggers. A level-up
 * plays two half-length tweens, first filling to 1 and then running from 0 to the new value. A
 * small state machine suppresses the first two updates after the component is disabled. OnComplete
 * hides the label and raises "levelUp" when the sequence ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ExperienceBarBinding : ComponentBinding<MonoBehaviour, BindingExperienceData>
	{
		public Slider slider;
		public TextMeshProUGUI gainedExperienceText;
		public Animator animator;

		private LTDescr tweenDescr;
		private LTDescr levelUpDelayedCall;
		private bool oneShotEnable;
		private ExperienceBarState experienceBarState;
		private BindingExperienceData cachedBindingExperienceData;

		private void Awake()
		{
			gainedExperienceText.gameObject.SetActive(false);
			experienceBarState = ExperienceBarState.Initialized;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			experienceBarState = ExperienceBarState.Disabled_0;
		}

		protected override void OnValueChanged(BindingExperienceData experienceData)
		{
			if (!CanStartAnimSequence(experienceData))
				return;

			if (!experienceData.tween)
			{
				slider.value = experienceData.currentValue;
				return;
			}

			gainedExperienceText.text = string.Format("+{0}", experienceData.gainedExperience);
			gainedExperienceText.gameObject.SetActive(true);

			// Cancels the running stage so that two tweens do not write the slider at the same
			// time.
			if (tweenDescr != null)
				LeanTween.cancel(tweenDescr.uniqueId);

			if (animator != null)
				animator.SetTrigger("gainXp");

			if (!experienceData.levelUp)
			{
				tweenDescr = LeanTween.value(
					slider.value,
					experienceData.currentValue,
					experienceData.animationTime
				).setOnUpdate((float lerpValue) =>
				{
					slider.value = lerpValue;
				}).setOnComplete(() =>
				{
					OnComplete(experienceData.levelUp);
				});
			}
			else
			{
				// Each stage takes half of animationTime. For example, 1.0 s gives 0.5 s to fill
				// to 1 and then 0.5 s from 0 to currentValue.
				tweenDescr = LeanTween.value(
					slider.value,
					1.0f,
					experienceData.animationTime / 2
				).setOnUpdate((float lerpValue) =>
				{
					slider.value = lerpValue;
				}).setOnComplete(() =>
				{
					// tweenDescr is replaced with the second stage so that a new update can cancel
					// it.
					tweenDescr = LeanTween.value(0.0f,
						experienceData.currentValue,
						experienceData.animationTime / 2).setOnUpdate((float lerpValue) =>
						{
							slider.value = lerpValue;
						}).setOnComplete(() =>
						{
							OnComplete(experienceData.levelUp);
						});
				});
				slider.value = experienceData.currentValue;
			}
		}

		/// <summary>
		/// Returns false for null data, and the first data ever seen passes and resets the state.
		/// After OnDisable sets Disabled_0, the next call moves to Disabled_1 and the one after
		/// moves to Initialized, both returning false. The third update after a disable is
		/// therefore the first one shown.
		/// </summary>
		private bool CanStartAnimSequence(BindingExperienceData experienceData)
		{
			if (experienceData == null) return false;

			if (cachedBindingExperienceData == null)
			{
				cachedBindingExperienceData = experienceData;
				experienceBarState = ExperienceBarState.Initialized;
			}
			else
			{
				if (experienceBarState == ExperienceBarState.Disabled_0)
				{
					experienceBarState = ExperienceBarState.Disabled_1;
					return false;
				}
				else if (experienceBarState == ExperienceBarState.Disabled_1)
				{
					experienceBarState = ExperienceBarState.Initialized;
					return false;
				}
			}
			return true;
		}

		void OnComplete(bool levelUp)
		{
			gainedExperienceText.gameObject.SetActive(false);
			if (levelUp && animator != null)
				animator.SetTrigger("levelUp");
		}

		/// <summary>
		/// Disabled_0 and Disabled_1 count down the updates that CanStartAnimSequence skips after a
		/// disable.
		/// </summary>
		public enum ExperienceBarState
		{
			Initialized = 0,
			Disabled_0,
			Disabled_1
		}
	}
}
