// Stand-in for iTween: ValueTo runs linearly on a component added to the target; not the real library.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private float from;
    private float to;
    private float time;
    private float delay;
    private float passed;
    private Action<object> onUpdate;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    // Keys used: from, to, time or speed (units per second), delay, onupdate (Action<object>).
    public static void ValueTo(GameObject target, Hashtable args)
    {
        // Other keys that real iTween reads, such as easetype, looptype, oncomplete and
        // onupdatetarget, are ignored by this stub.
        iTween tween = target.AddComponent<iTween>();
        tween.from = Convert.ToSingle(args["from"]);
        tween.to = Convert.ToSingle(args["to"]);
        if (args.ContainsKey("time"))
            tween.time = Convert.ToSingle(args["time"]);
        else if (args.ContainsKey("speed"))
            tween.time = Mathf.Abs(tween.to - tween.from) / Convert.ToSingle(args["speed"]);
        else
            tween.time = 1f;
        if (args.ContainsKey("delay"))
            tween.delay = Convert.ToSingle(args["delay"]);
        tween.onUpdate = args["onupdate"] as Action<object>;
    }

    private void Update()
    {
        if (delay > 0)
        {
            delay -= Time.deltaTime;
            if (delay > 0)
                return;
        }

        passed += Time.deltaTime;
        float ratio = time > 0 ? Mathf.Clamp01(passed / time) : 1f;
        if (onUpdate != null)
            onUpdate(from + (to - from) * ratio);
        if (ratio >= 1f)
            Destroy(this);
    }
}
