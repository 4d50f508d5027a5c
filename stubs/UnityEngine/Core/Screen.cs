// Stand-in for UnityEngine Screen, Resolution, Cursor and QualitySettings (engine core): plain values.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution
        {
            // Refresh rate is always 60 and resolutions is a fixed list, not the display's values
            // as in Unity.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        /// <summary>
        /// Ignores preferredRefreshRate and changes width and height at once; Unity switches
        /// resolution when the frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static int vSyncCount { get; set; } = 1;

        public static string[] names { get; } = { "Low", "Medium", "High" };

        public static int GetQualityLevel() { return level; }

        public static void SetQualityLevel(int index) { level = index; }
    }
}
