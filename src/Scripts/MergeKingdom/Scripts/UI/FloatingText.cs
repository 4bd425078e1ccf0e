/*
 * Shows a message in a child text element at an anchored position inside a given parent, then
 * hides itself. If Awake found an Animator, it plays "TextAnim" from the start and relies on
 * OnTextAnimationIdle, called from the animation, to hide the object. Otherwise it fades the
 * canvas group to 0 while moving up by floatingHeight over animationLength. Update adds a timer
 * that also hides it. Awake must have cached the components before Display is called.
 */
using BrataRen.MergeKingdom;
using TMPro;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class FloatingText : MonoBehaviour
    {
        TextMeshProUGUI text;
        RectTransform rect;
        Vector2 targetPosition;
        float animationLength;
        LeanTweenType ease;
        CanvasGroup canvasGroup;
        Animator animator;
        float timer = -1;

        private void Awake()
        {
            // GetComponentInChildren checks this object first, so rect is its own RectTransform
            // when it has one.
            text = GetComponentInChildren<TextMeshProUGUI>();
            rect = GetComponentInChildren<RectTransform>();
            canvasGroup = GetComponentInChildren<CanvasGroup>();
            animator = GetComponentInChildren<Animator>();
        }

        public void Display(string message, RectTransform parentRect, Vector2 anchoredPosition,
            float animationLength, Color textColor, float fontSize, float floatingHeight = 0f, LeanTweenType ease = LeanTweenType.linear, bool useAnimator = false)
        {
            InitText(message, textColor, fontSize);
            InitTransform(parentRect, anchoredPosition);

            // The path depends only on whether an Animator was found in Awake.
            if (animator == null)
            {
                InitAnimation(anchoredPosition, animationLength, floatingHeight, ease);
                StartAnimation();
            }
            else
            {
                animator.Play("TextAnim", 0,0);
            }
        }

        private void InitText(string message, Color textColor, float fontSize)
        {
            text.text = message;
            text.color = textColor;
            text.fontSize = fontSize;
        }

        private void InitTransform(RectTransform parentRect, Vector2 anchoredPosition)
        {
            transform.SetParent(parentRect.transform, false);
            rect.anchoredPosition = anchoredPosition;
            // Alpha goes back to 1 because a previous tween may have faded it to 0.
            canvasGroup.alpha = 1;
        }

        private void InitAnimation(Vector2 anchoredPosition, float animationLength, float floatingHeight, LeanTweenType ease)
        {
            this.animationLength = animationLength;
            // For example, an anchored position of (100, 50) with floatingHeight 80 gives a target
            // of (100, 130).
            this.targetPosition = anchoredPosition + new Vector2(0, floatingHeight);
            this.ease = ease;
        }

        private void StartAnimation()
        {
            gameObject.SetActive(true);
            timer = animationLength;
            // The fade and the move share the same duration and both ignore time scale, so they
            // end together.
            LeanTween.alphaCanvas(canvasGroup, 0, animationLength).setIgnoreTimeScale(true);
            LeanTween.move(rect, targetPosition, animationLength).setIgnoreTimeScale(true).setOnComplete(Cleanup)
                .setEase(ease);
        }

        private void Cleanup()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // The timer is set only in StartAnimation, so the Animator path never uses it.
            if (timer <= 0)
                return;

            // Counts down with scaled frame time, while the tweens ignore time scale.
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                gameObject.SetActive(false);
            }
        }
        
        //ANIMATION_CALLBACK
        public void OnTextAnimationIdle()
        {
            Cleanup();
        }
    }
}
