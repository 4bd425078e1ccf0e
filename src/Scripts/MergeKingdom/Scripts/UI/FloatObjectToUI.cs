/*
 * On enable, moves this object in world space to the centre of a DraneDex panel view. On arrival
 * it fires the "VFX" trigger on that view's Animator, if there is one, and deactivates. A timer in
 * Update acts as a fallback that ends the tween shortly after it should have finished. The
 * DraneDex service is cached in a static field, so only the first Awake looks it up.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class FloatObjectToUI : MonoBehaviour
    {
        public float animTime = 1;
        public string panelId;
        public string viewId;
        LTDescr animation;


        private static DraneDex draneDex;

        float timer = -1;

        private void Awake()
        {
            if (draneDex == null)
                draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        }

        private void Update()
        {
            if (timer <= 0)
                return;

            // Time.deltaTime counts down the fallback started in OnEnable.
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                if(animation != null)
                    LeanTween.cancel(animation.uniqueId, true);
                gameObject.SetActive(false);
                animation = null;

            }
        }

        private void OnEnable()
        {
            DraneDexPanelView panelView = draneDex.GetPanelView(panelId);
            var view = panelView.GetView(viewId);
            RectTransform rectTransform = view.GetComponent<RectTransform>();
            Vector3 targetPosition = rectTransform.TransformPoint(rectTransform.rect.center);
            // A tween from an earlier enable is finished through its completion callback, which
            // deactivates the object, so it is switched back on here.
            if (animation != null)
            {
                LeanTween.cancel(animation.uniqueId, true);
                gameObject.SetActive(true);
            }

                
            // The fallback is 0.1 s longer than the tween, so it normally never fires.
            timer = animTime + 0.1f;
            animation = LeanTween.move(gameObject, targetPosition, animTime).setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(() =>
                {
                    var animator = view.GetComponent<Animator>();
                    if (animator != null)
                    {
                        animator.SetTrigger("VFX");
                    }
                    gameObject.SetActive(false);
                    animation = null;
                });
        }
    }
}
