namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// This component will detect any value change events from any string property it is bound to and display a target object
	/// for the value specified in the item cooldown time. This is useful for reward style notifications or reminders etc.
	/// </summary>
	public class ObjectUpdateDisplayBinding : ComponentBinding<MonoBehaviour, string>
	{
		public Transform targetContainer;

		// optional image to play a fill animation on
		public Image imageFill;

		public float animationLength = 1f;
		public bool scaleAnimation = true;
		public bool fillAnimation = true;

		public bool defaultState;

		// this represents the length of time to display the object for an update in seconds, the timer will reset every time a value change happens
		public float displayCooldownTime;

		// first time an update occurs before the initial start of the game does not count unless this is true
		public bool displayFirstUpdate;
		private int numUpdates;
		private float activeTime;

		protected override void Start()
		{
			base.Start();
			targetContainer.gameObject.SetActive(defaultState);
		}

		protected override void OnValueChanged(string newValue)
		{
			// this is to deny updates until the game has loaded
			if ((displayFirstUpdate && numUpdates == 0) || numUpdates > 0)
			{
				if (!string.IsNullOrEmpty(newValue))
				{
					Display();
				}
			}
			numUpdates++;
		}

		private void Display()
		{
			// Each display restarts the countdown. With displayCooldownTime 0, Update never hides
			// the container.
			activeTime = displayCooldownTime;
			targetContainer.gameObject.SetActive(true);
			Animate();
		}

		void Update()
		{
			if (activeTime > 0)
			{
                // Unscaled time keeps the countdown running while Time.timeScale is 0.
                activeTime -= Time.unscaledDeltaTime;
				if (activeTime < 0)
				{
					targetContainer.gameObject.SetActive(false);
				}
			}
		}

        void Animate()
        {
            if (scaleAnimation && targetContainer != null)
            {
                // Cancelling first makes a rapid second update restart the scale from zero instead
                // of stacking tweens.
                LeanTween.cancel(targetContainer.gameObject);
                targetContainer.localScale = Vector3.zero;
                LeanTween.scale(targetContainer.gameObject, Vector3.one, animationLength).setEase(LeanTweenType.easeOutElastic);
            }

            if (fillAnimation && imageFill != null)
            {
                LeanTween.cancel(imageFill.gameObject);
                imageFill.fillAmount = 0f;
                LeanTween.value(0f, 1f, animationLength).setOnUpdate(value =>
                {
                    imageFill.fillAmount = value;
                });
            }
        }
    }
}
