/*
 * Holds a serialized list of UI Text components and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DalvorioHUDTextCell : MonoBehaviour {

    public List<Text> m_texts;
}
