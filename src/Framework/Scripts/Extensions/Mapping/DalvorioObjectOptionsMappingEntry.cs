/*
 * Stores per-object options (colliders, static flags, layer, shadow casting) together with a
 * serialized bit mask marking which options are overridden. Each OverrideX property toggles one
 * bit through GetFlagEnabled and SetFlagEnabled. ResetToDefaultValue clears all bits, so a reset
 * entry overrides nothing until a flag is turned on.
 */
using UnityEngine;
using System;

[System.Serializable]
public class DalvorioObjectOptionsMappingEntry : DalvorioMappingEntry {
	[System.Flags]
	public enum OptionOverride {
		/// <summary>
		/// One bit per option, so the mask value 0 means no override.
		/// </summary>
		GenerateColliders = 1 << 0,
		StaticFlags = 1 << 1,
		Layer = 1 << 2,
		CastShadows = 1 << 3
	}

	[SerializeField]
	private OptionOverride m_overrideFlags;

	public bool OverrideGenerateColliders {
		get { return GetFlagEnabled(OptionOverride.GenerateColliders); }
		set { SetFlagEnabled(OptionOverride.GenerateColliders, value); }
	}
	public bool OverrideStaticFlags {
		get { return GetFlagEnabled(OptionOverride.StaticFlags); }
		set { SetFlagEnabled(OptionOverride.StaticFlags, value); }
	}
	public bool OverrideLayer {
		get { return GetFlagEnabled(OptionOverride.Layer); }
		set { SetFlagEnabled(OptionOverride.Layer, value); }
	}
	public bool OverrideCastShadows {
		get { return GetFlagEnabled(OptionOverride.CastShadows); }
		set { SetFlagEnabled(OptionOverride.CastShadows, value); }
	}

	public Dalvorio.ColliderGenerationMode m_generateColliders;
	public Dalvorio.DalvorioStaticFlags m_staticFlags;
	public Dalvorio.DalvorioLayer m_layer;
	public UnityEngine.Rendering.ShadowCastingMode m_castShadows;

	private bool GetFlagEnabled(OptionOverride flag) {
		return 0 != (m_overrideFlags & flag);
	}

	private void SetFlagEnabled(OptionOverride flag, bool flagEnabled) {
		if(flagEnabled) {
			m_overrideFlags |= flag;
		} else {
			m_overrideFlags &= ~flag;
		}
	}

	/// <summary>
	/// Defaults are Mesh colliders, the utility's default static flags, layer value 0 and shadow
	/// casting on.
	/// </summary>
	public override void ResetToDefaultValue() {
		m_overrideFlags = 0;
		m_generateColliders = Dalvorio.ColliderGenerationMode.Mesh;
		m_staticFlags = Dalvorio.DalvorioStaticFlagsUtility.Default;
		m_layer.m_value = 0;
		m_castShadows = UnityEngine.Rendering.ShadowCastingMode.On;
	}
}
