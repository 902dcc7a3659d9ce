// Stand-in for the game engine (UnityEngine.Rendering): shadow and index-format enums.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
public enum IndexFormat { UInt16, UInt32 }
