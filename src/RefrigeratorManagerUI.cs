/*
 * Opens refrigerator windows: the scene's own window is reused while hidden, and any request while
 * it shows gets a copy parented to that refrigerator.
 */
using UnityEngine;

public class RefrigeratorManagerUI : MonoBehaviour
{
    public GameObject windowPrefab;
    private void Start()
    {
        // Hidden at start so the first OpenWindow reuses it.
        windowPrefab.SetActive(false);
    }

    public RefrigeratorUI OpenWindow(ModuleRefrigerator moduleRefrigerator)
    {
        if (!windowPrefab.activeSelf)
        {
            windowPrefab.SetActive(true);
            var window = windowPrefab.GetComponent<RefrigeratorUI>();
            window.Activate(moduleRefrigerator);

            return window;
        }

        var windowCopy = Instantiate(windowPrefab, moduleRefrigerator.transform);
        var window2 = windowCopy.GetComponent<RefrigeratorUI>();
        window2.Activate(moduleRefrigerator);

        return window2;
    }
}
