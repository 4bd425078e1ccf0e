/*
 * Deactivates its GameObject once lifeTime seconds of scaled frame time have passed since each
 * enable. A lifeTime of zero or less keeps it active.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle
{
	public class AutoDisable : MonoBehaviour
	{
		public float lifeTime;

		private float elapsed;

		private void OnEnable()
		{
			elapsed = 0f;
		}

		private void Update()
		{
			if (lifeTime <= 0f)
			{
				return;
			}

			elapsed += Time.deltaTime;
			if (elapsed >= lifeTime)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
