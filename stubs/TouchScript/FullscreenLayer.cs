// Replacement for the TouchScript add-on's FullscreenLayer (see README): holds its type and camera; every touch hits it.
using UnityEngine;

namespace TouchScript.Layers
{
	public class FullscreenLayer : MonoBehaviour
	{
		public enum LayerType { Camera = 1, Global }

		public LayerType Type { get; set; }
		public Camera Camera { get; set; }
	}
}
