// Stand-in for the Jotunn mod library's network compatibility marker: it carries its data.
using System;

namespace Jotunn.Utils;

[AttributeUsage(AttributeTargets.Class)]
public class NetworkCompatibilityAttribute : Attribute
{
    public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
    {
        EnforceModOnClients = enforceModOnClients;
        EnforceSameVersion = enforceSameVersion;
    }

    public CompatibilityLevel EnforceModOnClients { get; }
    public VersionStrictness EnforceSameVersion { get; }
}

public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }
public enum VersionStrictness { None, Major, Minor, Patch }
