/*
 * Component that only holds a serialized list of UI Image references.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DalvorioHUDImageCell : MonoBehaviour {
	public List<Image> m_images;
}
