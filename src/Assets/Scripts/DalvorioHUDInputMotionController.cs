/*
 * Answers each motion-controller query of DalvorioHUDMotionController from a named Unity Input
 * button or axis. The names below must exist in Unity's input settings, because Input.GetButton
 * and Input.GetAxis throw for names that are not set up. The hands are scene transforms;
 * InitializePosition only reparents them under the body.
 */
using UnityEngine;

/// <summary>
/// The motion controller the program uses for <see cref="DalvorioHUDManager.ControlMode.Motion"/>: the buttons
/// and the scroll axis are read from Unity input, and the hands are transforms that the tracked device moves.
/// </summary>
public class DalvorioHUDInputMotionController : DalvorioHUDMotionController
{
    /// <summary>
    /// Each name must match an input entry exactly, including the "[M] Motion - " prefix.
    /// </summary>
    private const string INPUT_BUTTON_DRAW = "[M] Motion - Draw";
    private const string INPUT_BUTTON_MEASURE = "[M] Motion - Measure";
    private const string INPUT_BUTTON_UNDO_DRAWING = "[M] Motion - Undo Drawing";
    private const string INPUT_BUTTON_TOGGLE_TABLET = "[M] Motion - Toggle Tablet";
    private const string INPUT_BUTTON_UPDATE_TABLET = "[M] Motion - Update Tablet";
    private const string INPUT_AXIS_TABLET_SCROLL = "[M] Motion - Tablet Scroll";

    [Tooltip("The primary hand's transform, moved by the tracked device")]
    public Transform m_primaryHand;
    [Tooltip("The secondary hand's transform (which holds the tablet), moved by the tracked device")]
    public Transform m_secondaryHand;

    public override void InitializePosition(Transform bodyTransform)
    {
        // worldPositionStays false keeps each hand's local pose, so the hand now moves with the
        // body.
        m_primaryHand.SetParent(bodyTransform, false);
        m_secondaryHand.SetParent(bodyTransform, false);
    }

    public override Transform GetControllerTransform(Hand hand)
    {
        // Any value other than Hand.Primary gives the secondary hand.
        return hand == Hand.Primary ? m_primaryHand : m_secondaryHand;
    }

    public override bool GetTabletToggleButtonDown()
    {
        // GetButtonDown is true only on the frame the button is pressed, so each press toggles
        // once.
        return Input.GetButtonDown(INPUT_BUTTON_TOGGLE_TABLET);
    }

    public override bool GetTabletUpdateButtonDown()
    {
        return Input.GetButtonDown(INPUT_BUTTON_UPDATE_TABLET);
    }

    public override float GetTabletScrollAxis()
    {
        // GetAxis returns a smoothed value from -1 to 1, and 0 when idle.
        return Input.GetAxis(INPUT_AXIS_TABLET_SCROLL);
    }

    public override bool GetDrawButtonDown()
    {
        return Input.GetButtonDown(INPUT_BUTTON_DRAW);
    }

    /// <summary>
    /// GetButton is true on every frame the button is held, and GetButtonUp only on the release
    /// frame, so Down, hold and Up bracket a stroke.
    /// </summary>
    public override bool GetDrawButton()
    {
        return Input.GetButton(INPUT_BUTTON_DRAW);
    }

    public override bool GetDrawButtonUp()
    {
        return Input.GetButtonUp(INPUT_BUTTON_DRAW);
    }

    public override bool GetUndoDrawingButtonDown()
    {
        return Input.GetButtonDown(INPUT_BUTTON_UNDO_DRAWING);
    }

    public override bool GetMeasuringButtonDown()
    {
        return Input.GetButtonDown(INPUT_BUTTON_MEASURE);
    }

    public override bool GetMeasuringButton()
    {
        return Input.GetButton(INPUT_BUTTON_MEASURE);
    }

    public override bool GetMeasuringButtonUp()
    {
        return Input.GetButtonUp(INPUT_BUTTON_MEASURE);
    }
}
