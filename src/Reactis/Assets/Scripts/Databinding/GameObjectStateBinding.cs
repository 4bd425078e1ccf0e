/*
 * Activates the GameObjects listed for the state whose name equals the bound string and
 * deactivates those listed for every other state.
 */
using System;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	[Serializable]
	public class GameObjectState
	{
		public string state;
		public GameObject[] enable;
	}

	public class GameObjectStateBinding : ComponentBinding<GameObject, string>
	{
		private string currentState;

		public GameObjectState[] states;

		protected override void OnValueChanged(string value)
		{
			// Repeating the current state does nothing; since currentState starts null, a null
			// first value is ignored too.
			if (currentState == value) return;

			currentState = value;
			SetValues();
		}

		/// <summary>
		/// Everything is switched off first, so an object listed in several states ends active only
		/// if the matching state lists it. With no match, every listed object stays off.
		/// </summary>
		private void SetValues()
		{
			for (var i = 0; i < states.Length; i++)
			{
				for (var j = 0; j < states[i].enable.Length; j++)
					states[i].enable[j].SetActive(false);
			}

			for (var i = 0; i < states.Length; i++)
			{
				if (string.Equals(states[i].state, currentState))
				{
					for (var j = 0; j < states[i].enable.Length; j++)
						states[i].enable[j].SetActive(true);
					break;
				}
			}
		}
	}
}
