// Stand-in for the LeanTween tweening library: tweens advance each frame (driven by a hidden runner
// MonoBehaviour) and call their update and complete callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
    easeInQuint, easeOutQuint, easeInOutQuint, easeInExpo, easeOutExpo, easeInOutExpo, easeOutBack, easeOutBounce, easeOutElastic
}

public class LTDescr
{
    private static int nextId;
    public int uniqueId { get; private set; } = ++nextId;
    internal GameObject target;
    internal float time;
    internal float passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> apply;
    internal Action onComplete;
    internal Action<float> onUpdateFloat;
    internal Action<Color> onUpdateColor;
    internal Func<float, Color> colorAt;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseOutExpo() { return setEase(LeanTweenType.easeOutExpo); }
    public LTDescr setEaseInExpo() { return setEase(LeanTweenType.easeInExpo); }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { onUpdateColor = onUpdate; return this; }
    /// <summary>
    /// The argument is ignored: tweens here always advance by Time.unscaledDeltaTime. LeanTween
    /// follows Time.timeScale unless this is set to true.
    /// </summary>
    public LTDescr setIgnoreTimeScale(bool ignore) { return this; }

    internal bool Advance(float dt)
    {
        passed = Math.Min(passed + dt, time);
        float ratio = time <= 0f ? 1f : passed / time;
        float eased = LeanTween.Ease(ease, ratio);
        apply?.Invoke(eased);
        if (colorAt != null) onUpdateColor?.Invoke(colorAt(eased));
        return passed >= time;
    }
}

public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween runner;

    private void Update()
    {
        foreach (LTDescr tween in tweens.ToList())
        {
            if (!tweens.Contains(tween)) continue;
            if (!ReferenceEquals(tween.target, null) && tween.target == null) { tweens.Remove(tween); continue; }
            if (!tween.Advance(Time.unscaledDeltaTime)) continue;
            tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }

    private static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        if (runner == null) runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var tween = new LTDescr { target = target, time = time };
        tween.apply = ratio => { apply?.Invoke(ratio); tween.onUpdateFloat?.Invoke(ratio); };
        tweens.Add(tween);
        return tween;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localScale;
        return Add(gameObject, time, r => gameObject.transform.localScale = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.position;
        return Add(gameObject, time, r => gameObject.transform.position = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        Vector3 from = rectTransform.anchoredPosition;
        return Add(rectTransform.gameObject, time, r => rectTransform.anchoredPosition = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localPosition;
        return Add(gameObject, time, r => gameObject.transform.localPosition = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = canvasGroup.alpha;
        return Add(canvasGroup.gameObject, time, r => canvasGroup.alpha = Mathf.LerpUnclamped(from, to, r));
    }

    public static LTDescr value(float from, float to, float time) { return value(null, from, to, time); }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = Add(gameObject, time, null);
        tween.apply = r => tween.onUpdateFloat?.Invoke(Mathf.LerpUnclamped(from, to, r));
        return tween;
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        LTDescr tween = Add(gameObject, time, null);
        tween.apply = null;
        tween.colorAt = r => Color.Lerp(from, to, r);
        return tween;
    }

    public static LTDescr delayedCall(float delay, Action callback)
    {
        return Add(null, delay, null).setOnComplete(callback);
    }

    public static void cancel(GameObject gameObject) { cancel(gameObject, false); }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        List<LTDescr> cancelled = tweens.FindAll(t => ReferenceEquals(t.target, gameObject));
        tweens.RemoveAll(t => ReferenceEquals(t.target, gameObject));
        if (callOnComplete) cancelled.ForEach(t => t.onComplete?.Invoke());
    }
    public static void cancel(int uniqueId) { cancel(uniqueId, false); }

    public static void cancel(int uniqueId, bool callOnComplete)
    {
        LTDescr tween = tweens.FirstOrDefault(t => t.uniqueId == uniqueId);
        if (tween == null) return;
        tweens.Remove(tween);
        if (callOnComplete) tween.onComplete?.Invoke();
    }

    public static void cancelAll() { tweens.Clear(); }

    internal static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1f + (t - 1f) * (t - 1f) * (t - 1f);
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo: return t < 0.5f ? Ease(LeanTweenType.easeInExpo, t * 2f) / 2f : 0.5f + Ease(LeanTweenType.easeOutExpo, t * 2f - 1f) / 2f;
            case LeanTweenType.easeOutBack: return 1f + 2.70158f * Mathf.Pow(t - 1f, 3f) + 1.70158f * Mathf.Pow(t - 1f, 2f);
            // A damped cosine rather than LeanTween's piecewise bounce curve, so intermediate
            // values differ, though both start at 0 and end at 1.
            case LeanTweenType.easeOutBounce: return t >= 1f ? 1f : 1f - Mathf.Abs(Mathf.Cos(t * Mathf.PI * 2.5f)) * (1f - t);
            case LeanTweenType.easeOutElastic: return t >= 1f ? 1f : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            // easeOutQuint, easeInOutCubic and easeInOutQuint land here and run linearly, whereas
            // LeanTween gives each of them its own curve.
            default: return t;
        }
    }
}
