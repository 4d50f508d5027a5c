using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// No analytics service is reached from here: an event is written to the log.
/// </summary>
public static class AnalyticsManager
{
    public static void SendAnalytics(string eventName, Dictionary<string, object> data)
    {
        string values = data == null ? string.Empty : string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value));
        Debug.Log("Analytics " + eventName + ": " + values);
    }
}
