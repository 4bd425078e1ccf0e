/*
 * Switches between named State entries, each listing objects to enable and objects to disable,
 * based on the bound string. With generateDefaultState, Awake snapshots the active flag of every
 * descendant into a "default" state. Each change then restores that snapshot before applying the
 * named state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class StateBinding : ComponentBinding<GameObject, string>
	{
		public List<State> states;

		public bool generateDefaultState;
		private State defaultState;

		public string lastStateId = string.Empty;
		public string currentStateId = string.Empty;

		protected override void Awake()
		{
			if (generateDefaultState)
			{
				defaultState = new State();
				defaultState.stateId = "default";
				// The true argument includes inactive children, and activeSelf records each
				// object's own flag rather than its hierarchy state. The binding's own transform
				// is skipped.
				Transform[] transforms = GetComponentsInChildren<Transform>(true);
				for (int i = 0; i < transforms.Length; i++)
				{
					if (transforms[i] == transform) continue;
					if (transforms[i].gameObject.activeSelf == false) { defaultState.disabledState.Add(transforms[i].gameObject); }
					else { defaultState.enabledState.Add(transforms[i].gameObject); }
				}
				// The default state is appended last, so a user state also named "default" is
				// found first by GetStateData.
				states.Add(defaultState);
			}
			base.Awake();

		}

		protected override void OnValueChanged(string value)
		{
			if (string.IsNullOrEmpty(value)) return;

			// An unknown state id leaves only the default snapshot applied.
			if (generateDefaultState && defaultState != null) { this.SetState("default"); }
			this.SetState(value);
		}


		private void SetActiveObjects(List<GameObject> targets, bool active)
		{
			for (int i = 0; i < targets.Count; i++) targets[i].SetActive(active);
		}

		private void SetState(string stateId)
		{
			State state = GetStateData(stateId);
			if (state != null)
			{
				// Enabled objects are set first, so an object in both lists ends inactive.
				SetActiveObjects(state.enabledState, true);
				SetActiveObjects(state.disabledState, false);
			}
		}

		private State GetStateData(string stateId)
		{
			return states.Find(o => o.stateId == stateId);
		}


	}

}
