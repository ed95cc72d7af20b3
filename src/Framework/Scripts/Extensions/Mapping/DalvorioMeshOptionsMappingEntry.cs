/*
 * Holds one set of mesh import options plus a bit mask saying which of them are overridden. Each
 * OverrideX property reads or writes a single bit of the serialized m_overrideFlags through
 * GetFlagEnabled and SetFlagEnabled, so only the mask is stored for those switches, while the
 * option values sit in public fields. ResetToDefaultValue clears every override bit and restores
 * the default values.
 */
using UnityEngine;

[System.Serializable]
public class DalvorioMeshOptionsMappingEntry : DalvorioMappingEntry {
	/// <summary>
	/// Each member is a distinct bit, so any combination fits in one value, and 0 means nothing is
	/// overridden.
	/// </summary>
	[System.Flags]
	public enum OptionOverride {
		ImportMode = 1 << 0,
		ChordTolerance = 1 << 1,
		AngleTolerance = 1 << 2,
		CalculateTangents = 1 << 3,
		AllowDecimation = 1 << 4,
		DoubleSidedMode = 1 << 5
	}

	[SerializeField]
	private OptionOverride m_overrideFlags;

	public bool OverrideImportMode {
		get { return GetFlagEnabled(OptionOverride.ImportMode); }
		set { SetFlagEnabled(OptionOverride.ImportMode, value); }
	}
	public bool OverrideChordTolerance {
		get { return GetFlagEnabled(OptionOverride.ChordTolerance); }
		set { SetFlagEnabled(OptionOverride.ChordTolerance, value); }
	}
	public bool OverrideAngleTolerance {
		get { return GetFlagEnabled(OptionOverride.AngleTolerance); }
		set { SetFlagEnabled(OptionOverride.AngleTolerance, value); }
	}
	public bool OverrideCalculateTangents {
		get { return GetFlagEnabled(OptionOverride.CalculateTangents); }
		set { SetFlagEnabled(OptionOverride.CalculateTangents, value); }
	}
	public bool OverrideAllowDecimation {
		get { return GetFlagEnabled(OptionOverride.AllowDecimation); }
		set { SetFlagEnabled(OptionOverride.AllowDecimation, value); }
	}
	public bool OverrideDoubleSidedMode {
		get { return GetFlagEnabled(OptionOverride.DoubleSidedMode); }
		set { SetFlagEnabled(OptionOverride.DoubleSidedMode, value); }
	}

	public Dalvorio.ElementImportMode m_elementImportMode;
	public float m_chordTolerance;
	public float m_normalAngleTolerance;
	public bool m_calculateTangents;
	public bool m_allowDecimation;
	public Dalvorio.DoubleSidedMode m_doubleSidedMode;

	private bool GetFlagEnabled(OptionOverride flag) {
		return 0 != (m_overrideFlags & flag);
	}

	/// <summary>
	/// Example: with flags 1 (ImportMode), enabling ChordTolerance gives 1 | 2 = 3; disabling
	/// ImportMode then does 3 &amp; ~1 = 2, leaving the other bits untouched.
	/// </summary>
	private void SetFlagEnabled(OptionOverride flag, bool flagEnabled) {
		if(flagEnabled) {
			m_overrideFlags |= flag;
		} else {
			m_overrideFlags &= ~flag;
		}
	}

	public override void ResetToDefaultValue() {
		m_overrideFlags = 0;
		m_elementImportMode = Dalvorio.ElementImportMode.Separate;
		m_chordTolerance = 0.01f;
		m_normalAngleTolerance = 30f;
		m_calculateTangents = false;
		m_allowDecimation = true;
		m_doubleSidedMode = Dalvorio.DoubleSidedMode.Auto;
	}
}
