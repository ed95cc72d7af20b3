using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scales the EventSystem's pixel drag threshold by the screen DPI
/// relative to a 96 DPI baseline.
/// </summary>
public class DalvorioUIDragThresholdScaler : MonoBehaviour
{
    private const float BASE_DPI = 96;

    private void Awake()
    {
        var eventSystem = GetComponent<EventSystem>();
        if (null == eventSystem)
        {
            return;
        }

        eventSystem.pixelDragThreshold = GetScaledThreshold(eventSystem.pixelDragThreshold);
    }

    /// <summary>
    /// Example: threshold 10 at 192 DPI becomes 20. An unknown DPI (0) leaves it unchanged.
    /// </summary>
    public static int GetScaledThreshold(float unscaledPixels)
    {
        return Mathf.RoundToInt(unscaledPixels * ((Screen.dpi == 0 ? BASE_DPI : Screen.dpi) / BASE_DPI));
    }
}
