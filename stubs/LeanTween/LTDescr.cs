// Stand-in for LeanTween (LTDescr): one running tween and its settings; not the real library.
using System;
using UnityEngine;
using UnityEngine.UI;

public class LTDescr
{
    internal enum Kind
    {
        Value, Move, MoveLocal, MoveToTransform, MoveX, MoveLocalX, MoveLocalY, MoveLocalZ,
        Scale, ScaleY, Rotate, RotateZ, RotateAroundLocal, Alpha, AlphaCanvas, Color
    }

    private enum Ease
    {
        Linear, InSine, OutSine, InOutSine, InOutQuad, InCubic, InOutCubic, InOutQuint,
        InExpo, OutExpo, OutBack, OutBounce, OutElastic, Punch, Shake
    }

    private readonly int uniqueId;
    internal readonly GameObject target;
    private readonly bool hasTarget;
    private Kind kind;
    private readonly float time;

    internal Vector3 from;
    internal Vector3 to;
    internal bool fromSet;
    internal Vector3 axis;
    internal Color fromColor;
    internal Color toColor;
    private bool fromColorSet;
    internal Transform toTransform;
    internal CanvasGroup canvasGroup;

    internal bool removed;
    internal bool paused;

    private float delay;
    private float passed;
    private bool started;
    private bool forward = true;
    private bool pingPong;
    // Legs still to run, the current one included; negative runs forever.
    private int loopsLeft = 1;
    private Ease ease = Ease.Linear;
    private Quaternion startRotation;

    private Action<float> onUpdateFloat;
    private Action<Color> onUpdateColor;
    private Action onComplete;
    private Action<object> onCompleteObject;

    internal LTDescr(int id, GameObject target, Kind kind, float time)
    {
        uniqueId = id;
        this.target = target;
        hasTarget = (object)target != null;
        this.kind = kind;
        this.time = time;
    }

    public int id
    {
        get { return uniqueId; }
    }

    // The object the tween works on was destroyed.
    internal bool TargetLost
    {
        get { return hasTarget && target == null; }
    }

