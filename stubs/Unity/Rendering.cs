namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On }
public enum IndexFormat { UInt16, UInt32 }
