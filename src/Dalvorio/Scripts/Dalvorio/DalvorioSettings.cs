using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages setting of application and project-specific variables that do not contribute to the
/// semantics of element import. This includes inputs and other editor behaviors.
/// </summary>
public class DalvorioRequiredSettings : MonoBehaviour
{
    #region Public Members
    /// <summary>
    /// Serializable, so the list of axes is shown and saved in the Inspector.
    /// </summary>
    [System.Serializable]
    public class InputAxis
    {
        //string identifying this input
        public string       m_name;                 // The name of the string used to identify this axis (e.g A)
        public string       m_descriptiveName;      // A longer descriptive name for the positive value of the axis (e.g A Button)
        public string       m_descriptiveNegativeName;  //A longer descriptive name for the negative value of the axis (e.g B Button)
        public string       m_negativeButton;       // The name of the button that generate a negative value for the axis
        public string       m_positiveButton;       // The name of the button that generate a positive value for the axis
        public string       m_altNegativeButton;    // The name of an secondary button that generate a negative value for the axis
        public string       m_altPositiveButton;    // The name of an secondary button that generate a positive value for the axis
        public float        m_gravity;              // The speed in units per second that the axis falls toward neutral when no buttons are pressed
        public float        m_dead;                 // The size of the analog dead zone. All analog device values within this range result map to neutral
        public float        m_sensitivity;          // The speed in units per second that the the axis will move toward the target value. This is for digital devices only
        public bool         m_snap;                 // If enabled, the axis value will reset to zero when pressing a button of the opposite direction
        public bool         m_invert;               // If enabled, the axis values will be inverted
        public AxisType     m_type;                 // The type of inputs that will control this axis.	(KeyOrMouseButton = 0, MouseMovement = 1, JoystickAxis = 2 )
        public int          m_axis;                 // The index of the axis to track. This is for Joystick Axis types only.
        public int          m_joyNum;               // The index of the joystick to listen to. Set to zero to listen to all joysticks.  This is for Joystick Axis types only.
        
        public enum AxisType
        {
            /// <summary>
            /// Explicit values keep the serialized integers stable if the members are reordered.
            /// </summary>
            KeyOrMouseButton    = 0,
            MouseMovement       = 1,
            JoystickAxis        = 2
        };
    };
    #endregion

    public List<InputAxis>   m_inputAxes;
    public List<string>      m_tags;
}
