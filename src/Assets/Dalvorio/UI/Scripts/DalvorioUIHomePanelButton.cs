/*
 * Only holds a Button and its Text label as fields, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class DalvorioUIHomePanelButton : MonoBehaviour
{
    public Button m_button;
    public Text m_text;
}
