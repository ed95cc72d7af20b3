/*
 * Sets the canvas scale factor from the window's diagonal size in physical units, so the UI keeps
 * a steady physical size across window sizes and displays. Each frame, Update calls
 * HandleCanvasScale, which does work only when the screen size has changed. It converts the
 * diagonal to inches, clamps it between the minimum and maximum sizes, divides by the reference
 * size and multiplies by dots per unit. A changed factor is written to the canvas and reported
 * through m_onScaleChanged, and reference pixels per unit is set from the sprite DPI.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// This class is meant to be attached to the DALVORIO UI Canvas. When the window size changes,
/// it will change the canvas' scale factor and reference pixels per unit to maintain consistent
/// physical sizes across different window sizes and output display sizes.
/// </summary>
public class DalvorioUIPhysicalCanvasScaler : UIBehaviour
{
    [Serializable]
    public class DalvorioUIPhysicalCanvasScalerEvent : UnityEvent<float, float> { }

    [Tooltip("The physical unit to specify positions and sizes in.")]
    public CanvasScaler.Unit m_physicalUnit = CanvasScaler.Unit.Points;
    [Tooltip("The DPI to assume if the screen DPI is not known.")]
    public float m_fallbackScreenDPI = 96;
    [Tooltip("The pixels per inch to use for sprites that have a 'Pixels Per Unit' setting that matches the 'Reference Pixels Per Unit' setting.")]
    public float m_defaultSpriteDPI = 96;
    [Tooltip("The diagonal window size (in units specified in \"Physical Unit\") where the canvas scale would be 1.0")]
    public float m_referencePhysicalSize = 864;
    [Tooltip("The diagonal window size (in units specified in \"Physical Unit\") where the canvas scale stops getting smaller")]
    public float m_minPhysicalSize = 216;
    [Tooltip("The diagonal window size (in units specified in \"Physical Unit\") where the canvas scale stops growing larger")]
    public float m_maxPhysicalSize = 648;

    /// <summary>
    /// These cached values let the setters skip writes that change nothing and let ScaleFactor
    /// return without recomputing.
    /// </summary>
    private float m_prevScaleFactor = 1;
    private float m_prevReferencePixelsPerUnit = 100;

    public DalvorioUIPhysicalCanvasScalerEvent m_onScaleChanged;
    public float m_referencePixelsPerUnit = 100;

    private Canvas m_canvas;
    private float m_prevScreenWidth;
    private float m_prevScreenHeight;

    public float ScaleFactor
    {
        get
        {
            // Reading ScaleFactor before OnEnable finds the canvas and computes the scale on
            // demand.
            if (null == m_canvas)
            {
                m_canvas = GetComponent<Canvas>();
                HandleCanvasScale();
            }

            return m_prevScaleFactor;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        m_canvas = GetComponent<Canvas>();
        HandleCanvasScale();
    }

    private void Update()
    {
        HandleCanvasScale();
    }

    private void HandleCanvasScale()
    {
        if (null == m_canvas)
        {
            return;
        }

        var screenWidth = Screen.width;
        var screenHeight = Screen.height;

        // The previous size starts at 0, so the first call with a nonzero screen always computes.
        if (Mathf.Approximately(screenWidth, m_prevScreenWidth) && Mathf.Approximately(screenHeight, m_prevScreenHeight))
        {
            return;
        }
        
        m_prevScreenWidth = screenWidth;
        m_prevScreenHeight = screenHeight;

        var screenSize = Mathf.Sqrt((screenWidth * screenWidth) + (screenHeight * screenHeight));
        var screenDPI = Screen.dpi;
        // Screen.dpi is 0 when the platform cannot report it.
        var dpi = screenDPI == 0 ? m_fallbackScreenDPI : screenDPI;

        // This holds units per inch for the chosen unit, for example 72 for points. It stays 1 for
        // any unit not listed below.
        var physicalUnitToInches = 1f;
        switch (m_physicalUnit)
        {
            case CanvasScaler.Unit.Centimeters:
                physicalUnitToInches = 2.54f;
                break;
            case CanvasScaler.Unit.Millimeters:
                physicalUnitToInches = 25.4f;
                break;
            case CanvasScaler.Unit.Inches:
                physicalUnitToInches = 1;
                break;
            case CanvasScaler.Unit.Points:
                physicalUnitToInches = 72f;
                break;
            case CanvasScaler.Unit.Picas:
                physicalUnitToInches = 6f;
                break;
        }

        var dpiUnits = dpi / physicalUnitToInches;
        var screenSizeInches = screenSize / dpi;
        var clampedScreenSizeInches = Mathf.Clamp(screenSizeInches, m_minPhysicalSize / physicalUnitToInches, m_maxPhysicalSize / physicalUnitToInches);
        // Example for 1920x1080 at 96 DPI in points: the diagonal of about 2203 px is 22.9 inches,
        // which clamps to 648/72 = 9. Dividing by 864/72 = 12 gives 0.75. Dots per point, 96/72,
        // times 0.75 gives a full factor of 1.0.
        var scaleFactor = clampedScreenSizeInches / (m_referencePhysicalSize / physicalUnitToInches);

        var fullScaleFactor = dpiUnits * scaleFactor;

        if (SetScaleFactor(fullScaleFactor))
        {
            m_onScaleChanged.Invoke(fullScaleFactor, scaleFactor);
        }

        // With the defaults, 100 * 72 / 96 gives 75.
        SetReferencePixelsPerUnit(m_referencePixelsPerUnit * physicalUnitToInches / m_defaultSpriteDPI);
    }

    protected bool SetScaleFactor(float scaleFactor)
    {
        // This is an exact comparison, so only a changed value reaches the canvas and fires the
        // event.
        if (scaleFactor == m_prevScaleFactor)
        {
            return false;
        }

        m_canvas.scaleFactor = scaleFactor;
        m_prevScaleFactor = scaleFactor;
        return true;
    }

    protected bool SetReferencePixelsPerUnit(float referencePixelsPerUnit)
    {
        if (referencePixelsPerUnit == m_prevReferencePixelsPerUnit)
        {
            return false;
        }

        m_canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        m_prevReferencePixelsPerUnit = referencePixelsPerUnit;
        return true;
    }
}
