/*
 * Positions a tutorial finger indicator from bound properties and loops a pressing animation on
 * its graphic. Each value change moves the RectTransform, rotates the graphic, stores the movement
 * distance and duration, cancels running tweens, and restarts the loop only for a positive
 * movement; disabling the component cancels the loop.
 */
namespace BrataRen.Framework.Tutorial
{
	using BrataRen.Framework.DataBinding.UnityComponents;
    using UnityEngine;

    public class FingerIndicatorBinding:ComponentBinding<RectTransform,FingerIndicatorProperties>
    {
        float movementAmount;
        float animationLength;
        public GameObject Graphic;

        protected override void OnValueChanged(FingerIndicatorProperties value)
        {
            if (value == null)
                return;
            
            this.component.SetX(value.position.x);
            this.component.SetY(value.position.y);
            Graphic.transform.localEulerAngles=new Vector3(0f, 0f,value.rotation);
            this.movementAmount = value.movementAmount;
            this.animationLength = value.animationLength;

            // Cancelling first stops a second loop from stacking on the old one when the value
            // changes mid-animation.
            LeanTween.cancel(Graphic);
            if(value.movementAmount>Mathf.Epsilon)
                AnimateFinger();
        }

        void AnimateFinger()
        {
            // One cycle pushes the graphic along its own negative up axis, then bounces it back to
            // the origin; each half takes half of animationLength, ignores time scale, and the
            // second half calls this method again.
            LeanTween.moveLocal(Graphic, -Graphic.transform.up*movementAmount, this.animationLength/2f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInOutExpo).setOnComplete(() => {
                LeanTween.moveLocal(Graphic, Vector3.zero, this.animationLength/2f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutBounce).setOnComplete(AnimateFinger);
            });
        }

        protected override void OnDisable()
        {
            LeanTween.cancel(Graphic);
            base.OnDisable();
        }
    }
}
