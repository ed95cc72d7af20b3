/*
 * Caches one material per Color32, creating each one on first request from a default material
 * loaded from Resources. It keeps the cache across Unity serialization by copying the dictionary
 * into two parallel lists before saving and rebuilding it from those lists after loading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvorio
{
	[System.Serializable]
	public class DalvorioElementColorManager : ISerializationCallbackReceiver
	{
		private const string DEFAULT_MATERIAL_RESOURCE_NAME = "Dalvorio Default Material";
        	
		private Material m_defaultMaterial;

		[SerializeField]
		private List<Color32> m_keys = new List<Color32>();
		[SerializeField]
		private List<Material> m_values = new List<Material>();

		private Dictionary<Color32, Material> m_elementColors = new Dictionary<Color32, Material>();

		public void OnBeforeSerialize()
		{
			m_keys.Clear();
			m_values.Clear();
			foreach ( var kvp in m_elementColors )
			{
				m_keys.Add( kvp.Key );
				m_values.Add( kvp.Value );
			}
		}

		public void OnAfterDeserialize()
		{
			m_elementColors = new Dictionary<Color32, Material>();
			// Relies on m_keys and m_values being the same length and index-paired, as
			// OnBeforeSerialize writes them.
			for ( var i = 0; i < m_keys.Count; ++i )
			{
				m_elementColors.Add( m_keys[i], m_values[i] );
			}
		}
		
		public Material GetMaterialForColor( Color32 color )
		{
			Material foundMaterial;
			if ( m_elementColors.TryGetValue( color, out foundMaterial ) )
			{
				return foundMaterial;
			}

			if ( null == m_defaultMaterial )
			{
				m_defaultMaterial = Resources.Load<Material>( DEFAULT_MATERIAL_RESOURCE_NAME );
			}

			// Each new color gets its own copy of the default material, and later requests for
			// that color return this same instance from the cache.
			var material = new Material( m_defaultMaterial );

			DalvorioUtility.SetColorForTransparentMaterial( material, color );
			material.name = color.ToString();

			m_elementColors.Add( color, material );

			return material;
		}
	}
}
