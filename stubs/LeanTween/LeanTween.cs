// Stand-in for LeanTween: tweens run each frame on a hidden DontDestroyOnLoad object; not the real library.
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    private static LeanTween driver;
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static int lastId;

    private static LTDescr Add(GameObject target, LTDescr.Kind kind, float time)
    {
        if (driver == null)
        {
            tweens.Clear();
            GameObject go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            driver = go.AddComponent<LeanTween>();
        }

        LTDescr tween = new LTDescr(++lastId, target, kind, time);
        tweens.Add(tween);
        return tween;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (tween.removed)
                continue;
            if (tween.TargetLost)
            {
                tween.removed = true;
                tweens.Remove(tween);
                continue;
            }
            if (!tween.Step(dt))
            {
                tween.removed = true;
                tweens.Remove(tween);
                tween.Complete();
            }
        }
    }

    private void OnDestroy()
    {
        if (driver == this)
            tweens.Clear();
    }

    public static LTDescr value(float from, float to, float time)
    {
        return value(null, from, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.Value, time);
        tween.from = new Vector3(from, 0, 0);
        tween.to = new Vector3(to, 0, 0);
        tween.fromSet = true;
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.Move, time);
        tween.to = to;
        return tween;
    }

    // Follows the transform: the end point is read again every frame.
    public static LTDescr move(GameObject gameObject, Transform to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.MoveToTransform, time);
        tween.toTransform = to;
        return tween;
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.MoveX, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.MoveLocalY, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.MoveLocalZ, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.Scale, time);
        tween.to = to;
        return tween;
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.ScaleY, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    // Tweens the euler angles, so targets past 360 spin.
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.Rotate, time);
        tween.to = to;
        return tween;
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.RotateZ, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    // Turns by add degrees around the local axis.
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.RotateAroundLocal, time);
        tween.axis = axis;
        tween.from = Vector3.zero;
        tween.to = new Vector3(add, 0, 0);
        tween.fromSet = true;
        return tween;
    }

    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        LTDescr tween = Add(rectTrans.gameObject, LTDescr.Kind.Alpha, time);
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    public static LTDescr alphaText(RectTransform rectTransform, float to, float time)
    {
        return alpha(rectTransform, to, time);
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        LTDescr tween = Add(canvasGroup.gameObject, LTDescr.Kind.AlphaCanvas, time);
        tween.canvasGroup = canvasGroup;
        tween.to = new Vector3(to, 0, 0);
        return tween;
    }

    // Tweens the renderer's material color, when there is a renderer.
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        LTDescr tween = Add(gameObject, LTDescr.Kind.Color, time);
        tween.toColor = to;
        return tween;
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            // A null argument cancels nothing here because of the null check, unlike LeanTween,
            // which reads the object's transform first and so throws on null.
            if (ReferenceEquals(tween.target, gameObject) && (object)gameObject != null)
            {
                tween.removed = true;
                tweens.Remove(tween);
            }
        }
    }

    public static void cancel(RectTransform rectTransform)
    {
        cancel(rectTransform.gameObject);
    }

    public static void cancel(int uniqueId)
    {
        LTDescr tween = tweens.Find(t => t.id == uniqueId);
        if (tween != null)
        {
            tween.removed = true;
            tweens.Remove(tween);
        }
    }

    public static void pause(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens)
        {
            if (ReferenceEquals(tween.target, gameObject) && (object)gameObject != null)
                tween.paused = true;
        }
    }
}
