/*
 * Declares an abstract MonoBehaviour that concrete input classes implement to supply a Transform
 * for each hand and per-frame button and axis readings for tablet, drawing, undo and measuring
 * actions.
 */
using UnityEngine;

public abstract class DalvorioHUDMotionController : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////////
    // other public members
    ///////////////////////////////////////////////////////////////////////////

    public enum Hand
    {
        Primary,
        Secondary
    }

    ///////////////////////////////////////////////////////////////////////////
    // abstract public methods
    ///////////////////////////////////////////////////////////////////////////

    public abstract void InitializePosition(Transform bodyTransform);

    public abstract Transform GetControllerTransform(Hand hand);

    public abstract bool GetTabletToggleButtonDown();

    public abstract bool GetTabletUpdateButtonDown();

    public abstract float GetTabletScrollAxis();

    public abstract bool GetDrawButtonDown();

    /// <summary>
    /// Drawing and measuring each have Down, held and Up queries, following the naming of Unity's
    /// GetButtonDown, GetButton and GetButtonUp.
    /// </summary>
    public abstract bool GetDrawButton();

    public abstract bool GetDrawButtonUp();

    public abstract bool GetUndoDrawingButtonDown();

    public abstract bool GetMeasuringButtonDown();

    public abstract bool GetMeasuringButton();

    public abstract bool GetMeasuringButtonUp();
}