    // Advances by dt; false once the last leg has ended.
    internal bool Step(float dt)
    {
        if (paused)
            return true;

        if (!started)
        {
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0)
                    return true;
            }
            Begin();
            started = true;
        }

        passed += dt;
        float ratio = time > 0 ? Mathf.Clamp01(passed / time) : 1f;
        Apply(Evaluate(forward ? ratio : 1f - ratio));
        if (ratio < 1f)
            return true;

        if (loopsLeft > 0)
            loopsLeft--;
        if (loopsLeft == 0)
            return false;

        passed = 0f;
        if (pingPong)
            forward = !forward;
        return true;
    }

    /// <summary>
    /// Both callbacks run here, the object one always with null; LeanTween calls only the plain
    /// callback when both are set, and otherwise passes the completion parameter.
    /// </summary>
    internal void Complete()
    {
        if (onComplete != null)
            onComplete();
        if (onCompleteObject != null)
            onCompleteObject(null);
    }

    private void Begin()
    {
        Transform t = hasTarget ? target.transform : null;
        switch (kind)
        {
            case Kind.RotateAroundLocal:
                startRotation = t.localRotation;
                break;
            case Kind.Color:
                if (!fromColorSet)
                {
                    Renderer renderer = target != null ? target.GetComponent<Renderer>() : null;
                    fromColor = renderer != null ? renderer.material.color : Color.white;
                }
                break;
        }

        if (fromSet)
            return;

        switch (kind)
        {
            case Kind.Move:
            case Kind.MoveToTransform:
                from = t.position;
                break;
            case Kind.MoveLocal:
                from = t.localPosition;
                break;
            case Kind.MoveX:
                from = new Vector3(t.position.x, 0, 0);
                break;
            case Kind.MoveLocalX:
                from = new Vector3(t.localPosition.x, 0, 0);
                break;
            case Kind.MoveLocalY:
                from = new Vector3(t.localPosition.y, 0, 0);
                break;
            case Kind.MoveLocalZ:
                from = new Vector3(t.localPosition.z, 0, 0);
                break;
            case Kind.Scale:
                from = t.localScale;
                break;
            case Kind.ScaleY:
                from = new Vector3(t.localScale.y, 0, 0);
                break;
            case Kind.Rotate:
                from = t.eulerAngles;
                break;
            case Kind.RotateZ:
                from = new Vector3(t.localEulerAngles.z, 0, 0);
                break;
            case Kind.Alpha:
                Graphic graphic = target.GetComponent<Graphic>();
                from = new Vector3(graphic != null ? graphic.color.a : 1f, 0, 0);
                break;
            case Kind.AlphaCanvas:
                from = new Vector3(canvasGroup.alpha, 0, 0);
                break;
        }
    }

    private void Apply(float e)
    {
        Transform t = hasTarget ? target.transform : null;
        Vector3 v = from + (to - from) * e;
        Vector3 p;
        switch (kind)
        {
            case Kind.Move:
                t.position = v;
                break;
            case Kind.MoveLocal:
                t.localPosition = v;
                break;
            case Kind.MoveToTransform:
                if (toTransform != null)
                    t.position = from + (toTransform.position - from) * e;
                break;
            case Kind.MoveX:
                p = t.position;
                p.x = v.x;
                t.position = p;
                break;
            case Kind.MoveLocalX:
                p = t.localPosition;
                p.x = v.x;
                t.localPosition = p;
                break;
            case Kind.MoveLocalY:
                p = t.localPosition;
                p.y = v.x;
                t.localPosition = p;
                break;
            case Kind.MoveLocalZ:
                p = t.localPosition;
                p.z = v.x;
                t.localPosition = p;
                break;
            case Kind.Scale:
                t.localScale = v;
                break;
            case Kind.ScaleY:
                p = t.localScale;
                p.y = v.x;
                t.localScale = p;
                break;
            case Kind.Rotate:
                t.eulerAngles = v;
                break;
            case Kind.RotateZ:
                p = t.localEulerAngles;
                p.z = v.x;
                t.localEulerAngles = p;
                break;
            case Kind.RotateAroundLocal:
                t.localRotation = startRotation * Quaternion.AngleAxis(v.x, axis);
                break;
            case Kind.Alpha:
                Graphic graphic = target.GetComponent<Graphic>();
                if (graphic != null)
                {
                    Color c = graphic.color;
                    c.a = v.x;
                    graphic.color = c;
                }
                break;
            case Kind.AlphaCanvas:
                if (canvasGroup != null)
                    canvasGroup.alpha = v.x;
                break;
            case Kind.Color:
                Color color = fromColor + (toColor - fromColor) * e;
                Renderer renderer = target != null ? target.GetComponent<Renderer>() : null;
                if (renderer != null)
                    renderer.material.color = color;
                if (onUpdateColor != null)
                    onUpdateColor(color);
                break;
        }

        // A value tween reports its value, the others their progress.
        if (onUpdateFloat != null)
            onUpdateFloat(kind == Kind.Value ? v.x : e);
    }

    private float Evaluate(float t)
    {
        const float c1 = 1.70158f;
        switch (ease)
        {
            case Ease.InSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case Ease.OutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case Ease.InOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case Ease.InOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case Ease.InCubic:
                return t * t * t;
            case Ease.InOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case Ease.InOutQuint:
                return t < 0.5f ? 16f * Mathf.Pow(t, 5f) : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
            case Ease.InExpo:
                return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case Ease.OutExpo:
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case Ease.OutBack:
                return 1f + (c1 + 1f) * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            case Ease.OutBounce:
                return Bounce(t);
            case Ease.OutElastic:
                if (t <= 0f || t >= 1f)
                    return t <= 0f ? 0f : 1f;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case Ease.Punch:
                // Out to the target and back to the start.
                return Mathf.Sin(t * Mathf.PI * 3f) * (1f - t);
            case Ease.Shake:
                // Around the start, both ways, back to the start.
                return Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
            default:
                return t;
        }
    }

    private static float Bounce(float t)
    {
        const float n = 7.5625f;
        const float d = 2.75f;
        if (t < 1f / d)
            return n * t * t;
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return n * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return n * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        onUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setOnUpdateColor(Action<Color> onUpdate)
    {
        onUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        onCompleteObject = onComplete;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setFromColor(Color col)
    {
        fromColor = col;
        fromColorSet = true;
        return this;
    }

    // Moves in the parent's space instead of the world's.
    public LTDescr setMoveLocal()
    {
        if (kind == Kind.Move)
            kind = Kind.MoveLocal;
        else if (kind == Kind.MoveX)
            kind = Kind.MoveLocalX;
        return this;
    }

    // Back and forth for ever.
    public LTDescr setLoopPingPong()
    {
        return setLoopPingPong(-1);
    }

    // Back and forth the given number of times.
    public LTDescr setLoopPingPong(int loops)
    {
        pingPong = true;
        loopsLeft = loops > 0 ? loops * 2 : -1;
        return this;
    }

    // Runs from the start again, the given number of times (negative: for ever).
    public LTDescr setLoopCount(int loopCount)
    {
        pingPong = false;
        loopsLeft = loopCount == 0 ? 1 : loopCount;
        return this;
    }

    public LTDescr setEaseInSine()
    {
        ease = Ease.InSine;
        return this;
    }

    public LTDescr setEaseOutSine()
    {
        ease = Ease.OutSine;
        return this;
    }

    public LTDescr setEaseInOutSine()
    {
        ease = Ease.InOutSine;
        return this;
    }

    public LTDescr setEaseInOutQuad()
    {
        ease = Ease.InOutQuad;
        return this;
    }

    public LTDescr setEaseInCubic()
    {
        ease = Ease.InCubic;
        return this;
    }

    public LTDescr setEaseInOutCubic()
    {
        ease = Ease.InOutCubic;
        return this;
    }

    public LTDescr setEaseInOutQuint()
    {
        ease = Ease.InOutQuint;
        return this;
    }

    public LTDescr setEaseInExpo()
    {
        ease = Ease.InExpo;
        return this;
    }

    public LTDescr setEaseOutExpo()
    {
        ease = Ease.OutExpo;
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        ease = Ease.OutBack;
        return this;
    }

    public LTDescr setEaseOutBounce()
    {
        ease = Ease.OutBounce;
        return this;
    }

    public LTDescr setEaseOutElastic()
    {
        ease = Ease.OutElastic;
        return this;
    }

    public LTDescr setEasePunch()
    {
        ease = Ease.Punch;
        return this;
    }

    public LTDescr setEaseShake()
    {
        ease = Ease.Shake;
        return this;
    }
}
