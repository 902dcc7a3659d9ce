namespace Jotunn.Utils;

public class NetworkCompatibilityAttribute : System.Attribute { public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { } }
public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }
public enum VersionStrictness { None, Major, Minor, Patch }
