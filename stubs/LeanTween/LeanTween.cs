// Stand-in for the LeanTween tweening library, written from its callers in src/: each tween waits its
// delay, then moves its value from where it is at the tween's start to its target over its time. A
// hidden object's Update drives the tweens, so they run with the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Easing curves: only linear ones are used, and notUsed is linear too.
/// </summary>
public enum LeanTweenType
{
    notUsed,
    linear,
}

public class LTDescr
{
    internal GameObject target;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Vector3 to;
    internal float time;
    private readonly float created = Time.time;
    private float delay;
    private bool begun;
    private Vector3 from;
    private Action complete;
    private Action<float> update;

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setEase(LeanTweenType ease) => this;

    public LTDescr setOnComplete(Action onComplete)
    {
        complete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        update = onUpdate;
        return this;
    }

    /// <summary>
    /// Applies the tween at the current time and tells whether it has ended.
    /// </summary>
    internal bool Step()
    {
        float elapsed = Time.time - created - delay;
        if (elapsed < 0)
        {
            return false;
        }
        if (!begun)
        {
            begun = true;
            from = get();
        }
        float t = time > 0 ? Math.Min(1, elapsed / time) : 1;
        Vector3 value = Vector3.Lerp(from, to, t);
        set(value);
        update?.Invoke(value.x);
        if (t < 1)
        {
            return false;
        }
        complete?.Invoke();
        return true;
    }
}

internal class LeanTweenRunner : MonoBehaviour
{
    internal readonly List<LTDescr> Tweens = new List<LTDescr>();

    private void Update()
    {
        foreach (LTDescr tween in Tweens.ToArray())
        {
            if (Tweens.Contains(tween) && tween.Step())
            {
                Tweens.Remove(tween);
            }
        }
    }
}

public static class LeanTween
{
    private static LeanTweenRunner runner;

    private static LTDescr Add(GameObject target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float time)
    {
        if (!runner || !Engine.Roots.Contains(runner.gameObject))
        {
            runner = new GameObject("LeanTween").AddComponent<LeanTweenRunner>();
        }
        LTDescr tween = new LTDescr { target = target, get = get, set = set, to = to, time = time };
        runner.Tweens.Add(tween);
        return tween;
    }

    /// <summary>
    /// Drops the object's tweens without completing them.
    /// </summary>
    public static void cancel(GameObject gameObject) => runner?.Tweens.RemoveAll(t => t.target == gameObject);

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, () => t.localPosition, v => t.localPosition = v, to, time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, () => t.localScale, v => t.localScale = v, to, time);
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v), to, time);
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, () => t.rotation.eulerAngles with { x = 0, y = 0 },
            v => t.rotation = Quaternion.Euler(t.rotation.eulerAngles with { z = v.z }), new Vector3(0, 0, to), time);
    }

    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        Image image = rectTransform.GetComponent<Image>();
        return Add(rectTransform.gameObject, () => new Vector3(image.color.a, 0, 0),
            v => image.color = image.color with { a = v.x }, new Vector3(to, 0, 0), time);
    }

    public static LTDescr value(float from, float to, float time) => Add(null, () => new Vector3(from, 0, 0), v => { }, new Vector3(to, 0, 0), time);
}
