// Stand-in for Unity's UnityEngine.Rendering.ShadowCastingMode and BlendMode (see README): Unity's names and values.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum BlendMode { One = 1, OneMinusSrcAlpha = 10 }
}
