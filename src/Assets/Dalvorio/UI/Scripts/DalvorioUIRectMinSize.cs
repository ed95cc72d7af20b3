using UnityEngine;

/// <summary>
/// This class is meant to be added to any UI object whose size should not shrink
/// below a minimum when the canvas scale gets smaller.
/// </summary>
public class DalvorioUIRectMinSize : MonoBehaviour
{
    /// <summary>
    /// A scale below this factor enlarges the rect to compensate.
    /// </summary>
    [Tooltip("The minimum size (as a scaling factor from 0 to 1.0+) for this RectTransform to maintain")]
    public float m_minSizeFactor = 1f;

    private bool m_initialized;
    private Vector2 m_originalSize;

    private RectTransform m_rectTransform;

    private void Initialize()
    {
        if (m_initialized)
        {
            return;
        }

        m_initialized = true;
        m_rectTransform = transform as RectTransform;
        // The size at the first call becomes the baseline. Sizes set elsewhere afterwards are
        // overwritten by ApplyScale.
        m_originalSize = m_rectTransform.sizeDelta;
    }

    public void ApplyScale(float scale)
    {
        Initialize();

        if (null == m_rectTransform)
        {
            return;
        }

        // At scale 0.5 with factor 1, the size doubles, so on-screen size matches the original at
        // scale 1.
        m_rectTransform.sizeDelta = scale < m_minSizeFactor ? m_originalSize * (m_minSizeFactor / scale) : m_originalSize;
    }
}
