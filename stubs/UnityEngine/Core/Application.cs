// Stand-in for UnityEngine.Application (engine core): data folder, platform, Quit (stops the host loop).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        static string dataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                // The default folder is fixed and made on first read, not built from company and
                // product names as Unity's is.
                if (dataPath == null)
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(home)) home = Path.GetTempPath();
                    SetPersistentDataPath(Path.Combine(home, "game-standin-data"));
                }
                return dataPath;
            }
        }

        /// <summary>Host/test hook: where PlayerPrefs and the game's save files go.</summary>
        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            dataPath = path;
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor { get { return false; } }

        public static string version { get; set; } = "1.0";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }
}
