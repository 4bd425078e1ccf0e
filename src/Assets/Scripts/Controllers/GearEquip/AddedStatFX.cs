/*
 * Shows a temporary popup of the damage, HP and power a hero gained, then hides itself after
 * duration seconds. DisplayStats first stops any earlier hide coroutine. Calling it again while
 * visible therefore restarts the timer, so the old timer cannot hide the new values.
 */
using System.Collections;
using BrataRen.Framework.Logger;
using BrataRen.MergeKingdom.Battle;
using TMPro;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
	public class AddedStatFX : MonoBehaviour
	{
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI damageText;
		public TextMeshProUGUI hpText;
		public TextMeshProUGUI powerText;
		public TextMeshProUGUI promotionText;
		public float duration = 2f;

		public void DisplayStats(string statsSource, HeroStats before, HeroStats after, string powerIncrease, bool showPromotion)
		{
			StopAllCoroutines();
			gameObject.SetActive(true);

			titleText.text = statsSource.ToUpper();
			SetStatText(damageText, after.totalFlatDamage - before.totalFlatDamage);
			SetStatText(hpText, after.maxHP - before.maxHP);

			// The power line is hidden when the increase string is null or empty.
			powerText.gameObject.SetActive(!string.IsNullOrEmpty(powerIncrease));
			powerText.text = string.Format("+{0}", powerIncrease);

			promotionText.gameObject.SetActive(showPromotion);
			promotionText.text = after.promotionLevel.ToString();

			GGLogger.GetLogWriter("Global").Info("Added stats (" + statsSource + "): damage " + before.totalFlatDamage + " -> " + after.totalFlatDamage + ", hp " + before.maxHP + " -> " + after.maxHP + ", power +" + powerIncrease);

			StartCoroutine(HideAfter(duration));
		}

		private void SetStatText(TextMeshProUGUI statText, float increase)
		{
			// Lines for stats that did not rise are hidden. Shown gains round up, e.g. 2.1 becomes
			// +3.
			statText.gameObject.SetActive(increase > 0f);
			statText.text = string.Format("+{0}", Mathf.CeilToInt(increase));
		}

		private IEnumerator HideAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			gameObject.SetActive(false);
		}
	}
}
