// Stand-in for the LeanTween tweening library: a small working replacement, driven each frame by one behaviour of its own in the scene.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This stub has only ten of LeanTween's ease types; the library offers many more, such as
/// easeInQuad and easeOutBounce.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeInCirc,
    easeInCubic,
    easeInExpo,
    easeOutBack,
    easeOutCubic,
    easeOutExpo,
    easeOutQuart,
    easeOutQuint,
    easeOutSine
}

/// <summary>One tween or delayed call: the value runs from its start to its end over time seconds.</summary>
public class LTDescr
{
    private static int lastId;
    public int id = ++lastId;
    internal GameObject target;
    internal bool hasTarget;
    internal float time;
    internal float delay;
    internal float elapsed;
    internal bool started;
    internal bool delayedCall;
    internal int loops = 1;
    internal int loopsDone;
    internal bool pingPong;
    internal float? from;
    internal Func<float?, Action<float>> begin;
    internal float lastValue;
    private Action<float> apply;
    private LeanTweenType ease = LeanTweenType.linear;
    private Action<float> onUpdate;
    private Action onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setFrom(float from) { this.from = from; return this; }
    public LTDescr setRepeat(int repeat) { loops = repeat; return this; }
    public LTDescr setLoopPingPong() { return setLoopPingPong(-1); }

    /// <summary>There and back count times (-1: without end), then complete.</summary>
    public LTDescr setLoopPingPong(int count)
    {
        pingPong = true;
        loops = count < 0 ? -1 : count * 2;
        return this;
    }

    /// <summary>Advances the tween by dt; answers false once it has ended.</summary>
    internal bool Advance(float dt)
    {
        if (hasTarget && target == null) return false;
        elapsed += dt;
        if (elapsed < delay) return true;
        if (!started)
        {
            started = true;
            apply = begin(from);
        }
        while (true)
        {
            var t = time <= 0 ? 1 : Mathf.Clamp01((elapsed - delay) / time);
            var forward = !pingPong || loopsDone % 2 == 0;
            var ratio = Ease(ease, t);
            Set(forward ? ratio : 1 - ratio);
            if (t < 1) return true;
            loopsDone++;
            if (delayedCall && onComplete != null) onComplete();
            if (loops >= 0 && loopsDone >= loops)
            {
                if (!delayedCall && onComplete != null) onComplete();
                return false;
            }
            elapsed -= Math.Max(time, Time.fixedDeltaTime);
        }
    }

    void Set(float ratio)
    {
        if (apply == null) return;
        apply(ratio);
        if (onUpdate != null) onUpdate(lastValue);
    }

    static float Ease(LeanTweenType ease, float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInCirc: return 1 - (float)Math.Sqrt(1 - t * t);
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeInExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
            case LeanTweenType.easeOutBack:
                var s = 1.70158f;
                var u = t - 1;
                return u * u * ((s + 1) * u + s) + 1;
            case LeanTweenType.easeOutCubic: return 1 - (float)Math.Pow(1 - t, 3);
            case LeanTweenType.easeOutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
            case LeanTweenType.easeOutQuart: return 1 - (float)Math.Pow(1 - t, 4);
            case LeanTweenType.easeOutQuint: return 1 - (float)Math.Pow(1 - t, 5);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            default: return t;
        }
    }
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween driver;
    private static readonly List<LTDescr> tweens = new List<LTDescr>();

    void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            if (tweens.Contains(tween) && !tween.Advance(Time.deltaTime)) tweens.Remove(tween);
        }
    }

    void OnDestroy()
    {
        tweens.Clear();
    }

    static LTDescr Add(GameObject target, float time, Func<float?, Action<float>> begin)
    {
        if (driver == null)
        {
            tweens.Clear();
            driver = new GameObject("LeanTween").AddComponent<LeanTween>();
        }
        var tween = new LTDescr { target = target, hasTarget = target != null, time = time, begin = begin };
        tweens.Add(tween);
        return tween;
    }

    /// <summary>A float tween: from the value given by setFrom, else from the current value, to the end value.</summary>
    static LTDescr Float(GameObject target, Func<float> get, Action<float> set, float to, float time)
    {
        LTDescr tween = null;
        tween = Add(target, time, from =>
        {
            var start = from ?? get();
            return r =>
            {
                tween.lastValue = start + (to - start) * r;
                set(tween.lastValue);
            };
        });
        return tween;
    }

    static LTDescr Vector(GameObject target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float time)
    {
        return Add(target, time, from =>
        {
            var start = get();
            return r => set(start + (to - start) * r);
        });
    }

    static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Float(gameObject, () => from, v => { }, to, time).setFrom(from);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        var tween = Add(gameObject, delayTime, from => null).setOnComplete(callback);
        tween.delayedCall = true;
        return tween;
    }

    public static LTDescr moveX(RectTransform rect, float to, float time)
    {
        return Float(rect.gameObject, () => rect.anchoredPosition.x, v => rect.anchoredPosition = new Vector2(v, rect.anchoredPosition.y), to, time);
    }

    public static LTDescr moveY(RectTransform rect, float to, float time)
    {
        return Float(rect.gameObject, () => rect.anchoredPosition.y, v => rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, v), to, time);
    }

    public static LTDescr move(RectTransform rect, Vector3 to, float time)
    {
        return Vector(rect.gameObject, () => rect.anchoredPosition, v => rect.anchoredPosition = v, to, time);
    }

    /// <summary>The alpha of the object's SpriteRenderer, else of its TextMeshPro.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        var sprite = gameObject.GetComponent<SpriteRenderer>();
        var text = gameObject.GetComponent<TextMeshPro>();
        if (sprite != null) return Float(gameObject, () => sprite.color.a, v => sprite.color = WithAlpha(sprite.color, v), to, time);
        return Float(gameObject, () => text == null ? 0 : text.color.a, v => { if (text != null) text.color = WithAlpha(text.color, v); }, to, time);
    }

    public static LTDescr alpha(RectTransform rect, float to, float time)
    {
        var graphic = rect.GetComponent<Graphic>();
        return Float(rect.gameObject, () => graphic.color.a, v => graphic.color = WithAlpha(graphic.color, v), to, time);
    }

    public static LTDescr color(RectTransform rect, Color to, float time)
    {
        var graphic = rect.GetComponent<Graphic>();
        return Add(rect.gameObject, time, from =>
        {
            var start = graphic.color;
            return r => graphic.color = Color.Lerp(start, to, r);
        });
    }

    /// <summary>The alpha of the Text of the object or of its children.</summary>
    public static LTDescr alphaText(RectTransform rect, float to, float time)
    {
        var text = rect.GetComponentInChildren<Text>();
        return Float(rect.gameObject, () => text.color.a, v => text.color = WithAlpha(text.color, v), to, time);
    }

    public static LTDescr textAlpha(RectTransform rect, float to, float time)
    {
        return alphaText(rect, to, time);
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Float(canvasGroup.gameObject, () => canvasGroup.alpha, v => canvasGroup.alpha = v, to, time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Vector(gameObject, () => t.localScale, v => t.localScale = v, to, time);
    }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time)
    {
        return scale(rect.gameObject, to, time);
    }

    public static void cancel(int id)
    {
        tweens.RemoveAll(t => t.id == id);
    }

    /// <summary>Cancels every tween and delayed call on the object.</summary>
    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(t => t.hasTarget && ReferenceEquals(t.target, gameObject));
    }

    public static bool isTweening(GameObject gameObject)
    {
        return tweens.Exists(t => t.hasTarget && ReferenceEquals(t.target, gameObject));
    }
}
