/*
 * Shows a finger pointer and pulses animateObject's scale in an endless tween loop until a
 * per-group destroy counter, kept in PlayerPrefs under "destroyAmount" plus groupId, reaches
 * disableAfterGlobalDestroyAmount. The counter is raised by IncreaseSuccessAmount, which Awake
 * installs as the ObjectViewController's disableEvent. Awake, OnEnable and every Update re-check
 * the threshold. Once it is reached, the finger is hidden and the pulse is stopped and reset.
 */
using BrataRen.MergeKingdom.Rendering;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class TapPointer : MonoBehaviour
    {
        public GameObject fingerContainer;
        public GameObject animateObject;
        public float pulseAmount;
        public float animationLength;
        public bool disableAfterGlobalDestroy;
        public int disableAfterGlobalDestroyAmount;
        public string groupId;

        private ObjectViewController objectView;

        void Awake()
        {
            if (animateObject != null)
            {
                objectView = animateObject.GetComponent<ObjectViewController>();
            
                if (objectView != null)
                {
                    // Plain assignment, so this handler replaces whatever disableEvent held
                    // before.
                    objectView.disableEvent = IncreaseSuccessAmount;
                }
            }
        
            Update();
        }
    
        void Start()
        {
            Awake();
        }

        void OnEnable()
        {
            if (animateObject != null)
            {
                Animate();
                Update();
            }
        }

        private void Update()
        {
            // Lock with success amount
            if (animateObject != null)
            {
                if (disableAfterGlobalDestroy)
                {
                    // GetInt returns 0 for a missing key. With a threshold of 3, the pointer hides
                    // after the third increment, and a threshold of 0 hides it immediately.
                    if (PlayerPrefs.GetInt("destroyAmount" + groupId) >= disableAfterGlobalDestroyAmount)
                    {
                        fingerContainer.SetActive(false);
                        // Called directly to cancel the pulse and restore the scale; the component
                        // itself stays enabled.
                        OnDisable();
                        return;
                    }
                }
            }
        }

        void Animate()
        {
            if (fingerContainer != null)
            {
                fingerContainer.SetActive(true);
            }
        
            // Cancelling first keeps repeated enables from stacking pulse loops on the same
            // object.
            LeanTween.cancel(animateObject);
            if (animateObject != null && animateObject.activeSelf)
            {
                // One cycle scales up to pulseAmount and back to one, each over animationLength,
                // then calls Animate again. Because time scale is ignored, the loop keeps running
                // while the game is paused.
                LeanTween.scale(animateObject, Vector3.one * pulseAmount, animationLength)
                    .setIgnoreTimeScale(true)
                    .setOnComplete(() =>
                    {
                        if (animateObject != null && animateObject.activeSelf)
                        {
                            LeanTween.scale(animateObject, Vector3.one, animationLength).setIgnoreTimeScale(true)
                                .setOnComplete(
                                    () => { Animate(); });
                        }
                    });
            }
        }

        private void OnDisable()
        {
            if (animateObject != null)
            {
                LeanTween.cancel(animateObject);
                animateObject.transform.localScale = Vector3.one;
            }
        }

        void IncreaseSuccessAmount()
        {
            // Read-modify-write of the stored count; the first call stores 1.
            int currentDestroyAmount = PlayerPrefs.GetInt("destroyAmount" + groupId);
            PlayerPrefs.SetInt("destroyAmount" + groupId, currentDestroyAmount + 1);
        }
    }
}
