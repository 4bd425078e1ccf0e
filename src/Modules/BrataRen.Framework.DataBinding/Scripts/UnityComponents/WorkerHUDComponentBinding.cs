namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
	using BrataRen.Framework.Tutorial;

	/// <summary>
	/// This component will detect any non-empty value change from the string property it is bound to and animate a
	/// worker increase notice, hiding it again after the timeout.
	/// </summary>
	public class WorkerHUDComponentBinding : ComponentBinding<MonoBehaviour, string>
	{
        // this represents the background of the notice which will animate on and hide afterwards
        public RectTransform workerIncreaseBackground;
        // this represents the text that will animate on and off complete
        public GameObject workerIncreaseText;

        // this represents the length of time to animate the background as it appears
        public float backgroundAnimationLength;

        // this is the time the notice stays visible after the background animation
        public float animationTimeout;

        LTDescr image;
        LTDescr text;

		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// Empty values are ignored.
		/// </summary>
		protected override void OnValueChanged(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				Animate();
			}
		}

		private void Animate()
		{
			// Hides both parts and cancels the tracked tweens, so a new value restarts from zero
			// height.
			workerIncreaseBackground.gameObject.SetActive(false);
			workerIncreaseText.SetActive(false);

		    if (image != null)
		        LeanTween.cancel(image.uniqueId);
		    if(text != null)
		        LeanTween.cancel(text.uniqueId);

			workerIncreaseBackground.gameObject.SetActive(true);
			workerIncreaseBackground.SetHeight(0);
		    // Height tweens from 0 to 100. With backgroundAnimationLength 0.5 it grows 200 units
		    // per second.
		    image = LeanTween.value(0, 100, backgroundAnimationLength).setOnUpdate(value => {
                workerIncreaseBackground.SetHeight(value);
            });
            // The text appears when the background finishes. Both hide after animationTimeout
            // more: 0.5 + 2 gives 2.5 s visible.
            text = LeanTween.delayedCall(backgroundAnimationLength, () =>
		    {
		        workerIncreaseText.SetActive(true);
		        LeanTween.delayedCall(animationTimeout, () =>
		        {
                    workerIncreaseText.SetActive(false);
		            workerIncreaseBackground.gameObject.SetActive(false);
		        });
		    });
		}
	}
}
