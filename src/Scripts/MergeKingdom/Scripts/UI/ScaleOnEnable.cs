/*
 * On enable, scales this object to ScaleAmount with the chosen ease, then back to one. On disable,
 * it cancels the tweens and, if DestroyOnDisable is set, destroys the object.
 */
using UnityEngine;

public class ScaleOnEnable : MonoBehaviour
{
    public float animationLength;
    public float ScaleAmount;
    public LeanTweenType ease;
    public bool DestroyOnDisable;

    private void OnEnable()
    {
        LeanTween.scale(gameObject, Vector3.one * ScaleAmount, animationLength).setEase(ease).setOnComplete(() =>
        {
            // The return tween uses LeanTween's default ease, not the ease field.
            LeanTween.scale(gameObject, Vector3.one, animationLength);
        });
    }

    private void OnDisable()
    {
        LeanTween.cancel(gameObject);
        if (DestroyOnDisable)
        {
            Destroy(gameObject);
        }
    }
}
