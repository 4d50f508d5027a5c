using UnityEngine;

/// <summary>
/// Collects what the game logs, so a bug report can send it.
/// </summary>
public static class LogManager
{
    public static string output = string.Empty;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        Application.logMessageReceived -= HandleLog;
        Application.logMessageReceived += HandleLog;
    }

    private static void HandleLog(string logString, string stackTrace, LogType type)
    {
        output += "[" + type + "] " + logString + "\n";
        if (type == LogType.Exception || type == LogType.Error)
        {
            output += stackTrace + "\n";
        }
    }
}
