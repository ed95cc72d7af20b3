/*
 * Holds a measurement label's distance text and its bounding rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class DalvorioHUDMeasurementLabel : MonoBehaviour
{
    public Text m_labelText;
    public RectTransform m_bounds;
}
